using System.Security.Cryptography;
using System.Diagnostics;
using System;

namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  /// <summary>
  /// Подпись документа
  /// </summary>
  [DebuggerDisplay("{SignCert.Serial}|{SignCert.Subject}|{((SignAlgorithm.FriendlyName) != null ? SignAlgorithm.FriendlyName : SignAlgorithm.Value)}")]
  public class SignInfo : IEquatable<SignInfo>
  {
    /// <summary>
    /// Идентификатор подписи
    /// </summary>
    public string SignId { get; set; } = string.Empty;

    /// <summary>
    /// Дата и время штампа подтверждения
    /// </summary>
    public DateTime? SignTime
    {
      get
      {
        return SignTimeISO?.ToLocalTime() ?? SignTimeUTC?.ToLocalTime();
      }
    }

    /// <summary>
    /// Дата и время штампа подтверждения (UTC)
    /// </summary>
    [Obsolete("Используйте новый SignTimeISO")]
    public DateTime? SignTimeUTC { get; set; }

    /// <summary>
    /// Дата и время штампа подтверждения (ISO)
    /// </summary>
    public DateTime? SignTimeISO { get; set; }

    /// <summary>
    /// Алгоритм подписи
    /// </summary>
    public Oid SignAlgorithm { get; set; } = null!;

    /// <summary>
    /// Хэш-алгоритм подписи
    /// </summary>
    public Oid HashAlgorithm { get; set; } = null!;

    /// <summary>
    /// Комментарий к подписи
    /// </summary>
    public string Comment { get; set; } = string.Empty;

    /// <summary>
    /// путь на ресурс проверки подлинности ЭП владельца сертификата
    /// </summary>
    public string Uri { get; set; } = string.Empty;

    /// <summary>
    /// Информация о результатах проверки подписи
    /// </summary>
    public VerifyResult VerifyResult { get; set; } = new VerifyResult();

    /// <summary>
    /// Расширения подписи
    /// </summary>
    public SignExtension[] Extensions { get; set; } = Array.Empty<SignExtension>();

    /// <summary>
    /// Признак присоединенной подписи
    /// </summary>
    public bool IsAttached { get; set; }

    /// <summary>
    /// Информация о сертификате атрибуции
    /// </summary>
    public AttrCertInfo? AttrCert { get; set; }

    /// <summary>
    /// Сертификат, выбранный для подписи
    /// </summary>
    public CertInfo SignCert { get; set; } = null!;

    /// <summary>
    /// Данные штампа подтверждения
    /// </summary>
    public TstInfo? TstInfo { get; set; }

    /// <summary>
    /// Массив информации о соподписывавших
    /// </summary>
    public SignInfo[] CoSigners { get; set; } = Array.Empty<SignInfo>();

    /// <summary>
    /// Отношение к другому объекту на равенство
    /// </summary>
    /// <param name="other">Объект с которым проверяется отношение</param>
    public bool Equals(SignInfo? other)
    {
      if (other is null)
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      return string.Equals(SignId, other.SignId);
    }

    /// <summary>
    /// Отношение к другому объекту на равенство
    /// </summary>
    /// <param name="obj">Объект с которым проверяется отношение</param>
    public override bool Equals(object? obj)
    {
      return obj is SignInfo other && Equals(other);
    }

    /// <summary>
    /// Отношение к другому объекту на равенство
    /// </summary>
    /// <param name="left">Объект слева от оператора сравнения</param>
    /// <param name="right">Объект справа от оператора сравнения</param>
    public static bool operator ==(SignInfo? left, SignInfo? right)
    {
      return ReferenceEquals(left, right) || (!(left is null) && left.Equals(right));
    }

    /// <summary>
    /// Отношение к другому объекту на неравенство
    /// </summary>
    /// <param name="left">Объект слева от оператора сравнения</param>
    /// <param name="right">Объект справа от оператора сравнения</param>
    public static bool operator !=(SignInfo left, SignInfo right)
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
        return (7 + SignId.GetHashCode()) * 13;
      }
    }

    /// <summary>
    /// Приведение объекта к строке
    /// </summary>
    public override string ToString()
    {
      return SignId;
    }
  }
}
