namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Responses;

/// <summary>
/// DTO for a crl info response (cringy PascalCase DTO).
/// </summary>
internal sealed record CrlInfoResponseDto : ResponseBase
{
    // Future proofing!
    // Reserved for crl information specifics
}
