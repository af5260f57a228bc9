using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Briraria.Bellaria.Crypto.Client.Application.Models;

namespace Briraria.Bellaria.Crypto.Client.Application.Extensions
{
    /// <summary>
    /// Разбор и построение строки инициализации вида "Key=Value;Key=Value"
    /// </summary>
    internal static class InitStringExtensions
    {
        private static readonly PropertyInfo[] Properties = typeof(InitStringInfo)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite)
            .ToArray();

        /// <summary>
        /// Разбирает строку инициализации. Ключи - имена свойств <see cref="InitStringInfo"/> без учета регистра,
        /// неизвестные ключи пропускаются; пустая строка дает значения по умолчанию.
        /// </summary>
        /// <param name="initString">Строка инициализации</param>
        public static InitStringInfo ParseInitString(this string? initString)
        {
            var info = new InitStringInfo();

            if (string.IsNullOrWhiteSpace(initString))
            {
                return info;
            }

            foreach (var pair in initString.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = pair.IndexOf('=');
                if (separator <= 0)
                {
                    continue;
                }

                var key = pair[..separator].Trim();
                var property = Properties.FirstOrDefault(p => string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase));
                if (property is null)
                {
                    continue;
                }

                var converter = TypeDescriptor.GetConverter(property.PropertyType);
                property.SetValue(info, converter.ConvertFromString(null, CultureInfo.InvariantCulture, pair[(separator + 1)..].Trim()));
            }

            return info;
        }

        /// <summary>
        /// Строит строку инициализации из заданных значений <see cref="InitStringInfo"/>
        /// </summary>
        /// <param name="info">Параметры инициализации</param>
        public static string BuildInitString(this InitStringInfo info)
        {
            return string.Join(";", Properties
                .Select(p => (p.Name, Value: p.GetValue(info)))
                .Where(p => p.Value is not null)
                .Select(p => $"{p.Name}={Convert.ToString(p.Value, CultureInfo.InvariantCulture)}"));
        }
    }
}
