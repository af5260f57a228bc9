/*
 * Shared base for the four symmetric block and stream encrypt and decrypt requests, which differ
 * only in the mode they pass up. The key bytes go out under the JSON name params, and
 * System.Text.Json writes a byte array as a base64 string. Each sealed subclass fixes its mode in
 * its parameterless constructor and routes with-expression copies back through this base.
 */
using System.Text.Json.Serialization;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

internal abstract record SymmetricCipherRequestBase: RequestBase
{
    [JsonPropertyName("params")]
    public byte[] Key { get; set; } = [];

    /// <summary>
    /// Protected so that only the derived request records choose the mode.
    /// </summary>
    protected SymmetricCipherRequestBase(BellariaModeEnum mode) => Mode = mode;

    /// <summary>
    /// Copies the array reference, not its contents, so a with-copy and its source share the same
    /// key bytes and a change to one shows in both.
    /// </summary>
    protected SymmetricCipherRequestBase(SymmetricCipherRequestBase original) : base(original) => Key = original.Key;
}

internal sealed record DecryptSymmetricBlockRequestDto: SymmetricCipherRequestBase
{
    public DecryptSymmetricBlockRequestDto() : base(BellariaModeEnum.DecryptSymmetricBlock) {}

    private DecryptSymmetricBlockRequestDto(DecryptSymmetricBlockRequestDto original) : base(original) {}
}

internal sealed record EncryptSymmetricBlockRequestDto: SymmetricCipherRequestBase
{
    public EncryptSymmetricBlockRequestDto() : base(BellariaModeEnum.EncryptSymmetricBlock) {}

    private EncryptSymmetricBlockRequestDto(EncryptSymmetricBlockRequestDto original) : base(original) {}
}

internal sealed record DecryptSymmetricStreamRequestDto: SymmetricCipherRequestBase
{
    public DecryptSymmetricStreamRequestDto() : base(BellariaModeEnum.DecryptSymmetricStream) { }

    private DecryptSymmetricStreamRequestDto(DecryptSymmetricStreamRequestDto original) : base(original) {}
}

internal sealed record EncryptSymmetricStreamRequestDto: SymmetricCipherRequestBase
{
    public EncryptSymmetricStreamRequestDto() : base(BellariaModeEnum.EncryptSymmetricStream) { }

    private EncryptSymmetricStreamRequestDto(EncryptSymmetricStreamRequestDto original) : base(original) {}
}
