/*
 * Request for a stream co-signature that inherits every signing field of SignStreamRequestDto,
 * adds SignerIndex and fixes Mode to StreamCoSign.
 */
using System.Text.Json.Serialization;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

internal sealed record CoSignStreamRequestDto: SignStreamRequestDto
{
    public uint SignerIndex { get; set; }

    public CoSignStreamRequestDto() => Mode = BellariaModeEnum.StreamCoSign;

    private CoSignStreamRequestDto(CoSignStreamRequestDto original) : base(original)
        => SignerIndex = original.SignerIndex;
}
