/*
 * Builds and parses detached XMLDSig signatures: hashing goes through a caller-supplied callback
 * and signing happens outside, while this class does canonicalization, builds the template and
 * checks SHA-2 reference digests locally. Signing takes two calls. CreateBellariaSignedXmlAsync
 * returns a base64 ds:Signature template with an empty SignatureValue, together with the hash of
 * its canonical SignedInfo. After the caller has signed that hash, BuildDsigSignatureXmlDoc
 * inserts the value and the signer's names without touching SignedInfo. GetXmlSignatureData works
 * in the other direction: it canonicalizes SignedInfo, recomputes the SHA-2 reference digests
 * against the data, and returns what an external check of the signature value needs. The
 * HashAlgorithms table links hash OIDs with digest and signature URIs for all of these steps.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Briraria.Bellaria.Crypto.Common.Helpers;
using Briraria.Bellaria.Crypto.Xml.Application.Models;

namespace Briraria.Bellaria.Crypto.Xml.Application;

/// <summary>
/// Формирование и разбор отделенных подписей XMLDSig. Хэширование и подписание выполняет сервис,
/// здесь - канонизация, шаблон подписи и сверка хэшей ссылок, которые умеет считать .NET.
/// </summary>
public class XmlCryptoService
{
    private const string DsNamespace = SignedXml.XmlDsigNamespaceUrl;
    private const string DsPrefix = "ds";
    private const string XmlDsigMore = "http://www.w3.org/2001/04/xmldsig-more#";
    private const string CpXmlSec = "urn:ietf:params:xml:ns:cpxmlsec:algorithms:";

    /// <summary>
    /// Алгоритм хэширования: OID, URI DigestMethod, URI SignatureMethod (RSA, ECDSA или ГОСТ)
    /// и локальное вычисление хэша (null - хэш считает только сервис)
    /// </summary>
    private sealed record HashAlgorithmInfo(string Oid, string DigestUri, string[] SignatureUris,
        Func<byte[], byte[]>? LocalHash);

    /// <summary>
    /// For SHA-2 entries, SignatureUris lists the RSA URI first and the ECDSA URI second. GOST
    /// entries have a single URI and no LocalHash, and SelectSignatureUri and GetXmlSignatureData
    /// depend on both facts. Lookups go by OID when signing and by SignatureMethod or DigestMethod
    /// URI when verifying.
    /// </summary>
    private static readonly HashAlgorithmInfo[] HashAlgorithms =
    [
        new("2.16.840.1.101.3.4.2.1", "http://www.w3.org/2001/04/xmlenc#sha256",
            [XmlDsigMore + "rsa-sha256", XmlDsigMore + "ecdsa-sha256"], SHA256.HashData),
        new("2.16.840.1.101.3.4.2.2", XmlDsigMore + "sha384",
            [XmlDsigMore + "rsa-sha384", XmlDsigMore + "ecdsa-sha384"], SHA384.HashData),
        new("2.16.840.1.101.3.4.2.3", "http://www.w3.org/2001/04/xmlenc#sha512",
            [XmlDsigMore + "rsa-sha512", XmlDsigMore + "ecdsa-sha512"], SHA512.HashData),
        new("1.2.643.7.1.1.2.2", CpXmlSec + "gostr34112012-256",
            [CpXmlSec + "gostr34102012-gostr34112012-256"], null),
        new("1.2.643.7.1.1.2.3", CpXmlSec + "gostr34112012-512",
            [CpXmlSec + "gostr34102012-gostr34112012-512"], null),
    ];

    /// <summary>
    /// Подготавливает отделенную подпись: канонизирует и хэширует ссылки, строит шаблон ds:Signature
    /// и хэширует канонизированный SignedInfo
    /// </summary>
    /// <param name="xmlData">Подписываемый XML документ</param>
    /// <param name="certificate">Сертификат подписанта</param>
    /// <param name="references">Подписываемые элементы</param>
    /// <param name="c14nAlg">URI алгоритма канонизации (ссылок и SignedInfo)</param>
    /// <param name="computeHash">Вычисление хэша сервисом: (данные, CertId, OID алгоритма хэширования, токен)</param>
    /// <param name="token">Токен отмены операции</param>
    public async Task<PreparedXmlSignature> CreateBellariaSignedXmlAsync(Stream xmlData, CertificateX500 certificate,
        XmlReference[] references, string c14nAlg,
        Func<byte[], string, string, CancellationToken, Task<byte[]>> computeHash, CancellationToken token)
    {
        ArgumentNullException.ThrowIfNull(xmlData);
        ArgumentNullException.ThrowIfNull(certificate);
        ArgumentNullException.ThrowIfNull(computeHash);

        if (references is null || references.Length == 0)
        {
            throw new ArgumentException("Не заданы подписываемые элементы XML документа", nameof(references));
        }

        // The certificate's HashAlgorithm must equal an OID in the table exactly, so an empty or
        // unknown OID throws here, before the XML is read.
        var hashAlg = HashAlgorithms.FirstOrDefault(h => h.Oid == certificate.HashAlgorithm)
            ?? throw new NotSupportedException(
                $"Алгоритм хэширования '{certificate.HashAlgorithm}' не поддерживается для XML подписи");
        var signatureUri = SelectSignatureUri(hashAlg, certificate);

        // The whole input is read and parsed once, and every reference is then cut out of this one
        // parsed document.
        var dataDoc = LoadXml(await StreamHelper.ReadAllBytesAsync(xmlData, token));

        // PreserveWhitespace keeps the serialized template identical when it is parsed again below
        // and in BuildDsigSignatureXmlDoc.
        var doc = new XmlDocument { PreserveWhitespace = true };
        var signature = AppendDs(doc, "Signature");
        // Declaring the prefix explicitly on Signature puts the ds namespace declaration on the
        // template root, where Isolate finds it when SignedInfo is canonicalized on its own.
        signature.SetAttribute("xmlns:" + DsPrefix, DsNamespace);
        var signedInfo = AppendDs(signature, "SignedInfo");
        AppendDs(signedInfo, "CanonicalizationMethod").SetAttribute("Algorithm", c14nAlg);
        AppendDs(signedInfo, "SignatureMethod").SetAttribute("Algorithm", signatureUri);

        foreach (var reference in references)
        {
            // An empty Id gives URI "", which means the whole document with comments removed; any
            // other Id gives "#Id", which IsolateReference resolves.
            var uri = string.IsNullOrEmpty(reference.Id) ? string.Empty : "#" + reference.Id;
            // The data are canonicalized with the same c14nAlg that is written below as the
            // reference's only Transform, so a verifier applying that Transform gets the same
            // bytes. An unsupported algorithm URI throws in CreateC14NTransform.
            var canonical = Canonicalize(IsolateReference(dataDoc, uri), [c14nAlg]);
            // The callback is awaited once per reference, in array order, and then once more for
            // SignedInfo.
            var digest = await computeHash(canonical, certificate.CertId, hashAlg.Oid, token);

            var referenceElement = AppendDs(signedInfo, "Reference");
            referenceElement.SetAttribute("URI", uri);
            if (!string.IsNullOrEmpty(reference.Type))
            {
                referenceElement.SetAttribute("Type", reference.Type);
            }

            AppendDs(AppendDs(referenceElement, "Transforms"), "Transform").SetAttribute("Algorithm", c14nAlg);
            AppendDs(referenceElement, "DigestMethod").SetAttribute("Algorithm", hashAlg.DigestUri);
            AppendDs(referenceElement, "DigestValue").InnerText = Convert.ToBase64String(digest);
        }

        // The template leaves SignatureValue empty; BuildDsigSignatureXmlDoc fills it in.
        AppendDs(signature, "SignatureValue");
        AppendDs(AppendDs(AppendDs(signature, "KeyInfo"), "X509Data"), "X509Certificate").InnerText =
            Convert.ToBase64String(certificate.RawData);

        // SignedInfo хэшируется в том виде, в каком его разберет проверяющая сторона
        var templateBytes = Encoding.UTF8.GetBytes(doc.OuterXml);
        // CanonicalizeSignedInfo reads the CanonicalizationMethod written above, so SignedInfo is
        // also canonicalized with c14nAlg. The returned SignedInfo element is not needed here.
        var signedInfoC14N = CanonicalizeSignedInfo(GetSignature(LoadXml(templateBytes)), out _);
        // The caller signs this hash. The template bytes returned with it are exactly the text
        // that was hashed, and they must reach BuildDsigSignatureXmlDoc unchanged.
        var hash = await computeHash(signedInfoC14N, certificate.CertId, hashAlg.Oid, token);

        return new PreparedXmlSignature
        {
            SignatureTemplateBase64 = Convert.ToBase64String(templateBytes),
            Hash = hash
        };
    }

    /// <summary>
    /// Возвращает сертификат (ds:X509Certificate) из шаблона подписи
    /// </summary>
    /// <param name="signatureTemplateBase64">Шаблон подписи (base64)</param>
    /// <returns>"Тело" сертификата или пустой массив, если сертификата нет</returns>
    public byte[] GetRawDataStrCertificates(string signatureTemplateBase64)
    {
        // Empty or whitespace input gives an empty array instead of an exception; text that is not
        // valid base64 still throws FormatException.
        if (string.IsNullOrWhiteSpace(signatureTemplateBase64))
        {
            return [];
        }

        var doc = LoadXml(Convert.FromBase64String(signatureTemplateBase64));
        // The result is empty when KeyInfo, X509Data or X509Certificate is missing or blank.
        return GetCertificate(GetSignature(doc));
    }

    /// <summary>
    /// Строит документ подписи: заполняет SignatureValue и добавляет в X509Data
    /// X509IssuerSerial и X509SubjectName. SignedInfo не изменяется.
    /// </summary>
    /// <param name="prepared">Подготовленная подпись</param>
    /// <param name="signerData">Данные сертификата подписанта</param>
    /// <param name="signatureStatus">Значение подписи хэша SignedInfo (base64)</param>
    public XmlDocument BuildDsigSignatureXmlDoc(PreparedXmlSignature prepared, XmlSignatureCertData signerData,
        string signatureStatus)
    {
        ArgumentNullException.ThrowIfNull(prepared);
        ArgumentNullException.ThrowIfNull(signerData);

        // SignedInfo is reloaded from the template and left unchanged, so the hash signed earlier
        // still matches it.
        var doc = LoadXml(Convert.FromBase64String(prepared.SignatureTemplateBase64));
        var signature = GetSignature(doc);
        // signatureStatus is inserted as given and is not checked as base64.
        GetChild(signature, "SignatureValue").InnerText = signatureStatus;

        // KeyInfo and X509Data are created only if the template lacks them; templates from
        // CreateBellariaSignedXmlAsync already contain both.
        var keyInfo = FindChild(signature, "KeyInfo") ?? AppendDs(signature, "KeyInfo");
        var x509Data = FindChild(keyInfo, "X509Data") ?? AppendDs(keyInfo, "X509Data");
        // first is taken before anything is inserted, so both inserts go ahead of the existing
        // X509Certificate and the order becomes X509IssuerSerial, X509SubjectName,
        // X509Certificate. If X509Data is empty, first is null and InsertBefore appends.
        var first = x509Data.FirstChild;

        // The issuer-serial pair is added only when both the issuer name and the serial number are
        // non-empty; otherwise neither element is added.
        if (!string.IsNullOrEmpty(signerData.IssuerName) && !string.IsNullOrEmpty(signerData.SerialNumber))
        {
            var issuerSerial = (XmlElement)x509Data.InsertBefore(CreateDs(doc, "X509IssuerSerial"), first)!;
            AppendDs(issuerSerial, "X509IssuerName").InnerText = signerData.IssuerName;
            AppendDs(issuerSerial, "X509SerialNumber").InnerText = signerData.SerialNumber;
        }

        if (!string.IsNullOrEmpty(signerData.SubjectName))
        {
            x509Data.InsertBefore(CreateDs(doc, "X509SubjectName"), first)!.InnerText = signerData.SubjectName;
        }

        return doc;
    }

    /// <summary>
    /// Разбирает отделенную подпись и сверяет хэши ссылок, которые считает .NET (SHA-2);
    /// хэши ГОСТ не сверяются. Значение подписи проверяет сервис по <see cref="XmlSignatureData.C14Data"/>.
    /// </summary>
    /// <param name="data">Подписанный XML документ</param>
    /// <param name="signature">XML подписи</param>
    /// <param name="token">Токен отмены операции</param>
    /// <exception cref="CryptographicException">Подпись некорректна или данные изменены</exception>
    public async Task<XmlSignatureData> GetXmlSignatureData(Stream data, byte[] signature, CancellationToken token)
    {
        ArgumentNullException.ThrowIfNull(data);
        ArgumentNullException.ThrowIfNull(signature);

        XmlElement signatureElement;
        try
        {
            // Only XmlException is wrapped here; a document without ds:Signature already throws
            // CryptographicException from GetSignature.
            signatureElement = GetSignature(LoadXml(signature));
        }
        catch (XmlException ex)
        {
            throw new CryptographicException($"XML подписи некорректен: {ex.Message}", ex);
        }

        // The canonical SignedInfo is the data the service verifies the signature value over, and
        // it is returned as C14Data.
        var c14Data = CanonicalizeSignedInfo(signatureElement, out var signedInfo);
        var signatureMethod = GetChild(signedInfo, "SignatureMethod").GetAttribute("Algorithm");
        // The reported hash OID comes from SignatureMethod, not from DigestMethod; for example,
        // ".../xmldsig-more#ecdsa-sha384" gives 2.16.840.1.101.3.4.2.2.
        var hashAlg = HashAlgorithms.FirstOrDefault(h => h.SignatureUris.Contains(signatureMethod))
            ?? throw new CryptographicException($"Алгоритм подписи '{signatureMethod}' не поддерживается");

        var signatureValue = FromBase64(GetChild(signatureElement, "SignatureValue").InnerText, "SignatureValue");
        // An empty SignatureValue, as in a template that was never filled in, is rejected.
        if (signatureValue.Length == 0)
        {
            throw new CryptographicException("XML подпись не содержит значения подписи");
        }

        // Only direct ds:Reference children of SignedInfo are counted.
        var references = signedInfo.ChildNodes.OfType<XmlElement>().Where(e => IsDs(e, "Reference")).ToList();
        if (references.Count == 0)
        {
            throw new CryptographicException("XML подпись не содержит ссылок на подписанные данные");
        }

        // The data are parsed only once a reference needs them. If no reference has a LocalHash,
        // as when all use GOST digests, the data stream is never read.
        XmlDocument? dataDoc = null;
        foreach (var reference in references)
        {
            var digestMethod = GetChild(reference, "DigestMethod").GetAttribute("Algorithm");
            var localHash = HashAlgorithms.FirstOrDefault(h => h.DigestUri == digestMethod)?.LocalHash;
            if (localHash is null)
            {
                // Хэш ГОСТ вычисляется только сервисом
                continue;
            }

            dataDoc ??= LoadXml(await StreamHelper.ReadAllBytesAsync(data, token));

            var uri = reference.GetAttribute("URI");
            // With no Transforms, inclusive C14N without comments is the default. Several
            // transforms are applied in order, and any transform that is not a canonicalization,
            // such as enveloped-signature, throws in CreateC14NTransform.
            var transforms = FindChild(reference, "Transforms")?.ChildNodes.OfType<XmlElement>()
                .Where(e => IsDs(e, "Transform")).Select(e => e.GetAttribute("Algorithm")).ToArray();
            var canonical = Canonicalize(IsolateReference(dataDoc, uri),
                transforms is { Length: > 0 } ? transforms : [SignedXml.XmlDsigC14NTransformUrl]);
            var expected = FromBase64(GetChild(reference, "DigestValue").InnerText, "DigestValue");

            // FixedTimeEquals returns false when the lengths differ, so a digest of the wrong size
            // throws as well.
            if (!CryptographicOperations.FixedTimeEquals(localHash(canonical), expected))
            {
                throw new CryptographicException(
                    $"Хэш-значение ссылки '{uri}' не совпадает: подписанные данные были изменены");
            }
        }

        return new XmlSignatureData
        {
            CertRawData = GetCertificate(signatureElement),
            C14Data = c14Data,
            SignatureValue = signatureValue,
            HashAlgorithm = hashAlg.Oid
        };
    }

    /// <summary>
    /// Выбирает URI SignatureMethod по алгоритму хэширования и алгоритму ключа сертификата
    /// </summary>
    private static string SelectSignatureUri(HashAlgorithmInfo hashAlg, CertificateX500 certificate)
    {
        // An explicit KeyAlgorithm takes precedence; otherwise the OID is read from RawData, which
        // gives an empty string if RawData cannot be read.
        var keyAlg = string.IsNullOrEmpty(certificate.KeyAlgorithm)
            ? ReadKeyAlgorithm(certificate.RawData)
            : certificate.KeyAlgorithm;
        // Only the GOST entries have a single signature URI.
        var gostHash = hashAlg.SignatureUris.Length == 1;

        // Example: SHA-256 with key OID 1.2.840.10045.2.1 gives ecdsa-sha256. An RSA key OID or an
        // empty key OID gives rsa-sha256. A GOST hash always takes its only URI.
        return gostHash || !keyAlg.StartsWith("1.2.840.10045.", StringComparison.Ordinal)
            ? hashAlg.SignatureUris[0]
            : hashAlg.SignatureUris[1];
    }

    /// <summary>
    /// Возвращает OID алгоритма открытого ключа из "тела" сертификата (пустая строка, если не удалось)
    /// </summary>
    private static string ReadKeyAlgorithm(byte[] rawData)
    {
        if (rawData is null || rawData.Length == 0)
        {
            return string.Empty;
        }

        try
        {
            // A certificate that fails to parse with CryptographicException gives an empty string,
            // which SelectSignatureUri treats as a non-EC key.
            using var certificate = X509CertificateLoader.LoadCertificate(rawData);
            return certificate.PublicKey.Oid.Value ?? string.Empty;
        }
        catch (CryptographicException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Канонизирует SignedInfo в контексте элемента Signature (с пространствами имен предков)
    /// по алгоритму из CanonicalizationMethod
    /// </summary>
    private static byte[] CanonicalizeSignedInfo(XmlElement signature, out XmlElement signedInfo)
    {
        signedInfo = GetChild(signature, "SignedInfo");
        var c14nAlg = GetChild(signedInfo, "CanonicalizationMethod").GetAttribute("Algorithm");
        // Comments are kept here; whether they appear in the output is decided by the
        // CanonicalizationMethod, because only the "with comments" variants keep them.
        return Canonicalize(Isolate(signedInfo, discardComments: false), [c14nAlg]);
    }

    /// <summary>
    /// Выделяет данные ссылки: "" - весь документ, "#Id" - элемент с атрибутом Id (ID, id).
    /// Комментарии исключаются, как для таких URI требует XMLDSig.
    /// </summary>
    private static XmlDocument IsolateReference(XmlDocument document, string uri)
    {
        if (uri.Length == 0)
        {
            // The document is cloned before its comments are removed, so dataDoc stays intact for
            // the remaining references.
            return DiscardComments((XmlDocument)document.CloneNode(true));
        }

        // Only "" and "#Id" are accepted; "#" on its own also throws.
        if (uri[0] != '#' || uri.Length == 1)
        {
            throw new CryptographicException($"Ссылка '{uri}' не поддерживается: допустимы \"\" и \"#Id\"");
        }

        var id = uri[1..];
        XmlElement? found = null;
        // Elements are searched in document order and the first match on Id, ID or id is used;
        // later elements with the same value are not considered.
        foreach (XmlElement element in document.GetElementsByTagName("*"))
        {
            if (element.GetAttribute("Id") == id || element.GetAttribute("ID") == id || element.GetAttribute("id") == id)
            {
                found = element;
                break;
            }
        }

        return Isolate(found ?? throw new CryptographicException($"Элемент с идентификатором '{id}' не найден"),
            discardComments: true);
    }

    /// <summary>
    /// Копирует элемент в отдельный документ с объявлениями пространств имен его предков
    /// </summary>
    private static XmlDocument Isolate(XmlElement element, bool discardComments)
    {
        var doc = new XmlDocument { PreserveWhitespace = true };
        // The element is deep-imported into a new document, so the source document is not
        // modified.
        var root = (XmlElement)doc.AppendChild(doc.ImportNode(element, true))!;
        // The walk goes from the nearest parent outward, and an attribute already present on root
        // is skipped. The nearest declaration of each prefix therefore wins, and one on the
        // element itself takes precedence over all of them. Only namespace declarations are
        // copied.
        for (var parent = element.ParentNode as XmlElement; parent is not null; parent = parent.ParentNode as XmlElement)
        {
            foreach (XmlAttribute attribute in parent.Attributes)
            {
                if ((attribute.Prefix == "xmlns" || attribute.Name == "xmlns") && !root.HasAttribute(attribute.Name))
                {
                    root.SetAttributeNode((XmlAttribute)doc.ImportNode(attribute, true));
                }
            }
        }

        return discardComments ? DiscardComments(doc) : doc;
    }

    private static XmlDocument DiscardComments(XmlDocument doc)
    {
        // All matches are collected into a list before any node is removed, so nothing is removed
        // while the query result is still being enumerated.
        foreach (var comment in doc.SelectNodes("//comment()")!.Cast<XmlNode>().ToList())
        {
            comment.ParentNode!.RemoveChild(comment);
        }

        return doc;
    }

    /// <summary>
    /// Последовательно применяет преобразования канонизации и возвращает октеты
    /// </summary>
    private static byte[] Canonicalize(XmlDocument document, string[] algorithms)
    {
        // Each transform takes the previous transform's Stream output as its input. Every caller
        // passes at least one algorithm, so input is a Stream by the time of the cast below.
        object input = document;
        foreach (var algorithm in algorithms)
        {
            var transform = CreateC14NTransform(algorithm);
            // With a null resolver, the transform does not resolve external resources.
            transform.Resolver = null!;
            transform.LoadInput(input);
            input = transform.GetOutput(typeof(Stream));
        }

        using var output = (Stream)input;
        using var buffer = new MemoryStream();
        output.CopyTo(buffer);
        return buffer.ToArray();
    }

    /// <summary>
    /// Создает преобразование канонизации по URI алгоритма
    /// </summary>
    private static Transform CreateC14NTransform(string algorithm) => algorithm switch
    {
        SignedXml.XmlDsigC14NTransformUrl => new XmlDsigC14NTransform(false),
        SignedXml.XmlDsigC14NWithCommentsTransformUrl => new XmlDsigC14NTransform(true),
        SignedXml.XmlDsigExcC14NTransformUrl => new XmlDsigExcC14NTransform(false),
        SignedXml.XmlDsigExcC14NWithCommentsTransformUrl => new XmlDsigExcC14NTransform(true),
        _ => throw new CryptographicException($"Алгоритм канонизации '{algorithm}' не поддерживается")
    };

    /// <summary>
    /// Загружает XML с сохранением пробелов, без обработки DTD и внешних ресурсов
    /// </summary>
    private static XmlDocument LoadXml(byte[] data)
    {
        // DTDs are ignored and neither the reader nor the document has a resolver, so no external
        // entity is fetched. Whitespace is preserved so that the canonical bytes follow the source
        // text.
        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
        using var reader = XmlReader.Create(new MemoryStream(data), settings);
        var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
        doc.Load(reader);
        return doc;
    }

    private static XmlElement GetSignature(XmlDocument doc)
    {
        // The root is returned when it is itself ds:Signature; otherwise the first ds:Signature
        // anywhere in the tree is used, so a signature inside a larger document is also found.
        if (doc.DocumentElement is { } root && IsDs(root, "Signature"))
        {
            return root;
        }

        return doc.GetElementsByTagName("Signature", DsNamespace).OfType<XmlElement>().FirstOrDefault()
            ?? throw new CryptographicException("XML не содержит элемента ds:Signature");
    }

    private static byte[] GetCertificate(XmlElement signature)
    {
        // FindChild accepts null, so a missing element at any level gives null and then an empty
        // array.
        var text = FindChild(FindChild(FindChild(signature, "KeyInfo"), "X509Data"), "X509Certificate")?.InnerText;
        return string.IsNullOrWhiteSpace(text) ? [] : FromBase64(text, "X509Certificate");
    }

    private static byte[] FromBase64(string text, string elementName)
    {
        try
        {
            // Convert.FromBase64String also skips whitespace inside the text, so base64 that has
            // been wrapped across lines is accepted.
            return Convert.FromBase64String(text.Trim());
        }
        catch (FormatException ex)
        {
            throw new CryptographicException($"Элемент ds:{elementName} содержит некорректное значение base64", ex);
        }
    }

    /// <summary>
    /// Elements are matched by namespace URI and local name, so any prefix, or a default namespace,
    /// counts.
    /// </summary>
    private static bool IsDs(XmlElement element, string localName) =>
        element.LocalName == localName && element.NamespaceURI == DsNamespace;

    /// <summary>
    /// Only direct element children are searched, and the first match is returned.
    /// </summary>
    private static XmlElement? FindChild(XmlElement? parent, string localName) =>
        parent?.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => IsDs(e, localName));

    private static XmlElement GetChild(XmlElement parent, string localName) =>
        FindChild(parent, localName)
        ?? throw new CryptographicException($"XML подпись не содержит элемента ds:{localName} в ds:{parent.LocalName}");

    private static XmlElement CreateDs(XmlDocument doc, string localName) =>
        doc.CreateElement(DsPrefix, localName, DsNamespace);

    /// <summary>
    /// When the parent is the document itself, it is used as the owner. The new element is appended
    /// last, so the order of calls decides the element order in the template.
    /// </summary>
    private static XmlElement AppendDs(XmlNode parent, string localName) =>
        (XmlElement)parent.AppendChild(CreateDs(parent as XmlDocument ?? parent.OwnerDocument!, localName))!;
}
