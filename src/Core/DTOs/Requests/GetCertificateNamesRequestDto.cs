/*
 * Describes a request to enumerate certificates, with the mode fixed to EnumCertificates by the
 * constructor and one store address on top of the RequestBase fields. Printing, hashing, equality
 * and copying each defer to RequestBase first and then handle StoreAddress.
 */
using System;
using System.Text;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

/// <summary>
/// Specifies a request for retrieving the certificate names.
/// </summary>
internal sealed record GetCertificateNamesRequestDto : RequestBase
{
    /// <summary>
    /// Starts as a new default StoreAddressDto, so a freshly built request already holds an address
    /// before any caller sets one.
    /// </summary>
    private StoreAddressDto _StoreAddress = new();

    public GetCertificateNamesRequestDto() => Mode = BellariaModeEnum.EnumCertificates;

    /// <summary>
    /// Indicates the type the record is compared by for equality.
    /// </summary>
    protected override Type EqualityContract => typeof(GetCertificateNamesRequestDto);

    public StoreAddressDto StoreAddress
    {
        get => _StoreAddress;
        set => _StoreAddress = value;
    }

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(GetCertificateNamesRequestDto));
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

        builder.Append("StoreAddress = ");
        // Appends the address through its own ToString.
        builder.Append(StoreAddress);

        return true;
    }

    public override int GetHashCode()
    {
        return (base.GetHashCode() * -1521134295) + System.Collections.Generic.EqualityComparer<StoreAddressDto>.Default.GetHashCode(_StoreAddress);
    }

    public bool Equals(GetCertificateNamesRequestDto? other)
    {
        // StoreAddress is compared with its type's default equality, so the result depends on how
        // StoreAddressDto defines Equals.
        return (object)this == other || (base.Equals(other) && System.Collections.Generic.EqualityComparer<StoreAddressDto>.Default.Equals(_StoreAddress, other._StoreAddress));
    }

    private GetCertificateNamesRequestDto(GetCertificateNamesRequestDto original) : base(original)
    {
        // The copy receives the same StoreAddress value by plain assignment; no new address is
        // built.
        _StoreAddress = original._StoreAddress;
    }
}
