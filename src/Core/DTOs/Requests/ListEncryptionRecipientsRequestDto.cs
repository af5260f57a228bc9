/*
 * Describes a request to list encryption recipients. It adds no fields and only fixes the mode to
 * GetRecipientList in its constructor. Printing, hashing, equality and copying pass straight to
 * RequestBase, while EqualityContract keeps it from equalling other request types.
 */
using System;
using System.Text;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

/// <summary>
/// Specifies a request for listing the encryption recipients.
/// </summary>
internal sealed record ListEncryptionRecipientsRequestDto : RequestBase
{
    public ListEncryptionRecipientsRequestDto() => Mode = BellariaModeEnum.GetRecipientList;

    /// <summary>
    /// Indicates the type the record is compared by for equality.
    /// </summary>
    protected override Type EqualityContract => typeof(ListEncryptionRecipientsRequestDto);

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(ListEncryptionRecipientsRequestDto));
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');


        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        // Returns whatever the base returns, which is true, so ToString adds a space before the
        // closing brace.
        return base.PrintMembers(builder);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public bool Equals(ListEncryptionRecipientsRequestDto? other)
    {
        // The result rests only on reference identity or on full base equality, which includes the
        // type check.
        return (object)this == other || (base.Equals(other));
    }

    private ListEncryptionRecipientsRequestDto(ListEncryptionRecipientsRequestDto original) : base(original)
    {
    }
}
