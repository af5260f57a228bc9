/*
 * Turns each client operation into a typed request record, stamps it with the client id,
 * certificate store list and init string, and sends it through one messenger with either payload
 * bytes or a data stream. Small replies come back as typed response DTOs. Signing, hashing and
 * cipher calls get a raw result stream, which some methods read fully into a byte array and
 * dispose. The store set is mutable state shared by all later requests: SetStoreLocations replaces
 * it, and each request copies it when built, so a change affects only requests created afterwards.
 * Lists of certificate ids are sent as one semicolon-joined string.
 */
using Briraria.Bellaria.Crypto.Client.Application.Models;
using Briraria.Bellaria.Crypto.Client.Core.DTOs;
using Briraria.Bellaria.Crypto.Client.Core.DTOs.Requests;
using Briraria.Bellaria.Crypto.Client.Core.DTOs.Responses;
using Briraria.Bellaria.Crypto.Client.Core.Enums;
using Briraria.Bellaria.Crypto.Client.Infrastructure.Models;
using Briraria.Bellaria.Crypto.Common.Helpers;
using Microsoft.Extensions.Logging;

namespace Briraria.Bellaria.Crypto.Client.Infrastructure.Services;

/// <summary>
/// Обмен с сервисом КАРМА: формирует запросы для каждой операции клиента и передает их через <see cref="BellariaMessengerService"/>
/// </summary>
internal sealed class BellariaCommunicationService
{
    /// <summary>
    /// Passed as the module argument when a call names no module; methods with a nullable module
    /// parameter fall back to it.
    /// </summary>
    private const string NoModule = "";
    /// <summary>
    /// Joins several certificate ids into one request field, e.g. ["a","b"] is sent as "a;b".
    /// </summary>
    private const char ListSeparator = ';';

    private readonly ILogger<BellariaCommunicationService> _logger;
    private readonly BellariaMessengerService _messenger;
    /// <summary>
    /// Generated once per instance, so all requests from this service carry the same id, and a new
    /// instance gets a new one.
    /// </summary>
    private readonly string _clientId = Guid.NewGuid().ToString();
    private readonly string _initString;
    /// <summary>
    /// Not readonly because SetStoreLocations swaps in a new set; as a HashSet it drops duplicate
    /// store entries by their equality.
    /// </summary>
    private HashSet<StoreLocationInfo> _stores;

    /// <summary>
    /// Создает сервис обмена с КАРМА
    /// </summary>
    /// <param name="logger">Логгер</param>
    /// <param name="messengerFactory">Фабрика сервиса передачи сообщений</param>
    /// <param name="initString">Строка инициализации, передаваемая с каждым запросом</param>
    /// <param name="stores">Текущие хранилища сертификатов</param>
    /// <param name="connectionPoint">Точка подключения к сервису</param>
    public BellariaCommunicationService(
        ILogger<BellariaCommunicationService> logger,
        BellariaMessengerServiceFactory messengerFactory,
        string initString,
        HashSet<StoreLocationInfo> stores,
        ConnectionPointInfo connectionPoint)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        ArgumentNullException.ThrowIfNull(messengerFactory);
        ArgumentNullException.ThrowIfNull(connectionPoint);

        // A null init string becomes empty and a null store set becomes an empty set, so Init
        // never copies null into a request.
        _initString = initString ?? string.Empty;
        _stores = stores ?? [];
        ServerUrl = connectionPoint.Url;
        // The messenger is created once here and reused by every call; ServerUrl and the messenger
        // take the same connection Url.
        _messenger = messengerFactory.Create(connectionPoint.Url, connectionPoint.AccessToken!);

        _logger.LogTrace("BellariaCommunicationService: создан. ServerUrl={ServerUrl}, ClientId={ClientId}", ServerUrl, _clientId);
    }

    /// <summary>
    /// Адрес сервиса КАРМА
    /// </summary>
    public string ServerUrl { get; }

    /// <summary>
    /// Текущие хранилища сертификатов
    /// </summary>
    public IReadOnlyCollection<StoreLocationInfo> CurrentStores => _stores;

    /// <summary>
    /// Заменяет набор текущих хранилищ сертификатов
    /// </summary>
    public void SetStoreLocations(IEnumerable<StoreLocationInfo> stores)
    {
        // Copies the input into a fresh set instead of keeping the caller's collection, so later
        // changes to that collection have no effect; requests built earlier keep the array they
        // already took. A null argument throws from the HashSet constructor.
        _stores = new HashSet<StoreLocationInfo>(stores);

        _logger.LogTrace("SetStoreLocations: набор хранилищ заменен. Count={Count}", _stores.Count);
    }

    /// <summary>
    /// The type's parameterless constructor is where a request type sets its Mode, as
    /// CoSignStreamRequestDto does; Init then adds the shared fields.
    /// </summary>
    private T NewRequest<T>() where T : RequestBase, new() => Init(new T());

    /// <summary>
    /// A record with-expression returns a copy made by the copy constructor, not the same object,
    /// so callers must use the returned value. CurrentStores receives a fresh array snapshot of
    /// _stores taken at this moment.
    /// </summary>
    private T Init<T>(T request) where T : RequestBase => request with
    {
        ClientId = _clientId,
        CurrentStores = _stores.ToArray(),
        ExtInitParams = _initString
    };

    /// <summary>
    /// Takes ownership of the reply stream: it is disposed after reading, also when reading throws
    /// or is cancelled.
    /// </summary>
    private static async Task<byte[]> ReadPayloadAsync(Stream payload, CancellationToken token)
    {
        await using (payload)
        {
            return await StreamHelper.ReadAllBytesAsync(payload, token).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Проверка соединения с сервисом; при необходимости запрашивает сведения о версии
    /// </summary>
    public async Task<PingResponseDto> PingAsync(bool checkVersionInfo, CancellationToken token)
    {
        _logger.LogTrace("PingAsync: проверка соединения. CheckVersionInfo={CheckVersionInfo}", checkVersionInfo);

        // The ping is a POST with no payload bytes.
        var response = await _messenger.SendPostBytesAsync<PingResponseDto>(NewRequest<PingRequestDto>(), null, NoModule, token);

        if (checkVersionInfo)
        {
            // With checkVersionInfo a second GET request is made, and its result is placed into a
            // copy of the reply.
            response = response with { VersionInfo = await _messenger.SendGetAsync(NoModule, token) };
        }

        _logger.LogTrace("PingAsync: ответ получен. ErrorCode={ErrorCode}", response.ErrorCode);

        return response;
    }

    /// <summary>
    /// Список имен хранилищ в расположении
    /// </summary>
    public Task<GetStoreNamesResponseDto> ListStoreNamesAsync(string location, string address, CancellationToken token)
    {
        _logger.LogTrace("ListStoreNamesAsync: запрос хранилищ. Location={Location}, Address={Address}", location, address);

        var request = NewRequest<GetStoreNamesRequestDto>();
        // A null address is sent as an empty string, while location is passed unchanged.
        request.StoreAddress = new StoreAddressDto { Location = location, Address = address ?? string.Empty };

        return _messenger.SendPostBytesAsync<GetStoreNamesResponseDto>(request, null, NoModule, token);
    }

    /// <summary>
    /// Список сертификатов хранилища
    /// </summary>
    public Task<GetCertificateNamesResponseDto> ListCertificateNamesAsync(StoreAddressDto storeAddress, CancellationToken token)
    {
        _logger.LogTrace("ListCertificateNamesAsync: запрос сертификатов хранилища. Location={Location}, Name={Name}",
            storeAddress.Location, storeAddress.Name);

        var request = NewRequest<GetCertificateNamesRequestDto>();
        // The caller's StoreAddressDto object is placed into the request as is.
        request.StoreAddress = storeAddress;

        return _messenger.SendPostBytesAsync<GetCertificateNamesResponseDto>(request, null, NoModule, token);
    }

    /// <summary>
    /// Информация о сертификате по идентификатору
    /// </summary>
    public Task<CertInfoResponseDto> GetCertInfoAsync(string certId, CancellationToken token)
    {
        _logger.LogTrace("GetCertInfoAsync: запрос сертификата. CertId={CertId}", certId);

        var request = NewRequest<GetCertInfoRequestDto>();
        // The certificate id travels in SenderCertId, the field these requests use for the id of a
        // single certificate.
        request.SenderCertId = certId;

        return _messenger.SendPostBytesAsync<CertInfoResponseDto>(request, null, NoModule, token);
    }

    /// <summary>
    /// Установка сертификата (для модуля "ses" - данные владельца для выпуска сертификата)
    /// </summary>
    public Task<ListCertInfoResponseDto> SetCertAsync(byte[]? data, string? module, CancellationToken token)
    {
        _logger.LogTrace("SetCertAsync: установка сертификата. Module={Module}, DataLength={DataLength}", module, data?.Length ?? 0);

        // The certificate bytes go as payload, not inside the request; a null module falls back to
        // NoModule.
        return _messenger.SendPostBytesAsync<ListCertInfoResponseDto>(NewRequest<SetCertRequestDto>(), data, module ?? NoModule, token);
    }

    /// <summary>
    /// Установка сертификата с закрытым ключом (PFX)
    /// </summary>
    public Task<ListCertInfoResponseDto> SetCertWithPrivateKeyAsync(byte[]? data, string? password, CancellationToken token)
    {
        _logger.LogTrace("SetCertWithPrivateKeyAsync: установка PFX. DataLength={DataLength}", data?.Length ?? 0);

        var request = NewRequest<SetCertWithPrivateKeyRequestDto>();
        // The PFX password travels in the request's Params field, while the PFX bytes are the
        // payload.
        request.Params = password;

        return _messenger.SendPostBytesAsync<ListCertInfoResponseDto>(request, data, NoModule, token);
    }

    /// <summary>
    /// Информация о списке сертификатов
    /// </summary>
    public Task<ListCertInfoResponseDto> GetListCertInfoAsync(string[] certIds, CancellationToken token)
    {
        _logger.LogTrace("GetListCertInfoAsync: запрос сертификатов. Count={Count}", certIds.Length);

        var request = NewRequest<GetListCertInfoRequestDto>();
        // Several ids share the single SenderCertId field, e.g. ["c1","c2","c3"] is sent as
        // "c1;c2;c3"; an empty array gives an empty string.
        request.SenderCertId = string.Join(ListSeparator, certIds);

        return _messenger.SendPostBytesAsync<ListCertInfoResponseDto>(request, null, NoModule, token);
    }

    /// <summary>
    /// Разбор сертификата без установки
    /// </summary>
    public Task<ListCertInfoResponseDto> ParseCertDefaultDnFormatAsync(byte[]? data, CancellationToken token)
    {
        _logger.LogTrace("ParseCertDefaultDnFormatAsync: разбор сертификата. DataLength={DataLength}", data?.Length ?? 0);

        // The certificate bytes are sent as payload.
        return _messenger.SendPostBytesAsync<ListCertInfoResponseDto>(NewRequest<ParseCertDefaultDnFormatDto>(), data, NoModule, token);
    }

    /// <summary>
    /// Информация о подписи данных; без подписи поток данных - присоединенная подпись
    /// </summary>
    public Task<SignInfoResponseDto> GetSignInfoAsync(Stream dataStream, byte[]? signatureData, string? bellariaMode,
        CancellationToken token)
    {
        _logger.LogTrace("GetSignInfoAsync: запрос информации о подписи. Module={Module}, SignatureLength={SignatureLength}",
            bellariaMode, signatureData?.Length ?? 0);

        var request = NewRequest<GetSignInfoRequestDto>();
        // A null or empty signature selects attached mode. In that mode the data stream itself
        // carries the signature and SendSignData is set empty.
        request.IsAttached = signatureData is null || signatureData.Length == 0;
        // In detached mode the signature is sent base64 inside the request while the stream
        // carries the signed data; e.g. a 3-byte signature becomes a 4-character string.
        request.SendSignData = request.IsAttached ? string.Empty : Convert.ToBase64String(signatureData!);

        return _messenger.SendPostStreamAsync<SignInfoResponseDto>(request, dataStream, bellariaMode ?? NoModule, token);
    }

    /// <summary>
    /// Информация о подписи без исходных данных
    /// </summary>
    public Task<SignInfoResponseDto> GetSignInfoAsync(byte[]? signatureData, string? bellariaMode, CancellationToken token)
    {
        _logger.LogTrace("GetSignInfoAsync: запрос информации о подписи без данных. Module={Module}, SignatureLength={SignatureLength}",
            bellariaMode, signatureData?.Length ?? 0);

        var request = NewRequest<GetSignInfoRequestDto>();
        // A null signature is encoded from an empty array, giving an empty string. IsAttached is
        // not set here, and only the request is posted, with no data.
        request.SendSignData = Convert.ToBase64String(signatureData ?? []);

        return _messenger.SendPostBytesAsync<SignInfoResponseDto>(request, null, bellariaMode ?? NoModule, token);
    }

    /// <summary>
    /// Проверка подписи в заданном режиме (подпись, RAW подпись, подпись сертификата или CRL)
    /// </summary>
    public Task<VerifyResultResponseDto> VerifyAsync(Stream dataStream, byte[]? signatureData, string? certId, string? hashAlg,
        BellariaModeEnum mode, CancellationToken token)
    {
        _logger.LogTrace("VerifyAsync: проверка. Mode={Mode}, CertId={CertId}, HashAlg={HashAlg}", mode, certId, hashAlg);

        // Built with an explicit constructor because the mode comes from the caller. Init then
        // copies the request through VerifyRequestDto's copy constructor, which is why that
        // constructor carries SenderCertId, HashAlg and SendSignData. Unlike GetSignInfoAsync, a
        // null signature stays null here instead of becoming empty.
        var request = Init(new VerifyRequestDto(mode)
        {
            SenderCertId = certId,
            HashAlg = hashAlg,
            SendSignData = signatureData is null ? null : Convert.ToBase64String(signatureData)
        });

        return _messenger.SendPostStreamAsync<VerifyResultResponseDto>(request, dataStream, NoModule, token);
    }

    /// <summary>
    /// RAW подпись данных
    /// </summary>
    public async Task<byte[]> SignRawAsync(Stream dataStream, string certId, string hashAlg, CancellationToken token)
    {
        _logger.LogTrace("SignRawAsync: RAW подпись. CertId={CertId}, HashAlg={HashAlg}", certId, hashAlg);

        var request = NewRequest<SignRawRequestDto>();
        request.SenderCertId = certId;
        request.HashAlg = hashAlg;

        // The reply stream holds the raw signature; ReadPayloadAsync reads it into bytes and
        // disposes it.
        return await ReadPayloadAsync(await _messenger.SendPostStreamAsync(request, dataStream, NoModule, token), token);
    }

    /// <summary>
    /// Подпись значения хэша
    /// </summary>
    public async Task<byte[]> SignHashAsync(byte[]? hashData, string certId, CancellationToken token)
    {
        _logger.LogTrace("SignHashAsync: подпись хэша. CertId={CertId}", certId);

        var request = NewRequest<SignHashRequestDto>();
        request.SenderCertId = certId;

        // The hash value is sent as payload bytes, and the signature comes back as a stream that
        // is read fully.
        return await ReadPayloadAsync(await _messenger.SendPostBytesAsync(request, hashData, NoModule, token), token);
    }

    /// <summary>
    /// Хэш потока данных
    /// </summary>
    public async Task<byte[]> ComputeHashAsync(Stream dataStream, string certId, string hashAlg, CancellationToken token)
    {
        _logger.LogTrace("ComputeHashAsync: хэш потока. CertId={CertId}, HashAlg={HashAlg}", certId, hashAlg);

        // Same request as the byte overload; only the transport differs, with the data sent as a
        // stream.
        return await ReadPayloadAsync(await _messenger.SendPostStreamAsync(NewHashRequest(certId, hashAlg), dataStream, NoModule, token), token);
    }

    /// <summary>
    /// Хэш данных (используется и для подготовки XML подписи)
    /// </summary>
    public async Task<byte[]> ComputeHashAsync(byte[]? data, string certId, string hashAlg, CancellationToken token)
    {
        _logger.LogTrace("ComputeHashAsync: хэш данных. CertId={CertId}, HashAlg={HashAlg}", certId, hashAlg);

        return await ReadPayloadAsync(await _messenger.SendPostBytesAsync(NewHashRequest(certId, hashAlg), data, NoModule, token), token);
    }

    /// <summary>
    /// Shared by both ComputeHashAsync overloads so the stream and byte forms send identical
    /// request fields.
    /// </summary>
    private ComputeHashRequestDto NewHashRequest(string certId, string hashAlg)
    {
        var request = NewRequest<ComputeHashRequestDto>();
        request.SenderCertId = certId;
        request.HashAlg = hashAlg;

        return request;
    }

    /// <summary>
    /// Отсоединенная подпись потока данных
    /// </summary>
    public Task<Stream> SignStreamAsync(Stream dataStream, string certId, CertInclude include, string? bellariaMode = null,
        byte[]? attrCertData = null, CancellationToken token = default)
    {
        _logger.LogTrace("SignStreamAsync: подпись потока. CertId={CertId}, Include={Include}, Module={Module}, HasAttrCert={HasAttrCert}",
            certId, include, bellariaMode, attrCertData is not null);

        var request = NewRequest<SignStreamRequestDto>();
        request.SenderCertId = certId;
        request.CertInclude = include;
        // An attribute certificate, if given, is embedded base64 in the request; null leaves
        // AttrCert null.
        request.AttrCert = attrCertData is null ? null : Convert.ToBase64String(attrCertData);

        // The result stream is returned unread, so reading and disposing it are left to the
        // caller; the same holds for the other Task<Stream> methods here.
        return _messenger.SendPostStreamAsync(request, dataStream, bellariaMode ?? NoModule, token);
    }

    /// <summary>
    /// Шифрование потока для получателей
    /// </summary>
    public Task<Stream> EncryptStreamAsync(Stream dataStream, string senderCertId, string[] recipientCertIds, CancellationToken token)
    {
        _logger.LogTrace("EncryptStreamAsync: шифрование. SenderCertId={SenderCertId}, RecipientsCount={RecipientsCount}",
            senderCertId, recipientCertIds.Length);

        var request = NewRequest<EncryptRequestDto>();
        request.SenderCertId = senderCertId;
        // All recipients share one field, e.g. ["r1","r2"] is sent as "r1;r2".
        request.RecipientCertId = string.Join(ListSeparator, recipientCertIds);

        return _messenger.SendPostStreamAsync(request, dataStream, NoModule, token);
    }

    /// <summary>
    /// Расшифрование потока
    /// </summary>
    public Task<Stream> DecryptStreamAsync(Stream encStream, string recipientCertId, CancellationToken token)
    {
        _logger.LogTrace("DecryptStreamAsync: расшифрование. RecipientCertId={RecipientCertId}", recipientCertId);

        var request = NewRequest<DecryptRequestDto>();
        request.RecipientCertId = recipientCertId;

        // The encrypted data goes as the stream, and the recipient id selects the certificate in
        // the request.
        return _messenger.SendPostStreamAsync(request, encStream, NoModule, token);
    }

    /// <summary>
    /// Список получателей зашифрованных данных
    /// </summary>
    public async Task<IReadOnlyList<string>> ListEncryptionRecipientsAsync(Stream dataStream, CancellationToken token)
    {
        _logger.LogTrace("ListEncryptionRecipientsAsync: запрос получателей.");

        var response = await _messenger.SendPostStreamAsync<ListEncryptionRecipientsResponseDto>(
            NewRequest<ListEncryptionRecipientsRequestDto>(), dataStream, NoModule, token);

        // Only the certificate list of the reply is returned; other reply fields are not passed
        // on.
        return response.Certificates;
    }

    /// <summary>
    /// Разбор атрибутного сертификата
    /// </summary>
    public Task<AttrCertInfoResponseDto> ParseAttrCertInfoAsync(byte[]? data, CancellationToken token)
    {
        _logger.LogTrace("ParseAttrCertInfoAsync: разбор атрибутного сертификата. DataLength={DataLength}", data?.Length ?? 0);

        // The attribute certificate bytes go as payload.
        return _messenger.SendPostBytesAsync<AttrCertInfoResponseDto>(NewRequest<ParseAttrCertInfoRequestDto>(), data, NoModule, token);
    }

    /// <summary>
    /// Симметричное потоковое шифрование
    /// </summary>
    public Task<Stream> EncryptSymmetricStreamAsync(Stream dataStream, byte[] secret, CancellationToken token) =>
        SymmetricStreamAsync(new EncryptSymmetricStreamRequestDto { Key = secret }, dataStream, token);

    /// <summary>
    /// Симметричное потоковое расшифрование
    /// </summary>
    public Task<Stream> DecryptSymmetricStreamAsync(Stream encStream, byte[] secret, CancellationToken token) =>
        SymmetricStreamAsync(new DecryptSymmetricStreamRequestDto { Key = secret }, encStream, token);

    /// <summary>
    /// Симметричное блочное шифрование
    /// </summary>
    public Task<Stream> EncryptSymmetricBlockAsync(byte[]? data, byte[] secret, CancellationToken token) =>
        SymmetricBlockAsync(new EncryptSymmetricBlockRequestDto { Key = secret }, data, token);

    /// <summary>
    /// Симметричное блочное расшифрование
    /// </summary>
    public Task<Stream> DecryptSymmetricBlockAsync(byte[]? encData, byte[] secret, CancellationToken token) =>
        SymmetricBlockAsync(new DecryptSymmetricBlockRequestDto { Key = secret }, encData, token);

    /// <summary>
    /// Shared by the stream encrypt and decrypt wrappers. The request subclass carries the key and
    /// decides the mode. The wrappers build requests with object initializers instead of
    /// NewRequest, so Init must be applied here.
    /// </summary>
    private Task<Stream> SymmetricStreamAsync(SymmetricCipherRequestBase request, Stream dataStream, CancellationToken token)
    {
        _logger.LogTrace("SymmetricStreamAsync: симметричная операция над потоком. Mode={Mode}", request.Mode);

        // Init returns a copy, and it is that copy, with client id, stores and init string, that
        // is sent.
        return _messenger.SendPostStreamAsync(Init(request), dataStream, NoModule, token);
    }

    private Task<Stream> SymmetricBlockAsync(SymmetricCipherRequestBase request, byte[]? data, CancellationToken token)
    {
        _logger.LogTrace("SymmetricBlockAsync: симметричная операция над блоком. Mode={Mode}, DataLength={DataLength}",
            request.Mode, data?.Length ?? 0);

        // The block variant sends the data as payload bytes, yet the reply still comes back as an
        // unread stream for the caller.
        return _messenger.SendPostBytesAsync(Init(request), data, NoModule, token);
    }
}
