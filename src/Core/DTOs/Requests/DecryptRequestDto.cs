using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

/// <summary>
/// DTO for a decrypt request (cringy PascalCase DTO).
/// </summary>
internal sealed record DecryptRequestDto : RequestBase
{
    /// <summary>
    /// The certificate to use for decryption.
    /// </summary>
    public string RecipientCertId { get; set; } = string.Empty;

    // Default constructor
    public DecryptRequestDto() => this.Mode = BellariaModeEnum.StreamDecode;
}
