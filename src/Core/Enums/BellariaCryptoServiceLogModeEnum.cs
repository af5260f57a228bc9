namespace Briraria.Bellaria.Crypto.Client.Core.Enums;

/// <summary>
/// Режим журнализации лог-файла сервиса КАРМА
/// </summary>
public enum BellariaCryptoServiceLogModeEnum
{
    /// <summary>
    /// Журнал отключен
    /// </summary>
    None = 0,

    /// <summary>
    /// Только ошибки
    /// </summary>
    Error = 1,

    /// <summary>
    /// Ошибки и предупреждения
    /// </summary>
    Warning = 2,

    /// <summary>
    /// Информационные сообщения
    /// </summary>
    Info = 3,

    /// <summary>
    /// Отладочные сообщения
    /// </summary>
    Debug = 4,

    /// <summary>
    /// Подробная трассировка
    /// </summary>
    Trace = 5
}
