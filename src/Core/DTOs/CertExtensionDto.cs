namespace Briraria.Bellaria.Crypto.Client.Core.DTOs;

/// <summary>
/// DTO расширения сертификата, полученного от сервиса КАРМА.
/// </summary>
internal record CertExtensionDto
{
    #region Свойства

    /// <summary>
    /// OID расширения.
    /// </summary>
    public string OidValue { get; init; } = string.Empty;

    /// <summary>
    /// Понятное имя OID расширения.
    /// </summary>
    public string OidFriendlyName { get; init; } = string.Empty;

    /// <summary>
    /// Признак критичности расширения.
    /// </summary>
    public bool Critical { get; init; }

    /// <summary>
    /// Данные расширения в кодировке Base64.
    /// </summary>
    public string? RawData { get; init; }

    /// <summary>
    /// Форматированное (текстовое) представление расширения.
    /// </summary>
    public string FormattedData { get; init; } = string.Empty;

    #endregion
}
