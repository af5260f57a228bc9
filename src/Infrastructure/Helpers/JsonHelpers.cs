using System.Text.Json;

namespace Briraria.Bellaria.Crypto.Client.Infrastructure.Helpers
{
    /// <summary>
    /// Сериализация сообщений сервиса КАРМА в JSON (имена свойств в PascalCase)
    /// </summary>
    internal static class JsonHelpers
    {
        private static readonly JsonSerializerOptions Options = new();

        /// <summary>
        /// Сериализует объект по его фактическому типу
        /// </summary>
        public static byte[] SerializeToBytes(object value)
        {
            return JsonSerializer.SerializeToUtf8Bytes(value, value.GetType(), Options);
        }

        /// <summary>
        /// Десериализует объект из массива байт JSON
        /// </summary>
        public static T DeserializeFromBytes<T>(byte[] data)
        {
            return JsonSerializer.Deserialize<T>(data, Options)!;
        }

        /// <summary>
        /// Десериализует объект из потока JSON
        /// </summary>
        public static async Task<T> DeserializeFromStreamAsync<T>(Stream stream, CancellationToken token = default)
        {
            return (await JsonSerializer.DeserializeAsync<T>(stream, Options, token).ConfigureAwait(false))!;
        }
    }
}
