// Заглушка (stand-in) криптосервиса для тестов и примера: хранилища сертификатов в памяти.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace BellariaService;

/// <summary>
/// Результат построения цепочки: код (флаги X509ChainStatusFlags), текст, путь и коды его элементов.
/// </summary>
internal sealed record ChainResult(long Code, string Text, X509Certificate2[] Path, long[] ElementCodes);

/// <summary>
/// Хранилища сертификатов в памяти: расположение → имя хранилища → сертификаты. CertId — отпечаток.
/// </summary>
internal sealed class CertStore
{
    private static readonly string[] StandardNames = ["My", "Root", "CA", "AddressBook"];

    private readonly Dictionary<string, Dictionary<string, List<X509Certificate2>>> _locations =
        new(StringComparer.OrdinalIgnoreCase);
    private readonly object _lock = new();

    private Dictionary<string, List<X509Certificate2>> LocationOf(string location)
    {
        if (string.IsNullOrEmpty(location))
            location = "sscu";
        if (!_locations.TryGetValue(location, out var stores))
        {
            stores = new Dictionary<string, List<X509Certificate2>>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in StandardNames)
                stores[name] = [];
            _locations[location] = stores;
        }
        return stores;
    }

    public string[] StoreNames(string location)
    {
        lock (_lock)
            return LocationOf(location).Keys.ToArray();
    }

    public X509Certificate2[] Certificates(string location, string name)
    {
        lock (_lock)
            return LocationOf(location).TryGetValue(name, out var list) ? list.ToArray() : [];
    }

    private IEnumerable<(string Store, X509Certificate2 Cert)> Entries() =>
        _locations.Values.SelectMany(stores => stores.SelectMany(s => s.Value.Select(c => (s.Key, c))));

    /// <summary>Все сертификаты в порядке установки.</summary>
    public X509Certificate2[] All()
    {
        lock (_lock)
            return Entries().Select(e => e.Cert).ToArray();
    }

    public X509Certificate2[] Roots()
    {
        lock (_lock)
            return Entries().Where(e => e.Store.Equals("Root", StringComparison.OrdinalIgnoreCase)).Select(e => e.Cert).ToArray();
    }

    /// <summary>Ищет сертификат по отпечатку во всех хранилищах (экземпляр с закрытым ключом — первым).</summary>
    public X509Certificate2? Find(string? certId)
    {
        if (string.IsNullOrWhiteSpace(certId))
            return null;
        lock (_lock)
        {
            return Entries().Select(e => e.Cert)
                .Where(c => c.Thumbprint.Equals(certId.Trim(), StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(c => c.HasPrivateKey)
                .FirstOrDefault();
        }
    }

    public X509Certificate2 FindRequired(string? certId) =>
        Find(certId) ?? throw ServiceException.Need(certId, "certificate not found");

    public X509Certificate2 FindWithKey(string? certId) =>
        Find(certId) is { HasPrivateKey: true } cert ? cert : throw ServiceException.Need(certId, "certificate with a private key not found");

    /// <summary>Экземпляр из хранилища с тем же отпечатком, если он есть (ради закрытого ключа), иначе сам сертификат.</summary>
    public X509Certificate2 Prefer(X509Certificate2 cert) => Find(cert.Thumbprint) ?? cert;

    /// <summary>
    /// Устанавливает сертификат: с ключом — в My, самоподписанный — в Root, ЦС — в CA, прочие — в AddressBook.
    /// Уже установленный (тот же отпечаток) остаётся как был.
    /// </summary>
    public X509Certificate2 Install(X509Certificate2 cert, string location)
    {
        lock (_lock)
        {
            var existing = Entries().Select(e => e.Cert).Where(c => c.Thumbprint == cert.Thumbprint).OrderByDescending(c => c.HasPrivateKey).FirstOrDefault();
            if (existing != null && (existing.HasPrivateKey || !cert.HasPrivateKey))
                return existing;

            string store = cert.HasPrivateKey ? "My"
                : IsSelfSigned(cert) ? "Root"
                : cert.Extensions.OfType<X509BasicConstraintsExtension>().Any(b => b.CertificateAuthority) ? "CA"
                : "AddressBook";
            LocationOf(location)[store].Add(cert);
            return cert;
        }
    }

    public List<X509Certificate2> InstallPfx(byte[] pfx, string? password, string location)
    {
        X509Certificate2Collection loaded;
        try
        {
            loaded = X509CertificateLoader.LoadPkcs12Collection(Codec.Der(pfx), password,
                X509KeyStorageFlags.Exportable | X509KeyStorageFlags.EphemeralKeySet);
        }
        catch (CryptographicException e)
        {
            throw new ServiceException(ServiceException.General, $"PFX cannot be opened (wrong password or damaged data): {e.Message}");
        }
        return loaded.OrderByDescending(c => c.HasPrivateKey).Select(c => Install(c, location)).ToList();
    }

    /// <summary>Модуль ses: по данным пользователя (JSON SesCertInfo) выпускает самоподписанный сертификат RSA с новым ключом.</summary>
    public X509Certificate2 InstallSes(byte[] json, string location)
    {
        using var doc = JsonDocument.Parse(json);
        string Field(string name) => doc.RootElement.EnumerateObject()
            .FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Value is { ValueKind: JsonValueKind.String } v
            ? v.GetString()!.Trim() : string.Empty;

        var dn = new X500DistinguishedNameBuilder();
        void Add(string oid, string value)
        {
            if (value.Length > 0)
                dn.Add(oid, value);
        }
        if (Field("Country") is { Length: 2 } country && country.All(char.IsAsciiLetter))
            dn.AddCountryOrRegion(country.ToUpperInvariant());
        Add("2.5.4.7", Field("Locality"));
        Add("2.5.4.9", Field("Address"));
        Add("2.5.4.10", Field("Organization"));
        Add("2.5.4.11", Field("OrganizationUnit"));
        Add("2.5.4.12", Field("Title"));
        Add("2.5.4.4", Field("Surname"));
        Add("2.5.4.42", Field("GivenName"));
        Add("2.5.4.20", Field("Phone"));
        Add("2.5.4.5", Field("ID"));
        if (Field("Email") is { Length: > 0 } email && email.All(char.IsAscii))
            dn.AddEmailAddress(email);
        string cn = $"{Field("Surname")} {Field("GivenName")}".Trim();
        dn.AddCommonName(cn.Length > 0 ? cn : Field("ID") is { Length: > 0 } id ? id : "SES");

        var key = RSA.Create(2048);
        var request = new CertificateRequest(dn.Build(), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, critical: true));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, critical: false));
        var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddYears(1));
        return Install(cert, location);
    }

    /// <summary>
    /// Строит цепочку с доверием только к хранилищам Root этого сервиса. Издатели подбираются заранее по имени
    /// и по подписи (одноимённых сертификатов с разными ключами в тестах бывает много) из всех хранилищ
    /// и из <paramref name="extra"/>. Отзыв не проверяется.
    /// </summary>
    public ChainResult Validate(X509Certificate2 cert, IEnumerable<X509Certificate2>? extra = null)
    {
        var pool = All().Reverse().Concat(extra ?? []).ToList();
        var issuers = new List<X509Certificate2>();
        for (var current = cert; issuers.Count < 8 && !IsSelfSigned(current);)
        {
            var byName = pool.Where(c => c.SubjectName.RawData.AsSpan().SequenceEqual(current.IssuerName.RawData)).ToList();
            var next = byName.FirstOrDefault(c => SignedBy(current, c)) ?? byName.FirstOrDefault();
            if (next == null || issuers.Any(i => i.Thumbprint == next.Thumbprint))
                break;
            issuers.Add(next);
            if (!SignedBy(current, next))
                break;
            current = next;
        }

        var roots = Roots().Select(r => r.Thumbprint).ToHashSet();
        var chain = new X509Chain();
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        chain.ChainPolicy.DisableCertificateDownloads = true;
        chain.ChainPolicy.CustomTrustStore.AddRange(issuers.Prepend(cert).Where(c => roots.Contains(c.Thumbprint)).ToArray());
        chain.ChainPolicy.ExtraStore.AddRange(issuers.ToArray());

        bool ok = chain.Build(cert);
        var path = chain.ChainElements.Select(e => Prefer(e.Certificate)).ToArray();
        if (path.Length == 0)
            path = [cert];
        var codes = chain.ChainElements.Select(e => Flags(e.ChainElementStatus)).ToArray();
        long code = ok ? 0 : Flags(chain.ChainStatus);
        if (!ok && code == 0)
            code = (long)X509ChainStatusFlags.PartialChain;
        string text = code == 0 ? "The certificate chain is valid"
            : string.Join("; ", chain.ChainStatus.Select(s => s.StatusInformation.Trim()).Where(s => s.Length > 0).Distinct()) is { Length: > 0 } t ? t
            : ((X509ChainStatusFlags)code).ToString();
        return new ChainResult(code, text, path, codes);
    }

    private static bool IsSelfSigned(X509Certificate2 cert) =>
        cert.SubjectName.RawData.AsSpan().SequenceEqual(cert.IssuerName.RawData);

    /// <summary>Подписан ли сертификат ключом <paramref name="issuer"/>.</summary>
    private static bool SignedBy(X509Certificate2 cert, X509Certificate2 issuer)
    {
        try
        {
            var (tbs, algorithm, signature) = Asn.SplitSigned(cert.RawData);
            return KeyOps.HashOfSignatureOid(algorithm) is { } hash && KeyOps.VerifyData(issuer, tbs.Span, signature, hash);
        }
        catch (Exception e) when (e is CryptographicException or ServiceException or System.Formats.Asn1.AsnContentException)
        {
            return false;
        }
    }

    private static long Flags(IEnumerable<X509ChainStatus> statuses) =>
        statuses.Aggregate(0L, (acc, s) => acc | (long)s.Status);
}
