namespace Briraria.Bellaria.Crypto.Xml.Application.Models;

/// <summary>
/// Данные сертификата подписанта для элемента ds:X509Data
/// </summary>
public class XmlSignatureCertData
{
    /// <summary>
    /// Отличительное имя (DN) субъекта сертификата
    /// </summary>
    public string SubjectName { get; set; } = string.Empty;

    /// <summary>
    /// Отличительное имя (DN) издателя сертификата
    /// </summary>
    public string IssuerName { get; set; } = string.Empty;

    /// <summary>
    /// Серийный номер сертификата (десятичное целое число)
    /// </summary>
    public string SerialNumber { get; set; } = string.Empty;
}
