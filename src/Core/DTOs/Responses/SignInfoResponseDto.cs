namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Responses;

/// <summary>
/// DTO for a sign information response (cringy PascalCase DTO).
/// </summary>
internal sealed record SignInfoResponseDto : ResponseBase
{
    /// <summary>
    /// Collection of signer information.
    /// </summary>
    public SignInfoDto[] SignInfo { get; init; } = [];
}
