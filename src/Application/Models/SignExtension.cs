using System.Security.Cryptography;
using System.Diagnostics;

namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  /// <summary>
  /// Расширение подписи
  /// </summary>
  [DebuggerDisplay("{Oid.FriendlyName}|{InterpretedString}")]
  public class SignExtension
  {
    /// <summary>
    /// OID расширения
    /// </summary>
    public Oid Oid { get; set; } = null!;

    /// <summary>
    /// байтовое представление (ASN.1)
    /// </summary>
    public byte[]? RawData { get; set; } = null;

    /// <summary>
    /// Имя расширения
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Строковое представление (ASN.1)
    /// </summary>
    public string InterpretedString { get; set; } = string.Empty;
  }
}
