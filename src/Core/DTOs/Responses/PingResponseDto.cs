namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Responses;

/// <summary>
/// DTO for a ping response (cringy PascalCase DTO).
/// </summary>
internal sealed record PingResponseDto : ResponseBase
{
    /// <inheritdoc/>
    public bool Success => this.ErrorCode == 0;

    /// <inheritdoc/>
    public VersionInfoDto VersionInfo { get; init; }
}
