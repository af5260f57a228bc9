// Заглушка (stand-in) криптосервиса для тестов и примера: подписи CMS, их проверка и разбор, шифрование для получателей.
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.Json.Nodes;

namespace BellariaService;

/// <summary>
/// Работа с CMS: отделённая подпись (с атрибутным сертификатом, обёртка ses), сведения о подписях и их проверка,
/// проверка «сырых» подписей и подписей сертификата/CRL ключом издателя, шифрование и расшифрование EnvelopedCms.
/// </summary>
internal sealed class CmsWork(CertStore store, CertInfoBuilder info, AttrCertReader attrCerts)
{
    private const string SigningTimeOid = "1.2.840.113549.1.9.5";
    private const string DocumentNameOid = "1.3.6.1.4.1.311.88.2.1";
    private const string DocumentDescriptionOid = "1.3.6.1.4.1.311.88.2.2";
    private const string TimeStampTokenOid = "1.2.840.113549.1.9.16.2.14";
    private const string Aes256CbcOid = "2.16.840.1.101.3.4.1.42";

    /// <summary>Итог проверки: подпись и цепочка сертификата (0 — успех).</summary>
    private sealed record Check(long SignatureCode, string SignatureText, long CertificateCode, string CertificateText)
    {
        public bool Valid => SignatureCode == 0 && CertificateCode == 0;

        public JsonObject ToJson() => new()
        {
            ["SignatureVerifyResult"] = SignatureCode,
            ["CertificateVerifyResult"] = CertificateCode,
            ["SignatureVerifyResultString"] = SignatureText,
            ["CertificateVerifyResultString"] = CertificateText
        };
    }

    private static CmsSigner NewSigner(X509Certificate2 cert, X509IncludeOption include)
    {
        var signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, cert)
        {
            DigestAlgorithm = new Oid(KeyOps.HashOid(KeyOps.DefaultHash(cert))),
            IncludeOption = include
        };
        signer.SignedAttributes.Add(new Pkcs9SigningTime(DateTime.UtcNow));
        return signer;
    }

    /// <summary>Подпись CMS (CertInclude: 0 — без сертификатов, 1 — только подписанта, 2 — вся цепочка).</summary>
    public byte[] Sign(Request r, byte[] data)
    {
        var cert = store.FindWithKey(r.Str("SenderCertId"));
        int include = r.Int("CertInclude");
        var signer = NewSigner(cert, include == 0 ? X509IncludeOption.None : X509IncludeOption.EndCertOnly);
        if (include == 2)
            signer.Certificates.AddRange(store.Validate(cert).Path.Skip(1).ToArray());
        if (r.Str("Comment") is { Length: > 0 } comment)
            signer.SignedAttributes.Add(new Pkcs9DocumentDescription(comment));
        if (r.Str("Uri") is { Length: > 0 } uri)
            signer.SignedAttributes.Add(new Pkcs9DocumentName(uri));
        if (r.Bytes("AttrCert") is { Length: > 0 } attrCert)
        {
            byte[] der = Codec.Der(attrCert);
            attrCerts.Parse(der); // только проверка формата
            signer.SignedAttributes.Add(new AsnEncodedData(Asn.SignerAttrOid, Asn.SignerAttrValue(der)));
        }

        var cms = new SignedCms(new ContentInfo(data), detached: !r.Bool("IsAttached"));
        cms.ComputeSignature(signer, silent: true);
        byte[] result = cms.Encode();
        return r.Module.Equals("ses", StringComparison.OrdinalIgnoreCase)
            ? Encoding.ASCII.GetBytes($"<SES>{Convert.ToBase64String(result)}</SES>")
            : result;
    }

    /// <summary>
    /// Открывает подпись: без SendSignData данные — присоединённая подпись; отделённая подпись без данных не проверяется.
    /// </summary>
    private static (SignedCms Cms, bool Verifiable) Open(byte[] signature, byte[] data)
    {
        try
        {
            byte[] der = Codec.Der(signature.Length == 0 ? data : signature);
            bool attached = Asn.HasEncapsulatedContent(der);
            if (!attached && signature.Length > 0 && data.Length > 0)
            {
                var detached = new SignedCms(new ContentInfo(data), detached: true);
                detached.Decode(der);
                return (detached, true);
            }
            var cms = new SignedCms();
            cms.Decode(der);
            return (cms, attached);
        }
        catch (Exception e) when (e is CryptographicException or AsnContentException)
        {
            throw new ServiceException(ServiceException.General, $"not a CMS signature: {e.Message}");
        }
    }

    public JsonArray SignInfo(Request r, byte[] data)
    {
        var (cms, verifiable) = Open(r.Bytes("SendSignData"), data);
        var extra = cms.Certificates.Cast<X509Certificate2>().ToArray();
        return new JsonArray(cms.SignerInfos.Cast<SignerInfo>()
            .Select((si, i) => (JsonNode)Describe(cms, si, verifiable, extra, (i + 1).ToString())).ToArray());
    }

    public JsonObject Verify(Request r, byte[] data)
    {
        var (cms, verifiable) = Open(r.Bytes("SendSignData"), data);
        var extra = cms.Certificates.Cast<X509Certificate2>().ToArray();
        var checks = cms.SignerInfos.Cast<SignerInfo>().Select(si => CheckSigner(si, SignerCert(si), verifiable, extra)).ToList();
        if (checks.Count == 0)
            throw new ServiceException(ServiceException.General, "the CMS has no signers");
        var signature = checks.FirstOrDefault(c => c.SignatureCode != 0) ?? checks[0];
        var certificate = checks.FirstOrDefault(c => c.CertificateCode != 0) ?? checks[0];
        return new Check(signature.SignatureCode, signature.SignatureText, certificate.CertificateCode, certificate.CertificateText).ToJson();
    }

    private X509Certificate2? SignerCert(SignerInfo si) =>
        si.Certificate != null ? store.Prefer(si.Certificate) : store.All().Reverse().FirstOrDefault(c => Matches(si.SignerIdentifier, c));

    private static bool Matches(SubjectIdentifier id, X509Certificate2 cert) => id.Value switch
    {
        X509IssuerSerial s => s.SerialNumber.Equals(cert.SerialNumber, StringComparison.OrdinalIgnoreCase) && s.IssuerName == cert.Issuer,
        string ski when id.Type == SubjectIdentifierType.SubjectKeyIdentifier =>
            cert.Extensions.OfType<X509SubjectKeyIdentifierExtension>().Any(e => ski.Equals(e.SubjectKeyIdentifier, StringComparison.OrdinalIgnoreCase)),
        _ => false
    };

    private Check CheckSigner(SignerInfo si, X509Certificate2? cert, bool verifiable, IEnumerable<X509Certificate2> extra)
    {
        if (cert == null)
            return new Check(KeyOps.SignerNotFound, "the signer's certificate was not found", KeyOps.SignerNotFound, "the signer's certificate was not found");
        var chain = store.Validate(cert, extra);
        if (!verifiable)
            return new Check(KeyOps.NotVerified, "not verified: the signed data was not given", chain.Code, chain.Text);
        try
        {
            si.CheckSignature(new X509Certificate2Collection(cert), verifySignatureOnly: true);
            return new Check(0, "The signature is valid", chain.Code, chain.Text);
        }
        catch (CryptographicException e)
        {
            return new Check(KeyOps.BadSignature, $"The signature is invalid: {e.Message}", chain.Code, chain.Text);
        }
    }

    /// <summary>Сведения об одном подписанте (SignInfoDto) с заверителями (CounterSignerInfos) как CoSigners.</summary>
    private JsonObject Describe(SignedCms cms, SignerInfo si, bool verifiable, X509Certificate2[] extra, string id)
    {
        var cert = SignerCert(si);
        var check = CheckSigner(si, cert, verifiable, extra);
        string time = string.Empty, comment = string.Empty, uri = string.Empty;
        JsonObject? attrCert = null;
        var extensions = new JsonArray();

        var attributes = si.SignedAttributes.Cast<CryptographicAttributeObject>()
            .Concat(si.UnsignedAttributes.Cast<CryptographicAttributeObject>());
        foreach (var attribute in attributes)
        {
            string oid = attribute.Oid.Value ?? string.Empty;
            foreach (var value in attribute.Values)
            {
                byte[] data = value.RawData;
                string text;
                switch (oid)
                {
                    case SigningTimeOid:
                        text = time = Dispatcher.Iso(new Pkcs9SigningTime(data).SigningTime);
                        break;
                    case DocumentDescriptionOid:
                        text = comment = new Pkcs9DocumentDescription(data).DocumentDescription;
                        break;
                    case DocumentNameOid:
                        text = uri = new Pkcs9DocumentName(data).DocumentName;
                        break;
                    case Asn.SignerAttrOid:
                        attrCert = ReadAttrCert(data);
                        text = attrCert == null ? value.Format(false) : $"attribute certificate {attrCert["Serial"]}";
                        break;
                    case TimeStampTokenOid:
                        string? stamp = TimeStampText(data);
                        text = stamp ?? value.Format(false);
                        data = stamp == null ? [] : Encoding.Unicode.GetBytes(stamp);
                        break;
                    default:
                        text = value.Format(false);
                        break;
                }
                extensions.Add(new JsonObject
                {
                    ["Oid"] = oid,
                    ["Name"] = attribute.Oid.FriendlyName ?? oid,
                    ["Data"] = Convert.ToBase64String(data),
                    ["InterpretedString"] = text
                });
            }
        }

        var coSigners = si.CounterSignerInfos.Cast<SignerInfo>()
            .Select((c, k) => (JsonNode)Describe(cms, c, true, extra, $"{id}.{k + 1}")).ToArray();
        return new JsonObject
        {
            ["VerifyResult"] = check.Valid ? "Valid" : $"{check.SignatureText}; {check.CertificateText}",
            ["VerifyResultEx"] = check.ToJson(),
            ["SignId"] = id,
            ["Comment"] = comment,
            ["Uri"] = uri,
            ["SignTimeISO"] = time,
            ["SignAlg"] = si.SignatureAlgorithm.Value,
            ["HashAlg"] = si.DigestAlgorithm.Value,
            ["IsAttached"] = !cms.Detached && verifiable,
            ["AttrCert"] = attrCert,
            ["SignCert"] = cert == null ? null : info.Build(cert, extra),
            ["CoSigners"] = new JsonArray(coSigners),
            ["Extensions"] = extensions
        };
    }

    private JsonObject? ReadAttrCert(byte[] value)
    {
        try
        {
            return Asn.AttrCertFromSignerAttr(value) is { } der ? attrCerts.Parse(der) : null;
        }
        catch (Exception e) when (e is ServiceException or AsnContentException)
        {
            return null;
        }
    }

    /// <summary>Текст штампа времени «Ключ=значение;...», который клиент читает как UTF-16; не разобран — null.</summary>
    private static string? TimeStampText(byte[] token)
    {
        if (!Rfc3161TimestampToken.TryDecode(token, out var tst, out _))
            return null;
        var t = tst.TokenInfo;
        string tsa = t.GetTimestampAuthorityName() is { } name
            ? Asn.FirstDirectoryName(new AsnReader(name, AsnEncodingRules.DER))?.Name ?? string.Empty
            : string.Empty;
        return $"Version={t.Version};Serial={Convert.ToHexString(t.GetSerialNumber().Span)};Policy={t.PolicyId.Value};" +
               $"HashAlg={t.HashAlgorithmId.Value};HashValue={Convert.ToHexString(t.GetMessageHash().Span)};" +
               $"Accuracy={t.AccuracyInMicroseconds};Ordering={t.IsOrdering};" +
               $"Nonce={(t.GetNonce() is { } nonce ? Convert.ToHexString(nonce.Span) : string.Empty)};Tsa=\"{tsa}\";" +
               $"UtcTime=\"{Dispatcher.Iso(t.Timestamp.UtcDateTime)}\"";
    }

    /// <summary>Проверка «сырой» подписи данных ключом сертификата.</summary>
    public JsonObject VerifyRaw(Request r, byte[] data)
    {
        var cert = store.FindRequired(r.Str("SenderCertId"));
        var hash = KeyOps.HashOrDefault(r.Str("HashAlg"), cert);
        byte[] signature = r.Bytes("SendSignData");
        bool ok = KeyOps.VerifyData(cert, data, signature, hash);
        if (!ok && Codec.Der(signature) is var decoded && decoded != signature) // подпись пришла текстом base64
            ok = KeyOps.VerifyData(cert, data, decoded, hash);
        var chain = store.Validate(cert);
        return new Check(ok ? 0 : KeyOps.BadSignature, ok ? "The signature is valid" : "The signature is invalid",
            chain.Code, chain.Text).ToJson();
    }

    /// <summary>Проверка подписи сертификата или CRL открытым ключом издателя (SenderCertId).</summary>
    public JsonObject VerifySignedObject(Request r, byte[] data, bool isCertificate)
    {
        var issuer = store.FindRequired(r.Str("SenderCertId"));
        byte[] der = Codec.Der(data);
        ReadOnlyMemory<byte> tbs;
        string algorithm;
        byte[] signature;
        try
        {
            (tbs, algorithm, signature) = Asn.SplitSigned(der);
        }
        catch (AsnContentException e)
        {
            throw new ServiceException(ServiceException.General, $"not a signed {(isCertificate ? "certificate" : "CRL")}: {e.Message}");
        }
        var hash = KeyOps.HashOfSignatureOid(algorithm) ?? KeyOps.ParseHash(r.Str("HashAlg"))
            ?? throw new ServiceException(ServiceException.General, $"unsupported signature algorithm {algorithm}");
        bool ok = KeyOps.VerifyData(issuer, tbs.Span, signature, hash);
        var chain = isCertificate ? store.Validate(X509CertificateLoader.LoadCertificate(der), [issuer]) : store.Validate(issuer);
        return new Check(ok ? 0 : KeyOps.BadSignature,
            ok ? "The signature matches the issuer's key" : "The signature does not match the issuer's key",
            chain.Code, chain.Text).ToJson();
    }

    /// <summary>Подписывает данные отправителем (присоединённая подпись) и шифрует AES-256 для получателей и отправителя.</summary>
    public byte[] Encrypt(Request r, byte[] data)
    {
        var sender = store.FindWithKey(r.Str("SenderCertId"));
        var recipients = r.Ids("RecipientCertId").Select(store.FindRequired).Append(sender).DistinctBy(c => c.Thumbprint);

        var signed = new SignedCms(new ContentInfo(data), detached: false);
        signed.ComputeSignature(NewSigner(sender, X509IncludeOption.EndCertOnly), silent: true);

        var envelope = new EnvelopedCms(new ContentInfo(signed.Encode()), new AlgorithmIdentifier(new Oid(Aes256CbcOid)));
        var collection = new CmsRecipientCollection();
        foreach (var cert in recipients)
            collection.Add(new CmsRecipient(SubjectIdentifierType.IssuerAndSerialNumber, cert));
        envelope.Encrypt(collection);
        return envelope.Encode();
    }

    private static EnvelopedCms OpenEnveloped(byte[] data)
    {
        try
        {
            var envelope = new EnvelopedCms();
            envelope.Decode(Codec.Der(data));
            return envelope;
        }
        catch (CryptographicException e)
        {
            throw new ServiceException(ServiceException.General, $"not an enveloped CMS: {e.Message}");
        }
    }

    /// <summary>Расшифровывает ключом получателя; вложенная подпись отправителя проверяется и снимается.</summary>
    public byte[] Decrypt(Request r, byte[] data)
    {
        var envelope = OpenEnveloped(data);
        string id = r.Str("RecipientCertId");
        var keys = id.Length > 0 ? [store.FindWithKey(id)] : store.All().Reverse().Where(c => c.HasPrivateKey).ToArray();
        var candidates = envelope.RecipientInfos.Cast<RecipientInfo>()
            .SelectMany(ri => keys.Where(c => Matches(ri.RecipientIdentifier, c)).Select(c => (Info: ri, Cert: c))).ToList();
        if (candidates.Count == 0)
            throw ServiceException.Need(id, "no recipient of the message has a key here");
        Exception? failure = null;
        foreach (var (recipient, cert) in candidates)
        {
            try
            {
                using var key = cert.GetRSAPrivateKey() ?? throw new CryptographicException("no RSA private key");
                envelope.Decrypt(recipient, key);
                failure = null;
                break;
            }
            catch (CryptographicException e)
            {
                failure = e;
            }
        }
        if (failure != null)
            throw new ServiceException(ServiceException.General, $"decryption failed: {failure.Message}");

        byte[] content = envelope.ContentInfo.Content;
        var signed = new SignedCms();
        try
        {
            signed.Decode(content);
        }
        catch (CryptographicException)
        {
            return content;
        }
        try
        {
            signed.CheckSignature(verifySignatureOnly: true);
        }
        catch (CryptographicException e)
        {
            throw new ServiceException(ServiceException.General, $"the sender's signature of the decrypted data is invalid: {e.Message}");
        }
        return signed.ContentInfo.Content;
    }

    /// <summary>Получатели: CertId известных сертификатов, иначе серийный номер (или идентификатор ключа).</summary>
    public List<string> Recipients(byte[] data)
    {
        var envelope = OpenEnveloped(data);
        var all = store.All().Reverse().ToArray();
        return envelope.RecipientInfos.Cast<RecipientInfo>()
            .Select(ri => all.FirstOrDefault(c => Matches(ri.RecipientIdentifier, c))?.Thumbprint
                ?? (ri.RecipientIdentifier.Value is X509IssuerSerial s ? s.SerialNumber : ri.RecipientIdentifier.Value?.ToString() ?? string.Empty))
            .Distinct().ToList();
    }
}
