// Заглушка (stand-in) криптосервиса для тестов и примера: сведения о сертификате в форме, которую ждёт клиент.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

namespace BellariaService;

/// <summary>
/// Строит JSON сведений о сертификате (поля CertInfoDto клиента): даты yyyy-MM-ddTHH:mm:ssZ, теги «OID=значение»
/// построчно, алгоритмы в виде «имя (OID)», статус цепочки флагами X509ChainStatusFlags, издатель — вложенно.
/// </summary>
internal sealed class CertInfoBuilder(CertStore store)
{
    private static readonly HashAlgorithmName[] Sha2 = [HashAlgorithmName.SHA256, HashAlgorithmName.SHA384, HashAlgorithmName.SHA512];

    public JsonObject Build(X509Certificate2 cert, IEnumerable<X509Certificate2>? extra = null) =>
        BuildAt(store.Validate(cert, extra), 0, cert);

    private JsonObject BuildAt(ChainResult chain, int index, X509Certificate2 cert)
    {
        long code = index == 0 ? chain.Code : chain.ElementCodes.Skip(index).Aggregate(0L, (acc, c) => acc | c);
        var (issuerUid, subjectUid) = Asn.UniqueIds(cert.RawData);
        var usage = cert.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault()?.KeyUsages ?? X509KeyUsageFlags.None;
        var usageNames = Enum.GetValues<X509KeyUsageFlags>()
            .Where(f => f != X509KeyUsageFlags.None && usage.HasFlag(f)).Select(f => f.ToString()).ToArray();
        var hash = KeyOps.DefaultHash(cert);
        var hashes = Sha2.Prepend(hash).Distinct().Select(h => NameAndOid(KeyOps.HashOid(h)));
        string subject = cert.Subject, issuer = cert.Issuer;
        string from = Dispatcher.Iso(cert.NotBefore), to = Dispatcher.Iso(cert.NotAfter);

        return new JsonObject
        {
            ["Id"] = cert.Thumbprint,
            ["Type"] = "X509",
            ["Validity"] = code == 0 ? "Valid" : "Invalid",
            ["ValidityNumber"] = code,
            ["ValidityStatus"] = code,
            ["Version"] = cert.Version.ToString(),
            ["Serial"] = cert.SerialNumber,
            ["SignatureAlg"] = cert.SignatureAlgorithm.Value,
            ["HashAlg"] = KeyOps.HashOid(hash),
            ["Thumbprint"] = cert.Thumbprint,
            ["Issuer"] = issuer,
            ["OIDIssuer"] = OidPairs(cert.IssuerName),
            ["X500NameIssuer"] = issuer,
            ["ValidFrom"] = from,
            ["ValidFromUTC"] = from,
            ["ValidTo"] = to,
            ["ValidToUTC"] = to,
            ["Description"] = subject,
            ["Subject"] = subject,
            ["OIDDescription"] = OidPairs(cert.SubjectName),
            ["X500Subject"] = subject,
            ["X500Description"] = subject,
            ["X500NameDescription"] = subject,
            ["SubjectTags"] = Tags(cert.SubjectName),
            ["IssuerTags"] = Tags(cert.IssuerName),
            ["PublicKeyAlg"] = NameAndOid(cert.PublicKey.Oid.Value ?? string.Empty),
            ["PublicKey"] = Convert.ToHexString(cert.PublicKey.EncodedKeyValue.RawData),
            ["PublicKeyParams"] = Convert.ToHexString(cert.PublicKey.EncodedParameters?.RawData ?? []),
            ["HasPrivateKey"] = cert.HasPrivateKey,
            ["IssuerUniqueId"] = issuerUid,
            ["SubjectUniqueId"] = subjectUid,
            ["PublicKeyHashAlgs"] = string.Join("\r\n", hashes),
            ["RawData"] = Convert.ToBase64String(cert.RawData),
            ["KeyUsage"] = (int)usage,
            ["KeyUsageStr"] = string.Join(", ", usageNames),
            ["KeyUsageArray"] = new JsonArray(usageNames.Select(n => (JsonNode)n).ToArray()),
            ["Error"] = string.Empty,
            ["Extensions"] = Extensions(cert.Extensions),
            ["IssuerCert"] = index + 1 < chain.Path.Length ? BuildAt(chain, index + 1, chain.Path[index + 1]) : null
        };
    }

    /// <summary>«имя (OID)», где имя понимает <see cref="Oid"/>; без известного имени — «OID (OID)».</summary>
    public static string NameAndOid(string oid) =>
        $"{(new Oid(oid).FriendlyName is { Length: > 0 } name ? name : oid)} ({oid})";

    /// <summary>Элементы имени: OID и значение (повторы одного OID склеены через запятую).</summary>
    public static List<(string Oid, string Value)> Rdns(X500DistinguishedName dn)
    {
        var items = new List<(string Oid, string Value)>();
        try
        {
            foreach (var rdn in dn.EnumerateRelativeDistinguishedNames())
            {
                if (!rdn.HasMultipleElements && rdn.GetSingleElementType().Value is { } oid)
                    items.Add((oid, (rdn.GetSingleElementValue() ?? string.Empty).Replace("\r", " ").Replace("\n", " ")));
            }
        }
        catch (CryptographicException)
        {
            // Имя нестандартного вида: теги не выдаются.
        }
        return items.GroupBy(i => i.Oid).Select(g => (g.Key, string.Join(", ", g.Select(i => i.Value)))).ToList();
    }

    /// <summary>Строки «OID=значение» через CRLF.</summary>
    public static string Tags(X500DistinguishedName dn) =>
        string.Join("\r\n", Rdns(dn).Select(r => $"{r.Oid}={r.Value}"));

    /// <summary>Пары «OID="значение"» через запятую.</summary>
    public static string OidPairs(X500DistinguishedName dn) =>
        string.Join(", ", Rdns(dn).Select(r => $"{r.Oid}=\"{r.Value.Replace("\"", "")}\""));

    public static JsonArray Extensions(IEnumerable<X509Extension> extensions) =>
        new(extensions.Select(e => (JsonNode)new JsonObject
        {
            ["OidValue"] = e.Oid?.Value ?? string.Empty,
            ["OidFriendlyName"] = e.Oid?.FriendlyName ?? string.Empty,
            ["Critical"] = e.Critical,
            ["RawData"] = Convert.ToBase64String(e.RawData),
            ["FormattedData"] = e.Format(false)
        }).ToArray());
}
