using System;
using System.Diagnostics;

namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  [DebuggerDisplay("{CertId}|{SubjectInfo.LastName} {SubjectInfo.FirstName}|{ValidFrom} - {ValidTo}|{IsValid}")]
  public class CertSummary
  {
    /// <summary>
    /// Уникальность
    /// </summary>
    public string CertId { get; init; } = string.Empty;
    /// <summary>
    /// Серийный номер
    /// </summary>
    public string Serial { get; init; } = string.Empty;
    /// <summary>
    /// Издатель сертификата
    /// </summary>
    public string Issuer { get; init; } = string.Empty;
    /// <summary>
    /// Начало действия
    /// </summary>
    public DateTime ValidFrom { get; init; }
    /// <summary>
    /// Окончание действия
    /// </summary>
    public DateTime ValidTo { get; init; }
    /// <summary>
    /// Корректен ли сертификат
    /// </summary>
    public bool IsValid { get; init; }

    /// <summary>
    /// Виды атрибутов из сертификата 
    /// </summary>
    public required CertSubjectInfo SubjectInfo { get; init; }

    /// <summary>
    /// Атрибуты из сертификата атрибуции
    /// </summary>
    public AttrCertSummary? AttrCertSummary { get; set; }
  }
}
