using Briraria.Bellaria.Crypto.Client.Application.Models;
using Briraria.Bellaria.Crypto.Client.Core.DTOs;
using Briraria.Bellaria.Crypto.Client.Infrastructure.Helpers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Briraria.Bellaria.Crypto.Client.Core.Extensions
{
    /// <summary>
    /// Статический класс с методами расширения для преобразования DTO <see cref="AttrCertInfoDto"/> в доменную модель <see cref="AttrCertInfo"/>
    /// </summary>
    internal static class AttrCertInfoDtoExtensions
    {
        /// <summary>
        /// Преобразует объект DTO <see cref="AttrCertInfoDto"/> в доменную модель <see cref="AttrCertInfo"/>.
        /// Формирует полную информацию об атрибутивном сертификате, включая реквизиты держателя, издателя и атрибуты.
        /// </summary>
        /// <param name="dto">DTO-объект с данными атрибутивного сертификата, полученный из JSON-ответа.</param>
        /// <returns>Экземпляр <see cref="AttrCertInfo"/> с заполненной информацией о сертификате.</returns>
        public static AttrCertInfo? ToAttrCertInfo(this AttrCertInfoDto dto)
        {
            try
            {
                if (!Validation(dto))
                {
                    return null;
                }

                var attrCert = new AttrCertInfo
                {
                    CertId = dto.Id,
                    HolderSerial = dto.HolderSerial,
                    HolderIssuer = dto.HolderIssuer,
                    HolderOIDIssuer = dto.HolderOIDIssuer,
                    HolderX500NameIssuer = dto.HolderX500NameIssuer
                };

                if (dto.ValidityStatus.HasValue)
                {
                    attrCert.ValidityStatus = ParserHelper.ParseX509Flags(dto.ValidityStatus.Value);
                }
                else if (dto.ValidityNumber.HasValue)
                {
                    attrCert.ValidityStatus = ParserHelper.ParseX509Flags(dto.ValidityNumber.Value);
                }

                attrCert.ValidityNumber = (int)attrCert.ValidityStatus;
                attrCert.Version = ParserHelper.ParseIntOrDefault(dto.Version);
                attrCert.Serial = dto.Serial;
                attrCert.SignAlgorithm = new Oid(dto.SignatureAlg);
                attrCert.HashAlgorithm = new Oid(dto.HashAlg);
                attrCert.Issuer = dto.Issuer;
                attrCert.OIDIssuer = dto.OIDIssuer;
                attrCert.X500NameIssuer = dto.X500NameIssuer;
                attrCert.ValidFromUTC = ParserHelper.ParseUtcDateTime(dto.ValidFromUTC);
                attrCert.ValidToUTC = ParserHelper.ParseUtcDateTime(dto.ValidToUTC);
                attrCert.IssuerUniqueId = dto.IssuerUniqueId;
                attrCert.Error = dto.Error;
                attrCert.Attributes = dto.Attributes.Select(a => a.ToAttrCertAttribute()).ToArray();
                attrCert.Extensions = dto.Extensions.Select(e => e.ToCertExtension()).OfType<CertExtension>().ToArray();
                attrCert.IssuerTags = ParserHelper.ParseLineSeparatedKeyValue(dto.IssuerTags!);
                attrCert.AttributesTags = ParserHelper.ParseLineSeparatedKeyValue(dto.AttributesTags!);
                attrCert.HolderIssuerTags = ParserHelper.ParseLineSeparatedKeyValue(dto.HolderIssuerTags!);

                attrCert.IssuerCert = dto.IssuerCert?.ToCertInfo();

                if (dto.RawData != null)
                {
                    // Замечание: не выполняем проверку: эта проверка увеличит время получения состояния
                    // подписей т.к. конвертирует (декодирует) один уже закодированный массив байт.
                    attrCert.RawData = Convert.FromBase64String(dto.RawData);
                }

                return attrCert;
            }
            catch (Exception ex)
            {
                throw new FormatException($"Десериализация атрибутивного сертификата '{dto.Id}'. Ошибка: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Выполняет валидацию атрибутивного сертификата <see cref="AttrCertInfoDto"/>.
        /// </summary>
        /// <param name="dto">DTO-объект с данными атрибутивного сертификата.</param>
        /// <returns><c>true</c>, если атрибутивный сертификат прошел валидацию; иначе <c>false</c></returns>
        private static bool Validation(AttrCertInfoDto dto)
        {
            if (dto == null)
            {
                return false;
            }

            // Замечание: атрибутивные сертификаты не должны отображаться
            // без даты начала и даты окончания их действия.
            if (string.IsNullOrEmpty(dto.ValidFrom)
                || string.IsNullOrEmpty(dto.ValidFromUTC)
                || string.IsNullOrEmpty(dto.ValidTo)
                || string.IsNullOrEmpty(dto.ValidToUTC))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Преобразует модель атрибутивного сертификата в сокращённое представление <see cref="AttrCertSummary"/>.
        /// Метод извлекает только ключевые атрибуты субъекта (организацию, подразделение и должность) и регистрационные данные держателя, такие как СНИЛС и ИНН.
        /// Используется для компактного хранения и отображения информации об атрибутивном сертификате в метаданные подписи.
        /// </summary>
        /// <param name="attrCertInfo">Атрибутивный сертификат для преобразования в сокращённую форму.</param>
        /// <returns>
        /// Экземпляр <see cref="AttrCertSummary"/> с выделенными ключевыми атрибутами субъекта,
        /// включая идентификационные данные (СНИЛС, ИНН) и информацию о должности.
        /// </returns>
        public static AttrCertSummary? ToAttrCertSummary(this AttrCertInfo? attrCertInfo)
        {
            if (attrCertInfo == null)
            {
                return null;
            }

            return new AttrCertSummary
            {
                Serial = attrCertInfo.Serial,
                ValidFrom = attrCertInfo.ValidFrom,
                ValidTo = attrCertInfo.ValidTo,
                AttributesTagsInfo = new CertSubjectInfo
                {
                    LastName = string.Empty,
                    FirstName = string.Empty,
                    MiddleName = string.Empty,
                    Description = string.Empty,

                    // Должность
                    JobTitle = attrCertInfo.AttributesTags.GetValueOrDefault("2.5.4.12", string.Empty).Trim(),

                    // Название организации
                    Organization = attrCertInfo.AttributesTags.GetValueOrDefault("2.5.4.10", string.Empty).Trim(),

                    // Номер подразделения
                    Department = attrCertInfo.AttributesTags.GetValueOrDefault("2.5.4.11", string.Empty).Trim(),

                    // СНИЛС
                    Snils = attrCertInfo.AttributesTags.GetValueOrDefault("1.2.643.100.3", string.Empty).Trim(),

                    // ИНН физлица
                    Inn = attrCertInfo.AttributesTags.GetValueOrDefault("1.2.643.3.131.1.1", string.Empty).Trim()
                }
            };
        }
    }
}
