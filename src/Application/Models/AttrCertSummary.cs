using System;
using System.Diagnostics;

namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  [DebuggerDisplay("{Serial}|{AttributesTagsInfo.FamilyName} {AttributesTagsInfo.FirstName}|{ValidFrom} - {ValidTo}")]
  public class AttrCertSummary
  {
    /// <summary>
    /// Начало действия
    /// </summary>
    public DateTime ValidFrom { get; set; }
    /// <summary>
    /// Окончание действия
    /// </summary>
    public DateTime ValidTo { get; set; }

    /// <summary>
    /// Атрибуты из сертификата атрибуции
    /// </summary>
    public CertSubjectInfo ?AttributesTagsInfo { get; set; }
    /// <summary>
    /// Серийный номер
    /// </summary>
    public string Serial { get; set; } = string.Empty;
  }
}
