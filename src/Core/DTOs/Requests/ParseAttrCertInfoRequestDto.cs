/*
 * Describes a request to parse an attribute certificate. It has no fields of its own and only sets
 * the mode to ParseAttributeCertificate. Printing, hashing, equality and copying are all handed to
 * RequestBase, with EqualityContract making the type part of equality.
 */
using System;
using System.Text;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

/// <summary>
/// Specifies a request for parsing an attribute certificate.
/// </summary>
internal sealed record ParseAttrCertInfoRequestDto : RequestBase
{
    public ParseAttrCertInfoRequestDto() => Mode = BellariaModeEnum.ParseAttributeCertificate;

    /// <summary>
    /// Indicates the type the record is compared by for equality.
    /// </summary>
    protected override Type EqualityContract => typeof(ParseAttrCertInfoRequestDto);

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(ParseAttrCertInfoRequestDto));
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
        // Equal to the base hash, which already folds in this type through EqualityContract.
        return base.GetHashCode();
    }

    public bool Equals(ParseAttrCertInfoRequestDto? other)
    {
        return (object)this == other || (base.Equals(other));
    }

    /// <summary>
    /// There is nothing of its own to copy; the base copy constructor takes every field.
    /// </summary>
    private ParseAttrCertInfoRequestDto(ParseAttrCertInfoRequestDto original) : base(original)
    {
    }
}
