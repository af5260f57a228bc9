/*
 * Builds an RSA test PKI in memory, with fresh 2048-bit keys on every construction. It creates two
 * self-signed CAs and two end-entity certificates issued by `Ca`, plus PFX export, a CRL that
 * revokes `Recipient`, and a DER attribute certificate for `User`. The attribute certificate body
 * is encoded first, then signed with `Ca`'s key and wrapped with its algorithm and signature.
 */
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Briraria.Bellaria.Crypto.Client.Tests;

/// <summary>
/// Тестовые сертификаты, PFX, CRL и атрибутный сертификат, создаваемые во время выполнения тестов.
/// </summary>
public sealed class TestPki
{
    /// <summary>
    /// `Pfx` protects every export with this password.
    /// </summary>
    public const string Password = "secret";
    public const string Sha256Oid = "2.16.840.1.101.3.4.2.1";

    public X509Certificate2 Ca { get; }
    public X509Certificate2 OtherCa { get; }
    public X509Certificate2 User { get; }
    public X509Certificate2 Recipient { get; }

    public TestPki()
    {
        Ca = CreateCa("CN=Test CA");
        OtherCa = CreateCa("CN=Other CA");
        User = Issue(Ca, "CN=Test User, O=Test Org");
        Recipient = Issue(Ca, "CN=Test Recipient");
    }

    public static byte[] Pfx(X509Certificate2 cert) => cert.Export(X509ContentType.Pfx, Password);

    private static X509Certificate2 CreateCa(string subject)
    {
        var request = new CertificateRequest(subject, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Marks the certificate as a CA with no path-length limit and makes the extension
        // critical.
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
        // Validity starts one day back, so the certificate is already valid when tests use it.
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    }

    private static X509Certificate2 Issue(X509Certificate2 ca, string subject)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
        // The authority key identifier carries the CA's key identifier only, not its issuer name
        // and serial.
        request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
        // Serials are 8 random bytes. `Create` gives a certificate without a private key, so
        // `CopyWithPrivateKey` attaches the generated key.
        using var cert = request.Create(ca, DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddMonths(6),
            RandomNumberGenerator.GetBytes(8));
        return cert.CopyWithPrivateKey(key);
    }

    /// <summary>
    /// CRL, подписанный ключом удостоверяющего центра, с отозванным сертификатом получателя.
    /// </summary>
    public byte[] Crl(X509Certificate2 issuer)
    {
        var builder = new CertificateRevocationListBuilder();
        builder.AddEntry(Recipient, DateTimeOffset.UtcNow);
        // `issuer` must hold an RSA private key; the CRL number is 1 and the next update is seven
        // days ahead.
        return builder.Build(issuer, 1, DateTimeOffset.UtcNow.AddDays(7), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }

    /// <summary>
    /// Атрибутный сертификат (RFC 5755) держателя <see cref="User"/>, подписанный ключом <see cref="Ca"/>:
    /// должность (2.5.4.12) и СНИЛС (1.2.643.100.3).
    /// </summary>
    public byte[] AttributeCertificate(string title, string snils, long serial)
    {
        var sha256WithRsa = "1.2.840.113549.1.1.11";
        var info = new AsnWriter(AsnEncodingRules.DER);
        using (info.PushSequence())
        {
            // Version 1 encodes v2, the only attribute certificate version in RFC 5755.
            info.WriteInteger(1);
            using (info.PushSequence()) // Holder
            using (info.PushSequence(new Asn1Tag(TagClass.ContextSpecific, 0))) // baseCertificateID
            {
                WriteDirectoryName(info, User.IssuerName);
                // `GetSerialNumber` returns little-endian bytes, so they are reversed. The
                // unsigned write prepends zero when needed: bytes 01 82 become 82 01, encoded as
                // 00 82 01.
                info.WriteIntegerUnsigned(User.GetSerialNumber().Reverse().ToArray());
            }

            using (info.PushSequence(new Asn1Tag(TagClass.ContextSpecific, 0))) // v2Form
            {
                WriteDirectoryName(info, Ca.SubjectName);
            }

            // This algorithm must match the outer one written after the body.
            WriteAlgorithm(info, sha256WithRsa);
            info.WriteInteger(serial);
            using (info.PushSequence())
            {
                // `true` omits fractional seconds.
                info.WriteGeneralizedTime(DateTimeOffset.UtcNow.AddDays(-1), true);
                info.WriteGeneralizedTime(DateTimeOffset.UtcNow.AddYears(1), true);
            }

            using (info.PushSequence())
            {
                WriteAttribute(info, "2.5.4.12", title);
                WriteAttribute(info, "1.2.643.100.3", snils);
            }
        }

        // These exact bytes are signed and embedded unchanged, so any re-encoding would break the
        // signature.
        var tbs = info.Encode();
        var writer = new AsnWriter(AsnEncodingRules.DER);
        using (writer.PushSequence())
        {
            writer.WriteEncodedValue(tbs);
            WriteAlgorithm(writer, sha256WithRsa);
            // The PKCS#1 v1.5 SHA-256 signature goes into a BIT STRING with no unused bits.
            writer.WriteBitString(Ca.GetRSAPrivateKey()!.SignData(tbs, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        return writer.Encode();
    }

    private static void WriteDirectoryName(AsnWriter writer, X500DistinguishedName name)
    {
        // Writes GeneralNames holding one explicit [4] directoryName that wraps the raw X.500
        // name.
        using (writer.PushSequence())
        using (writer.PushSequence(new Asn1Tag(TagClass.ContextSpecific, 4, true)))
        {
            writer.WriteEncodedValue(name.RawData);
        }
    }

    private static void WriteAlgorithm(AsnWriter writer, string oid)
    {
        using (writer.PushSequence())
        {
            writer.WriteObjectIdentifier(oid);
            // NULL parameters follow the RSA algorithm identifier convention.
            writer.WriteNull();
        }
    }

    private static void WriteAttribute(AsnWriter writer, string oid, string value)
    {
        using (writer.PushSequence())
        {
            writer.WriteObjectIdentifier(oid);
            // Each attribute gets a SET holding a single UTF8String value.
            using (writer.PushSetOf())
            {
                writer.WriteCharacterString(UniversalTagNumber.UTF8String, value);
            }
        }
    }
}
