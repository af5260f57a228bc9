/*
 * Request record for the SignRaw mode, naming the sender certificate, an optional hash algorithm
 * and whether the signature is attached.
 */
using System.Text.Json.Serialization;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

internal sealed record SignRawRequestDto: RequestBase
{
    public string SenderCertId { get; set; } = string.Empty;
    public string?     HashAlg      { get; set; }
    public bool        IsAttached   { get; set; }

    public SignRawRequestDto() => Mode = BellariaModeEnum.SignRaw;

    /// <summary>
    /// Copy constructor for with-expressions; the parameterless constructor does not run here, so
    /// Mode is not assigned again.
    /// </summary>
    private SignRawRequestDto(SignRawRequestDto original) : base(original)
    {
        SenderCertId = original.SenderCertId;
        HashAlg      = original.HashAlg;
        IsAttached   = original.IsAttached;
    }
}
