using System.Diagnostics;
using System;

namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  /// <summary>
  /// Данные штампа подтверждения
  /// </summary>
  [DebuggerDisplay("{Serial}|{Tsa}|{Policy}|{HashAlgorithm}|{TimeStamp}")]
  public class TstInfo
  {
    /// <summary>
    /// Версия (ASN.1)
    /// </summary>
    public string Version { get; set; } = string.Empty;

    /// <summary>
    /// Серийный номер
    /// </summary>
    public string Serial { get; set; } = string.Empty;

    /// <summary>
    /// Отметка времени
    /// </summary>
    public DateTime TimeStampUTC { get; set; }

    /// <summary>
    /// Отметка времени в локальном формате
    /// </summary>
    public DateTime TimeStamp
    {
      get
      {
        return TimeStampUTC.ToLocalTime();
      }
    }

    /// <summary>
    /// Глобальный уникальный идентификатор правил присвоения штампов
    /// </summary>
    public string Policy { get; set; } = string.Empty;

    /// <summary>
    /// Алгоритм хэширования
    /// </summary>
    public string HashAlgorithm { get; set; } = string.Empty;

    /// <summary>
    /// Хэш-значение документа
    /// </summary>
    public string HashValue { get; set; } = string.Empty;

    /// <summary>
    /// Точность
    /// </summary>
    public string Accuracy { get; set; } = string.Empty;

    /// <summary>
    /// Порядок
    /// </summary>
    public string Ordering { get; set; } = string.Empty;

    /// <summary>
    /// Число, используемое при единственность
    /// </summary>
    public string Nonce { get; set; } = string.Empty;

    /// <summary>
    /// Доверенные службы
    /// </summary>
    public string Tsa { get; set; } = string.Empty;
  }
}
