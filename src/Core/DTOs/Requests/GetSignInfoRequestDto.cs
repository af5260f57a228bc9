/*
 * Describes a request for signature details, with the mode fixed to StreamSignInfo and two extra
 * fields: whether the signature is attached, and the signature data as Base64 text. As in the
 * other requests, printing, hashing, equality and copying run the RequestBase part first and then
 * these two fields in the same order.
 */
using System;
using System.Text;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

/// <summary>
/// Specifies a request for getting the signing information.
/// </summary>
internal sealed record GetSignInfoRequestDto : RequestBase
{
    private bool _IsAttached;
    /// <summary>
    /// Unlike the CERT_ID fields of other requests, this field has no initial value, so it stays
    /// null until SendSignData is set.
    /// </summary>
    private string _SendSignData;

    public GetSignInfoRequestDto() => Mode = BellariaModeEnum.StreamSignInfo;

    /// <summary>
    /// Indicates the type the record is compared by for equality.
    /// </summary>
    protected override Type EqualityContract => typeof(GetSignInfoRequestDto);

    public bool IsAttached
    {
        get => _IsAttached;
        set => _IsAttached = value;
    }

    /// <summary>
    /// Indicates a signature data as Base64.
    /// </summary>
    public string SendSignData
    {
        get => _SendSignData;
        set => _SendSignData = value;
    }

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(GetSignInfoRequestDto));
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

        builder.Append("IsAttached = ");
        builder.Append(IsAttached.ToString());
        builder.Append(", SendSignData = ");
        // Appending a null string adds nothing, so an unset SendSignData leaves "SendSignData = "
        // followed by nothing.
        builder.Append(SendSignData);

        return true;
    }

    public override int GetHashCode()
    {
        // EqualityComparer<string>.Default gives 0 for a null string, so an unset SendSignData
        // still hashes without throwing.
        return (((base.GetHashCode() * -1521134295) + System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(_IsAttached)) * -1521134295) + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(_SendSignData);
    }

    public bool Equals(GetSignInfoRequestDto? other)
    {
        return (object)this == other || (base.Equals(other) && System.Collections.Generic.EqualityComparer<bool>.Default.Equals(_IsAttached, other._IsAttached) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(_SendSignData, other._SendSignData));
    }

    private GetSignInfoRequestDto(GetSignInfoRequestDto original) : base(original)
    {
        _IsAttached = original._IsAttached;
        _SendSignData = original._SendSignData;
    }
}
