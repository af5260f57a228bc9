using Briraria.Bellaria.Crypto.Client.Application.Models;
using Briraria.Bellaria.Crypto.Client.Core.DTOs;
using Briraria.Bellaria.Crypto.Client.Infrastructure.Helpers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Briraria.Bellaria.Crypto.Client.Core.Extensions
{
    /// <summary>
    /// Статический класс с методами расширения для преобразования DTO <see cref="CertInfoDto"/> в доменную модель <see cref="CertInfo"/>.
    /// </summary>
    internal static class CertInfoDtoExtensions
    {
        /// <summary>
        /// Преобразует объект DTO <see cref="CertInfoDto"/> в доменную модель <see cref="CertInfo"/>.
        /// Формирует полную информацию о сертификате, включая субъект, издателя, срок действия и расширения.
        /// </summary>
        /// <param name="dto">DTO-объект с данными сертификата.</param>
        /// <returns>Экземпляр <see cref="CertInfo"/> с заполненной информацией о сертификате.</returns>
        public static CertInfo? ToCertInfo(this CertInfoDto dto)
        {
            if (!Validation(dto))
            {
                return null;
            }

            try
            {
                var cert = new CertInfo();

                // ID может не присутствовать в JSON, поэтому берем Thumbprint или формируем синтетический ключ
                // BellariaPlugin (Nuget version=2025.3.0) добавил обязательное поле Id. 
                // Добавлена эта проверка для обратной совместимости c Bellaria_Client если карма плагин не будет обновлен.
                if (!string.IsNullOrEmpty(dto.Id))
                {
                    cert.CertId = dto.Id;
                }
                else
                {
                    cert.CertId = dto.Serial + dto.Issuer;
                }
                cert.Type = dto.Type;
                cert.Serial = dto.Serial;
                cert.Issuer = dto.Issuer;
                cert.HasPrivateKey = dto.HasPrivateKey;
                cert.Validity = dto.Validity;
                cert.X500NameIssuer = dto.X500NameIssuer ?? string.Empty;
                cert.Version = ParserHelper.ParseIntOrDefault(dto.Version);
                cert.PublicKeyInfo = ParsePublicKeyInfo(dto.PublicKey, dto.PublicKeyAlg, dto.PublicKeyParams);
                cert.HashAlgorithms = ParseHashAlgs(dto.PublicKeyHashAlgs);
                cert.KeyUsageStr = dto.KeyUsageStr;
                cert.KeyUsageArray = dto.KeyUsageArray ?? [];

                cert.KeyUsage = dto.KeyUsage;
                cert.Thumbprint = dto.Thumbprint;
                cert.IssuerUniqueId = dto.IssuerUniqueId;
                cert.SubjectUniqueId = dto.SubjectUniqueId;

                // Статус валидности
                if (dto.ValidityStatus.HasValue)
                {
                    cert.ValidityStatus = ParserHelper.ParseX509Flags(dto.ValidityStatus.Value);
                }
                else if (dto.ValidityNumber.HasValue)
                {
                    cert.ValidityStatus = ParserHelper.ParseX509Flags(dto.ValidityNumber.Value);
                }

                // Карма возвратило поля Subject, X500Subject, Description, X500Description.
                // Эти поля считаются устаревшими и не используются.
                // Поля X500Description и X500Description в нашей модели данных не используются их содержимое
                // сохранено в поля Description и Subject.
                if (dto.Subject != null)
                {
                    cert.Subject = dto.Subject;
                }

                else if (dto.Description != null)
                {
                    // устаревшее поле, см. выше обяснение
                    cert.Subject = dto.Description;
                }
                if (dto.X500Description != null)
                {
                    cert.X500Subject = dto.X500Description;
                }
                else if (dto.X500NameDescription != null)
                {
                    // устаревшее поле, см. выше обяснение
                    cert.X500Subject = dto.X500NameDescription;
                }

                // Срок действия
                cert.ValidFromUTC = ParserHelper.ParseUtcDateTime(dto.ValidFromUTC);
                cert.ValidToUTC = ParserHelper.ParseUtcDateTime(dto.ValidToUTC);

                // OIDIssuer и OIDDescription
                cert.OIDIssuer = ParserHelper.ParseCommaSeparatedKeyValue(dto.OIDIssuer);
                cert.OIDDescription = ParserHelper.ParseCommaSeparatedKeyValue(dto.OIDDescription);

                // Теги
                cert.SubjectTags = ParserHelper.ParseLineSeparatedKeyValue(dto.SubjectTags!);
                cert.IssuerTags = ParserHelper.ParseLineSeparatedKeyValue(dto.IssuerTags!);

                // Издатель (рекурсивно)
                try
                {
                    if (dto.IssuerCert != null)
                    {
                        cert.IssuerCert = dto.IssuerCert.ToCertInfo();
                    }
                }
                catch { }

                // Алгоритм подписи
                if (!string.IsNullOrEmpty(dto.SignatureAlg))
                {
                    cert.SignAlgorithm = new Oid(dto.SignatureAlg);
                }

                // RawData
                if (dto.RawData != null)
                {
                    // Замечание: не выполняем проверку: эта проверка увеличит время получения состояния
                    // подписей т.к. конвертирует (декодирует) один уже закодированный массив байт.
                    cert.RawData = Convert.FromBase64String(dto.RawData);
                }

                // Расширения
                var extensions = new List<CertExtension>();
                foreach (var extDto in dto.Extensions)
                {
                    var ext = extDto.ToCertExtension();
                    if (ext != null)
                    {
                        extensions.Add(ext);
                    }
                }

                cert.Extensions = [.. extensions];
                return cert;
            }
            catch (Exception ex)
            {
                throw new FormatException($"Десериализация сертификата '{dto.Id}'. Ошибка: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Выполняет валидацию информации о сертификате <see cref="CertInfo"/>.
        /// </summary>
        /// <param name="dto">DTO-объект с данными сертификата.</param>
        /// <returns><c>true</c>, если сертификат прошел валидацию; иначе <c>false</c></returns>
        private static bool Validation(CertInfoDto dto)
        {
            if (dto == null)
            {
                return false;
            }

            // Замечание: пропускаем в КриптоАРМ сертификаты для которых на стороне
            // КриПро CSP отсутствует закрытый ключ (статус ошибки NEED).
            // Выводить в КриптоАРМ такие сертификаты не имеет смысла, т.к.:
            // 1. КриптоАРМ не имеет доступ к закрытому ключу
            // 2. КриптоАРМ не сможет выполнить формирование подписи с этим сертификатом
            if (dto.Error == "NEED")
            {
                return false;
            }

            // У некоторых сертификатов id может быть пустым и он формируется из серийного номера.
            // Но если в сертификате не заполнено поле "Серийный номер", то такой сертификат не имеет смысла
            // валидировать – такие сертификаты выводить в КриптоАРМ не следует.
            if (string.IsNullOrEmpty(dto.Serial))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Парсит алгоритмы хеширования сертификата.
        /// </summary>
        /// <param name="publicKeyHashAlgs">
        /// Строка алгоритмов хеширования, разделённых переносами строк.
        /// Пример: "ГОСТ Р 34.11-2012 256 бит (1.2.643.7.1.1.2.2)\r\nГОСТ Р 34.11-2012 512 бит (1.2.643.7.1.1.2.3)"
        /// </param>
        /// <returns>
        /// Массив OID-ов алгоритмов хеширования.
        /// Если строка пустая или null — возвращает пустой массив.
        /// </returns>
        private static Oid[] ParseHashAlgs(string publicKeyHashAlgs)
        {
            var oidList = new List<Oid>();

            if (!string.IsNullOrEmpty(publicKeyHashAlgs))
            {
                var items = publicKeyHashAlgs.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var item in items)
                {
                    // Ищем открывающую скобку
                    int parenIndex = item.IndexOf(" (", StringComparison.Ordinal);
                    string? oidString = parenIndex > 0 ?
                        item[(parenIndex + 2)..].TrimEnd(')') : item;

                    if (!string.IsNullOrEmpty(oidString))
                    {
                        oidList.Add(new Oid(oidString.Trim()));
                    }
                }
            }

            return [.. oidList];
        }

        /// <summary>
        /// Парсит информацию об открытом ключе сертификата.
        /// </summary>
        /// <param name="publicKey">Строка с представлением открытого ключа сертификата в формате HEX.</param>
        /// <param name="publicKeyAlg">Алгоритм открытого ключа с OID в скобках. Например: "ГОСТ Р 34.10-2012 для ключей подписи (1.2.643.7.1.1.1.1)"</param>
        /// <param name="publicKeyParams">Параметры открытого ключа с OID во внутреннем представлении в формате HEX.</param>
        /// <returns>Класс <see cref="PublicKeyInfo"/> с информацией об открытом ключе сертификата.</returns>
        private static PublicKeyInfo? ParsePublicKeyInfo(string publicKey, string publicKeyAlg, string publicKeyParams)
        {
            if (!string.IsNullOrEmpty(publicKey)
                && !string.IsNullOrEmpty(publicKeyAlg)
                && !string.IsNullOrEmpty(publicKeyParams))
            {
                Oid oid;

                // Ищем открывающую скобку
                int parenIndex = publicKeyAlg.IndexOf(" (", StringComparison.Ordinal);
                if (parenIndex > 0)
                {
                    oid = new Oid(publicKeyAlg[(parenIndex + 2)..].TrimEnd(')'));
                }
                else
                {
                    oid = new Oid(publicKeyAlg);
                }

                return new PublicKeyInfo
                {
                    AlgorithmOid = oid,
                    Key = publicKey,
                    Parameters = publicKeyParams
                };
            }

            return null;
        }
    }
}
