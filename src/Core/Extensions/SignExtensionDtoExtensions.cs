using Briraria.Bellaria.Crypto.Client.Application.Models;
using Briraria.Bellaria.Crypto.Client.Core.DTOs;
using System.Security.Cryptography;

namespace Briraria.Bellaria.Crypto.Client.Core.Extensions
{
    /// <summary>
    /// Статический класс с методами расширения для преобразования DTO <see cref="SignExtensionDto"/> в доменную модель <see cref="SignExtension"/>
    /// </summary>
    internal static class SignExtensionDtoExtensions
    {
        /// <summary>
        /// Преобразует <see cref="SignExtensionDto"/> в <see cref="SignExtension"/>.
        /// Обрабатывает два поддерживаемых формата данных:
        /// 1. Non-UTC формат: содержит поля oid, name, interpretedString, data
        /// 2. UTC формат: содержит поля extensionOID, extensionName, extensionInterpretedString, extensionInterpretedData
        /// </summary>
        /// <param name="dto">Объект Dto расширения подписи.</param>
        /// <returns>Экземпляр <see cref="SignExtension"/> с данными расширения подписи.</returns>
        public static SignExtension ToSignExtension(this SignExtensionDto dto)
        {
            try
            {
                var signExtension = new SignExtension();

                // Обработка OID: приоритет non-UTC полю 'oid', fallback на UTC 'extensionOID'
                var oidValue = !string.IsNullOrWhiteSpace(dto.Oid)
                    ? dto.Oid
                    : dto.ExtensionOID;

                if (!string.IsNullOrWhiteSpace(oidValue))
                    signExtension.Oid = new Oid(oidValue);

                // Обработка имени: приоритет non-UTC полю 'name', fallback на UTC 'extensionName'
                signExtension.Name = string.IsNullOrWhiteSpace(dto.Name) ?
                    dto.ExtensionName ?? string.Empty :
                    dto.Name;

                // Обработка интерпретированной строки: приоритет non-UTC, fallback на UTC
                signExtension.InterpretedString = string.IsNullOrWhiteSpace(dto.InterpretedString) ?
                    dto.ExtensionInterpretedString ?? string.Empty :
                    dto.InterpretedString;

                // Обработка сырых данных: приоритет non-UTC 'data', fallback на UTC 'extensionInterpretedData'
                var dataValue = !string.IsNullOrEmpty(dto.Data)
                    ? dto.Data
                    : dto.ExtensionInterpretedData;

                if (!string.IsNullOrEmpty(dataValue))
                {
                    signExtension.RawData = Convert.FromBase64String(dataValue);
                }

                return signExtension;
            }
            catch (Exception ex)
            {
                throw new FormatException($"Десериализация расширения подписи '{dto.Name}'. Ошибка: {ex.Message}", ex);
            }
        }
    }
}
