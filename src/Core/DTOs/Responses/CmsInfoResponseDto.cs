namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Responses;

/// <summary>
/// DTO for a cms info response (cringy PascalCase DTO).
/// </summary>
internal sealed record CmsInfoResponseDto : ResponseBase
{
    // Future proofing!
    // Reserved for cms information specifics
}
