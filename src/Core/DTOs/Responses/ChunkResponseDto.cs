namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Responses;

/// <summary>
/// DTO for a stream-chunk response (cringy PascalCase DTO).
/// </summary>
internal sealed record ChunkResponseDto : ResponseBase
{
    /// <inheritdoc/>
    public ulong? StreamId { get; init; }
}
