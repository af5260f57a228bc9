using System.Security.Cryptography;
using System.Diagnostics;

namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  [DebuggerDisplay("{Key}")]
  public class PublicKeyInfo
  {
    /// <summary>
    /// Объектный идентификатор алгоритма, ассоциированного с ключом
    /// </summary>
    public required Oid AlgorithmOid { get; set; }

    /// <summary>
    /// Открытый ключ
    /// </summary>
    public required string Key { get; set; }

    /// <summary>
    /// Параметры ключа
    /// </summary>
    public required string Parameters { get; set; }
  }
}
