namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Responses;

/// <summary>
/// DTO for a tST information response (cringy PascalCase DTO).
/// </summary>
internal sealed record TstInfoResponseDto : ResponseBase
{
    // Future proofing!
    // Reserved for tst information specifics
}
