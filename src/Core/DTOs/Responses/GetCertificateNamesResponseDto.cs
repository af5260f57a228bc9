namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Responses;

/// <summary>
/// DTO for a "get certificate names" response (cringy PascalCase DTO).
/// </summary>
internal sealed record GetCertificateNamesResponseDto : ResponseBase
{
    /// <inheritdoc/>
    public string[] Certificates { get; init; } = [];
}
