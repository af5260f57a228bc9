using System.ComponentModel;

namespace Briraria.Bellaria.Crypto.Client.Core.Enums;

internal enum BellariaModeEnum {
    /// <summary>
    /// Шифрование данных.
    /// </summary>
    [Description("Шифрование данных")]
    Encrypt = 12,

    /// <summary>
    /// Подпись данных.
    /// </summary>
    [Description("Подпись данных")]
    Sign = 14,

    /// <summary>
    /// Проверка подписи.
    /// </summary>
    [Description("Проверка подписи")]
    Verify = 15,

    /// <summary>
    /// Установка сертификата.
    /// </summary>
    [Description("Установка сертификата")]
    SetCertificate = 21,

    /// <summary>
    /// Получение информации о сертификате.
    /// </summary>
    [Description("Получение информации о сертификате")]
    GetCertificateInfo = 22,

    /// <summary>
    /// Перевод CRL (Сертификаты отзыва).
    /// </summary>
    [Description("Перевод CRL (Сертификаты отзыва)")]
    TranslateCRL = 23,

    /// <summary>
    /// Тестирование соединения.
    /// </summary>
    [Description("Тестирование соединения")]
    TestConnection = 24,

    /// <summary>
    /// Проверка действительности ключа.
    /// </summary>
    [Description("Проверка действительности ключа")]
    IsKeyValid = 25,

    /// <summary>
    /// Шифрование нескольких данных.
    /// </summary>
    [Description("Шифрование нескольких данных")]
    EncryptMultiple = 26,

    /// <summary>
    /// Подпись данных версии 2.
    /// </summary>
    [Description("Подпись данных версии 2")]
    SignV2 = 27,

    /// <summary>
    /// Совместная подпись.
    /// </summary>
    [Description("Совместная подпись")]
    CoSign = 28,

    /// <summary>
    /// Получение информации о подписи.
    /// </summary>
    [Description("Получение информации о подписи")]
    GetSignInfo = 29,

    /// <summary>
    /// Отображение подписи.
    /// </summary>
    [Description("Отображение подписи")]
    ShowSignature = 30,

    /// <summary>
    /// Кодирование потока данных.
    /// </summary>
    [Description("Кодирование потока данных")]
    StreamEncode = 31,

    /// <summary>
    /// Шифрование потока данных для нескольких элементов.
    /// </summary>
    [Description("Шифрование потока данных для нескольких элементов")]
    StreamEncryptMultiple = 32,

    /// <summary>
    /// Декодирование потока данных.
    /// </summary>
    [Description("Декодирование потока данных")]
    StreamDecode = 33,

    /// <summary>
    /// Получение информации о сертификате версии 2.
    /// </summary>
    [Description("Получение информации о сертификате версии 2")]
    GetCertificateInfoV2 = 34,

    /// <summary>
    /// Получение сертификата.
    /// </summary>
    [Description("Получение сертификата")]
    GetCertificate = 35,

    /// <summary>
    /// Перечисление хранилищ сертификатов.
    /// </summary>
    [Description("Перечисление хранилищ сертификатов")]
    EnumStores = 37,

    /// <summary>
    /// Перечисление сертификатов.
    /// </summary>
    [Description("Перечисление сертификатов")]
    EnumCertificates = 38,

    /// <summary>
    /// Показ сертификата.
    /// </summary>
    [Description("Показ сертификата")]
    ShowCertificate = 39,

    /// <summary>
    /// Перевод CRL версии 2.
    /// </summary>
    [Description("Перевод CRL версии 2")]
    TranslateCRLV2 = 40,

    /// <summary>
    /// Получение списка получателей сертификатов.
    /// </summary>
    [Description("Получение списка получателей сертификатов")]
    GetRecipientList = 41,

    /// <summary>
    /// Инициализация криптографической службы.
    /// </summary>
    [Description("Инициализация криптографической службы")]
    InitCryptoService = 42,

    /// <summary>
    /// Остановка криптографической службы.
    /// </summary>
    [Description("Остановка криптографической службы")]
    StopCryptoService = 43,

    /// <summary>
    /// Получение типа подписи.
    /// </summary>
    [Description("Получение типа подписи")]
    GetSignType = 44,

    /// <summary>
    /// Установка сертификата версии 2.
    /// </summary>
    [Description("Установка сертификата версии 2")]
    SetCertificateV2 = 45,

    /// <summary>
    /// Установка сертификата с личным ключом.
    /// </summary>
    [Description("Установка сертификата с личным ключом")]
    SetCertificateWithPrivateKey = 46,

    /// <summary>
    /// Создание хеша.
    /// </summary>
    [Description("Создание хеша")]
    CreateHash = 50,

    /// <summary>
    /// Подпись необработанных данных.
    /// </summary>
    [Description("Подпись необработанных данных")]
    SignRaw = 51,

    /// <summary>
    /// Проверка подписи необработанных данных.
    /// </summary>
    [Description("Проверка подписи необработанных данных")]
    VerifyRaw = 52,

    /// <summary>
    /// Подпись потока данных.
    /// </summary>
    [Description("Подпись потока данных")]
    StreamSign = 53,

    /// <summary>
    /// Проверка подписи потока данных.
    /// </summary>
    [Description("Проверка подписи потока данных")]
    StreamVerify = 54,

    /// <summary>
    /// Получение информации о подписи потока данных.
    /// </summary>
    [Description("Получение информации о подписи потока данных")]
    StreamSignInfo = 55,

    /// <summary>
    /// Подпись хеша.
    /// </summary>
    [Description("Подпись хеша")]
    SignHash = 56,

    /// <summary>
    /// Получение информации о подписи версии 2.
    /// </summary>
    [Description("Получение информации о подписи версии 2")]
    GetSignInfoV2 = 57,

    /// <summary>
    /// Подпись хеша необработанных данных.
    /// </summary>
    [Description("Подпись хеша необработанных данных")]
    SignHashRaw = 58,

    /// <summary>
    /// Отображение подписи потока данных.
    /// </summary>
    [Description("Отображение подписи потока данных")]
    StreamShowSignature = 59,

    /// <summary>
    /// Импорт данных.
    /// </summary>
    [Description("Импорт данных")]
    Import = 60,

    /// <summary>
    /// Хеширование потока данных.
    /// </summary>
    [Description("Хеширование потока данных")]
    StreamHash = 63,

    /// <summary>
    /// Совместная подпись потока данных.
    /// </summary>
    [Description("Совместная подпись потока данных")]
    StreamCoSign = 64,

    /// <summary>
    /// Разбор сертификата.
    /// </summary>
    [Description("Разбор сертификата")]
    ParseCertificate = 65,

    /// <summary>
    /// Разбор CRL.
    /// </summary>
    [Description("Разбор CRL")]
    ParseCRL = 66,

    /// <summary>
    /// Конвертация типа подписи.
    /// </summary>
    [Description("Конвертация типа подписи")]
    ConvertSignType = 67,

    /// <summary>
    /// Конвертация типа подписи потока данных.
    /// </summary>
    [Description("Конвертация типа подписи потока данных")]
    StreamConvertSignType = 68,

    /// <summary>
    /// Получение информации о множестве сертификатов.
    /// </summary>
    [Description("Получение информации о нескольких сертификатах")]
    GetCertificateInfoMultiple = 70,

    /// <summary>
    /// Проверка подписи сертификата.
    /// </summary>
    [Description("Проверка подписи сертификата")]
    VerifyCertificateSignature = 71,

    /// <summary>
    /// Проверка подписи CRL.
    /// </summary>
    [Description("Проверка подписи CRL")]
    VerifyCRLSignature = 72,

    /// <summary>
    /// Удаление сертификата из временного хранилища.
    /// </summary>
    [Description("Удаление сертификата из временного хранилища")]
    DeleteCertFromTempStore = 73,

    /// <summary>
    /// Получение ASN.1 структуры.
    /// </summary>
    [Description("Получение ASN.1 структуры")]
    GetAsn1Structure = 74,

    /// <summary>
    /// Проверка вложенного TSP.
    /// </summary>
    [Description("Проверка вложенного TSP")]
    CheckEncapsulatedTSP = 75,

    /// <summary>
    /// Получение информации о подписи в CMS.
    /// </summary>
    [Description("Получение информации о подписи в CMS")]
    GetSignCmsInfo = 76,

    /// <summary>
    /// Получение информации о шифровании в CMS.
    /// </summary>
    [Description("Получение информации о шифровании в CMS")]
    GetEncryptCmsInfo = 77,

    /// <summary>
    /// Показ подписи для нескольких элементов.
    /// </summary>
    [Description("Показ подписи для нескольких элементов")]
    ShowSignatureMultiple = 78,

    /// <summary>
    /// Показ подписи потока данных для нескольких элементов.
    /// </summary>
    [Description("Показ подписи потока данных для нескольких элементов")]
    StreamShowSignatureMultiple = 79,

    /// <summary>
    /// Парсинг сертификата в стандартном формате DN.
    /// </summary>
    [Description("Парсинг сертификата в стандартном формате DN")]
    ParseCertDefaultDnFormat = 80,

    /// <summary>
    /// Парсинг атрибутивного сертификата.
    /// </summary>
    [Description("Парсинг атрибутивного сертификата")]
    ParseAttributeCertificate = 81,

    /// <summary>
    /// Получение информации об атрибутивном сертификате.
    /// </summary>
    [Description("Получение информации об атрибутивном сертификате")]
    GetAttributeCertificateInfo = 82,

    /// <summary>
    /// Блочный режим: симметричное шифрование одного сообщения (однократный запрос).
    /// </summary>
    [Description("Блочный режим: симметричное шифрование одного сообщения (однократный запрос).")]
	EncryptSymmetricBlock = 87,

    /// <summary>
    /// Блочный режим: симметричное расшифрование одного сообщения (однократный запрос).
    /// </summary>
    [Description("Блочный режим: симметричное расшифрование одного сообщения (однократный запрос).")]
    DecryptSymmetricBlock = 88,

    /// <summary>
    /// Потоковый режим: симметричное шифрование с передачей данных чанками; требуется финальный чанк.
    /// </summary>
    [Description("Потоковый режим: симметричное шифрование с передачей данных чанками; требуется финальный чанк.")]
	EncryptSymmetricStream = 89,

    /// <summary>
    /// Потоковый режим: симметричное расшифрование с передачей данных чанками; требуется финальный чанк.
    /// </summary>
    [Description("Потоковый режим: симметричное расшифрование с передачей данных чанками; требуется финальный чанк.")]
	DecryptSymmetricStream = 90
}
