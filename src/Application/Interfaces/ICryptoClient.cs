using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Bellaria.Crypto.Client.Application.Models;
using Briraria.Bellaria.Crypto.Xml.Application.Models;

namespace Briraria.Bellaria.Crypto.Client.Application.Interfaces
{
    /// <summary>
    /// Клиент для работы с сервисом КАРМА: хранилища и сертификаты, подпись и её проверка,
    /// хэширование, шифрование и XML-подпись
    /// </summary>
    public interface ICryptoClient
    {
        /// <summary>
        /// Адрес сервера КАРМА, с которым работает клиент
        /// </summary>
        string ServerUrl { get; }

        /// <summary>
        /// Получить текущий список хранилищ сертификатов, с которыми работает клиент
        /// </summary>
        /// <returns>Массив текущих хранилищ сертификатов</returns>
        StoreLocationInfo[] GetCurrentStoreLocations();

        /// <summary>
        /// Установить хранилища сертификатов из строкового описания
        /// </summary>
        /// <param name="storeLocations">
        /// Строка с описаниями хранилищ вида <c>location:[\\address\]name</c>,
        /// разделёнными пробелами, табуляцией или знаком <c>;</c>.
        /// Нераспознанные описания пропускаются
        /// </param>
        void SetStoreLocations(string storeLocations);

        /// <summary>
        /// Установить хранилища сертификатов
        /// </summary>
        /// <remarks>
        /// Если массив не задан или пуст, текущие хранилища не изменяются.
        /// Невалидные хранилища отбрасываются, остальные заменяют текущий список
        /// </remarks>
        /// <param name="storeLocations">Массив хранилищ сертификатов</param>
        void SetStoreLocations(StoreLocationInfo[] storeLocations);

        /// <summary>
        /// Проверить доступность сервиса КАРМА
        /// </summary>
        /// <remarks>
        /// Исключение не выбрасывается: при ошибке возвращается неуспешный результат с описанием ошибки
        /// </remarks>
        /// <param name="checkVersionInfo">Проверять также сведения о версии сервиса</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Результат проверки связи с сервисом</returns>
        Task<BellariaPingResult> PingAsync(bool checkVersionInfo = true, CancellationToken token = default);

        /// <summary>
        /// Получить список имен хранилищ сертификатов в указанном расположении
        /// </summary>
        /// <param name="location">Системное расположение хранилища</param>
        /// <param name="address">Адрес хранилища</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Список имен хранилищ</returns>
        Task<IReadOnlyList<string>> ListStoreNamesAsync(string location, string address,
            CancellationToken token = default);

        /// <summary>
        /// Получить список имен доступных сертификатов из указанного хранилища
        /// </summary>
        /// <param name="storeLocation">Хранилище сертификатов</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Список имен сертификатов</returns>
        Task<IReadOnlyList<string>> ListCertificateNamesAsync(StoreLocationInfo storeLocation,
            CancellationToken token = default);

        /// <summary>
        /// Получить список имен доступных сертификатов из запрашиваемого хранилища (или хранилищ)
        /// </summary>
        /// <param name="storesLocation">
        /// Список хранилищ для запроса; если не задан или пуст, используются текущие хранилища клиента
        /// </param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Объединённый список имен сертификатов из всех запрошенных хранилищ</returns>
        Task<IReadOnlyList<string>> ListCertificateNamesAsync(StoreLocationInfo[]? storesLocation = null,
            CancellationToken token = default);

        /// <summary>
        /// Получить информацию о сертификате по его идентификатору
        /// </summary>
        /// <param name="certId">Идентификатор сертификата</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Информация о сертификате или <c>null</c>, если сертификат не найден или недоступен</returns>
        Task<CertInfo?> GetCertInfoAsync(string certId, CancellationToken token = default);

        /// <summary>
        /// Установить сертификат во внутреннее хранилище сервиса КАРМА
        /// </summary>
        /// <param name="certData">Данные сертификата</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Информация об установленных сертификатах (пустой массив, если сервис её не вернул)</returns>
        Task<CertInfo[]> SetCertAsync(byte[] certData, CancellationToken token = default);

        /// <summary>
        /// Установить сертификат простой электронной подписи (SES) во внутреннее хранилище сервиса КАРМА
        /// </summary>
        /// <param name="certData">Данные SES сертификата (сериализованный <see cref="SesCertInfo"/>)</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Информация об установленных сертификатах (пустой массив, если сервис её не вернул)</returns>
        Task<CertInfo[]> SetSesCertAsync(byte[] certData, CancellationToken token = default);

        /// <summary>
        /// Установить сертификат с закрытым ключом во внутреннее хранилище сервиса КАРМА
        /// </summary>
        /// <param name="certData">Данные сертификата с закрытым ключом</param>
        /// <param name="password">Пароль к закрытому ключу (если требуется)</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Информация об установленных сертификатах (пустой массив, если сервис её не вернул)</returns>
        Task<CertInfo[]> SetCertWithPrivateKeyAsync(byte[] certData, string? password = null,
            CancellationToken token = default);

        /// <summary>
        /// Получить информацию о нескольких сертификатах по их идентификаторам
        /// </summary>
        /// <param name="certIdList">Массив идентификаторов сертификатов</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Информация о найденных сертификатах</returns>
        /// <exception cref="System.ArgumentNullException">Если <paramref name="certIdList"/> равен <c>null</c></exception>
        Task<CertInfo[]> GetListCertInfoAsync(string[] certIdList, CancellationToken token = default);

        /// <summary>
        /// Разобрать сертификат с представлением имен (DN) в формате по умолчанию
        /// </summary>
        /// <param name="certData">Данные сертификата</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Информация о сертификате (пустой массив, если сервис её не вернул)</returns>
        Task<CertInfo[]> ParseCertDefaultDnFormatAsync(byte[] certData, CancellationToken token = default);

        /// <summary>
        /// Получить информацию о подписях для данных
        /// </summary>
        /// <remarks>
        /// Тип подписи (SES, универсальная, XML, присоединённая) определяется по её содержимому
        /// </remarks>
        /// <param name="dataStream">Поток с исходными данными</param>
        /// <param name="signatureStream">Поток с подписью</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Информация о подписях</returns>
        Task<SignInfo[]> GetListSignInfoAsync(Stream dataStream,
            Stream signatureStream,
            CancellationToken token = default);

        /// <summary>
        /// Получить информацию о подписях для данных
        /// </summary>
        /// <remarks>
        /// Тип подписи (SES, универсальная, XML, присоединённая) определяется по её содержимому.
        /// Если подпись не задана, считается, что поток данных содержит присоединённую подпись.
        /// Если поток данных не задан, подпись разбирается без данных.
        /// XML подпись проверяется клиентом с установкой сертификата подписи в сервис
        /// </remarks>
        /// <param name="dataStream">Поток с исходными данными (или с присоединённой подписью)</param>
        /// <param name="signatureData">Данные подписи</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Информация о подписях</returns>
        /// <exception cref="System.InvalidOperationException">Если тип подписи не удалось определить</exception>
        Task<SignInfo[]> GetListSignInfoAsync(Stream dataStream,
            byte[] signatureData,
            CancellationToken token = default);

        /// <summary>
        /// Получить информацию о подписях без исходных данных
        /// </summary>
        /// <remarks>
        /// Поддерживаются SES и универсальная подписи
        /// </remarks>
        /// <param name="signatureStream">Поток с подписью</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Информация о подписях</returns>
        Task<SignInfo[]> GetListSignInfoAsync(Stream signatureStream, CancellationToken token = default);

        /// <summary>
        /// Получить информацию о подписях без исходных данных
        /// </summary>
        /// <remarks>
        /// Поддерживаются SES и универсальная подписи
        /// </remarks>
        /// <param name="signatureData">Данные подписи</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Информация о подписях</returns>
        /// <exception cref="System.NotImplementedException">Для XML и присоединённой подписи</exception>
        /// <exception cref="System.InvalidOperationException">Если тип подписи не удалось определить</exception>
        Task<SignInfo[]> GetListSignInfoAsync(byte[] signatureData, CancellationToken token = default);

        /// <summary>
        /// Проверить присоединённую подпись
        /// </summary>
        /// <param name="dataStream">Открытый поток с исходными данными для проверки</param>
        /// <param name="signatureStream">Поток с подписью в формате "Attached"</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Результат проверки подписи</returns>
        Task<VerifyResult> VerifySignAsync(Stream dataStream, Stream signatureStream,
            CancellationToken token = default);

        /// <summary>
        /// Проверить присоединённую подпись
        /// </summary>
        /// <param name="dataStream">Открытый поток с исходными данными для проверки</param>
        /// <param name="signatureData">Данные подписи в формате "Attached"</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Результат проверки подписи</returns>
        /// <exception cref="System.InvalidOperationException">Если сервис вернул пустой результат проверки</exception>
        Task<VerifyResult> VerifySignAsync(Stream dataStream, byte[] signatureData,
            CancellationToken token = default);

        /// <summary>
        /// Проверить внешнюю (RAW) подпись
        /// </summary>
        /// <param name="dataStream">Открытый поток с исходными данными для проверки</param>
        /// <param name="signatureStream">Поток со значением подписи</param>
        /// <param name="certId">Идентификатор сертификата подписи</param>
        /// <param name="hashAlg">OID алгоритма хэширования</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Результат проверки подписи</returns>
        Task<VerifyResult> VerifyRawAsync(Stream dataStream, Stream signatureStream,
            string certId, string hashAlg, CancellationToken token = default);

        /// <summary>
        /// Проверить внешнюю (RAW) подпись
        /// </summary>
        /// <param name="dataStream">Открытый поток с исходными данными для проверки</param>
        /// <param name="signatureData">Значение подписи</param>
        /// <param name="certId">Идентификатор сертификата подписи</param>
        /// <param name="hashAlg">OID алгоритма хэширования</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Результат проверки подписи</returns>
        /// <exception cref="System.InvalidOperationException">Если сервис вернул пустой результат проверки</exception>
        Task<VerifyResult> VerifyRawAsync(Stream dataStream, byte[] signatureData,
            string certId, string hashAlg, CancellationToken token = default);

        /// <summary>
        /// Проверить подпись сертификата
        /// </summary>
        /// <param name="dataStream">Открытый поток с проверяемыми данными (сертификатом)</param>
        /// <param name="certId">Идентификатор сертификата подписи</param>
        /// <param name="hashAlg">OID алгоритма хэширования</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Результат проверки подписи</returns>
        /// <exception cref="System.InvalidOperationException">Если сервис вернул пустой результат проверки</exception>
        Task<VerifyResult> VerifyCertAsync(Stream dataStream,
            string certId, string hashAlg, CancellationToken token = default);

        /// <summary>
        /// Проверить подпись списка отзыва сертификатов (CRL)
        /// </summary>
        /// <param name="dataStream">Открытый поток с проверяемыми данными (CRL)</param>
        /// <param name="certId">Идентификатор сертификата, которым подписан CRL</param>
        /// <param name="hashAlg">OID алгоритма хэширования</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Результат проверки подписи</returns>
        /// <exception cref="System.InvalidOperationException">Если сервис вернул пустой результат проверки</exception>
        Task<VerifyResult> VerifyCRLSignAsync(Stream dataStream,
            string certId, string hashAlg, CancellationToken token = default);

        /// <summary>
        /// Создать RAW подпись для данных
        /// </summary>
        /// <param name="dataStream">Открытый поток с исходными данными</param>
        /// <param name="certId">Идентификатор сертификата подписи</param>
        /// <param name="hashAlg">OID алгоритма хэширования</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Значение подписи</returns>
        Task<byte[]> SignRawAsync(Stream dataStream,
            string certId, string hashAlg, CancellationToken token = default);

        /// <summary>
        /// Создать подпись для значения хэша
        /// </summary>
        /// <param name="hashData">Значение хэша</param>
        /// <param name="certId">Идентификатор сертификата подписи</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Значение подписи</returns>
        Task<byte[]> SignHashAsync(byte[] hashData,
            string certId, CancellationToken token = default);

        /// <summary>
        /// Вычислить хэш данных
        /// </summary>
        /// <param name="dataStream">Открытый поток с исходными данными</param>
        /// <param name="certId">Идентификатор сертификата, определяющего инфраструктуру с алгоритмом хэширования</param>
        /// <param name="hashAlg">OID алгоритма хэширования</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Значение хэша</returns>
        Task<byte[]> ComputeHashAsync(Stream dataStream,
            string certId, string hashAlg, CancellationToken token = default);

        /// <summary>
        /// Вычислить хэш данных
        /// </summary>
        /// <param name="data">Исходные данные</param>
        /// <param name="certId">Идентификатор сертификата, определяющего инфраструктуру с алгоритмом хэширования</param>
        /// <param name="hashAlg">OID алгоритма хэширования</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Значение хэша</returns>
        Task<byte[]> ComputeHashAsync(byte[] data,
            string certId, string hashAlg, CancellationToken token = default);

        /// <summary>
        /// Создать SES подпись для данных
        /// </summary>
        /// <remarks>
        /// По данным пользователя устанавливается SES сертификат, которым затем подписываются данные
        /// с включением полной цепочки сертификатов
        /// </remarks>
        /// <param name="dataStream">Открытый поток с исходными данными</param>
        /// <param name="userInfo">Данные пользователя для SES сертификата</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Поток с подписью</returns>
        /// <exception cref="System.InvalidOperationException">Если SES сертификат не был установлен</exception>
        Task<Stream> CreateSesSignatureAsync(Stream dataStream,
            SesCertInfo userInfo, CancellationToken token = default);

        /// <summary>
        /// Создать отсоединённую подпись для данных
        /// </summary>
        /// <remarks>
        /// В подпись включается полная цепочка сертификатов
        /// </remarks>
        /// <param name="dataStream">Открытый поток с исходными данными</param>
        /// <param name="certId">Идентификатор сертификата подписи</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Поток с подписью</returns>
        Task<Stream> CreateDetachedSignatureAsync(Stream dataStream,
            string certId, CancellationToken token = default);

        /// <summary>
        /// Создать подпись с атрибутным сертификатом для данных
        /// </summary>
        /// <remarks>
        /// В подпись включается полная цепочка сертификатов
        /// </remarks>
        /// <param name="dataStream">Открытый поток с исходными данными</param>
        /// <param name="certId">Идентификатор сертификата подписи</param>
        /// <param name="attCert">Атрибутный сертификат в бинарном виде или в Base64</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Поток с подписью</returns>
        Task<Stream> CreateAttrCertSignatureAsync(Stream dataStream,
            string certId, byte[] attCert, CancellationToken token = default);

        /// <summary>
        /// Шифрует поток в CAdES-BES Encrypted SignedData
        /// https://docs.cryptopro.ru/cades/api/supported-structures#envelopeddata-
        /// </summary>
        /// <param name="dataStream">Поток данных для шифрования</param>
        /// <param name="senderCertId">Идентификатор сертификата отправителя во внутреннем хранилище</param>
        /// <param name="recipientCertIds">Массив идентификаторов сертификатов получателей во внутреннем хранилище</param>
        /// <param name="token">Токен для отмены</param>
        /// <returns>Зашифрованный поток в случае успеха, или NULL - в случае ошибки</returns>
        Task<Stream> EncryptAsync(Stream dataStream,
            string senderCertId, string[] recipientCertIds, CancellationToken token = default);

        /// <summary>
        /// Расшифровывает зашифрованное сообщение в формате CAdES в обычный поток
        /// </summary>
        /// <param name="encStream">Зашифрованные данные</param>
        /// <param name="recipientCertId">Идентификатор своего сертификата получателя (в случае требования авторизации)</param>
        /// <param name="token">Токен для отмены</param>
        /// <returns>Расшифрованный открытый поток в случае успеха, или NULL - в случае ошибки</returns>
        Task<Stream> DecryptAsync(Stream encStream, string recipientCertId, CancellationToken token = default);

        /// <summary>
        /// Получает список имен сертификатов получателей из шифрованных данных
        /// </summary>
        /// <param name="dataStream">Поток данных</param>
        /// <param name="token">Токен для отмены</param>
        /// <returns>Возвращает список имен сертификатов получателей</returns>
        Task<IReadOnlyList<string>> ListEncryptionRecipientsAsync(Stream dataStream,
            CancellationToken token = default);

        /// <summary>
        /// Разобрать атрибутный сертификат
        /// </summary>
        /// <param name="certData">Данные атрибутного сертификата в бинарном виде или в Base64</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Информация об атрибутном сертификате</returns>
        /// <exception cref="System.InvalidOperationException">Если сервис вернул пустой результат разбора</exception>
        Task<AttrCertInfo> ParseAttributeCertificateAsync(byte[] certData, CancellationToken token = default);

        /// <summary>
        /// Подготовить XML подпись
        /// </summary>
        /// <param name="xmlDataStream">XML данные для подписи</param>
        /// <param name="certId">Идентификатор сертификата подписи</param>
        /// <param name="references">Ссылки (Reference): соответствие типа и идентификатора собственному «cooperator»</param>
        /// <param name="canonicalizationAlg">
        /// Метод канонизации (C14N); если не задан, используется
        /// <c>http://www.w3.org/TR/2001/REC-xml-c14n-20010315</c>
        /// </param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Подготовленная XML подпись</returns>
        /// <exception cref="Briraria.Bellaria.Crypto.Common.Exceptions.NeedCertException">
        /// Если сертификат подписи не найден или недоступен
        /// </exception>
        Task<PreparedXmlSignature> GetPreparedXmlSignatureAsync(Stream xmlDataStream, string certId,
            XmlReference[] references, string? canonicalizationAlg = null, CancellationToken token = default);

        /// <summary>
        /// Построить документ XMLDSig подписи по подготовленной XML подписи
        /// </summary>
        /// <remarks>
        /// Сертификат подписи извлекается из шаблона подготовленной подписи
        /// </remarks>
        /// <param name="preparedXmlsignature">Подготовленная XML подпись</param>
        /// <param name="signatureStatus">Статус подписи, помещаемый в документ</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Документ XMLDSig подписи в кодировке UTF-8, представленный строкой Base64</returns>
        /// <exception cref="Briraria.Bellaria.Crypto.Common.Exceptions.NeedCertException">
        /// Если не удалось получить сертификат подписи или информацию о нём
        /// </exception>
        Task<string> BuildDsigSignatureXmlDocAsync(PreparedXmlSignature preparedXmlsignature,
            string signatureStatus,
            CancellationToken token = default);

        /// <summary>
        /// Зашифровать поток данных симметричным ключом (потоковое шифрование)
        /// </summary>
        /// <param name="dataStream">Поток данных для шифрования (непустой)</param>
        /// <param name="secret">Секретный ключ длиной 256 бит</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Поток с зашифрованными данными</returns>
        Task<Stream> EncryptSymmetricAsync(Stream dataStream, byte[] secret, CancellationToken token = default);

        /// <summary>
        /// Зашифровать блок данных симметричным ключом (блочное шифрование)
        /// </summary>
        /// <param name="data">Данные для шифрования (непустые)</param>
        /// <param name="secret">Секретный ключ длиной 256 бит</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Поток с зашифрованными данными</returns>
        Task<Stream> EncryptSymmetricAsync(byte[] data, byte[] secret, CancellationToken token = default);

        /// <summary>
        /// Расшифровать поток данных симметричным ключом (потоковое расшифрование)
        /// </summary>
        /// <param name="encStream">Поток с зашифрованными данными (непустой)</param>
        /// <param name="secret">Секретный ключ длиной 256 бит</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Поток с расшифрованными данными</returns>
        Task<Stream> DecryptSymmetricAsync(Stream encStream, byte[] secret, CancellationToken token = default);

        /// <summary>
        /// Расшифровать блок данных симметричным ключом (блочное расшифрование)
        /// </summary>
        /// <param name="encData">Зашифрованные данные (непустые)</param>
        /// <param name="secret">Секретный ключ длиной 256 бит</param>
        /// <param name="token">Токен отмены операции</param>
        /// <returns>Поток с расшифрованными данными</returns>
        Task<Stream> DecryptSymmetricAsync(byte[] encData, byte[] secret, CancellationToken token = default);
    }
}
