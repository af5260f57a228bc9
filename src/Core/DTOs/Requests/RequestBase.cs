/*
 * Holds the fields shared by each request shown here: the operation mode, a client ID, the current
 * stores, extra initialisation parameters and three optional stream and copy settings. Derived
 * requests set Mode in their constructors and extend printing, hashing, equality and copying by
 * calling these members first. EqualityContract carries each derived type into Equals and
 * GetHashCode, so two requests can be equal only if they have the same concrete type. ClientId,
 * CurrentStores and ExtInitParams can be given only at creation, while Mode and the stream fields
 * stay settable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Briraria.Bellaria.Crypto.Client.Application.Interfaces;
using Briraria.Bellaria.Crypto.Client.Application.Models;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

/// <summary>
/// Specifies a basic request for operations in BELLARIA.
/// </summary>
internal abstract record RequestBase : IRequestBase
{
    /// <summary>
    /// Stays at the enum's default value until a derived constructor assigns it.
    /// </summary>
    private BellariaModeEnum _Mode;
    private readonly string _ClientId;
    private readonly StoreLocationInfo[] _CurrentStores;
    private readonly string _ExtInitParams;
    /// <summary>
    /// The three nullable fields stay null unless set, and each prints as empty text, because a
    /// nullable with no value gives an empty string from ToString.
    /// </summary>
    private bool? _StreamFinalChunk;
    private ulong? _StreamId;
    private int? _FileDataSize;

    /// <summary>
    /// Starts the init-only values as empty strings and an empty array, so none of them is null on
    /// a request built without initialisers.
    /// </summary>
    protected RequestBase()
    {
        _ClientId = string.Empty;
        _CurrentStores = [];
        _ExtInitParams = string.Empty;
    }

    /// <summary>
    /// Indicates the type the record is compared by for equality.
    /// </summary>
    protected virtual Type EqualityContract => typeof(RequestBase);

    /// <summary>
    /// Indicates a mode of operation.
    /// </summary>
    public BellariaModeEnum Mode
    {
        get => _Mode;
        set => _Mode = value;
    }

    /// <summary>
    /// Sets an informational string created as GUID on the program side useful for tracing and diagnostics.
    /// </summary>
    public string ClientId
    {
        get => _ClientId;
        // An init accessor can be assigned only in an object initializer or a with expression, so
        // the client ID cannot change after creation.
        init => _ClientId = value;
    }

    /// <summary>
    /// Specifies stores in the current thread.
    /// </summary>
    public StoreLocationInfo[] CurrentStores
    {
        get => _CurrentStores;
        init => _CurrentStores = value;
    }

    /// <summary>
    /// Sets additional properties specific to each form of message.
    /// </summary>
    public string ExtInitParams
    {
        get => _ExtInitParams;
        init => _ExtInitParams = value;
    }

    /// <summary>
    /// Whether the final chunk. Used for streams.
    /// </summary>
    public bool? StreamFinalChunk
    {
        get => _StreamFinalChunk;
        set => _StreamFinalChunk = value;
    }

    /// <summary>
    /// Sets the uniq stream ID.
    /// </summary>
    public ulong? StreamId
    {
        get => _StreamId;
        set => _StreamId = value;
    }

    /// <summary>
    /// Sets the file data size. Used for copy actions.
    /// </summary>
    public int? FileDataSize
    {
        get => _FileDataSize;
        set => _FileDataSize = value;
    }

    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(nameof(RequestBase));
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');


        return builder.ToString();
    }

    protected virtual bool PrintMembers(StringBuilder builder)
    {
        // Throws when the stack runs low, which guards against unbounded recursion when members
        // print nested objects.
        RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append("Mode = ");
        builder.Append(Mode.ToString());
        builder.Append(", ClientId = ");
        builder.Append(ClientId);
        builder.Append(", CurrentStores = ");
        builder.Append(CurrentStores);
        builder.Append(", ExtInitParams = ");
        builder.Append(ExtInitParams);
        builder.Append(", StreamFinalChunk = ");
        builder.Append(StreamFinalChunk.ToString());
        builder.Append(", StreamId = ");
        builder.Append(StreamId.ToString());
        builder.Append(", FileDataSize = ");
        builder.Append(FileDataSize.ToString());
        return true;
    }

    public override int GetHashCode()
    {
        // Folds the contract type and then each field in declaration order as h * -1521134295 +
        // fieldHash, so reordering or adding a field changes every hash.
        return (((((((((((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295) + EqualityComparer<BellariaModeEnum>.Default.GetHashCode(_Mode)) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(_ClientId)) * -1521134295) + EqualityComparer<StoreLocationInfo[]>.Default.GetHashCode(_CurrentStores)) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(_ExtInitParams)) * -1521134295) + EqualityComparer<bool?>.Default.GetHashCode(_StreamFinalChunk)) * -1521134295) + EqualityComparer<ulong?>.Default.GetHashCode(_StreamId)) * -1521134295) + EqualityComparer<int?>.Default.GetHashCode(_FileDataSize);
    }

    public virtual bool Equals(RequestBase? other)
    {
        // CurrentStores is compared with the array's default equality, which is reference
        // equality, so two requests with equal but separate arrays are not equal.
        return (object)this == other || (other is not null && EqualityContract == other.EqualityContract && EqualityComparer<BellariaModeEnum>.Default.Equals(_Mode, other._Mode) && EqualityComparer<string>.Default.Equals(_ClientId, other._ClientId) && EqualityComparer<StoreLocationInfo[]>.Default.Equals(_CurrentStores, other._CurrentStores) && EqualityComparer<string>.Default.Equals(_ExtInitParams, other._ExtInitParams) && EqualityComparer<bool?>.Default.Equals(_StreamFinalChunk, other._StreamFinalChunk) && EqualityComparer<ulong?>.Default.Equals(_StreamId, other._StreamId) && EqualityComparer<int?>.Default.Equals(_FileDataSize, other._FileDataSize));
    }

    protected RequestBase(RequestBase original)
    {
        _Mode = original._Mode;
        _ClientId = original._ClientId;
        // The copy shares the same CurrentStores array as the original, so a change to an element
        // through one is seen through the other.
        _CurrentStores = original._CurrentStores;
        _ExtInitParams = original._ExtInitParams;
        _StreamFinalChunk = original._StreamFinalChunk;
        _StreamId = original._StreamId;
        _FileDataSize = original._FileDataSize;
    }
}
