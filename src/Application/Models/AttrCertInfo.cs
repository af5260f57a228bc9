using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System;

namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  /// <summary>
  /// Описывает детальную информацию по выбранному сертификату
  ///  </summary>
  [DebuggerDisplay("{CertId}|{Serial}|{Issuer}|{ValidFrom} - {ValidTo}")]
  public class AttrCertInfo : IEquatable<AttrCertInfo>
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
    /// (ASN.1) Версия стандарта, которой соответствует сертификат
    /// </summary>
    public int Version { get; set; } = 2;

    /// <summary>
    /// "тело" сертификата
    /// </summary>
    public byte[] RawData { get; set; } = null!;

    /// <summary>
    /// Алгоритм подписи
    /// </summary>
    public Oid SignAlgorithm { get; set; } = null!;

    /// <summary>
    /// Хэш-алгоритм
    /// </summary>
    public Oid HashAlgorithm { get; set; } = null!;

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
    /// Номер сертификата
    /// </summary>
    public int ValidityNumber { get; set; }

    /// <summary>
    /// Издатель сертификата
    /// т.е. { } CN = main ca, O = &lt;Организация&gt;, C = RU
    /// </summary>
    public string Issuer { get; set; } = string.Empty;

    /// <summary>
    /// Словарь издателя сертификата с тегами
    /// т.е. ["CN"] = "main ca"
    /// </summary>
    public Dictionary<string, string> IssuerTags { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Издатель сертификата в виде OID
    /// т.е. { } 1.2.643.100.1 = &lt;ОГРН&gt;, 1.2.643.3.131.1.1 = &lt;ИНН&gt;
    /// </summary>
    public string OIDIssuer { get; set; } = string.Empty;

    /// <summary>
    /// Издатель сертификата
    /// т.е. { } CN = main ca, O = &lt;Организация&gt;, C = RU
    /// </summary>
    public string X500NameIssuer { get; set; } = string.Empty;

    /// <summary>
    /// По сертификату атрибуции
    /// </summary>
    public string HolderSerial { get; set; } = string.Empty;

    /// <summary>
    /// По сертификату атрибуции
    /// </summary>
    public string HolderIssuer { get; set; } = string.Empty;

    /// <summary>
    /// По сертификату атрибуции
    /// </summary>
    public string HolderOIDIssuer { get; set; } = string.Empty;

    /// <summary>
    /// По сертификату атрибуции
    /// </summary>
    public string HolderX500NameIssuer { get; set; } = string.Empty;

    /// <summary>
    /// По сертификату атрибуции
    /// </summary>
    public Dictionary<string, string> HolderIssuerTags { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Уникальный идентификатор издателя сертификата
    /// </summary>
    public string IssuerUniqueId { get; set; } = string.Empty;

    /// <summary>
    /// Ошибка при получении информации
    /// </summary>
    public string Error { get; set; } = string.Empty;

    /// <summary>
    /// Массив атрибутов
    /// </summary>
    public AttrCertAttribute[] Attributes { get; set; } = Array.Empty<AttrCertAttribute>();

    /// <summary>
    /// Словарь атрибутов с тегами
    /// т.е. [2.5.29.37 ] = {"OID": "2.5.29.37"}
    /// </summary>
    public Dictionary<string, string> AttributesTags { get; set; } = new Dictionary<string, string>();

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
        return ((ValidityStatus & X509ChainStatusFlags.NotTimeValid) == X509ChainStatusFlags.NotTimeValid || ValidFromUTC > DateTime.UtcNow || ValidToUTC < DateTime.UtcNow);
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
    public bool Equals(AttrCertInfo? other)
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
      return obj is AttrCertInfo other && Equals(other);
    }

    /// <summary>
    /// Отношение к другому объекту на равенство
    /// </summary>
    /// <param name="left">Объект слева от оператора сравнения</param>
    /// <param name="right">Объект справа от оператора сравнения</param>
    public static bool operator ==(AttrCertInfo? left, AttrCertInfo? right)
    {
      return ReferenceEquals(left, right) || (!(left is null) && left.Equals(right));
    }

    /// <summary>
    /// Отношение к другому объекту на неравенство
    /// </summary>
    /// <param name="left">Объект слева от оператора сравнения</param>
    /// <param name="right">Объект справа от оператора сравнения</param>
    public static bool operator !=(AttrCertInfo left, AttrCertInfo right)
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
