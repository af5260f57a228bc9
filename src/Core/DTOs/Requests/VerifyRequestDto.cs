using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

/// <summary>
/// DTO for a verify request (signature, raw signature, certificate or CRL signature).
/// </summary>
internal sealed record VerifyRequestDto : RequestBase
{
    public string? SenderCertId { get; set; }
    public string? HashAlg { get; set; }
    public string? SendSignData { get; set; }

    public VerifyRequestDto(BellariaModeEnum mode) => Mode = mode;

    private VerifyRequestDto(VerifyRequestDto original) : base(original)
    {
        SenderCertId = original.SenderCertId;
        HashAlg      = original.HashAlg;
        SendSignData = original.SendSignData;
    }
}
