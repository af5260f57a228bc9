namespace Briraria.Bellaria.Crypto.Client.Infrastructure.Models
{
    /// <summary>
    /// Точка подключения к сервису КАРМА
    /// </summary>
    internal class ConnectionPointInfo
    {
        /// <summary>
        /// Протокол: http, https или pipe
        /// </summary>
        public string Protocol { get; set; } = string.Empty;

        /// <summary>
        /// Адрес сервиса
        /// </summary>
        public string Url { get; set; } = string.Empty;

        /// <summary>
        /// Токен доступа (если требуется)
        /// </summary>
        public string? AccessToken { get; set; }
    }
}
