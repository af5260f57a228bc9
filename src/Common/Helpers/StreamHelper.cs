namespace Briraria.Bellaria.Crypto.Common.Helpers
{
    /// <summary>
    /// Вспомогательные методы для работы с потоками
    /// </summary>
    internal static class StreamHelper
    {
        /// <summary>
        /// Читает поток до конца в массив байт
        /// </summary>
        /// <param name="stream">Поток для чтения</param>
        /// <param name="token">Токен отмены</param>
        /// <returns>Прочитанные данные</returns>
        public static async Task<byte[]> ReadAllBytesAsync(Stream stream, CancellationToken token)
        {
            ArgumentNullException.ThrowIfNull(stream);

            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms, token).ConfigureAwait(false);

            return ms.ToArray();
        }
    }
}
