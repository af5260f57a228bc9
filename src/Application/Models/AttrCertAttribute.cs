using System.Diagnostics;

namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  /// <summary>
  /// атрибут сертификата атрибуции
  /// </summary>
  [DebuggerDisplay("{OidValue}|{OidFriendlyName}|{FormattedData}")]
  public class AttrCertAttribute
  {
    /// <summary>
    /// OID значение в виде строки
    /// </summary>
    public string OidValue { get; set; } = string.Empty;

    /// <summary>
    /// информация об OID значении в виде строки
    /// </summary>
    public string OidFriendlyName { get; set; } = string.Empty;

    /// <summary>
    /// Значение атрибута
    /// </summary>
    public byte[]? RawData { get; set; } = null;

    /// <summary>
    /// Отформатированная строка
    /// </summary>
    public string FormattedData  { get; set; } = string.Empty;
  }
}
