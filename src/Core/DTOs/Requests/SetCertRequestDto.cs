/*
 * Request record that selects the SetCertificateV2 mode and declares no fields of its own.
 */
using System.Text.Json.Serialization;
using Briraria.Bellaria.Crypto.Client.Core.Enums;
using Briraria.Bellaria.Crypto.Common;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

internal sealed record SetCertRequestDto : RequestBase
{
    public SetCertRequestDto() => Mode = BellariaModeEnum.SetCertificateV2;

    /// <summary>
    /// Copy constructor for with-expressions; only inherited state is copied, because this record
    /// declares nothing else.
    /// </summary>
    private SetCertRequestDto(SetCertRequestDto original) : base(original) {}
}
