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
        private const string RsaKeyOid = "1.2.840.113549.1.1.1";
        private const string EcKeyOid = "1.2.840.10045.2.1";

        /// <summary>
        /// Алгоритм подписи сертификата -> (алгоритм хэширования, алгоритм ключа)
        /// </summary>
        private static readonly Dictionary<string, (string Hash, string Key)> SignAlgorithms = new()
        {
            ["1.2.840.113549.1.1.11"] = (Sha256Oid, RsaKeyOid),
            ["1.2.840.113549.1.1.12"] = ("2.16.840.1.101.3.4.2.2", RsaKeyOid),
            ["1.2.840.113549.1.1.13"] = ("2.16.840.1.101.3.4.2.3", RsaKeyOid),
            ["1.2.840.10045.4.3.2"] = (Sha256Oid, EcKeyOid),
            ["1.2.840.10045.4.3.3"] = ("2.16.840.1.101.3.4.2.2", EcKeyOid),
            ["1.2.840.10045.4.3.4"] = ("2.16.840.1.101.3.4.2.3", EcKeyOid),
            ["1.2.643.7.1.1.3.2"] = ("1.2.643.7.1.1.2.2", "1.2.643.7.1.1.1.1"),
            ["1.2.643.7.1.1.3.3"] = ("1.2.643.7.1.1.2.3", "1.2.643.7.1.1.1.2"),
        };

        /// <summary>
        /// Формирует сертификат подписанта для XML подписи: алгоритм ключа берется из
        /// <see cref="CertInfo.PublicKeyInfo"/> (иначе из алгоритма подписи; пустой - из "тела" сертификата при подготовке подписи),
        /// алгоритм хэширования - первый из <see cref="CertInfo.HashAlgorithms"/>, иначе по алгоритму подписи сертификата
        /// </summary>
        /// <param name="certInfo">Информация о сертификате</param>
        public static CertificateX500 ToCertificateX500(this CertInfo certInfo)
        {
            ArgumentNullException.ThrowIfNull(certInfo);

            SignAlgorithms.TryGetValue(certInfo.SignAlgorithm?.Value ?? string.Empty, out var bySign);

            var keyAlg = certInfo.PublicKeyInfo?.AlgorithmOid?.Value ?? bySign.Key ?? string.Empty;

            var hashAlg = certInfo.HashAlgorithms?.FirstOrDefault(o => !string.IsNullOrEmpty(o?.Value))?.Value
                          ?? bySign.Hash ?? Sha256Oid;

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
