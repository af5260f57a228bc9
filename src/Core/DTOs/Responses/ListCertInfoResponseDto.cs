namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Responses;

/// <summary>
/// DTO for a cert information response (cringy PascalCase DTO).
/// </summary>
internal sealed record ListCertInfoResponseDto : ResponseBase
{
    /// <inheritdoc/>
    public CertInfoDto[] CertInfos { get; init; } = [];
}
