namespace Briraria.Bellaria.Crypto.Client.Application.Interfaces
{
    /// <summary>
    /// Транспорт до сервиса КАРМА (HTTP или именованный канал)
    /// </summary>
    internal interface IBellariaTransportService
    {
        /// <summary>
        /// Отправляет запрос и возвращает поток с ответом сервиса
        /// </summary>
        /// <param name="content">Тело запроса</param>
        /// <param name="method">Метод запроса: "GET" или "POST"</param>
        /// <param name="token">Токен отмены</param>
        /// <returns>Поток с телом ответа</returns>
        Task<Stream> SendAsync(Stream content, string method, CancellationToken token);
    }
}
