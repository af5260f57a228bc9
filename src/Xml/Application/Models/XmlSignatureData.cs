namespace Briraria.Bellaria.Crypto.Xml.Application.Models;

/// <summary>
/// Данные XML подписи для проверки значения подписи сервисом
/// </summary>
public class XmlSignatureData
{
    /// <summary>
    /// "Тело" сертификата подписанта из ds:X509Certificate (пустой массив, если сертификата нет)
    /// </summary>
    public byte[] CertRawData { get; set; } = [];

    /// <summary>
    /// Канонизированный элемент SignedInfo - подписанные данные
    /// </summary>
    public byte[] C14Data { get; set; } = [];

    /// <summary>
    /// Значение подписи (ds:SignatureValue)
    /// </summary>
    public byte[] SignatureValue { get; set; } = [];

    /// <summary>
    /// OID алгоритма хэширования (по ds:SignatureMethod)
    /// </summary>
    public string HashAlgorithm { get; set; } = string.Empty;
}
