/*
 * Wraps a remote cryptography service behind the ICryptoClient methods. Each public method logs
 * its inputs, forwards the call to the injected BellariaCommunicationService, turns the returned
 * DTOs into model types such as CertInfo, SignInfo and VerifyResult, and either logs or rejects
 * empty results. The certificate store list lives inside that service: SetStoreLocations writes
 * it, and GetCurrentStoreLocations and the argument-less certificate listing read it back.
 * Signature inspection classifies the signature bytes with SignatureHelper and sends each type to
 * a matching service mode; XML signatures are parsed locally by an XmlCryptoService, their
 * embedded certificate is installed through SetCertAsync, and the canonicalized data is checked
 * with VerifyRawAsync. Building an XML signature takes two calls in order:
 * GetPreparedXmlSignatureAsync produces a PreparedXmlSignature, and BuildDsigSignatureXmlDocAsync
 * turns such an object into a Base64 XML document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Bellaria.Crypto.Client.Application.Extensions;
using Briraria.Bellaria.Crypto.Client.Application.Helpers;
using Briraria.Bellaria.Crypto.Client.Application.Interfaces;
using Briraria.Bellaria.Crypto.Client.Application.Models;
using Briraria.Bellaria.Crypto.Client.Core.DTOs;
using Briraria.Bellaria.Crypto.Client.Core.Enums;
using Briraria.Bellaria.Crypto.Client.Core.Extensions;
using Briraria.Bellaria.Crypto.Client.Infrastructure.Helpers;
using Briraria.Bellaria.Crypto.Client.Infrastructure.Services;
using Briraria.Bellaria.Crypto.Common.Exceptions;
using Briraria.Bellaria.Crypto.Common.Helpers;
using Briraria.Bellaria.Crypto.Xml.Application;
using Briraria.Bellaria.Crypto.Xml.Application.Models;
using Microsoft.Extensions.Logging;

namespace Briraria.Bellaria.Crypto.Client.Application
{
    /// <summary>
    /// Keeps no store list of its own: both SetStoreLocations and CurrentStores go to the injected
    /// service. Clients that share one service instance therefore share one store configuration,
    /// and a change made through one client is seen by the others.
    /// </summary>
    public class CryptoClient : ICryptoClient
    {
        /// <summary>
        /// Trace level carries per-call inputs and outcomes. Warning level marks empty service
        /// results, unknown signature types and failed pings, so a Warning threshold hides the
        /// normal flow and shows only those cases.
        /// </summary>
        private readonly ILogger<CryptoClient> _logger;
        /// <summary>
        /// Target of every remote call in this class. Error codes, timeouts and transport failures
        /// come from this service; this class only checks a few arguments, converts results and
        /// logs.
        /// </summary>
        private readonly BellariaCommunicationService _bellariaService;

        /// <summary>
        /// Read from the service on each access, so it always reflects the URL the service
        /// currently holds rather than a value captured at construction.
        /// </summary>
        public string ServerUrl => _bellariaService.ServerUrl;

        public StoreLocationInfo[] GetCurrentStoreLocations()
        {
            // ToArray gives the caller a new array on every call, so resizing the array or
            // replacing slots in it leaves the service's own list alone.
            return _bellariaService.CurrentStores.ToArray();
        }

        /// <summary>
        /// Создает экземпляр клиента для работы с сервисом КАРМА
        /// </summary>
        /// <param name="logger">Логгер подсистемы криптографии</param>
        /// <param name="bellariaService">Транспорт REST API КАРМА</param>
        internal CryptoClient(
            ILogger<CryptoClient> logger,
            BellariaCommunicationService bellariaService)
        {
            // Both dependencies are checked at construction, so a missing one fails here rather
            // than at the first method call. The constructor is internal, so instances are built
            // by code inside this assembly.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _bellariaService = bellariaService ?? throw new ArgumentNullException(nameof(bellariaService));

            _logger.LogTrace("CryptoClient: экземпляр клиента создан. BellariaServiceType={BellariaServiceType}",
                _bellariaService.GetType().Name);
        }


        /// <summary>
        /// Created per client rather than injected. It handles the local XML work in
        /// GetSignInfoDsigSignatureXmlAsync, GetPreparedXmlSignatureAsync and
        /// BuildDsigSignatureXmlDocAsync.
        /// </summary>
        private readonly XmlCryptoService _xmlService = new();

        /// <summary>
        /// Установить хранилища сертификатов
        /// </summary>
        /// <param name="storeLocations">Массив строк вида "Location\Name\Address"</param>
        public void SetStoreLocations(string storeLocations)
        {
            // A null string is logged as length 0 and still passed to the parser, so what null or
            // empty text produces is decided by StoreLocationInfoParser.ParseMany.
            _logger.LogTrace("SetStoreLocations: установка хранилищ сертификатов из строки. Length={Length}", storeLocations?.Length ?? 0);

            var parsedStores = StoreLocationInfoParser.ParseMany(storeLocations);

            // Count() walks the parsed sequence once for this log line. If ParseMany returns a
            // lazily evaluated sequence, the sequence is walked again when the service consumes
            // it.
            _logger.LogTrace("SetStoreLocations: хранилища успешно распознаны из строки. Count={Count}", parsedStores.Count());

            // The parsed stores go to the service directly. The IsValid filter and the
            // null-or-empty early return of the array overload are not applied on this path, so an
            // empty parse result is passed on as well.
            _bellariaService.SetStoreLocations(parsedStores);
        }

        /// <inheritdoc />
        public void SetStoreLocations(StoreLocationInfo[] storeLocations)
        {
            // Null or empty input is a no-op: the stores set earlier stay in place and nothing
            // reaches the service.
            if (storeLocations is null || storeLocations.Length == 0)
            {
                _logger.LogTrace("SetStoreLocations: список хранилищ не задан или пустой, настройки хранилищ не изменены.");
                return;
            }

            // Invalid entries are dropped, and only the log line records it. Example: 3 entries
            // with one failing IsValid leave 2, logged as Total=3, Valid=2. If all 3 fail, the
            // lengths still differ, so an empty array is sent to the service.
            var validStoreLocations = storeLocations.Where(s => s.IsValid()).ToArray();

            if (validStoreLocations.Length != storeLocations.Length)
            {
                _logger.LogInformation("SetStoreLocations: часть хранилищ отброшена как невалидная. Total={Total}, Valid={Valid}",
                    storeLocations.Length,
                    validStoreLocations.Length);
            }
            else
            {
                _logger.LogTrace("SetStoreLocations: установлены хранилища сертификатов. Count={Count}", validStoreLocations.Length);
            }

            // Only entries that passed IsValid reach the service, and Where keeps them in their
            // original order.
            _bellariaService.SetStoreLocations(validStoreLocations);
        }


        /// <summary>
        /// Forwards checkVersionInfo to the service unchanged and maps the reply to a
        /// BellariaPingResult. Callers are meant to check Success rather than catch exceptions.
        /// </summary>
        public async Task<BellariaPingResult> PingAsync(bool checkVersionInfo = true, CancellationToken token = default)
        {
            try
            {
                _logger.LogTrace("PingAsync: проверка доступности КАРМА. CheckVersionInfo={CheckVersionInfo}", checkVersionInfo);

                var dto = await _bellariaService.PingAsync(checkVersionInfo, token);
                // Success is true only for ErrorCode 0. Example: a reply with ErrorCode 5 gives
                // Success=false and a warning with both fields. The service's ErrorMessage is
                // copied through whether or not the call succeeded.
                var result = new BellariaPingResult
                {
                    Success = dto.ErrorCode == 0,
                    ErrorMessage = dto.ErrorMessage
                };

                if (result.Success)
                {
                    _logger.LogTrace("PingAsync: сервис КАРМА доступен.");
                }
                else
                {
                    _logger.LogWarning("PingAsync: сервис КАРМА недоступен. ErrorCode={ErrorCode}, ErrorMessage={ErrorMessage}",
                        dto.ErrorCode,
                        dto.ErrorMessage);
                }

                return result;
            }
            catch (Exception ex)
            {
                // The catch takes every exception type, including OperationCanceledException from
                // token, so a cancelled ping comes back as Success=false instead of propagating
                // the cancellation.
                _logger.LogWarning(ex, "PingAsync: ошибка при проверке доступности КАРМА.");

                // ErrorMessage holds a fixed prefix plus ex.Message only. The exception type and
                // stack trace appear only in the warning logged just above.
                return new BellariaPingResult
                {
                    Success = false,
                    ErrorMessage = $"Ошибка при проверке доступности КАРМА: {ex.Message}"
                };
            }
        }


        /// <summary>
        /// Получить список доступных имен сертификатов, сертификаты которых подходят для работы с использованием корневых сертификатов 
        /// запрашиваемого хранилища
        /// </summary>
        /// <param name="location">Системное расположение хранилища</param>
        /// <param name="address">Имя хранилища</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Список имен хранилищ</returns>
        public async Task<IReadOnlyList<string>> ListStoreNamesAsync(string location, string address, CancellationToken token = default)
        {
            // location and address go to the service as given; no null or format check is made
            // here.
            _logger.LogTrace("ListStoreNamesAsync: запрос списка хранилищ. Location={Location}, Address={Address}",
                location,
                address);

            var dto = await _bellariaService.ListStoreNamesAsync(location, address, token);

            _logger.LogTrace("ListStoreNamesAsync: получен список хранилищ. Count={Count}", dto.Stores.Count());

            // The caller receives the DTO's own Stores collection, not a copy. It is the same
            // collection that was counted for the log line above.
            return dto.Stores;
        }


        /// <summary>
        /// Queries a single store. It is used both directly and as the per-store step of the array
        /// overload below.
        /// </summary>
        public async Task<IReadOnlyList<string>> ListCertificateNamesAsync(StoreLocationInfo storeLocation,
            CancellationToken token = default)
        {
            _logger.LogTrace("ListCertificateNamesAsync: запрос списка сертификатов. Location={Location}, Name={Name}, Address={Address}",
                storeLocation.Location,
                storeLocation.Name,
                storeLocation.Address);

            // A null Address becomes an empty string before the request, while Location and Name
            // are sent as they are. storeLocation must be non-null, because its members are read
            // for the log before this point.
            var dto = new StoreAddressDto
            {
                Location = storeLocation.Location,
                Name = storeLocation.Name,
                Address = storeLocation.Address ?? string.Empty
            };

            var certificatesList = await _bellariaService.ListCertificateNamesAsync(dto, token);

            _logger.LogTrace("ListCertificateNamesAsync: получен список сертификатов. Count={Count}",
                certificatesList.Certificates.Count());

            // Returns the Certificates collection of the service reply itself, the same one that
            // was counted for the log.
            return certificatesList.Certificates;
        }

        /// <summary>
        /// Получить список имен доступных сертификатов из запрашиваемого хранилища (или хранилищ)
        /// </summary>
        /// <param name="storesLocation">Список хранилищ для запроса</param>
        public async Task<IReadOnlyList<string>> ListCertificateNamesAsync(StoreLocationInfo[]? storesLocation = null,
            CancellationToken token = default)
        {
            // Null or empty input falls back to a snapshot of the service's current stores, so a
            // call with no argument lists every configured store. If no stores are configured
            // either, the loop never runs and an empty list comes back.
            if (storesLocation is null || storesLocation.Length == 0)
            {
                storesLocation = _bellariaService.CurrentStores.ToArray();

                _logger.LogTrace("ListCertificateNamesAsync: список хранилищ не задан, используются текущие. StoresCount={StoresCount}",
                    storesLocation.Length);
            }
            else
            {
                _logger.LogTrace("ListCertificateNamesAsync: запрос списка сертификатов по указанным хранилищам. StoresCount={StoresCount}",
                    storesLocation.Length);
            }

            var certificates = new List<string>();

            // Stores are queried one after another, not in parallel. Names are appended in store
            // order and duplicates are kept. Example: store A returning 2 names and store B
            // returning 3 yields 5 names, A's first. If the call for B throws, A's names are lost
            // with it, because the exception propagates out of the loop.
            foreach (var store in storesLocation)
            {
                // Binds to the single-store overload because store is a StoreLocationInfo, not an
                // array.
                var list = await ListCertificateNamesAsync(store, token);

                certificates.AddRange(list);
            }

            _logger.LogTrace("ListCertificateNamesAsync: список сертификатов сформирован. Count={Count}",
                certificates.Count);

            return certificates;
        }


        /// <summary>
        /// Returns null instead of throwing when the service's CertInfo converts to null.
        /// GetPreparedXmlSignatureAsync relies on this null to raise NeedCertException.
        /// </summary>
        public async Task<CertInfo?> GetCertInfoAsync(string certId, CancellationToken token = default)
        {
            _logger.LogTrace("GetCertInfoAsync: запрос информации о сертификате. CertId={CertId}", certId);

            var dto = await _bellariaService.GetCertInfoAsync(certId, token);
            var result = dto.CertInfo.ToCertInfo();

            if (result == null)
            {
                _logger.LogWarning("GetCertInfoAsync: сертификат не найден или недоступен. CertId={CertId}", certId);

                return null;
            }

            _logger.LogTrace("GetCertInfoAsync: информация о сертификате получена. CertId={CertId}", certId);

            return result;
        }


        /// <summary>
        /// Installs certificate data through the service with no mode; SetSesCertAsync makes the
        /// same call with mode "ses". OfType drops entries that convert to null, so the array can
        /// be shorter than the service reply, or empty.
        /// </summary>
        public async Task<CertInfo[]> SetCertAsync(byte[] certData, CancellationToken token = default)
        {
            var result =
                (await _bellariaService.SetCertAsync(certData, null, token))
                .CertInfos.Select(c => c.ToCertInfo()).OfType<CertInfo>().ToArray();

            // An empty result is only logged, not thrown. Callers that need a certificate, such as
            // GetSignInfoDsigSignatureXmlAsync, test for emptiness themselves.
            if (result.Length <= 0)
            {
                _logger.LogWarning("SetCertAsync: сервис КАРМА не вернул информацию об установленном сертификате. CertDataLength={CertDataLength}",
                    certData?.Length ?? 0);
            }
            else
            {
                _logger.LogTrace("SetCertAsync: сертификат установлен. Count={Count}, CertDataLength={CertDataLength}",
                    result.Length,
                    certData?.Length ?? 0);
            }

            return result;
        }


        /// <summary>
        /// Same flow as SetCertAsync, but the service is called with mode "ses".
        /// CreateSesSignatureAsync uses the first returned entry as its signing certificate.
        /// </summary>
        public async Task<CertInfo[]> SetSesCertAsync(byte[] certData, CancellationToken token = default)
        {
            _logger.LogTrace("SetSesCertAsync: установка сертификата в контейнер SES. CertDataLength={CertDataLength}",
                certData?.Length ?? 0);

            var result = (await _bellariaService.SetCertAsync(certData, "ses", token))
                .CertInfos.Select(c => c.ToCertInfo()).OfType<CertInfo>().ToArray();

            if (result.Length <= 0)
            {
                _logger.LogWarning(
                    "SetSesCertAsync: сервис КАРМА не вернул информацию об установленном сертификате (SES). CertDataLength={CertDataLength}",
                    certData?.Length ?? 0);
            }
            else
            {
                _logger.LogTrace(
                    "SetSesCertAsync: сертификат установлен (SES). Count={Count}, CertDataLength={CertDataLength}",
                    result.Length,
                    certData?.Length ?? 0);
            }

            return result;
        }


        /// <summary>
        /// Installs a certificate together with its private key. The log records only whether a
        /// password is present, as a boolean, and not the password text.
        /// </summary>
        public async Task<CertInfo[]> SetCertWithPrivateKeyAsync(byte[] certData, string? password = null,
            CancellationToken token = default)
        {
            _logger.LogTrace(
                "SetCertWithPrivateKeyAsync: установка сертификата с приватным ключом. CertDataLength={CertDataLength}, HasPassword={HasPassword}",
                certData?.Length ?? 0,
                !string.IsNullOrEmpty(password));

            // A null password is forwarded as null. As in SetCertAsync, an empty converted result
            // is logged rather than thrown.
            var result = (await _bellariaService.SetCertWithPrivateKeyAsync(certData, password, token))
                .CertInfos.Select(c => c.ToCertInfo()).OfType<CertInfo>().ToArray();

            if (result.Length <= 0)
            {
                _logger.LogWarning(
                    "SetCertWithPrivateKeyAsync: сервис КАРМА не вернул информацию об установленном сертификате. CertDataLength={CertDataLength}",
                    certData?.Length ?? 0);
            }
            else
            {
                _logger.LogTrace(
                    "SetCertWithPrivateKeyAsync: сертификат установлен. Count={Count}, CertDataLength={CertDataLength}",
                    result.Length,
                    certData?.Length ?? 0);
            }

            return result;
        }


        /// <summary>
        /// A null array throws before any call. An empty array is still sent to the service.
        /// </summary>
        public async Task<CertInfo[]> GetListCertInfoAsync(string[] certIdList, CancellationToken token = default)
        {
            if (certIdList == null)
            {
                throw new ArgumentNullException(nameof(certIdList));
            }

            _logger.LogTrace("GetListCertInfoAsync: запрос информации о сертификатах. CertIdsCount={CertIdsCount}",
                certIdList.Length);

            // OfType drops entries that convert to null, so Returned can be lower than Requested.
            // result[i] therefore need not belong to certIdList[i]; match by CertId instead.
            var result = (await _bellariaService.GetListCertInfoAsync(certIdList, token))
                .CertInfos.Select(c => c.ToCertInfo()).OfType<CertInfo>().ToArray();

            _logger.LogTrace(
                "GetListCertInfoAsync: получена информация о сертификатах. Requested={Requested}, Returned={Returned}",
                certIdList.Length,
                result.Length);

            return result;
        }


        /// <summary>
        /// Asks the service to parse certificate bytes and applies the same null-dropping
        /// conversion as SetCertAsync. BuildDsigSignatureXmlDocAsync calls it for the certificate
        /// taken from an XML signature template and checks for emptiness itself.
        /// </summary>
        public async Task<CertInfo[]> ParseCertDefaultDnFormatAsync(byte[] certData, CancellationToken token = default)
        {
            _logger.LogTrace(
                "ParseCertDefaultDnFormatAsync: разбор сертификата (Default DN format). CertDataLength={CertDataLength}",
                certData?.Length ?? 0);

            var certInfoList = (await _bellariaService.ParseCertDefaultDnFormatAsync(certData, token))
                .CertInfos
                .Select(c => c.ToCertInfo()).OfType<CertInfo>().ToArray();

            if (certInfoList.Length <= 0)
            {
                _logger.LogWarning(
                    "ParseCertDefaultDnFormatAsync: сервис КАРМА не вернул информацию о сертификате. CertDataLength={CertDataLength}",
                    certData?.Length ?? 0);
            }
            else
            {
                _logger.LogTrace(
                    "ParseCertDefaultDnFormatAsync: сертификат успешно разобран. Count={Count}, CertDataLength={CertDataLength}",
                    certInfoList.Length,
                    certData?.Length ?? 0);
            }

            return certInfoList;
        }

        /// <summary>
        /// Reads the whole signature stream into memory, then delegates to the byte-array overload.
        /// The signature stream is not disposed here, and dataStream is passed on unread.
        /// </summary>
        public async Task<SignInfo[]> GetListSignInfoAsync(Stream dataStream,
            Stream signatureStream,
            CancellationToken token = default)
        {
            var signBytes = await StreamHelper.ReadAllBytesAsync(signatureStream, token);
            return await GetListSignInfoAsync(dataStream, signBytes, token);
        }

        public async Task<SignInfo[]> GetListSignInfoAsync(Stream dataStream,
            byte[] signatureData,
            CancellationToken token = default)
        {
            // A null data stream or Stream.Null means there is no content to check against, so the
            // call switches to the signature-only overload. That overload rejects the Xml and
            // Attached types.
            if (dataStream is null || dataStream == Stream.Null)
            {
                _logger.LogTrace(
                    "GetListSignInfoAsync: поток данных не задан, выполняется разбор подписи без данных. SignatureDataLength={SignatureDataLength}",
                    signatureData?.Length ?? 0);

                return await GetListSignInfoAsync(signatureData, token);
            }

            // The signature type is decided from the signature bytes alone; dataStream is not read
            // for it.
            var type = SignatureHelper.GetTypeSignature(signatureData, token);

            _logger.LogTrace(
                "GetListSignInfoAsync: запрос информации о подписи. Type={SignatureType}, SignatureDataLength={SignatureDataLength}",
                type,
                signatureData?.Length ?? 0);

            switch (type)
            {
                // The SES and Unified branches make the same service call and differ only in the
                // mode string: "ses" here, null in the Unified branch.
                case SignatureTypeEnum.SES:
                {
                    return (await _bellariaService.GetSignInfoAsync(dataStream, signatureData, "ses", token))
                        .SignInfo.Select(c => c.ToSignInfo()).OfType<SignInfo>().ToArray();
                }

                case SignatureTypeEnum.Unified:
                {
                    return (await _bellariaService
                            .GetSignInfoAsync(dataStream, signatureData, bellariaMode: null, token))
                        .SignInfo.Select(c => c.ToSignInfo()).OfType<SignInfo>().ToArray();
                }

                case SignatureTypeEnum.Xml:
                {
                    // signatureData is checked for null only in this branch, because the XML path
                    // works on the bytes locally. The other branches pass signatureData to the
                    // service as is.
                    if (signatureData is null)
                    {
                        throw new ArgumentNullException(nameof(signatureData));
                    }

                    return await GetSignInfoDsigSignatureXmlAsync(dataStream, signatureData, token);
                }

                case SignatureTypeEnum.Attached:
                {
                    // The Attached branch sends dataStream with null signature and null mode, so
                    // signatureData is used only for the type check above.
                    return (await _bellariaService.GetSignInfoAsync(dataStream, null, null, token))
                        .SignInfo.Select(c => c.ToSignInfo()).OfType<SignInfo>().ToArray();
                }

                default:
                    // Any type value without its own case ends here, with a warning followed by
                    // InvalidOperationException.
                    _logger.LogWarning("GetListSignInfoAsync: неизвестный тип подписи. Type={SignatureType}", type);
                    throw new InvalidOperationException($"Неизвестный тип подписи: {type}");
            }
        }

        /// <summary>
        /// Checks an XMLDSig signature in four steps. It decodes the signature bytes, then lets the
        /// XML service extract the embedded certificate, canonicalized data, signature value and
        /// hash algorithm. It installs that certificate with SetCertAsync to obtain a CertId, then
        /// verifies the canonicalized bytes against the signature value with VerifyRawAsync. It
        /// always returns a one-element array or throws.
        /// </summary>
        private async Task<SignInfo[]> GetSignInfoDsigSignatureXmlAsync(Stream dataStream,
            byte[] signatureData,
            CancellationToken token = default)
        {
            _logger.LogTrace(
                "GetSignInfoDsigSignatureXmlAsync: разбор и проверка XMLDSig подписи. SignatureDataLength={SignatureDataLength}",
                signatureData?.Length ?? 0);

            // Accepts both Base64 text and raw XML bytes. The null check below guards the value
            // the helper returns, not the original input.
            var signBytes = EncodingHelper.TryDecodeBase64OrReturnOriginal(signatureData);

            if (signBytes is null)
            {
                throw new ArgumentNullException(nameof(signBytes));
            }

            var xmlSignatureData = await _xmlService.GetXmlSignatureData(dataStream, signBytes, token);

            // The embedded certificate is installed first, because VerifyRawAsync identifies the
            // key only by a CertId held by the service.
            var certInfoList = await SetCertAsync(xmlSignatureData.CertRawData, token);

            // If no usable certificate comes back, the check stops with NeedCertException carrying
            // a null certId, since there is no id to report yet.
            if ((certInfoList is null) || (!certInfoList.Any()))
            {
                _logger.LogWarning(
                    "GetSignInfoDsigSignatureXmlAsync: не удалось получить/установить сертификат из XML подписи.");

                throw new NeedCertException(
                    certId: null,
                    "Проверка XML подписи. Получение информации о сертификате.");
            }

            // Verification runs over C14Data rather than over dataStream. The MemoryStream is
            // disposed when the method returns, after the awaited verification.
            using var ms = new MemoryStream(xmlSignatureData.C14Data);

            // Only the first installed certificate is used when several come back. The raw
            // HashAlgorithm string, possibly null or empty, is passed through unchanged.
            var verifyResultDto = await VerifyRawAsync(
                ms,
                xmlSignatureData.SignatureValue,
                certInfoList[0].CertId,
                xmlSignatureData.HashAlgorithm,
                token);

            // A null or empty algorithm string yields a null HashAlgorithm on the result.
            // Otherwise the string is wrapped in an Oid exactly as given.
            var hashAlg = string.IsNullOrEmpty(xmlSignatureData.HashAlgorithm)
                ? null
                : new System.Security.Cryptography.Oid(xmlSignatureData.HashAlgorithm);

            _logger.LogTrace(
                "GetSignInfoDsigSignatureXmlAsync: проверка XML подписи завершена. CertId={CertId}, HashAlg={HashAlg}",
                certInfoList[0].CertId,
                xmlSignatureData.HashAlgorithm);

            var signInfo = new SignInfo
            {
                VerifyResult = verifyResultDto,
                SignCert = certInfoList[0],
                SignAlgorithm = certInfoList.First().SignAlgorithm,
                HashAlgorithm = hashAlg
            };

            return [signInfo];
        }


        /// <summary>
        /// Signature-only path for streams: it buffers the whole stream in memory, then classifies
        /// and queries exactly like the byte-array overload.
        /// </summary>
        public async Task<SignInfo[]> GetListSignInfoAsync(Stream signatureStream, CancellationToken token = default)
        {
            var signBytes = await StreamHelper.ReadAllBytesAsync(signatureStream, token);
            return await GetListSignInfoAsync(signBytes, token);
        }

        /// <summary>
        /// Used when no original data is available. Of the known types, only SES and Unified can be
        /// inspected this way.
        /// </summary>
        public async Task<SignInfo[]> GetListSignInfoAsync(byte[] signatureData, CancellationToken token = default)
        {
            var type = SignatureHelper.GetTypeSignature(signatureData, token);

            _logger.LogTrace(
                "GetListSignInfoAsync: запрос информации о подписи без данных. Type={SignatureType}, SignatureDataLength={SignatureDataLength}",
                type,
                signatureData?.Length ?? 0);

            switch (type)
            {
                case SignatureTypeEnum.SES:
                {
                    return (await _bellariaService.GetSignInfoAsync(signatureData, bellariaMode: "ses", token))
                        .SignInfo.Select(c => c.ToSignInfo()).OfType<SignInfo>().ToArray();
                }

                case SignatureTypeEnum.Unified:
                {
                    return (await _bellariaService.GetSignInfoAsync(signatureData, bellariaMode: null, token))
                        .SignInfo.Select(c => c.ToSignInfo()).OfType<SignInfo>().ToArray();
                }

                // Xml and Attached throw NotImplementedException here rather than
                // InvalidOperationException. This lets callers tell an unsupported
                // type-without-data combination from an unknown type.
                case SignatureTypeEnum.Xml:
                    _logger.LogWarning("GetListSignInfoAsync: XML подпись не поддерживается для проверки без исходных данных.");
                    throw new NotImplementedException(
                        "SignatureTypeEnum.Xml не поддерживается для проверки подписи без данных");

                case SignatureTypeEnum.Attached:
                    _logger.LogWarning(
                        "GetListSignInfoAsync: Attached подпись не поддерживается для проверки без исходных данных.");
                    throw new NotImplementedException(
                        "SignatureTypeEnum.Attached не поддерживается для проверки подписи без данных");

                default:
                    _logger.LogWarning("GetListSignInfoAsync: неизвестный тип подписи. Type={SignatureType}", type);
                    throw new InvalidOperationException($"Неизвестный тип подписи: {type}");
            }
        }


        /// <summary>
        /// Verify attached signature
        /// </summary>
        /// <param name="dataStream">Open stream with cleartext data for validation</param>
        /// <param name="signatureStream">Stream with signature in "Attached" format</param>
        /// <param name="token">Token for cancel operation</param>
        public async Task<VerifyResult> VerifySignAsync(Stream dataStream, Stream signatureStream, CancellationToken token = default)
        {
            // Buffers the signature stream fully, then verifies through the byte-array overload.
            // dataStream is forwarded without being read here.
            var signBytes = await StreamHelper.ReadAllBytesAsync(signatureStream, token);
            return await VerifySignAsync(dataStream, signBytes, token);
        }

        /// <summary>
        /// Runs the service in StreamVerify mode with no certId and no hash algorithm, so
        /// everything the check needs must come from dataStream and signatureData.
        /// </summary>
        public async Task<VerifyResult> VerifySignAsync(Stream dataStream, byte[] signatureData, CancellationToken token = default)
        {
            _logger.LogTrace("VerifySignAsync: проверка подписи потока данных. SignatureDataLength={SignatureDataLength}",
                signatureData?.Length ?? 0);

            var dataResult = (await _bellariaService.VerifyAsync(
                    dataStream,
                    signatureData,
                    null,
                    null,
                    BellariaModeEnum.StreamVerify,
                    token))
                .VerifyResult.ToVerifyResult();
            // A null conversion is treated as a service error and thrown. This differs from
            // GetCertInfoAsync, which returns null in the same situation.
            if (dataResult is null)
            {
                _logger.LogWarning("VerifySignAsync: сервис КАРМА вернул пустой результат проверки подписи.");

                throw new InvalidOperationException("Ошибка в VerifySignAsync");
            }

            _logger.LogTrace("VerifySignAsync: проверка подписи завершена. verifyResult={VerifyResult}",
                dataResult.ToString());

            return dataResult;
        }


        /// <summary>
        /// Verify external signature
        /// </summary>
        /// <param name="dataStream">Open stream with cleartext data for validation</param>
        /// <param name="signatureStream">Stream with signature in "Attached" format</param>
        /// <param name="certId">Signature certificate Id</param>
        /// <param name="hashAlg">Hash OID</param>
        /// <param name="token">Token for cancel operation</param>
        public async Task<VerifyResult> VerifyRawAsync(Stream dataStream, Stream signatureStream,
            string certId, string hashAlg, CancellationToken token = default)
        {
            // Same buffering as the stream overload of VerifySignAsync; signatureStream is read to
            // the end and not disposed.
            var signBytes = await StreamHelper.ReadAllBytesAsync(signatureStream, token);
            return await VerifyRawAsync(dataStream, signBytes, certId, hashAlg, token);
        }

        /// <summary>
        /// Verifies a bare signature value over dataStream, using the key of certId and the given
        /// hash algorithm, in VerifyRaw mode. GetSignInfoDsigSignatureXmlAsync uses it for XML
        /// signatures with canonicalized data.
        /// </summary>
        public async Task<VerifyResult> VerifyRawAsync(Stream dataStream, byte[] signatureData,
            string certId, string hashAlg, CancellationToken token = default)
        {
            _logger.LogTrace(
                "VerifyRawAsync: проверка RAW подписи. CertId={CertId}, HashAlg={HashAlg}, SignatureDataLength={SignatureDataLength}",
                certId,
                hashAlg,
                signatureData?.Length ?? 0);

            var dataResult = (await _bellariaService.VerifyAsync(
                dataStream,
                signatureData,
                certId,
                hashAlg,
                BellariaModeEnum.VerifyRaw,
                token)).VerifyResult.ToVerifyResult();

            // As in VerifySignAsync, a null converted result becomes InvalidOperationException
            // instead of a null return.
            if (dataResult is null)
            {
                _logger.LogWarning("VerifyRawAsync: сервис КАРМА вернул пустой результат проверки.");

                throw new InvalidOperationException("Ошибка в VerifyRawAsync");
            }

            _logger.LogTrace("VerifyRawAsync: проверка RAW подписи завершена. verifyResult={VerifyResult}",
                dataResult.ToString());

            return dataResult;
        }


        /// <summary>
        /// Verify certificate signature
        /// </summary>
        /// <param name="dataStream">Open stream with cleartext data for validation</param>
        /// <param name="certId">Signature certificate Id</param>
        /// <param name="hashAlg">Hash OID</param>
        /// <param name="token">Token for cancel operation</param>
        public async Task<VerifyResult> VerifyCertAsync(Stream dataStream,
            string certId, string hashAlg, CancellationToken token = default)
        {
            _logger.LogTrace("VerifyCertAsync: проверка подписи сертификата. CertId={CertId}, HashAlg={HashAlg}",
                certId,
                hashAlg);

            // No signature bytes are sent in VerifyCertificateSignature mode. The data stream,
            // certId and hashAlg are the only inputs.
            var dataResult = (await _bellariaService.VerifyAsync(
                dataStream,
                null,
                certId,
                hashAlg,
                BellariaModeEnum.VerifyCertificateSignature,
                token)).VerifyResult.ToVerifyResult();

            if (dataResult is null)
            {
                _logger.LogWarning("VerifyCertAsync: сервис КАРМА вернул пустой результат проверки подписи сертификата. CertId={CertId}",
                    certId);
                throw new InvalidOperationException("Ошибка в VerifyCertAsync");
            }

            _logger.LogTrace("VerifyCertAsync: проверка подписи сертификата завершена. {VerifyResult}", dataResult.ToString());

            return dataResult;
        }


        /// <summary>
        /// Verify CRL signature
        /// </summary>
        /// <param name="dataStream">Open stream with cleartext data for validation</param>
        /// <param name="certId">Signed certificate Id</param>
        /// <param name="hashAlg">Hash OID</param>
        /// <param name="token">Token for cancel operation</param>
        public async Task<VerifyResult> VerifyCRLSignAsync(Stream dataStream,
            string certId, string hashAlg, CancellationToken token = default)
        {
            _logger.LogTrace("VerifyCRLSignAsync: проверка подписи CRL. CertId={CertId}, HashAlg={HashAlg}",
                certId,
                hashAlg);

            // Same shape as VerifyCertAsync, but in VerifyCRLSignature mode; signature bytes are
            // null here too.
            var dataResult = (await _bellariaService.VerifyAsync(
                dataStream,
                null,
                certId,
                hashAlg,
                BellariaModeEnum.VerifyCRLSignature,
                token)).VerifyResult.ToVerifyResult();

            if (dataResult is null)
            {
                _logger.LogWarning("VerifyCRLSignAsync: сервис КАРМА вернул пустой результат проверки подписи CRL. CertId={CertId}",
                    certId);
                throw new InvalidOperationException("Ошибка в VerifyCRLSignAsync");
            }

            _logger.LogTrace("VerifyCRLSignAsync: проверка подписи CRL завершена. {VerifyResult}", dataResult);

            return dataResult;
        }


        /// <summary>
        /// Create RAW signature for inner data
        /// </summary>
        /// <param name="dataStream">Open stream with cleartext data</param>
        /// <param name="certId">Signature certificate ID</param>
        /// <param name="hashAlg">Hash OID</param>
        /// <param name="token">Token for cancel operation</param>
        public async Task<byte[]> SignRawAsync(Stream dataStream,
            string certId, string hashAlg, CancellationToken token = default)
        {
            _logger.LogTrace("SignRawAsync: создание RAW подписи. CertId={CertId}, HashAlg={HashAlg}", certId, hashAlg);

            // Returns the service's byte array unchanged. The reply must be non-null, because its
            // Length is read for the log.
            var dataResult = await _bellariaService.SignRawAsync(
                dataStream,
                certId,
                hashAlg,
                token);

            _logger.LogTrace("SignRawAsync: RAW подпись создана. SignatureLength={SignatureLength}", dataResult.Length);

            return dataResult;
        }


        /// <summary>
        /// Create signature for hash value
        /// </summary>
        /// <param name="hashData">Hash value</param>
        /// <param name="certId">Signature certificate ID</param>
        /// <param name="token">Token for cancel operation</param>
        public async Task<byte[]> SignHashAsync(byte[] hashData,
            string certId, CancellationToken token = default)
        {
            // hashData goes to the service as given; no length check against the certificate's
            // algorithm is made here.
            _logger.LogTrace("SignHashAsync: создание подписи хэша. CertId={CertId}, HashLength={HashLength}",
                certId,
                hashData?.Length ?? 0);

            // The returned signature must be non-null, because its Length is logged before it is
            // returned.
            var dataResult = await _bellariaService.SignHashAsync(
                hashData,
                certId,
                token);

            _logger.LogTrace("SignHashAsync: подпись хэша создана. SignatureLength={SignatureLength}", dataResult.Length);

            return dataResult;
        }


        /// <summary>
        /// Calculate hash for inner data
        /// </summary>
        /// <param name="dataStream">Open stream with cleartext data</param>
        /// <param name="certId">Certificate Id for infrastructire with hash algorithm</param>
        /// <param name="hashAlg">Hash OID</param>
        /// <param name="token">Token for cancel operation</param>
        public async Task<byte[]> ComputeHashAsync(Stream dataStream,
            string certId, string hashAlg, CancellationToken token = default)
        {
            _logger.LogTrace("ComputeHashAsync: вычисление хэша потока данных. CertId={CertId}, HashAlg={HashAlg}",
                certId,
                hashAlg);

            // Streaming hash overload. The byte-array overload below differs only in the payload
            // type it sends.
            var dataResult = await _bellariaService.ComputeHashAsync(
                dataStream,
                certId,
                hashAlg,
                token);

            _logger.LogTrace("ComputeHashAsync: хэш вычислен. HashLength={HashLength}", dataResult.Length);

            return dataResult;
        }


        /// <summary>
        /// Calculate hash for inner data
        /// </summary>
        /// <param name="data">Cleartext data</param>
        /// <param name="certId">Certificate Id for infrastructire with hash algorithm</param>
        /// <param name="hashAlg">Hash OID</param>
        /// <param name="token">Token for cancel operation</param>
        public async Task<byte[]> ComputeHashAsync(byte[] data,
            string certId, string hashAlg, CancellationToken token = default)
        {
            _logger.LogTrace("ComputeHashAsync: вычисление хэша данных. CertId={CertId}, HashAlg={HashAlg}, DataLength={DataLength}",
                certId,
                hashAlg,
                data?.Length ?? 0);

            // Same service method as the streaming overload, but given the in-memory bytes. data
            // is logged with length 0 when null and forwarded as is.
            var dataResult = await _bellariaService.ComputeHashAsync(
                data,
                certId,
                hashAlg,
                token);

            _logger.LogTrace("ComputeHashAsync: хэш вычислен. HashLength={HashLength}", dataResult.Length);

            return dataResult;
        }


        /// <summary>
        /// Create SES signature for inner (clear) data
        /// </summary>
        /// <param name="dataStream">Open stream with cleartext data</param>
        /// <param name="userInfo">Data for SES cert</param>
        /// <param name="token">Token for cancel operation</param>
        public async Task<Stream> CreateSesSignatureAsync(Stream dataStream,
            SesCertInfo userInfo, CancellationToken token = default)
        {
            _logger.LogTrace("CreateSesSignatureAsync: создание SES подписи для потока данных.");

            // userInfo is serialized with a null argument and installed as an SES certificate.
            // Every call therefore installs a certificate before signing.
            var userInfoBytes = userInfo.SerializeToBytes(null);

            // Only the first returned CertId is used. An empty result or a null or empty id aborts
            // with InvalidOperationException before any data is signed.
            var certId = (await SetSesCertAsync(userInfoBytes, token))
                .FirstOrDefault()?.CertId;
            if (string.IsNullOrEmpty(certId))
            {
                _logger.LogWarning("CreateSesSignatureAsync: не удалось получить CertId после установки SES сертификата.");

                throw new InvalidOperationException(
                    "Не удалось создать SES подпись: сертификат не был установлен или CertId отсутствует.");
            }

            _logger.LogTrace("CreateSesSignatureAsync: SES сертификат установлен. CertId={CertId}", certId);

            // Signs with mode "ses" and includes the full certificate chain; dataStream is
            // consumed only by this final call.
            return await _bellariaService.SignStreamAsync(dataStream, certId: certId,
                include: CertInclude.FullChain, bellariaMode: "ses", token: token);
        }

        /// <summary>
        /// Create detached signature for inner (clear) data
        /// </summary>
        /// <param name="dataStream">Open stream with cleartext data</param>
        /// <param name="certId">Signature cert ID</param>
        /// <param name="token">Token for cancel operation</param>
        public async Task<Stream> CreateDetachedSignatureAsync(Stream dataStream,
            string certId, CancellationToken token = default)
        {
            _logger.LogTrace("CreateDetachedSignatureAsync: создание detached подписи. CertId={CertId}", certId);

            // Same SignStreamAsync call as the SES and attribute-certificate variants, but with no
            // mode and no attribute certificate; the full chain is included.
            return await _bellariaService.SignStreamAsync(dataStream, certId: certId,
                include: CertInclude.FullChain, token: token);
        }

        /// <summary>
        /// Create signature with attr cert for inner (clear) data
        /// </summary>
        /// <param name="dataStream">Open stream with clear text data</param>
        /// <param name="certId">Signature cert ID</param>
        /// <param name="attCert">Attr cert RAW</param>
        /// <param name="token">Token for cancel operation</param>
        public async Task<Stream> CreateAttrCertSignatureAsync(Stream dataStream,
            string certId, byte[] attCert, CancellationToken token = default)
        {
            _logger.LogTrace("CreateAttrCertSignatureAsync: создание подписи с атрибутным сертификатом. CertId={CertId}, AttCertLength={AttCertLength}",
                certId,
                attCert?.Length ?? 0);

            // attCert may arrive as Base64 text or as raw bytes. The decoded form is what is
            // embedded in the signature.
            var attrCertRaw = EncodingHelper.TryDecodeBase64OrReturnOriginal(attCert);

            return await _bellariaService.SignStreamAsync(dataStream, certId: certId,
                include: CertInclude.FullChain, attrCertData: attrCertRaw, token: token);
        }

        /// <summary>
        /// Шифрует поток в CAdES-BES Encrypted SignedData
        /// https://docs.cryptopro.ru/cades/api/supported-structures#envelopeddata-
        /// </summary>
        /// <param name="dataStream">Поток данных для шифрования</param>
        /// <param name="senderCertId">Идентификатор сертификата отправителя во внутреннем хранилище</param>
        /// <param name="recipientCertIds">Массив идентификаторов сертификатов получателей во внутреннем хранилище</param>
        /// <param name="token">Токен для отмены</param>
        /// <returns>Зашифрованный поток в случае успеха, или NULL - в случае ошибки</returns>
        public async Task<Stream> EncryptAsync(Stream dataStream,
            string senderCertId, string[] recipientCertIds, CancellationToken token = default)
        {
            // recipientCertIds must be non-null, because its Length is read for the log before the
            // service is called. senderCertId is passed as given.
            _logger.LogTrace("EncryptAsync: шифрование потока данных. SenderCertId={SenderCertId}, RecipientsCount={RecipientsCount}",
                senderCertId,
                recipientCertIds.Length);

            var encStream = await _bellariaService.EncryptStreamAsync(dataStream, senderCertId, recipientCertIds, token);

            _logger.LogTrace("EncryptAsync: шифрование завершено.");

            return encStream;
        }

        /// <summary>
        /// Расшифровывает зашифрованное сообщение в формате CAdES в обычный поток
        /// </summary>
        /// <param name="encStream">Зашифрованные данные</param>
        /// <param name="recipientCertId">Идентификатор своего сертификата получателя (в случае требования авторизации)</param>
        /// <param name="token">Токен для отмены</param>
        /// <returns>Расшифрованный открытый поток в случае успеха, или NULL - в случае ошибки</returns>
        public async Task<Stream> DecryptAsync(Stream encStream, string recipientCertId, CancellationToken token = default)
        {
            _logger.LogTrace("DecryptAsync: расшифрование потока данных. RecipientCertId={RecipientCertId}", recipientCertId);

            // The decrypted stream comes straight from the service; this method neither checks nor
            // wraps it.
            var dataStream = await _bellariaService.DecryptStreamAsync(encStream, recipientCertId, token);

            _logger.LogTrace("DecryptAsync: расшифрование завершено.");

            return dataStream;
        }


        /// <summary>
        /// Получает список имен сертификатов получателей из шифрованных данных
        /// </summary>
        /// <param name="dataStream">Поток данных</param>
        /// <param name="token">Токен для отмены</param>
        /// <returns>Возвращает список имен сертификатов получаетелей</returns>
        public async Task<IReadOnlyList<string>> ListEncryptionRecipientsAsync(Stream dataStream,
            CancellationToken token = default)
        {
            _logger.LogTrace("ListEncryptionRecipientsAsync: извлечение получателей из зашифрованных данных.");

            var list = await _bellariaService.ListEncryptionRecipientsAsync(dataStream, token);

            // list must be non-null, because its Count is read for the log before it is returned.
            _logger.LogTrace("ListEncryptionRecipientsAsync: получен список получателей. Count={Count}", list.Count);

            return list;
        }


        /// <summary>
        /// Parse attributive certificate
        /// </summary>
        /// <param name="certData">Attributive cert data</param>
        /// <param name="token">Token for cancel operation</param>
        public async Task<AttrCertInfo> ParseAttributeCertificateAsync(byte[] certData, CancellationToken token = default)
        {
            _logger.LogTrace("ParseAttributeCertificateAsync: разбор атрибутного сертификата. CertDataLength={CertDataLength}",
                certData?.Length ?? 0);

            // Base64 text is decoded first, so either encoding of the attribute certificate is
            // accepted.
            var data = EncodingHelper.TryDecodeBase64OrReturnOriginal(certData);
            var attrCertInfoResponseDto = await _bellariaService.ParseAttrCertInfoAsync(data, token);
            var dataResult = attrCertInfoResponseDto.AttrCertInfo.ToAttrCertInfo();

            // A null conversion is thrown as InvalidOperationException rather than returned.
            if (dataResult is null)
            {
                _logger.LogWarning("ParseAttributeCertificateAsync: сервис КАРМА вернул пустой результат разбора атрибутного сертификата. CertDataLength={CertDataLength}",
                    certData?.Length ?? 0);

                throw new InvalidOperationException("Ошибка в парсинге атрибутивного сертификата");
            }

            _logger.LogTrace("ParseAttributeCertificateAsync: атрибутный сертификат успешно разобран.");

            return dataResult;
        }


        /// <summary>
        /// Prepare XML signature
        /// </summary>
        /// <param name="xmlDataStream">XML datta for sign</param>
        /// <param name="certId">Signature cert ID</param>
        /// <param name="references">Reference type and id mapping with own "cooperator" </param>
        /// <param name="canonicalizationAlg">C14N method; If null, default value used</param>
        /// <param name="token">Token for cancel operation</param>
        public async Task<PreparedXmlSignature> GetPreparedXmlSignatureAsync(Stream xmlDataStream, string certId,
            XmlReference[] references, string? canonicalizationAlg = null, CancellationToken token = default)
        {
            // A null or empty canonicalizationAlg falls back to the Canonical XML 1.0 identifier.
            if (string.IsNullOrEmpty(canonicalizationAlg))
            {
                canonicalizationAlg = @"http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
            }

            // references must be non-null, because its Length is logged before any call.
            _logger.LogTrace(
                "GetPreparedXmlSignatureAsync: подготовка XML подписи. CertId={CertId}, ReferencesCount={ReferencesCount}, CanonicalizationAlg={CanonicalizationAlg}",
                certId,
                references.Length,
                canonicalizationAlg);

            // The certificate is looked up before any XML work. A null result becomes
            // NeedCertException carrying the requested certId, which tells callers which
            // certificate to install.
            var certInfo = await GetCertInfoAsync(certId, token);

            if (certInfo is null)
            {
                _logger.LogWarning("GetPreparedXmlSignatureAsync: сертификат не найден или недоступен. CertId={CertId}",
                    certId);

                throw new NeedCertException(
                    certId,
                    "Подготовка XML подписи");
            }

            // The CertInfo is converted to the X.500 certificate form that the XML service takes.
            var dataCertificate = certInfo.ToCertificateX500();

            // The service's ComputeHashAsync is passed as a delegate, so any hashing the XML
            // service does during preparation goes to the remote service rather than running
            // locally.
            var preparedXmlsignature = await _xmlService.CreateBellariaSignedXmlAsync(
                xmlDataStream, dataCertificate, references, canonicalizationAlg, _bellariaService.ComputeHashAsync, token);

            _logger.LogTrace("GetPreparedXmlSignatureAsync: подготовка XML подписи завершена. CertId={CertId}", certId);

            return preparedXmlsignature;
        }

        /// <summary>
        /// Completes a signature prepared by GetPreparedXmlSignatureAsync. The certificate is
        /// pulled back out of the prepared template and parsed by the service. Its data is then
        /// combined with the prepared signature and signatureStatus into an XMLDSig document,
        /// returned as Base64 of its UTF-8 text.
        /// </summary>
        public async Task<string> BuildDsigSignatureXmlDocAsync(PreparedXmlSignature preparedXmlsignature,
            string signatureStatus,
            CancellationToken token = default)
        {
            _logger.LogTrace(
                "BuildDsigSignatureXmlDocAsync: построение XMLDSig документа подписи. SignatureStatus={SignatureStatus}",
                signatureStatus);

            // The certificate is read from the template rather than from a certId, so this method
            // needs no state besides the prepared object.
            byte[] signCertBytes = _xmlService.GetRawDataStrCertificates(preparedXmlsignature.SignatureTemplateBase64);

            if (signCertBytes is null || (signCertBytes.Length == 0))
            {
                _logger.LogWarning(
                    "BuildDsigSignatureXmlDocAsync: не удалось извлечь сертификат из шаблона подписи.");

                throw new NeedCertException(null, "Построение XML подписи. Получение сертификата.");
            }

            // An empty byte result above or an empty parse result here both end in
            // NeedCertException, with a null certId and a message naming the failed step.
            var ownSignCertInfoArr = await ParseCertDefaultDnFormatAsync(signCertBytes, token);

            if (ownSignCertInfoArr is null || (!ownSignCertInfoArr.Any()))
            {
                _logger.LogWarning(
                    "BuildDsigSignatureXmlDocAsync: не удалось получить информацию о сертификате из шаблона подписи.");

                throw new NeedCertException(null,
                    "Построение XML подписи. Получение информации о сертификате.");
            }

            // Only the first parsed certificate is used to build the document.
            var dsigDoc = _xmlService.BuildDsigSignatureXmlDoc(preparedXmlsignature,
                ownSignCertInfoArr[0].ToXmlSignatureCertData(), signatureStatus);

            // OuterXml is encoded as UTF-8 and then as Base64. Example: a 3000-byte UTF-8 document
            // gives 4000 Base64 characters, since every 3 bytes become 4 characters, and a
            // trailing partial group is padded up to 4.
            string resultForBellaria = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(dsigDoc.OuterXml));

            _logger.LogTrace("BuildDsigSignatureXmlDocAsync: XMLDSig документ подписи сформирован. Base64Length={Base64Length}",
                resultForBellaria.Length);

            return resultForBellaria;
        }

        public async Task<Stream> EncryptSymmetricAsync(Stream dataStream, byte[] secret, CancellationToken token = default)
        {
            // The guards run before logging and before the service call, so a rejected secret or
            // data stream fails without reaching the service.
            CryptoGuardsHelper.RequireSecret256(secret, nameof(secret));
            CryptoGuardsHelper.RequireNotEmptyIfSeekableStream(dataStream, nameof(dataStream));

            _logger.LogTrace("EncryptSymmetricAsync: симметричное потоковое шифрование.");

            var encStream = await _bellariaService.EncryptSymmetricStreamAsync(dataStream, secret, token);

            _logger.LogTrace("EncryptSymmetricAsync: симметричное потоковое шифрование завершено.");

            return encStream;
        }

        /// <summary>
        /// Block variant for in-memory data. It still returns a Stream, giving the same result type
        /// as the streaming overload.
        /// </summary>
        public async Task<Stream> EncryptSymmetricAsync(byte[] data, byte[] secret, CancellationToken token = default)
        {
            CryptoGuardsHelper.RequireSecret256(secret, nameof(secret));
            CryptoGuardsHelper.RequireBytes(data, nameof(data));

            _logger.LogTrace("EncryptSymmetricAsync: симметричное блочное шифрование. DataLength={DataLength}",
                data?.Length ?? 0);

            var encStream = await _bellariaService.EncryptSymmetricBlockAsync(data, secret, token);

            _logger.LogTrace("EncryptSymmetricAsync: симметричное блочное шифрование завершено.");

            return encStream;
        }

        /// <summary>
        /// Mirrors the streaming EncryptSymmetricAsync, with the same guards on the secret and the
        /// stream, and calls the service's stream decryption.
        /// </summary>
        public async Task<Stream> DecryptSymmetricAsync(Stream encStream, byte[] secret, CancellationToken token = default)
        {
            CryptoGuardsHelper.RequireSecret256(secret, nameof(secret));
            CryptoGuardsHelper.RequireNotEmptyIfSeekableStream(encStream, nameof(encStream));

            _logger.LogTrace("DecryptSymmetricAsync: симметричное потоковое расшифрование.");

            var decStream = await _bellariaService.DecryptSymmetricStreamAsync(encStream, secret, token);

            _logger.LogTrace("DecryptSymmetricAsync: симметричное потоковое расшифрование завершено.");

            return decStream;
        }

        /// <summary>
        /// Block counterpart of stream decryption. Like the other three symmetric methods, it
        /// returns a Stream.
        /// </summary>
        public async Task<Stream> DecryptSymmetricAsync(byte[] encData, byte[] secret, CancellationToken token = default)
        {
            CryptoGuardsHelper.RequireSecret256(secret, nameof(secret));
            CryptoGuardsHelper.RequireBytes(encData, nameof(encData));

            _logger.LogTrace("DecryptSymmetricAsync: симметричное блочное расшифрование. DataLength={DataLength}",
                encData?.Length ?? 0);

            var decStream = await _bellariaService.DecryptSymmetricBlockAsync(encData, secret, token);

            _logger.LogTrace("DecryptSymmetricAsync: симметричное блочное расшифрование завершено.");

            return decStream;
        }
    }
}
