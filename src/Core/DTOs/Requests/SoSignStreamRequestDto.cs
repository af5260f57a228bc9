using System.Text.Json.Serialization;
using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;

internal sealed record SoSignStreamRequestDto: SignStreamRequestDto
{
    public uint SignerIndex { get; set; }

    public SoSignStreamRequestDto() => Mode = BellariaModeEnum.StreamCoSign;

    private SoSignStreamRequestDto(SoSignStreamRequestDto original) : base(original)
        => SignerIndex = original.SignerIndex;
}
