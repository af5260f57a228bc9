namespace Briraria.Bellaria.Crypto.Common.Helpers
{
    /// <summary>
    /// Проверки входных параметров криптографических операций
    /// </summary>
    internal static class CryptoGuardsHelper
    {
        private const int Secret256Length = 32;

        /// <summary>
        /// Требует секретный ключ длиной 256 бит (32 байта)
        /// </summary>
        /// <exception cref="ArgumentException">Ключ не задан или имеет другую длину</exception>
        public static void RequireSecret256(byte[]? secret, string paramName)
        {
            if (secret is null || secret.Length != Secret256Length)
            {
                throw new ArgumentException($"Секретный ключ должен быть длиной {Secret256Length} байта.", paramName);
            }
        }

        /// <summary>
        /// Требует непустой массив данных
        /// </summary>
        /// <exception cref="ArgumentException">Данные не заданы или пусты</exception>
        public static void RequireBytes(byte[]? data, string paramName)
        {
            if (data is null || data.Length == 0)
            {
                throw new ArgumentException("Данные не заданы или пусты.", paramName);
            }
        }

        /// <summary>
        /// Требует поток; поток с возможностью позиционирования не должен быть пустым
        /// </summary>
        /// <exception cref="ArgumentNullException">Поток не задан</exception>
        /// <exception cref="ArgumentException">Поток пуст</exception>
        public static void RequireNotEmptyIfSeekableStream(Stream? stream, string paramName)
        {
            ArgumentNullException.ThrowIfNull(stream, paramName);

            if (stream.CanSeek && stream.Length - stream.Position <= 0)
            {
                throw new ArgumentException("Поток данных пуст.", paramName);
            }
        }
    }
}
