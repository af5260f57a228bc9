using System.Globalization;
using System.Numerics;
using Briraria.Bellaria.Crypto.Client.Application.Models;
using Briraria.Bellaria.Crypto.Xml.Application.Models;

namespace Briraria.Bellaria.Crypto.Client.Application.Extensions
{
    /// <summary>
    /// Преобразование <see cref="CertInfo"/> в модели библиотеки XML подписи
    /// </summary>
    internal static class CertInfoXmlExtensions
    {
        private const string Sha256Oid = "2.16.840.1.101.3.4.2.1";

        /// <summary>
        /// Формирует сертификат подписанта для XML подписи: алгоритм ключа берется из
        /// <see cref="CertInfo.PublicKeyInfo"/> (пустой - из "тела" сертификата при подготовке подписи),
        /// алгоритм хэширования - первый из <see cref="CertInfo.HashAlgorithms"/>, иначе SHA-256
        /// </summary>
        /// <param name="certInfo">Информация о сертификате</param>
        public static CertificateX500 ToCertificateX500(this CertInfo certInfo)
        {
            ArgumentNullException.ThrowIfNull(certInfo);

            var keyAlg = certInfo.PublicKeyInfo?.AlgorithmOid?.Value ?? string.Empty;

            var hashAlg = certInfo.HashAlgorithms?.FirstOrDefault(o => !string.IsNullOrEmpty(o?.Value))?.Value
                          ?? Sha256Oid;

            return new CertificateX500
            {
                CertId = certInfo.CertId,
                RawData = certInfo.RawData ?? [],
                HashAlgorithm = hashAlg,
                KeyAlgorithm = keyAlg
            };
        }

        /// <summary>
        /// Формирует данные подписанта для ds:X509Data: DN субъекта и издателя,
        /// серийный номер (hex в <see cref="CertInfo.Serial"/>) в десятичном виде
        /// </summary>
        /// <param name="certInfo">Информация о сертификате</param>
        public static XmlSignatureCertData ToXmlSignatureCertData(this CertInfo certInfo)
        {
            ArgumentNullException.ThrowIfNull(certInfo);

            return new XmlSignatureCertData
            {
                SubjectName = string.IsNullOrEmpty(certInfo.X500Subject) ? certInfo.Subject : certInfo.X500Subject,
                IssuerName = string.IsNullOrEmpty(certInfo.X500NameIssuer) ? certInfo.Issuer : certInfo.X500NameIssuer,
                SerialNumber = HexToDecimal(certInfo.Serial)
            };
        }

        /// <summary>
        /// Переводит серийный номер из hex (допускаются пробелы и двоеточия) в десятичное целое
        /// </summary>
        private static string HexToDecimal(string? serial)
        {
            var hex = new string((serial ?? string.Empty).Where(Uri.IsHexDigit).ToArray());
            if (hex.Length == 0)
            {
                return string.Empty;
            }

            return BigInteger.Parse("0" + hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture)
                .ToString(CultureInfo.InvariantCulture);
        }
    }
}
