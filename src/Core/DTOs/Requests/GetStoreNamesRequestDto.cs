/*
 * Describes a request to enumerate stores, shaped like the certificate-names request but with the
 * mode fixed to EnumStores. Its one extra field, StoreAddress, is printed, hashed, compared and
 * copied after the RequestBase fields.
 */
using System;
using System.Text;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

/// <summary>
/// Specifies a request for getting the store names.
/// </summary>
internal sealed record GetStoreNamesRequestDto : RequestBase
{
    /// <summary>
    /// Initialised to a default address, so a new request already holds a StoreAddress.
    /// </summary>
    private StoreAddressDto _StoreAddress = new();

    public GetStoreNamesRequestDto() => Mode = BellariaModeEnum.EnumStores;

    /// <summary>
    /// Indicates the type the record is compared by for equality.
    /// </summary>
    protected override Type EqualityContract => typeof(GetStoreNamesRequestDto);

    public StoreAddressDto StoreAddress
    {
        get => _StoreAddress;
        set => _StoreAddress = value;
    }

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(GetStoreNamesRequestDto));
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
        builder.Append(StoreAddress);

        return true;
    }

    public override int GetHashCode()
    {
        // With a single extra field the fold is one step: the base hash times -1521134295, plus
        // the address hash.
        return (base.GetHashCode() * -1521134295) + System.Collections.Generic.EqualityComparer<StoreAddressDto>.Default.GetHashCode(_StoreAddress);
    }

    public bool Equals(GetStoreNamesRequestDto? other)
    {
        // Two store-name requests are equal only if their RequestBase parts match and their
        // addresses compare equal. A certificate-names request with the same address is never
        // equal to one of these, because EqualityContract differs.
        return (object)this == other || (base.Equals(other) && System.Collections.Generic.EqualityComparer<StoreAddressDto>.Default.Equals(_StoreAddress, other._StoreAddress));
    }

    private GetStoreNamesRequestDto(GetStoreNamesRequestDto original) : base(original)
    {
        _StoreAddress = original._StoreAddress;
    }
}
