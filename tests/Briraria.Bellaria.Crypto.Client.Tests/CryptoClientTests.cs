/*
 * Runs each ICryptoClient call end to end against a service that ServiceFixture starts, using
 * certificates, PFX files, CRLs and attribute certificates from TestPki. Most tests first install
 * the CA certificate and a PFX through InstallUserAsync, then pass the returned CertId to signing,
 * hashing or encryption calls. Results are checked in two ways: by .NET's own SignedCms and RSA
 * verification, or by sending them back to the service through GetListSignInfoAsync,
 * VerifySignAsync or VerifyRawAsync. Pki is static, so every test in the class reuses one TestPki
 * instance and installs its certificates again whenever it needs them.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Briraria.Bellaria.Crypto.Client.Application.Interfaces;
using Briraria.Bellaria.Crypto.Client.Application.Models;
using Briraria.Bellaria.Crypto.Client.Core.Extensions;
using Briraria.Bellaria.Crypto.Common.Exceptions;
using Briraria.Bellaria.Crypto.Common.Helpers;
using Briraria.Bellaria.Crypto.Xml.Application.Models;

namespace Briraria.Bellaria.Crypto.Client.Tests;

/// <summary>
/// Проверки ICryptoClient так, как его вызывает программа: AddCryptoBellariaServices -> ICryptoClientFactory.Create -> вызов ICryptoClient
/// против заглушки криптосервиса.
/// </summary>
[Collection(ServiceCollectionDefinition.Name)]
public sealed class CryptoClientTests(ServiceFixture service)
{
    /// <summary>
    /// A static field, so it is created once per test run and shared by all tests of the class
    /// instead of being rebuilt for each test.
    /// </summary>
    private static readonly TestPki Pki = new();
    private static readonly byte[] Data = Encoding.UTF8.GetBytes("Документ для подписи");

    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own client and its
    /// own store-location settings.
    /// </summary>
    private readonly ICryptoClient _client = service.CreateClient();

    /// <summary>
    /// Installs the CA certificate, then the PFX of cert (Pki.User when cert is null) with
    /// TestPki.Password. Returns the CertId of the first entry, which later signing, hashing,
    /// encryption and decryption calls take.
    /// </summary>
    private async Task<string> InstallUserAsync(X509Certificate2? cert = null)
    {
        await _client.SetCertAsync(Pki.Ca.RawData);
        return (await _client.SetCertWithPrivateKeyAsync(TestPki.Pfx(cert ?? Pki.User), TestPki.Password))[0].CertId;
    }

    /// <summary>
    /// Used on every stream the client returns, because signing, encryption and symmetric calls
    /// return streams rather than byte arrays.
    /// </summary>
    private static Task<byte[]> ReadAsync(Stream stream) => StreamHelper.ReadAllBytesAsync(stream, CancellationToken.None);

    private async Task<byte[]> SignAsync(byte[] data, string certId) =>
        await ReadAsync(await _client.CreateDetachedSignatureAsync(new MemoryStream(data), certId));

    [Fact]
    public void CreateClient_KeepsUrlAndParsableStores()
    {
        // Only the two entries that contain a colon survive, and the \\server prefix becomes the
        // Address "server" of the second one. Sorting by Location puts sscu before sslm, so the
        // check does not depend on the order the client keeps the entries in.
        var client = service.CreateClient(certStores: @"sscu:My nonsense sslm:\\server\Root");

        Assert.Equal(service.HttpUrl, client.ServerUrl);
        Assert.Equal(
            [new StoreLocationInfo("sscu", "My"), new StoreLocationInfo("sslm", "Root", "server")],
            client.GetCurrentStoreLocations().OrderBy(s => s.Location).ToArray());
    }

    [Fact]
    public async Task Ping_WithAndWithoutVersion_AndServiceDown()
    {
        Assert.True((await _client.PingAsync()).Success);
        Assert.True((await _client.PingAsync(checkVersionInfo: false)).Success);

        // FreePort is used as a port where no service listens. The ping must report failure
        // through Success false and a non-empty message instead of throwing.
        var down = await service.CreateClient($"http://127.0.0.1:{ServiceFixture.FreePort()}").PingAsync();
        Assert.False(down.Success);
        Assert.NotEmpty(down.ErrorMessage);
    }

    [Fact]
    public void SetStoreLocations_DropsInvalid_EmptyKeeps()
    {
        var client = service.CreateClient();

        // "broken" has no colon and is dropped, and the valid entry replaces the whole earlier
        // list.
        client.SetStoreLocations("sscu:AddressBook broken");
        Assert.Equal([new StoreLocationInfo("sscu", "AddressBook")], client.GetCurrentStoreLocations());

        // An object entry with an empty location is dropped just like an unparsable string entry.
        client.SetStoreLocations([new StoreLocationInfo("sscu", "Root"), new StoreLocationInfo("", "My")]);
        Assert.Equal([new StoreLocationInfo("sscu", "Root")], client.GetCurrentStoreLocations());

        // An empty list leaves the current locations unchanged instead of clearing them.
        client.SetStoreLocations(Array.Empty<StoreLocationInfo>());
        Assert.Equal([new StoreLocationInfo("sscu", "Root")], client.GetCurrentStoreLocations());
    }

    [Fact]
    public async Task ListStoreNames()
    {
        // An empty address matches how the parser stores entries that have no \\server part.
        // Subset only requires these four names to be present, so extra stores do not fail the
        // test.
        var names = await _client.ListStoreNamesAsync("sscu", string.Empty);

        Assert.Subset(new HashSet<string> { "My", "Root", "CA", "AddressBook" }, names.ToHashSet());
    }

    [Fact]
    public async Task ListCertificateNames_OfStoreAndCurrentStores()
    {
        var certId = await InstallUserAsync();

        // The installed PFX must be listed in sscu:My, and by the no-argument overload that
        // searches the client's current locations, but not in sscu:Root.
        Assert.Contains(certId, await _client.ListCertificateNamesAsync(new StoreLocationInfo("sscu", "My")));
        Assert.Contains(certId, await _client.ListCertificateNamesAsync());
        Assert.DoesNotContain(certId, await _client.ListCertificateNamesAsync(new StoreLocationInfo("sscu", "Root")));
    }

    [Fact]
    public async Task ReadCertificate_ById_List_Unknown_NullList()
    {
        var certId = await InstallUserAsync();

        var info = await _client.GetCertInfoAsync(certId);
        Assert.Contains("Test User", info!.Subject);
        // X509Certificate2.NotAfter is in local time, so it is converted to UTC before it is
        // compared, within one second, with ValidToUTC.
        Assert.Equal(Pki.User.NotAfter.ToUniversalTime(), info.ValidToUTC, TimeSpan.FromSeconds(1));

        // An unknown id in the list is skipped rather than returned as a null entry, so only the
        // installed certificate comes back.
        var list = await _client.GetListCertInfoAsync([certId, "0000"]);
        Assert.Equal(certId, Assert.Single(list).CertId);

        // A single unknown id gives null, while a null list throws ArgumentNullException.
        Assert.Null(await _client.GetCertInfoAsync("0000"));
        await Assert.ThrowsAsync<ArgumentNullException>(() => _client.GetListCertInfoAsync(null!));
    }

    [Fact]
    public async Task InstallCertificate_AndPfx_WrongPassword()
    {
        // Installing a bare DER certificate returns one entry, compared by thumbprint with case
        // ignored, and that entry has no private key.
        var ca = Assert.Single(await _client.SetCertAsync(Pki.Ca.RawData));
        Assert.Equal(Pki.Ca.Thumbprint, ca.Thumbprint, ignoreCase: true);
        Assert.False(ca.HasPrivateKey);

        var user = Assert.Single(await _client.SetCertWithPrivateKeyAsync(TestPki.Pfx(Pki.User), TestPki.Password));
        Assert.True(user.HasPrivateKey);

        // A wrong PFX password is reported as BellariaServiceException.
        await Assert.ThrowsAsync<BellariaServiceException>(() =>
            _client.SetCertWithPrivateKeyAsync(TestPki.Pfx(Pki.Recipient), "wrong"));
    }

    [Fact]
    public async Task ParseCertificate_DoesNotInstall()
    {
        // A self-signed ECDSA certificate that is only parsed and never installed.
        using var parsed = new CertificateRequest("CN=Parsed Only", ECDsa.Create(), HashAlgorithmName.SHA256)
            .CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));

        var cert = Assert.Single(await _client.ParseCertDefaultDnFormatAsync(parsed.RawData));

        Assert.Contains("Parsed Only", cert.Subject);
        Assert.Equal(parsed.SerialNumber, cert.Serial, ignoreCase: true);
        // Parsing still returns a CertId, but looking it up gives null, which shows the parse did
        // not add the certificate to any store the client searches.
        Assert.Null(await _client.GetCertInfoAsync(cert.CertId));
    }

    [Fact]
    public async Task DetachedSignature_VerifiesLocally_UnknownCert()
    {
        var signature = await SignAsync(Data, await InstallUserAsync());

        // Decodes the signature locally as detached CMS over Data. verifySignatureOnly true checks
        // the signature value but not the certificate chain, so the result does not depend on
        // whether this machine trusts the test CA.
        var cms = new SignedCms(new ContentInfo(Data), detached: true);
        cms.Decode(signature);
        cms.CheckSignature(verifySignatureOnly: true);
        Assert.Equal(Pki.User.Thumbprint, cms.SignerInfos[0].Certificate!.Thumbprint);

        // Signing with an unknown certificate id throws NeedCertException, and the exception
        // carries that id.
        Assert.Equal("0000", (await Assert.ThrowsAsync<NeedCertException>(() => SignAsync(Data, "0000"))).CertId);
    }

    [Fact]
    public async Task AttrCertSignature_DerAndBase64()
    {
        var certId = await InstallUserAsync();
        var attrCert = Pki.AttributeCertificate("Инженер", "12345678901", 10);

        // The same attribute certificate is sent once as raw DER and once as ASCII Base64 text,
        // and both forms must give a valid signature.
        foreach (var form in new[] { attrCert, Encoding.ASCII.GetBytes(Convert.ToBase64String(attrCert)) })
        {
            var signature = await ReadAsync(await _client.CreateAttrCertSignatureAsync(new MemoryStream(Data), certId, form));
            var info = Assert.Single(await _client.GetListSignInfoAsync(new MemoryStream(Data), signature));

            Assert.True(info.VerifyResult.IsSignatureValid);
            Assert.Equal("Инженер", info.AttrCert!.AttributesTags["2.5.4.12"]);
        }
    }

    [Fact]
    public async Task SesSignature()
    {
        // No certificate is installed here: the signer is described only by SesCertInfo, and the
        // result is text starting with <SES.
        var signature = await ReadAsync(await _client.CreateSesSignatureAsync(new MemoryStream(Data),
            new SesCertInfo { ID = "42", Surname = "Иванов", GivenName = "Иван", Organization = "Org", Country = "RU" }));

        Assert.StartsWith("<SES", Encoding.UTF8.GetString(signature));
        var info = Assert.Single(await _client.GetListSignInfoAsync(new MemoryStream(Data), signature));
        Assert.True(info.VerifyResult.IsSignatureValid);
        Assert.Contains("Иванов", info.SignCert.Subject);
    }

    [Fact]
    public async Task SignInfo_Forms_Attached_SignatureOnly_Tampered()
    {
        var certId = await InstallUserAsync();
        var signature = await SignAsync(Data, certId);

        // The byte-array overload must report both the signature and the certificate as valid, and
        // must name the installed certificate as the signer.
        var byBytes = Assert.Single(await _client.GetListSignInfoAsync(new MemoryStream(Data), signature));
        Assert.True(byBytes.VerifyResult.IsSignatureValid);
        Assert.True(byBytes.VerifyResult.IsCertificateValid);
        Assert.Equal(certId, byBytes.SignCert.CertId);

        // The stream overload of the same call must give the same validity.
        var byStreams = Assert.Single(await _client.GetListSignInfoAsync(new MemoryStream(Data), new MemoryStream(signature)));
        Assert.True(byStreams.VerifyResult.IsSignatureValid);

        // .NET builds an attached CMS that holds Data inside it. That CMS is sent as the data
        // stream, with an empty signature array.
        var attachedCms = new SignedCms(new ContentInfo(Data));
        attachedCms.ComputeSignature(new CmsSigner(Pki.User));
        var attached = Assert.Single(await _client.GetListSignInfoAsync(new MemoryStream(attachedCms.Encode()), Array.Empty<byte>()));
        Assert.True(attached.VerifyResult.IsSignatureValid);

        // With only the signature and no data, the service still returns signer info, with status
        // code 16199. RulesTests expects ParseX509Flags to map this same code to NoError.
        var signatureOnly = Assert.Single(await _client.GetListSignInfoAsync(signature));
        Assert.Equal(16199, signatureOnly.VerifyResult.SignatureStatusCode);

        // Different data with the same signature gives info with IsSignatureValid false, not an
        // exception. Contrast this with the tampered XML case further down, which throws.
        var tampered = Assert.Single(await _client.GetListSignInfoAsync(new MemoryStream(Encoding.UTF8.GetBytes("Другой документ")), signature));
        Assert.False(tampered.VerifyResult.IsSignatureValid);
    }

    [Fact]
    public async Task VerifySign()
    {
        var signature = await SignAsync(Data, await InstallUserAsync());

        Assert.True((await _client.VerifySignAsync(new MemoryStream(Data), signature)).IsSignatureValid);
        // Data[1..] drops the first byte, so the same signature must fail; this call also covers
        // the stream overload for the signature.
        Assert.False((await _client.VerifySignAsync(new MemoryStream(Data[1..]), new MemoryStream(signature))).IsSignatureValid);
    }

    [Fact]
    public async Task RawSignature_AndItsCheck()
    {
        var certId = await InstallUserAsync();

        // SignRawAsync returns a bare signature value, not CMS.
        var raw = await _client.SignRawAsync(new MemoryStream(Data), certId, TestPki.Sha256Oid);

        // The signature verifies with the user's RSA public key under SHA-256 and PKCS#1 v1.5
        // padding, so TestPki.Sha256Oid has to select SHA-256 in the service.
        Assert.True(Pki.User.GetRSAPublicKey()!.VerifyData(Data, raw, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        Assert.True((await _client.VerifyRawAsync(new MemoryStream(Data), raw, certId, TestPki.Sha256Oid)).IsSignatureValid);
        Assert.False((await _client.VerifyRawAsync(new MemoryStream(Data[1..]), new MemoryStream(raw), certId, TestPki.Sha256Oid)).IsSignatureValid);
    }

    [Fact]
    public async Task SignHash()
    {
        var hash = SHA256.HashData(Data);

        // Only the 32-byte SHA-256 digest is sent.
        var signature = await _client.SignHashAsync(hash, await InstallUserAsync());

        // VerifyHash with that digest must succeed, so the service signs the given hash as it is,
        // without hashing it a second time.
        Assert.True(Pki.User.GetRSAPublicKey()!.VerifyHash(hash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }

    [Fact]
    public async Task ComputeHash_StreamAndBytes()
    {
        var certId = await InstallUserAsync();

        // The stream overload and the byte-array overload must both give exactly
        // SHA256.HashData(Data).
        Assert.Equal(SHA256.HashData(Data), await _client.ComputeHashAsync(new MemoryStream(Data), certId, TestPki.Sha256Oid));
        Assert.Equal(SHA256.HashData(Data), await _client.ComputeHashAsync(Data, certId, TestPki.Sha256Oid));
    }

    [Fact]
    public async Task VerifyCertAndCrlSignature_OtherKeyInvalid()
    {
        var caId = (await _client.SetCertAsync(Pki.Ca.RawData))[0].CertId;
        var otherId = (await _client.SetCertAsync(Pki.OtherCa.RawData))[0].CertId;

        // The user certificate and the CRL must verify against the CA that issued them, and fail
        // against the other CA.
        Assert.True((await _client.VerifyCertAsync(new MemoryStream(Pki.User.RawData), caId, TestPki.Sha256Oid)).IsSignatureValid);
        Assert.False((await _client.VerifyCertAsync(new MemoryStream(Pki.User.RawData), otherId, TestPki.Sha256Oid)).IsSignatureValid);
        Assert.True((await _client.VerifyCRLSignAsync(new MemoryStream(Pki.Crl(Pki.Ca)), caId, TestPki.Sha256Oid)).IsSignatureValid);
        // Here the CRL is issued by OtherCa but checked with caId, so the result must be invalid.
        Assert.False((await _client.VerifyCRLSignAsync(new MemoryStream(Pki.Crl(Pki.OtherCa)), caId, TestPki.Sha256Oid)).IsSignatureValid);
    }

    [Fact]
    public async Task Encrypt_Recipients_Decrypt()
    {
        var senderId = await InstallUserAsync();
        var recipientId = await InstallUserAsync(Pki.Recipient);

        // The sender encrypts to one recipient.
        var encrypted = await ReadAsync(await _client.EncryptAsync(new MemoryStream(Data), senderId, [recipientId]));

        // The sender is still listed as a recipient next to recipientId. Both lists are sorted
        // before comparing, so their order does not matter.
        Assert.Equal(new[] { recipientId, senderId }.Order(),
            (await _client.ListEncryptionRecipientsAsync(new MemoryStream(encrypted))).Order());
        Assert.Equal(Data, await ReadAsync(await _client.DecryptAsync(new MemoryStream(encrypted), recipientId)));
    }

    [Fact]
    public async Task ParseAttributeCertificate()
    {
        // No install is needed to parse an attribute certificate.
        var info = await _client.ParseAttributeCertificateAsync(Pki.AttributeCertificate("Инженер", "12345678901", 77));

        // The holder serial must equal the user certificate's serial. The 11-digit value must
        // appear both as attribute 1.2.643.100.3 and as Snils in the summary.
        Assert.Equal(Pki.User.SerialNumber, info.HolderSerial, ignoreCase: true);
        Assert.Equal("Инженер", info.AttributesTags["2.5.4.12"]);
        Assert.Equal("12345678901", info.ToAttrCertSummary()!.AttributesTagsInfo.Snils);
        Assert.Contains(info.Attributes, a => a.OidValue == "1.2.643.100.3");
    }

    [Fact]
    public async Task XmlSignature_RoundTrip_TamperedFails()
    {
        var certId = await InstallUserAsync();
        var xml = Encoding.UTF8.GetBytes("<doc><part Id=\"p1\">Сумма: 100</part><part>другое</part></doc>");

        // Signing XML takes three calls: the prepare call returns a hash over the element with Id
        // p1, SignHashAsync signs that hash, and the Base64 signature value is put into the
        // signature document.
        var prepared = await _client.GetPreparedXmlSignatureAsync(new MemoryStream(xml), certId, [new XmlReference { Id = "p1" }]);
        var signatureValue = Convert.ToBase64String(await _client.SignHashAsync(prepared.Hash, certId));
        var built = Encoding.UTF8.GetBytes(await _client.BuildDsigSignatureXmlDocAsync(prepared, signatureValue));

        var info = Assert.Single(await _client.GetListSignInfoAsync(new MemoryStream(xml), built));
        Assert.True(info.VerifyResult.IsSignatureValid);

        // Only the text inside p1 changes. Verifying then throws a CryptographicException, or a
        // type derived from it, instead of returning an invalid result.
        var tampered = Encoding.UTF8.GetBytes("<doc><part Id=\"p1\">Сумма: 900</part><part>другое</part></doc>");
        await Assert.ThrowsAnyAsync<CryptographicException>(() => _client.GetListSignInfoAsync(new MemoryStream(tampered), built));
    }

    [Fact]
    public async Task Symmetric_EitherWayRound_Guards()
    {
        // A 32-byte key is used for both overloads.
        var secret = RandomNumberGenerator.GetBytes(32);

        var byStream = await ReadAsync(await _client.EncryptSymmetricAsync(new MemoryStream(Data), secret));
        var byBlock = await ReadAsync(await _client.EncryptSymmetricAsync(Data, secret));

        // Each encrypt overload's output must decrypt back to Data, and the two outputs are
        // decrypted through different overloads.
        Assert.Equal(Data, await ReadAsync(await _client.DecryptSymmetricAsync(byStream, secret)));
        Assert.Equal(Data, await ReadAsync(await _client.DecryptSymmetricAsync(new MemoryStream(byBlock), secret)));

        // A 31-byte key, an empty input stream and an empty ciphertext array each throw
        // ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => _client.EncryptSymmetricAsync(Data, secret[..31]));
        await Assert.ThrowsAsync<ArgumentException>(() => _client.EncryptSymmetricAsync(new MemoryStream(), secret));
        await Assert.ThrowsAsync<ArgumentException>(() => _client.DecryptSymmetricAsync(Array.Empty<byte>(), secret));
    }

    [Fact]
    public async Task NamedPipe()
    {
        var client = service.CreateClient($"pipe://{service.PipeName}");

        Assert.True((await client.PingAsync()).Success);
        // Only the PFX is installed here, and the test checks IsSignatureValid but not certificate
        // validity.
        var certId = (await client.SetCertWithPrivateKeyAsync(TestPki.Pfx(Pki.User), TestPki.Password))[0].CertId;
        var signature = await ReadAsync(await client.CreateDetachedSignatureAsync(new MemoryStream(Data), certId));
        Assert.True((await client.VerifySignAsync(new MemoryStream(Data), signature)).IsSignatureValid);

        var ses = await ReadAsync(await client.CreateSesSignatureAsync(new MemoryStream(Data), new SesCertInfo { Surname = "Петров" }));
        Assert.StartsWith("<SES", Encoding.UTF8.GetString(ses));
        Assert.True(Assert.Single(await client.GetListSignInfoAsync(new MemoryStream(Data), ses)).VerifyResult.IsSignatureValid);
    }

    [Fact]
    public async Task DataLargerThanOneChunk()
    {
        var certId = await InstallUserAsync();
        // 9 MiB is more than twice the 4 MiB used as one chunk in the next test. Hashing, signing,
        // verifying, encrypting and decrypting therefore all cover several chunks.
        var big = RandomNumberGenerator.GetBytes(9 * 1024 * 1024);

        Assert.Equal(SHA256.HashData(big), await _client.ComputeHashAsync(new MemoryStream(big), certId, TestPki.Sha256Oid));

        var signature = await SignAsync(big, certId);
        Assert.True((await _client.VerifySignAsync(new MemoryStream(big), signature)).IsSignatureValid);

        // The same certificate acts as both sender and recipient.
        var encrypted = await ReadAsync(await _client.EncryptAsync(new MemoryStream(big), certId, [certId]));
        Assert.Equal(big, await ReadAsync(await _client.DecryptAsync(new MemoryStream(encrypted), certId)));
    }

    [Fact]
    public async Task Chunking_ExactlyOneChunk_EndsWithAnEmptyFinalChunk()
    {
        // Input of exactly 4 MiB.
        var chunk = RandomNumberGenerator.GetBytes(4 * 1024 * 1024);

        // certId is empty, so this hash needs no installed certificate, and it must still equal
        // SHA-256 over the whole input.
        Assert.Equal(SHA256.HashData(chunk), await _client.ComputeHashAsync(new MemoryStream(chunk), string.Empty, TestPki.Sha256Oid));
    }

    [Fact]
    public async Task SignInfoWithoutData_XmlAndAttachedUnsupported_NullStreamReadsSignatureOnly()
    {
        var signature = await SignAsync(Data, await InstallUserAsync());

        // Without separate data, an XML signature and an empty array both throw
        // NotImplementedException.
        await Assert.ThrowsAsync<NotImplementedException>(() => _client.GetListSignInfoAsync(Encoding.UTF8.GetBytes("<a/>")));
        await Assert.ThrowsAsync<NotImplementedException>(() => _client.GetListSignInfoAsync(Array.Empty<byte>()));
        // Stream.Null as the data gives the same signature-only status 16199 as the overload that
        // takes only a signature.
        Assert.Equal(16199, Assert.Single(await _client.GetListSignInfoAsync(Stream.Null, signature)).VerifyResult.SignatureStatusCode);
    }
}
