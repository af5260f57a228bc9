/*
 * Describes an encryption request whose constructor fixes the mode to StreamEncryptMultiple and
 * which adds a sender and a recipient CERT_ID to the RequestBase fields. Printing, hashing,
 * equality and copying each run the RequestBase part first and then the two IDs in the same order,
 * so a new field has to be added to all four and to the copy constructor.
 */
using System;
using System.Text;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

/// <summary>
/// Specifies a request for encrypting data.
/// </summary>
internal sealed record EncryptRequestDto : RequestBase
{
    private string _SenderCertId = string.Empty;
    private string _RecipientCertId = string.Empty;

    /// <summary>
    /// Mode is set here but keeps a public setter, so a caller can still change it after
    /// construction.
    /// </summary>
    public EncryptRequestDto() => Mode = BellariaModeEnum.StreamEncryptMultiple;

    /// <summary>
    /// Indicates the type the record is compared by for equality.
    /// </summary>
    protected override Type EqualityContract => typeof(EncryptRequestDto);

    /// <summary>
    /// Indicates a sender CERT_ID.
    /// </summary>
    public string SenderCertId
    {
        get => _SenderCertId;
        set => _SenderCertId = value;
    }

    /// <summary>
    /// Indicates a recipient CERT_ID.
    /// </summary>
    public string RecipientCertId
    {
        get => _RecipientCertId;
        set => _RecipientCertId = value;
    }

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(EncryptRequestDto));
        builder.Append(" { ");
        // PrintMembers always returns true, which adds the space before the closing brace, e.g.
        // "EncryptRequestDto { Mode = StreamEncryptMultiple, ..., SenderCertId = a,
        // RecipientCertId = b }".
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
        builder.Append(", RecipientCertId = ");
        builder.Append(RecipientCertId);

        return true;
    }

    public override int GetHashCode()
    {
        // Starts from the base hash and folds each ID in turn as h * -1521134295 + fieldHash, so
        // the order of folding matters.
        return (((base.GetHashCode() * -1521134295) + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(_SenderCertId)) * -1521134295) + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(_RecipientCertId);
    }

    public bool Equals(EncryptRequestDto? other)
    {
        // base.Equals returns false for null or a different record type, so the fields of other
        // are read only after it is known to exist.
        return (object)this == other || (base.Equals(other) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(_SenderCertId, other._SenderCertId) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(_RecipientCertId, other._RecipientCertId));
    }

    /// <summary>
    /// Used by with expressions; both IDs are immutable strings, so copying the references is
    /// enough.
    /// </summary>
    private EncryptRequestDto(EncryptRequestDto original) : base(original)
    {
        _SenderCertId = original._SenderCertId;
        _RecipientCertId = original._RecipientCertId;
    }
}
