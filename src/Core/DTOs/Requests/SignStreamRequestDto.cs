/*
 * Request record for the StreamSign mode, carrying the certificate-inclusion choice, the attached
 * flag, the sender certificate id and optional send-sign data, comment, URI and attribute
 * certificate.
 */
using System.Text.Json.Serialization;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

/// <summary>
/// Left unsealed so other records can derive from it, which is why its copy constructor is
/// protected rather than private.
/// </summary>
internal record SignStreamRequestDto: RequestBase
{
    public CertInclude CertInclude   { get; set; }
    public bool        IsAttached    { get; set; }
    public string?     SendSignData { get; set; }

    public string SenderCertId   { get; set; } = string.Empty;
    public string? Comment { get; set; }
    public string? Uri { get; set; }
    public string? AttrCert { get; set; }

    public SignStreamRequestDto() => Mode = BellariaModeEnum.StreamSign;

    /// <summary>
    /// Derived records chain to this from their own copy constructors; all seven declared
    /// properties are copied here.
    /// </summary>
    protected SignStreamRequestDto(SignStreamRequestDto original) : base(original)
    {
        CertInclude   = original.CertInclude;
        IsAttached    = original.IsAttached;
        SendSignData  = original.SendSignData;
        SenderCertId  = original.SenderCertId;
        Comment       = original.Comment;
        Uri           = original.Uri;
        AttrCert      = original.AttrCert;
    }
}
