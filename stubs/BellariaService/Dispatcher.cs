// Заглушка (stand-in) криптосервиса для тестов и примера: разбор запросов и выбор операции.
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BellariaService;

/// <summary>
/// Ошибка операции, которая уходит клиенту кодом и текстом (16104 — нужен сертификат).
/// </summary>
internal sealed class ServiceException(long code, string message, string? needCertId = null) : Exception(message)
{
    public const long General = 16100;
    public const long NeedCert = 16104;

    public long Code { get; } = code;
    public string? NeedCertId { get; } = needCertId;

    public static ServiceException Need(string? certId, string what) =>
        new(NeedCert, $"{what}: '{certId}'", certId);
}

/// <summary>
/// Поля запроса клиента (JSON с именами в стиле PascalCase, перечисления числами).
/// </summary>
internal sealed class Request(JsonElement root, string module)
{
    public string Module { get; } = module;

    public JsonElement? Get(string name)
    {
        foreach (var p in root.EnumerateObject())
        {
            if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                return p.Value.ValueKind == JsonValueKind.Null ? null : p.Value;
        }
        return null;
    }

    public int Mode => Get("Mode") is { ValueKind: JsonValueKind.Number } v ? v.GetInt32() : -1;
    public ulong? StreamId => Get("StreamId") is { ValueKind: JsonValueKind.Number } v ? v.GetUInt64() : null;
    public bool Final => Get("StreamFinalChunk") is not { ValueKind: JsonValueKind.False };

    public string Str(string name) => Get(name) switch
    {
        { ValueKind: JsonValueKind.String } v => v.GetString() ?? string.Empty,
        { } v => v.ToString(),
        null => string.Empty
    };

    public bool Bool(string name) => Get(name) is { ValueKind: JsonValueKind.True };
    public int Int(string name) => Get(name) is { ValueKind: JsonValueKind.Number } v ? v.GetInt32() : 0;
    public byte[] Bytes(string name) => Str(name) is { Length: > 0 } s ? Convert.FromBase64String(s) : [];
    public string[] Ids(string name) => Str(name).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>Расположение первого хранилища запроса (по умолчанию sscu).</summary>
    public string Location =>
        Get("CurrentStores") is { ValueKind: JsonValueKind.Array } a && a.GetArrayLength() > 0
        && a[0].ValueKind == JsonValueKind.Object && a[0].TryGetProperty("Location", out var l)
        && l.GetString() is { Length: > 0 } s ? s : "sscu";

    public (string Location, string Name) StoreAddress =>
        Get("StoreAddress") is { ValueKind: JsonValueKind.Object } o
            ? (o.TryGetProperty("Location", out var l) ? l.GetString() ?? "" : "", o.TryGetProperty("Name", out var n) ? n.GetString() ?? "" : "")
            : ("", "");
}

/// <summary>
/// Принимает тело запроса (JSON, байт 0, фрагмент данных), собирает фрагменты по StreamId
/// и на последнем фрагменте выполняет операцию.
/// </summary>
internal sealed class Dispatcher
{
    public static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private sealed class Upload
    {
        public MemoryStream Data { get; } = new();
        public DateTime Touched { get; set; } = DateTime.UtcNow;
    }

    private readonly ConcurrentDictionary<ulong, Upload> _uploads = new();
    private readonly CertStore _store;
    private readonly CertInfoBuilder _info;
    private readonly AttrCertReader _attrCerts;
    private readonly CmsWork _cms;
    private long _lastStreamId;

    public Dispatcher(CertStore store)
    {
        _store = store;
        _info = new CertInfoBuilder(store);
        _attrCerts = new AttrCertReader(store, _info);
        _cms = new CmsWork(store, _info, _attrCerts);
    }

    public static string Iso(DateTime time) =>
        time.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

    public byte[] VersionInfo(string module) => Encoding.UTF8.GetBytes(VersionNode(module).ToJsonString(Json));

    private static JsonObject VersionNode(string module) => new()
    {
        ["AppName"] = "BellariaService (stand-in)",
        ["BellariaVersion"] = typeof(Dispatcher).Assembly.GetName().Version?.ToString() ?? "1.0.0",
        ["DefaultModule"] = module,
        ["SystemTime"] = Iso(DateTime.UtcNow),
        ["SystemInfo"] = $"{RuntimeInformation.OSDescription}; {RuntimeInformation.FrameworkDescription}"
    };

    public byte[] Handle(byte[] body, string module)
    {
        ulong? streamId = null;
        try
        {
            int zero = Array.IndexOf(body, (byte)0);
            var json = zero < 0 ? body.AsMemory() : body.AsMemory(0, zero);
            var payload = zero < 0 ? ReadOnlySpan<byte>.Empty : body.AsSpan(zero + 1);
            using var doc = JsonDocument.Parse(json);
            var request = new Request(doc.RootElement, module);

            Upload upload;
            if (request.StreamId is { } id)
            {
                streamId = id;
                if (!_uploads.TryGetValue(id, out upload!))
                    throw new ServiceException(ServiceException.General, $"unknown StreamId {id}");
            }
            else
            {
                Purge();
                streamId = (ulong)Interlocked.Increment(ref _lastStreamId);
                upload = _uploads[streamId.Value] = new Upload();
            }

            upload.Data.Write(payload);
            upload.Touched = DateTime.UtcNow;
            if (!request.Final)
                return Answer(0, string.Empty, null, streamId, null);

            _uploads.TryRemove(streamId.Value, out _);
            return Answer(0, string.Empty, null, streamId, Execute(request, upload.Data.ToArray()));
        }
        catch (Exception e)
        {
            if (streamId is { } id)
                _uploads.TryRemove(id, out _);
            var se = e as ServiceException;
            return Answer(se?.Code ?? ServiceException.General, e.Message, se?.NeedCertId, streamId, null);
        }
    }

    private void Purge()
    {
        var old = DateTime.UtcNow.AddMinutes(-10);
        foreach (var pair in _uploads.Where(p => p.Value.Touched < old).ToList())
            _uploads.TryRemove(pair.Key, out _);
    }

    private static byte[] Answer(long code, string message, string? needCertId, ulong? streamId, byte[]? payload)
    {
        var head = new JsonObject
        {
            ["ErrorCode"] = code,
            ["ErrorMessage"] = message,
            ["NeedCertId"] = needCertId,
            ["StreamId"] = streamId
        };
        var output = new MemoryStream();
        output.Write(Encoding.UTF8.GetBytes(head.ToJsonString(Json)));
        output.WriteByte(0);
        if (payload != null)
            output.Write(payload);
        return output.ToArray();
    }

    private static byte[] Dto(string name, JsonNode? value)
    {
        var dto = new JsonObject { ["ErrorCode"] = 0, ["ErrorMessage"] = string.Empty, ["NeedCertId"] = null, [name] = value };
        return Encoding.UTF8.GetBytes(dto.ToJsonString(Json));
    }

    private static JsonArray Items(IEnumerable<JsonNode?> items) => new(items.ToArray());

    private byte[] CertInfos(IEnumerable<X509Certificate2> certs) =>
        Dto("CertInfos", Items(certs.Select(c => _info.Build(c))));

    private byte[] Execute(Request r, byte[] data)
    {
        switch (r.Mode)
        {
            case 24: // TestConnection
                return Dto("VersionInfo", VersionNode(r.Module));
            case 37: // EnumStores
                return Dto("Stores", Items(_store.StoreNames(r.StoreAddress.Location).Select(n => (JsonNode)n)));
            case 38: // EnumCertificates
                var (location, name) = r.StoreAddress;
                return Dto("Certificates", Items(_store.Certificates(location, name).Select(c => (JsonNode)c.Thumbprint)));
            case 34: // GetCertificateInfoV2
                return Dto("CertInfo", _store.Find(r.Str("SenderCertId")) is { } cert ? _info.Build(cert) : null);
            case 70: // GetCertificateInfoMultiple
                return CertInfos(r.Ids("SenderCertId").Select(_store.Find).OfType<X509Certificate2>());
            case 45: // SetCertificateV2
                return CertInfos(r.Module.Equals("ses", StringComparison.OrdinalIgnoreCase)
                    ? [_store.InstallSes(data, r.Location)]
                    : Codec.LoadCertificates(data).Select(c => _store.Install(c, r.Location)).ToList());
            case 46: // SetCertificateWithPrivateKey
                return CertInfos(_store.InstallPfx(data, r.Get("Params")?.GetString(), r.Location));
            case 80: // ParseCertDefaultDnFormat
                return CertInfos(Codec.LoadCertificates(data));
            case 55: // StreamSignInfo
                return Dto("SignInfo", _cms.SignInfo(r, data));
            case 54: // StreamVerify
                return Dto("VerifyResult", _cms.Verify(r, data));
            case 52: // VerifyRaw
                return Dto("VerifyResult", _cms.VerifyRaw(r, data));
            case 71: // VerifyCertificateSignature
            case 72: // VerifyCRLSignature
                return Dto("VerifyResult", _cms.VerifySignedObject(r, data, isCertificate: r.Mode == 71));
            case 51: // SignRaw
                var signer = _store.FindWithKey(r.Str("SenderCertId"));
                return KeyOps.SignData(signer, data, KeyOps.HashOrDefault(r.Str("HashAlg"), signer));
            case 56: // SignHash
                return KeyOps.SignHash(_store.FindWithKey(r.Str("SenderCertId")), data);
            case 63: // StreamHash
                return KeyOps.Hash(HashForStream(r), data);
            case 53: // StreamSign
                return _cms.Sign(r, data);
            case 32: // StreamEncryptMultiple
                return _cms.Encrypt(r, data);
            case 33: // StreamDecode
                return _cms.Decrypt(r, data);
            case 41: // GetRecipientList
                return Dto("Certificates", Items(_cms.Recipients(data).Select(id => (JsonNode)id)));
            case 81: // ParseAttributeCertificate
                return Dto("AttrCertInfo", _attrCerts.Parse(Codec.Der(data)));
            case 87: // EncryptSymmetricBlock
            case 89: // EncryptSymmetricStream
                return KeyOps.Symmetric(encrypt: true, r.Bytes("params"), data);
            case 88: // DecryptSymmetricBlock
            case 90: // DecryptSymmetricStream
                return KeyOps.Symmetric(encrypt: false, r.Bytes("params"), data);
            default:
                throw new ServiceException(ServiceException.General, $"mode {r.Mode} is not supported by the stand-in service");
        }
    }

    private System.Security.Cryptography.HashAlgorithmName HashForStream(Request r)
    {
        if (KeyOps.ParseHash(r.Str("HashAlg")) is { } hash)
            return hash;
        string id = r.Str("SenderCertId");
        if (id.Length == 0)
            return System.Security.Cryptography.HashAlgorithmName.SHA256;
        return KeyOps.DefaultHash(_store.Find(id) ?? throw ServiceException.Need(id, "certificate not found"));
    }
}
