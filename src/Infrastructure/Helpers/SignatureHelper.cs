using System.Security.Cryptography;
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Threading;
using Briraria.Bellaria.Crypto.Client.Core.Enums;
using Briraria.Bellaria.Crypto.Common.Helpers;

namespace Briraria.Bellaria.Crypto.Client.Infrastructure.Helpers
{
    /// <summary>
    /// Вспомогательный класс для определения типа подписи.
    /// </summary>
    internal static class SignatureHelper
    {
        /// <summary>
        /// Определяет тип подписи по содержимому данных.
        /// </summary>
        public static SignatureTypeEnum GetTypeSignature(byte[] sign, CancellationToken token)
        {
            if (sign == null || sign.Length == 0)
            {
                return SignatureTypeEnum.Attached;
            }

            var decodedSign = EncodingHelper.TryDecodeBase64OrReturnOriginal(sign);

            const int offsetBytesLength = 4;

            if (decodedSign != null && decodedSign.Length >= offsetBytesLength)
            {
                // Проверяем начало данных подписи на "<SES"
                string startStr = Encoding.UTF8.GetString(decodedSign, 0, offsetBytesLength);
                if (startStr.StartsWith("<SES", StringComparison.OrdinalIgnoreCase))
                {
                    return SignatureTypeEnum.SES;
                }

                // Проверка: XML-документ
                if (IsWellFormedXml(decodedSign))
                {
                    return SignatureTypeEnum.Xml;
                }

                // Универсальная подпись
                return SignatureTypeEnum.Unified;
            }

            return SignatureTypeEnum.Attached;
        }

        /// <summary>
        /// Проверяет, является ли документ корректным XML.
        /// </summary>
        /// <param name="xmlBytes">Бинарные данные документа в формате XML.</param>
        /// <returns>
        /// <c>true</c>, если document корректный XML; иначе <c>false</c>.
        /// </returns>
        private static bool IsWellFormedXml(byte[] xmlBytes)
        {
            try
            {
                using MemoryStream ms = new MemoryStream(xmlBytes);
                var xmlDoc = new XmlDocument { PreserveWhitespace = true };
                xmlDoc.Load(ms);
                return true;
            }
            catch (XmlException)
            {
                // Неверная структура XML
                return false;
            }
        }
    }
}
