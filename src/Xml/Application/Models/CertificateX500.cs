namespace Briraria.Bellaria.Crypto.Xml.Application.Models;

/// <summary>
/// Сертификат подписанта для формирования XML подписи
/// </summary>
public class CertificateX500
{
    /// <summary>
    /// Идентификатор сертификата в сервисе
    /// </summary>
    public string CertId { get; set; } = string.Empty;

    /// <summary>
    /// "Тело" сертификата (DER)
    /// </summary>
    public byte[] RawData { get; set; } = [];

    /// <summary>
    /// OID алгоритма хэширования (например, 1.2.643.7.1.1.2.2 или 2.16.840.1.101.3.4.2.1)
    /// </summary>
    public string HashAlgorithm { get; set; } = string.Empty;

    /// <summary>
    /// OID алгоритма открытого ключа (например, 1.2.643.7.1.1.1.1, 1.2.840.113549.1.1.1, 1.2.840.10045.2.1);
    /// если не задан, определяется по <see cref="RawData"/>
    /// </summary>
    public string KeyAlgorithm { get; set; } = string.Empty;
}
