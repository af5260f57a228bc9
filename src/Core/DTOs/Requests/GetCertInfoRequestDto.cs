using System;
using System.Text;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

/// <summary>
/// Specifies a request for getting a certificate information.
/// </summary>
internal sealed record GetCertInfoRequestDto : RequestBase
{
    private string _SenderCertId = string.Empty;
    private bool _NeedExtraction;

    public GetCertInfoRequestDto() => Mode = BellariaModeEnum.GetCertificateInfoV2;

    /// <summary>
    /// Indicates the type the record is compared by for equality.
    /// </summary>
    protected override Type EqualityContract => typeof(GetCertInfoRequestDto);

    /// <summary>
    /// Indicates a certificate CERT_ID in the certificate store.
    /// </summary>
    public string SenderCertId
    {
        get => _SenderCertId;
        set => _SenderCertId = value;
    }

    /// <summary>
    /// Indicates a certificate extraction from the certificate store instead of getting by the CERT_ID.
    /// </summary>
    public bool NeedExtraction
    {
        get => _NeedExtraction;
        set => _NeedExtraction = value;
    }

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(GetCertInfoRequestDto));
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');


        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
            builder.Append(", ");

        builder.Append("SenderCertId = ");
        builder.Append(SenderCertId);
        builder.Append(", NeedExtraction = ");
        builder.Append(NeedExtraction.ToString());

        return true;
    }

    public override int GetHashCode()
    {
        return (((base.GetHashCode() * -1521134295) + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(_SenderCertId)) * -1521134295) + System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(_NeedExtraction);
    }

    public bool Equals(GetCertInfoRequestDto? other)
    {
        return (object)this == other || (base.Equals(other) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(_SenderCertId, other._SenderCertId) && System.Collections.Generic.EqualityComparer<bool>.Default.Equals(_NeedExtraction, other._NeedExtraction));
    }

    private GetCertInfoRequestDto(GetCertInfoRequestDto original) : base(original)
    {
        _SenderCertId = original._SenderCertId;
        _NeedExtraction = original._NeedExtraction;
    }
}
