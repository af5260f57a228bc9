using System.Text.Json.Serialization;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Responses;

/// <summary>
/// DTO for a base response (cringy PascalCase DTO).
/// </summary>
internal abstract record ResponseBase
{
    /// <summary>
    /// Determines if the response is successful.
    /// </summary>
    [JsonIgnore]
    public bool Success => this.ErrorCode == 0;

    /// <inheritdoc/>
    public long ErrorCode { get; init; } = -1;

    /// <inheritdoc/>
    public string ErrorMessage { get; init; } = string.Empty;

    /// <inheritdoc/>
    public string? NeedCertId { get; init; }
}
