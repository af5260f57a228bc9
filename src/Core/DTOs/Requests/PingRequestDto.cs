/*
 * Describes a connection test request that carries only the RequestBase fields, with the mode
 * fixed to TestConnection. Its printing, hashing, equality and copying all defer to RequestBase.
 */
using System;
using System.Text;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

/// <summary>
/// Specifies a request for pinging BELLARIA.
/// </summary>
internal sealed record PingRequestDto : RequestBase
{
    public PingRequestDto() => Mode = BellariaModeEnum.TestConnection;

    /// <summary>
    /// Indicates the type the record is compared by for equality.
    /// </summary>
    protected override Type EqualityContract => typeof(PingRequestDto);


    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(PingRequestDto));
        builder.Append(" { ");
        // The output names PingRequestDto and lists the base fields, e.g. "PingRequestDto { Mode =
        // TestConnection, ClientId = , ... }".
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

    public bool Equals(PingRequestDto? other)
    {
        // A different request type with identical base fields is not equal, because base.Equals
        // compares EqualityContract.
        return (object)this == other || (base.Equals(other));
    }

    private PingRequestDto(PingRequestDto original) : base(original)
    {
    }
}
