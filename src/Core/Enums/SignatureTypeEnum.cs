namespace Briraria.Bellaria.Crypto.Client.Core.Enums;

/// <summary>
/// Тип подписи.
/// </summary>
internal enum SignatureTypeEnum {

    /// <summary>
    /// Единый формат ЭП.
    /// </summary>
    Unified = 0,

    /// <summary>
    /// SES.Содержит исходный файл и подпись в формате CMS (Cryptographic Message Syntax).
    /// </summary>
    SES = 1,

    /// <summary>
    /// Присоединенная подпись (содержит исходный файл и подпись).
    /// </summary>
    Attached = 2,

    /// <summary>
    /// Формат ЭП для данных в формате XML.
    /// </summary>
    Xml = 3
}
