/*
 * Request record for the SignHash mode, holding the certificate-inclusion choice, whether the
 * signature is attached, the sender certificate id, and an optional comment and URI.
 */
using System.Text.Json.Serialization;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

internal sealed record SignHashRequestDto : RequestBase
{
    public CertInclude CertInclude { get; set; }
    public bool        IsAttached  { get; set; }
    /// <summary>
    /// Defaults to an empty string rather than null, so the id is never null unless a caller sets
    /// it to null.
    /// </summary>
    public string      SenderCertId { get; set; } = string.Empty;
    public string? Comment { get; set; }
    public string? Uri { get; set; }

    public SignHashRequestDto() => Mode = BellariaModeEnum.SignHash;

    /// <summary>
    /// Private copy constructor used by with-expressions on this sealed record; every declared
    /// property is copied after the base state.
    /// </summary>
    private SignHashRequestDto(SignHashRequestDto original) : base(original)
    {
        CertInclude = original.CertInclude;
        IsAttached  = original.IsAttached;
        SenderCertId   = original.SenderCertId;
        Comment        = original.Comment;
        Uri            = original.Uri;
    }
}
