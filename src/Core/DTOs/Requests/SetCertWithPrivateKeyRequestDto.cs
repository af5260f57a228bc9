/*
 * Request record for the SetCertificateWithPrivateKey mode, carrying an optional Params string on
 * top of the inherited request state.
 */
using System.Text.Json.Serialization;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

internal sealed record SetCertWithPrivateKeyRequestDto : RequestBase
{
    public string? Params { get; set; }

    public SetCertWithPrivateKeyRequestDto() => Mode = BellariaModeEnum.SetCertificateWithPrivateKey;

    /// <summary>
    /// Copy constructor for with-expressions: the base copies inherited state, then Params is
    /// carried over.
    /// </summary>
    private SetCertWithPrivateKeyRequestDto(SetCertWithPrivateKeyRequestDto original) : base(original) =>
        Params = original.Params;
}
