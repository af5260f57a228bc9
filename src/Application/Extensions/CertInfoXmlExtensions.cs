using System.Globalization;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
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
        private const string Gost256HashOid = "1.2.643.7.1.1.2.2";
        private const string Gost512HashOid = "1.2.643.7.1.1.2.3";
        private const string Gost256KeyOid = "1.2.643.7.1.1.1.1";
        private const string Gost512KeyOid = "1.2.643.7.1.1.1.2";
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
            ["1.2.643.7.1.1.3.2"] = (Gost256HashOid, Gost256KeyOid),
            ["1.2.643.7.1.1.3.3"] = (Gost512HashOid, Gost512KeyOid),
        };

        /// <summary>
        /// Формирует сертификат подписанта для XML подписи: алгоритм ключа берется из
        /// <see cref="CertInfo.PublicKeyInfo"/> (иначе из "тела" сертификата или алгоритма подписи),
        /// алгоритм хэширования - первый из <see cref="CertInfo.HashAlgorithms"/> (для ключей ГОСТ Р 34.10-2012 -
        /// соответствующий длине ключа), иначе по алгоритму подписи сертификата
        /// </summary>
        /// <param name="certInfo">Информация о сертификате</param>
        public static CertificateX500 ToCertificateX500(this CertInfo certInfo)
        {
            ArgumentNullException.ThrowIfNull(certInfo);

            SignAlgorithms.TryGetValue(certInfo.SignAlgorithm?.Value ?? string.Empty, out var bySign);

            var keyAlg = certInfo.PublicKeyInfo?.AlgorithmOid?.Value;
            if (string.IsNullOrEmpty(keyAlg))
            {
                keyAlg = ReadKeyAlgorithm(certInfo.RawData) ?? bySign.Key ?? string.Empty;
            }

            var hashes = (certInfo.HashAlgorithms ?? [])
                .Select(o => o?.Value).OfType<string>().Where(v => v.Length > 0).ToArray();
            var gostHash = keyAlg switch
            {
                Gost256KeyOid => Gost256HashOid,
                Gost512KeyOid => Gost512HashOid,
                _ => null
            };

            string hashAlg;
            if (gostHash is not null && (hashes.Length == 0 || hashes.Contains(gostHash)))
            {
                hashAlg = gostHash;
            }
            else if (hashes.Length > 0)
            {
                hashAlg = hashes[0];
            }
            else
            {
                hashAlg = bySign.Hash ?? Sha256Oid;
            }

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

        /// <summary>
        /// OID алгоритма открытого ключа из "тела" сертификата (null, если не удалось)
        /// </summary>
        private static string? ReadKeyAlgorithm(byte[]? rawData)
        {
            if (rawData is null || rawData.Length == 0)
            {
                return null;
            }

            try
            {
                using var certificate = X509CertificateLoader.LoadCertificate(rawData);
                return certificate.PublicKey.Oid.Value;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }
}
