using System.Security.Cryptography;
using System.Diagnostics;

namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  /// <summary>
  /// Расширение сертификата
  /// </summary>
  [DebuggerDisplay("{Oid.FriendlyName}|{Critical}")]
  public class CertExtension
  {
    /// <summary>
    /// Признак критичности
    /// </summary>
    public bool Critical { get; set; }

    /// <summary>
    /// OID расширения
    /// </summary>
    public Oid Oid { get; set; } = null!;

    /// <summary>
    /// Значение расширения
    /// </summary>
    public byte[]? RawData { get; set; } = null;

    /// <summary>
    /// Отформатированная строка
    /// </summary>
    public string FormattedData { get; set; } = string.Empty;
  }
}
