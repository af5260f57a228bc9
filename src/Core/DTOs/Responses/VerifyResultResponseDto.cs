namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Responses;

/// <summary>
/// DTO for a verify result response (cringy PascalCase DTO).
/// </summary>
internal sealed record VerifyResultResponseDto : ResponseBase
{
    /// <summary>
    /// The result of a verification.
    /// </summary>
    public VerifyResultDto VerifyResult { get; init; }
}
