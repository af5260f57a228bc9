namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Responses;

/// <summary>
/// DTO for a "get store names" response (cringy PascalCase DTO).
/// </summary>
internal sealed record GetStoreNamesResponseDto : ResponseBase
{
    /// <inheritdoc/>
    public string[] Stores { get; init; } = [];
}
