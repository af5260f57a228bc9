namespace Briraria.Bellaria.Crypto.Xml.Application.Models;

/// <summary>
/// Подготовленная к подписанию XML подпись
/// </summary>
public class PreparedXmlSignature
{
    /// <summary>
    /// Шаблон элемента ds:Signature (XML в UTF-8, закодированный в base64) с пустым SignatureValue
    /// </summary>
    public string SignatureTemplateBase64 { get; set; } = string.Empty;

    /// <summary>
    /// Хэш канонизированного элемента SignedInfo, который подписывается ключом сертификата
    /// </summary>
    public byte[] Hash { get; set; } = [];
}
