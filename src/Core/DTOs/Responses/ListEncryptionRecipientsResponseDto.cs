namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Responses;

/// <summary>
/// DTO for a list of encryption recipients response (cringy PascalCase DTO).
/// </summary>
internal sealed record ListEncryptionRecipientsResponseDto : ResponseBase
{
    /// <inheritdoc/>
    public string[] Certificates { get; init; } = [];
}
