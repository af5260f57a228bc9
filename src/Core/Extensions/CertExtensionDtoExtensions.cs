using Briraria.Bellaria.Crypto.Client.Application.Models;
using Briraria.Bellaria.Crypto.Client.Core.DTOs;
using System.Security.Cryptography;

namespace Briraria.Bellaria.Crypto.Client.Core.Extensions
{
    /// <summary>
    /// Статический класс с методами расширения для преобразования DTO <see cref="CertExtensionDto"/> в доменную модель <see cref="CertExtension"/>
    /// </summary>
    internal static class CertExtensionDtoExtensions
    {
        /// <summary>
        /// Преобразует <see cref="CertExtensionDto"/> в <see cref="CertExtension"/>.
        /// Используется для обработки дополнений сертификата, таких как ключ, политика и subjectAltName.
        /// </summary>
        /// <param name="dto">Объект Dto расширения сертификата.</param>
        /// <returns>Экземпляр <see cref="CertExtension"/> с данными расширения.</returns>
        public static CertExtension ToCertExtension(this CertExtensionDto dto)
        {
            try
            {
                return new CertExtension
                {
                    Critical = dto.Critical,
                    Oid = new Oid(dto.OidValue, dto.OidFriendlyName),
                    RawData = Convert.FromBase64String(dto.RawData!),
                    FormattedData = dto.FormattedData
                };
            }
            catch (Exception ex)
            {
                throw new FormatException($"Десериализация расширения сертификата '{dto.OidValue}'. Ошибка: {ex.Message}", ex);
            }
        }
    }
}
