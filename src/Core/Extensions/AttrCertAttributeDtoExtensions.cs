using Briraria.Bellaria.Crypto.Client.Application.Models;
using Briraria.Bellaria.Crypto.Client.Core.DTOs;

namespace Briraria.Bellaria.Crypto.Client.Core.Extensions
{
    /// <summary>
    /// Статический класс с методами расширения для преобразования DTO <see cref="AttrCertAttributeDto"/> в доменную модель <see cref="AttrCertAttribute"/>
    /// </summary>
    internal static class AttrCertAttributeDtoExtensions
    {
        /// <summary>
        /// Преобразует <see cref="AttrCertAttributeDto"/> в <see cref="AttrCertAttribute"/>.
        /// Используется для обработки атрибутов атрибутивного сертификата.
        /// </summary>
        /// <param name="dto">Объект Dto атрибута атрибутивного сертификата.</param>
        /// <returns>Экземпляр <see cref="AttrCertAttribute"/> с данными атрибута.</returns>
        public static AttrCertAttribute ToAttrCertAttribute(this AttrCertAttributeDto dto)
        {
            try
            {
                var attribute = new AttrCertAttribute
                {
                    OidFriendlyName = dto.OidFriendlyName,
                    OidValue = dto.OidValue,
                };

                if (dto.RawData != null)
                {
                    attribute.RawData = Convert.FromBase64String(dto.RawData);
                }

                attribute.FormattedData = dto.FormattedData;
                return attribute;
            }
            catch (Exception ex)
            {
                throw new FormatException($"Десериализация расширения атрибутивного сертификата '{dto.OidValue}'. Ошибка: {ex.Message}", ex);
            }
        }
    }
}
