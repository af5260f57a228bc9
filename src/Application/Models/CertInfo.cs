using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  /// <summary>
  /// Описывает детальную информацию по выбранному сертификату
  /// </summary>
  [DebuggerDisplay("{CertId}|{Subject}|{Type}|{ValidFrom} - {ValidTo}")]
  public class CertInfo : IEquatable<CertInfo>
  {
    /// <summary>
    /// Уникальный идентификатор сертификата
    /// </summary>
    public string CertId { get; set; } = string.Empty;

    /// <summary>
    /// Серийный номер
    /// </summary>
    public string Serial { get; set; } = string.Empty;

    /// <summary>
    /// Тип сертификата (GOST, RSA)
    /// </summary>
    public string Type { get; set; } = string.Empty;

    /// <summary>
    /// "тело" сертификата
    /// </summary>
    public byte[] RawData { get; set; } = Array.Empty<byte>();

    /// <summary>
    /// Признак наличия закрытого ключа
    /// </summary>
    public bool HasPrivateKey { get; set; }

    /// <summary>
    /// (ASN.1) Версия стандарта,
    /// которой соответствует сертификат
    /// </summary>
    public int Version { get; set; }

    /// <summary>
    /// Назначение ключа
    /// </summary>
    public long KeyUsage { get; set; }

    /// <summary>
    /// представление битов назначения ключа в виде строки
    /// </summary>
    public string KeyUsageStr { get; set; } = string.Empty;

    /// <summary>
    /// Отпечаток сертификата
    /// </summary>
    public string Thumbprint { get; set; } = string.Empty;

    /// <summary>
    /// Набор флагов назначения ключа
    /// </summary>
    public string[] KeyUsageArray { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Алгоритмы хэширования для 
    /// подсчета контрольной суммы
    /// </summary>
    public Oid[] HashAlgorithms { get; set; } = Array.Empty<Oid>();

    /// <summary>
    /// Информация об открытом ключе
    /// </summary>
    public PublicKeyInfo PublicKeyInfo { get; set; } = null!;

    /// <summary>
    /// Алгоритм подписи
    /// </summary>
    public Oid SignAlgorithm { get; set; } = null!;

    /// <summary>
    /// Дата выдачи сертификата
    /// </summary>
    public DateTime ValidFrom
    {
      get
      {
        return ValidFromUTC.ToLocalTime();
      }
    }

    /// <summary>
    /// Дата выдачи сертификата (UTC)
    /// </summary>
    public DateTime ValidFromUTC { get; set; }

    /// <summary>
    /// Дата и время окончания действия
    /// </summary>
    public string Validity { get; set; } = string.Empty;

    /// <summary>
    /// Дата истечения срока действия сертификата
    /// </summary>
    public DateTime ValidTo
    {
      get
      {
        return ValidToUTC.ToLocalTime();
      }
    }

    /// <summary>
    /// Дата истечения срока действия сертификата (UTC)
    /// </summary>
    public DateTime ValidToUTC { get; set; }

    /// <summary>
    /// Флаг действия сертификата
    /// </summary>
    public X509ChainStatusFlags ValidityStatus { get; set; }

    /// <summary>
    /// Издатель сертификата
    /// т.е. { } CN = main ca, O = &lt;Организация&gt;, C = RU
    /// </summary>
    public string Issuer { get; set; } = string.Empty;

    /// <summary>
    /// Субъект сертификата
    /// </summary>
    public string Subject { get; set; } = string.Empty;

    /// <summary>
    /// Словарь издателя сертификата с тегами
    /// т.е. ["CN"] = "main ca"
    /// </summary>
    public Dictionary<string, string> IssuerTags { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Субъект сертификата
    /// т.е. { } 1.2.643.100.1 = &lt;ОГРН&gt;, 1.2.643.3.131.1.1 = &lt;ИНН&gt;
    /// </summary>
    public Dictionary<string, string> OIDDescription { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Издатель сертификата
    /// т.е. { } 1.2.643.100.1 = &lt;ОГРН&gt;, 1.2.643.3.131.1.1 = &lt;ИНН&gt;
    /// </summary>
    public Dictionary<string, string> OIDIssuer { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Издатель сертификата
    /// т.е. { } CN = main ca, O = &lt;Организация&gt;, C = RU
    /// </summary>
    public string X500NameIssuer { get; set; } = string.Empty;

    /// <summary>
    /// Субъект сертификата
    /// т.е. { } CN = &lt;ФИО&gt;, G = &lt;Имя Отчество&gt;, SN = &lt;Фамилия&gt;, C = RU
    /// </summary>
    public string X500Subject { get; set; } = string.Empty;

    /// <summary>
    /// Уникальный идентификатор издателя сертификата
    /// </summary>
    public string IssuerUniqueId { get; set; } = string.Empty;

    /// <summary>
    /// Уникальный идентификатор субъекта сертификата
    /// </summary>
    public string SubjectUniqueId { get; set; } = string.Empty;

    /// <summary>
    /// Словарь субъекта сертификата с тегами
    /// т.е. ["CN"] = "&lt;ФИО&gt;"
    /// </summary>
    public Dictionary<string, string> SubjectTags { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Массив расширений сертификата
    /// </summary>
    public CertExtension[] Extensions { get; set; } = Array.Empty<CertExtension>();

    /// <summary>
    /// Признак просроченного сертификата
    /// </summary>
    public bool Expired
    {
      get
      {
        return ((ValidityStatus & X509ChainStatusFlags.NotTimeValid) == X509ChainStatusFlags.NotTimeValid ||
                ValidFromUTC > DateTime.UtcNow || ValidToUTC < DateTime.UtcNow);
      }
    }

    /// <summary>
    /// Родительский сертификат издателя
    /// </summary>
    public CertInfo? IssuerCert { get; set; }

    /// <summary>
    /// Отношение к другому объекту на равенство
    /// </summary>
    /// <param name="other">Объект с которым проверяется отношение</param>
    public bool Equals(CertInfo? other)
    {
      if (other is null)
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      return string.Equals(CertId, other.CertId);
    }

    /// <summary>
    /// Отношение к другому объекту на равенство
    /// </summary>
    /// <param name="obj">Объект с которым проверяется отношение</param>
    public override bool Equals(object? obj)
    {
      return obj is CertInfo other && Equals(other);
    }

    /// <summary>
    /// Отношение к другому объекту на равенство
    /// </summary>
    /// <param name="left">Объект слева от оператора сравнения</param>
    /// <param name="right">Объект справа от оператора сравнения</param>
    public static bool operator ==(CertInfo? left, CertInfo? right)
    {
      return ReferenceEquals(left, right) || (!(left is null) && left.Equals(right));
    }

    /// <summary>
    /// Отношение к другому объекту на неравенство
    /// </summary>
    /// <param name="left">Объект слева от оператора сравнения</param>
    /// <param name="right">Объект справа от оператора сравнения</param>
    public static bool operator !=(CertInfo left, CertInfo right)
    {
      return !(left == right);
    }

    /// <summary>
    /// Получение хеш-кода
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        // ReSharper disable once NonReadonlyMemberInGetHashCode
        return (7 + CertId.GetHashCode()) * 13;
      }
    }

    /// <summary>
    /// Приведение объекта к строке
    /// </summary>
    public override string ToString()
    {
      return CertId;
    }
  }
}
