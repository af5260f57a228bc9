using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

/// <summary>
/// DTO for a compute hash request (cringy PascalCase DTO).
/// </summary>
/// <remarks>
/// Default constructor.
/// </remarks>
internal sealed record ComputeHashRequestDto : RequestBase
{
    /// <summary>
    /// The certificate to use for signing.
    /// </summary>
    public string SenderCertId { get; set; }

    /// <summary>
    /// The hash algorithm to use.
    /// </summary>
    public string HashAlg { get; set; }

    // Default constructor
    public ComputeHashRequestDto() => this.Mode = BellariaModeEnum.StreamHash;
}
