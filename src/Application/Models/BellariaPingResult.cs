namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  /// <summary>
  /// Представляет результат проверки связи с сервисом
  /// </summary>
  public class BellariaPingResult
  {
    /// <summary>
    /// Признак успешного выполнения вызова
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Информация об ошибке
    /// </summary>
    public string ErrorMessage { get; init; } = string.Empty;
  }
}
