using System;
using System.Text;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

/// <summary>
/// Specifies a request for parsing the distingushed name (DN) certificate format.
/// </summary>
internal sealed record ParseCertDefaultDnFormatDto : RequestBase
{
    public ParseCertDefaultDnFormatDto() => Mode = BellariaModeEnum.ParseCertDefaultDnFormat;

    /// <summary>
    /// Indicates the type the record is compared by for equality.
    /// </summary>
    protected override Type EqualityContract => typeof(ParseCertDefaultDnFormatDto);

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(ParseCertDefaultDnFormatDto));
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');


        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        return base.PrintMembers(builder);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public bool Equals(ParseCertDefaultDnFormatDto? other)
    {
        return (object)this == other || (base.Equals(other));
    }

    private ParseCertDefaultDnFormatDto(ParseCertDefaultDnFormatDto original) : base(original)
    {
    }
}
