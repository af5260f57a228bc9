// Заглушка (stand-in) криптосервиса для тестов и примера: хэши, подписи ключами сертификатов, AES, разбор входных форматов.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace BellariaService;

/// <summary>
/// Приведение входных данных к DER: DER, base64, PEM и обёртка модуля ses (<c>&lt;SES&gt;base64&lt;/SES&gt;</c>).
/// </summary>
internal static class Codec
{
    public static byte[] Der(byte[] input)
    {
        var bytes = input;
        for (int round = 0; round < 3 && bytes.Length > 0 && bytes[0] != 0x30; round++)
        {
            string text = Encoding.UTF8.GetString(bytes).Trim().TrimStart('\uFEFF');
            if (text.StartsWith("<SES>", StringComparison.OrdinalIgnoreCase))
            {
                int end = text.IndexOf("</SES>", StringComparison.OrdinalIgnoreCase);
                text = text[5..(end < 0 ? text.Length : end)];
            }
            else if (text.StartsWith("-----BEGIN", StringComparison.Ordinal))
            {
                int start = text.IndexOf('\n');
                int end = text.IndexOf("-----END", StringComparison.Ordinal);
                text = start < 0 || end < start ? string.Empty : text[(start + 1)..end];
            }

            string clean = new(text.Where(ch => !char.IsWhiteSpace(ch)).ToArray());
            var buffer = new byte[clean.Length];
            if (clean.Length == 0 || !Convert.TryFromBase64String(clean, buffer, out int length))
                break;
            bytes = buffer[..length];
        }
        return bytes;
    }

    /// <summary>Один или несколько сертификатов (DER, base64 или PEM).</summary>
    public static List<X509Certificate2> LoadCertificates(byte[] data)
    {
        try
        {
            string text = data.Length > 0 && data[0] != 0x30 ? Encoding.UTF8.GetString(data) : string.Empty;
            if (text.Contains("-----BEGIN CERTIFICATE", StringComparison.Ordinal))
            {
                var pem = new X509Certificate2Collection();
                pem.ImportFromPem(text);
                return [.. pem];
            }
            return [X509CertificateLoader.LoadCertificate(Der(data))];
        }
        catch (CryptographicException e)
        {
            throw new ServiceException(ServiceException.General, $"not a certificate: {e.Message}");
        }
    }
}

/// <summary>
/// Операции ключами сертификатов (RSA PKCS#1 v1.5, ECDSA в формате r||s), хэши SHA-2 и AES-256-CBC.
/// </summary>
internal static class KeyOps
{
    public const long BadSignature = 0x80090006;
    public const long SignerNotFound = 0x8009100E;
    public const long NotVerified = 16199;

    private static readonly Dictionary<string, HashAlgorithmName> HashByOid = new()
    {
        ["2.16.840.1.101.3.4.2.1"] = HashAlgorithmName.SHA256,
        ["2.16.840.1.101.3.4.2.2"] = HashAlgorithmName.SHA384,
        ["2.16.840.1.101.3.4.2.3"] = HashAlgorithmName.SHA512,
        ["1.2.840.113549.1.1.11"] = HashAlgorithmName.SHA256,
        ["1.2.840.113549.1.1.12"] = HashAlgorithmName.SHA384,
        ["1.2.840.113549.1.1.13"] = HashAlgorithmName.SHA512,
        ["1.2.840.10045.4.3.2"] = HashAlgorithmName.SHA256,
        ["1.2.840.10045.4.3.3"] = HashAlgorithmName.SHA384,
        ["1.2.840.10045.4.3.4"] = HashAlgorithmName.SHA512,
    };

    /// <summary>Алгоритм хэширования по OID (хэша или подписи), имени (SHA256, sha-384) или URI XMLDSig; пусто — null.</summary>
    public static HashAlgorithmName? ParseHash(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;
        if (HashByOid.TryGetValue(value.Trim(), out var byOid))
            return byOid;
        string name = value.ToLowerInvariant().Replace("-", "").Replace("_", "");
        if (name.Contains("sha512")) return HashAlgorithmName.SHA512;
        if (name.Contains("sha384")) return HashAlgorithmName.SHA384;
        if (name.Contains("sha256")) return HashAlgorithmName.SHA256;
        throw new ServiceException(ServiceException.General, $"unsupported hash algorithm '{value}'");
    }

    public static HashAlgorithmName? HashOfSignatureOid(string? oid) =>
        oid != null && HashByOid.TryGetValue(oid, out var hash) ? hash : null;

    /// <summary>Хэш подписи самого сертификата, иначе SHA-256.</summary>
    public static HashAlgorithmName DefaultHash(X509Certificate2 cert) =>
        HashOfSignatureOid(cert.SignatureAlgorithm.Value) ?? HashAlgorithmName.SHA256;

    public static HashAlgorithmName HashOrDefault(string? value, X509Certificate2 cert) => ParseHash(value) ?? DefaultHash(cert);

    public static string HashOid(HashAlgorithmName hash) =>
        hash == HashAlgorithmName.SHA512 ? "2.16.840.1.101.3.4.2.3"
        : hash == HashAlgorithmName.SHA384 ? "2.16.840.1.101.3.4.2.2"
        : "2.16.840.1.101.3.4.2.1";

    public static byte[] Hash(HashAlgorithmName hash, byte[] data) => CryptographicOperations.HashData(hash, data);

    public static byte[] SignData(X509Certificate2 cert, byte[] data, HashAlgorithmName hash)
    {
        if (cert.GetRSAPrivateKey() is { } rsa)
            return rsa.SignData(data, hash, RSASignaturePadding.Pkcs1);
        if (cert.GetECDsaPrivateKey() is { } ec)
            return ec.SignData(data, hash, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        throw ServiceException.Need(cert.Thumbprint, "no usable private key");
    }

    /// <summary>Подпись готового хэша; алгоритм — по длине хэша (32/48/64 байта).</summary>
    public static byte[] SignHash(X509Certificate2 cert, byte[] hashValue)
    {
        var hash = hashValue.Length switch
        {
            32 => HashAlgorithmName.SHA256,
            48 => HashAlgorithmName.SHA384,
            64 => HashAlgorithmName.SHA512,
            _ => throw new ServiceException(ServiceException.General, $"hash of {hashValue.Length} bytes is not SHA-256/384/512")
        };
        if (cert.GetRSAPrivateKey() is { } rsa)
            return rsa.SignHash(hashValue, hash, RSASignaturePadding.Pkcs1);
        if (cert.GetECDsaPrivateKey() is { } ec)
            return ec.SignHash(hashValue, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        throw ServiceException.Need(cert.Thumbprint, "no usable private key");
    }

    /// <summary>Проверка подписи открытым ключом сертификата; ECDSA принимается и как r||s, и как DER.</summary>
    public static bool VerifyData(X509Certificate2 cert, ReadOnlySpan<byte> data, byte[] signature, HashAlgorithmName hash)
    {
        if (cert.GetRSAPublicKey() is { } rsa)
            return rsa.VerifyData(data, signature, hash, RSASignaturePadding.Pkcs1);
        if (cert.GetECDsaPublicKey() is { } ec)
            return ec.VerifyData(data, signature, hash, DSASignatureFormat.IeeeP1363FixedFieldConcatenation)
                || ec.VerifyData(data, signature, hash, DSASignatureFormat.Rfc3279DerSequence);
        throw new ServiceException(ServiceException.General, $"unsupported public key {cert.PublicKey.Oid.Value}");
    }

    /// <summary>AES-256-CBC/PKCS7; результат шифрования — IV (16 байт) и шифртекст.</summary>
    public static byte[] Symmetric(bool encrypt, byte[] key, byte[] data)
    {
        if (key.Length != 32)
            throw new ServiceException(ServiceException.General, "the symmetric key must be 32 bytes (AES-256)");
        using var aes = Aes.Create();
        aes.Key = key;
        if (encrypt)
        {
            byte[] iv = RandomNumberGenerator.GetBytes(16);
            return [.. iv, .. aes.EncryptCbc(data, iv, PaddingMode.PKCS7)];
        }
        if (data.Length < 32 || data.Length % 16 != 0)
            throw new ServiceException(ServiceException.General, "cipher text must be IV(16) + whole AES blocks");
        try
        {
            return aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16), PaddingMode.PKCS7);
        }
        catch (CryptographicException e)
        {
            throw new ServiceException(ServiceException.General, $"decryption failed (wrong key or damaged data): {e.Message}");
        }
    }
}
