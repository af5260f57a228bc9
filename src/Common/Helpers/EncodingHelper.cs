using System.Text;

namespace Briraria.Bellaria.Crypto.Common.Helpers
{
    /// <summary>
    /// Вспомогательные методы для работы с кодировками
    /// </summary>
    internal static class EncodingHelper
    {
        /// <summary>
        /// Декодирует данные, если они являются текстом в Base64, иначе возвращает их без изменений
        /// </summary>
        /// <param name="data">Исходные данные</param>
        /// <returns>Декодированные данные, исходные данные или null</returns>
        public static byte[]? TryDecodeBase64OrReturnOriginal(byte[]? data)
        {
            if (data is null || data.Length == 0)
            {
                return data;
            }

            string text;

            try
            {
                text = new UTF8Encoding(false, true).GetString(data);
            }
            catch (DecoderFallbackException)
            {
                return data;
            }

            var buffer = new byte[data.Length];

            return Convert.TryFromBase64String(text, buffer, out int written) ? buffer[..written] : data;
        }
    }
}
