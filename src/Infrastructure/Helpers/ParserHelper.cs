using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace Briraria.Bellaria.Crypto.Client.Infrastructure.Helpers
{
    /// <summary>
    /// Статический вспомогательный класс для парсинга строковых данных.
    /// Предоставляет методы для обработки и преобразования различных форматов данных.
    /// </summary>
    internal static class ParserHelper
    {
        /// <summary>
        /// Регулярное выражение для парсинга пар ключ=значение, где между парами может быть запятая.
        /// </summary>
        /// <remarks>
        /// Выражение состоит из двух именованных групп:
        /// - key: Любая последовательность символов, кроме '=' и ','
        /// - value: Либо строка в кавычках (включая сами кавычки), либо последовательность символов, кроме ','
        /// </remarks>
        private static readonly Regex _pairRegex = new Regex(
            pattern: "(?<key>[^=,]+)=(?<value>\"[^\"]*\"|[^,]*)",
            options: RegexOptions.Compiled
        );

        /// <summary>
        /// Парсит строковое представление пар ключ=значение в словарь, разделенных запятыми.
        /// </summary>
        /// <param name="value">
        /// Входная строка для парсинга. Формат: "key1=value1, key2=value2, key3="value with spaces""
        /// Может быть null или пустой строкой.
        /// </param>
        /// <returns>
        /// Словарь с парами ключ-значение (без сохранения регистра ключей).
        /// Возвращает пустой словарь, если входная строка была null или пустой.
        /// </returns>
        public static Dictionary<string, string> ParseCommaSeparatedKeyValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return new Dictionary<string, string>();
            }

            var dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match match in _pairRegex.Matches(value))
            {
                var key = match.Groups["key"].Value.Trim();
                var val = match.Groups["value"].Value.Trim();

                // Убираем кавычки у значений, если значение заключено в кавычки
                if (val.Length >= 2 && val[0] == '"' && val[^1] == '"')
                {
                    val = val[1..^1];
                }

                dictionary[key] = val;
            }

            return dictionary;
        }

        /// <summary>
        /// Парсит строковое представление пар ключ=значение в словарь, разделенных переносом строки.
        /// </summary>
        /// <param name="value">
        /// Входная строка для парсинга. Формат: "key1=value1/r/nkey2=value2/r/nkey3=value3"
        /// Может быть null или пустой строкой.
        /// </param>
        /// <returns>
        /// Словарь с парами ключ-значение (с учётом регистра ключей).
        /// Возвращает пустой словарь, если входная строка была null или пустой.
        /// </returns>
        public static Dictionary<string, string> ParseLineSeparatedKeyValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return new Dictionary<string, string>();
            }

            return value.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(line => line.Split('=', 2))
                        .ToDictionary(
                            pair => pair[0],
                            pair => pair.ElementAtOrDefault(1) ?? string.Empty);
        }

        /// <summary>
        /// Парсит строку с совместно используемыми алгоритмами сертификата, разделенными точкой с запятой.
        /// </summary>
        /// <param name="value">
        /// Входная строка для парсинга. Формат: "algorithm1;algorithm2;algorithm3"
        /// Может быть null или пустой строкой.
        /// </param>
        /// <returns>
        /// Массив OID строк с удаленными начальными и конечными пробелами.
        /// Возвращает пустой массив, если входная строка была null или пустой.
        /// </returns>
        public static string[] ParseStringArray(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return Array.Empty<string>();
            }

            return value.Split(';', StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => s.Trim())
                        .Where(s => !string.IsNullOrEmpty(s))
                        .ToArray();
        }

        /// <summary>
        /// Парсит строку даты в объект DateTime с именованием <c>Utc</c>,
        /// но фактически поддерживающий любые формат дат.
        /// <para>
        /// Поддерживаемые форматы:
        /// 1. yyyy-MM-ddTHH:mm:ssZ (например, "2025-06-10T09:07:45Z")
        /// 2. HH:mm dd.MM.yyyy (например, "12:34 10.06.2025")
        /// </para>
        /// Время всегда возвращается в формате UTC.
        /// </summary>
        /// <param name="value">Строка с датой в одном из поддерживаемых форматов.</param>
        /// <returns>DateTime в UTC или null, если формат не распознан.</returns>
        public static DateTime? ParseUtcDateTimeNullable(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            var styles = DateTimeStyles.AllowLeadingWhite
                       | DateTimeStyles.AllowTrailingWhite
                       | DateTimeStyles.AllowInnerWhite
                       | DateTimeStyles.AdjustToUniversal
                       | DateTimeStyles.AssumeUniversal;

            // пытаемся "угадать" культуру по распространённым разделителям
            var culture = GuessCulture(value);

            if (DateTime.TryParse(value, culture, styles, out var dt))
            {
                // если строка без суффикса Z, DateTime.Kind может быть Unspecified
                if (dt.Kind == DateTimeKind.Local)
                    dt = dt.ToUniversalTime();
                else if (dt.Kind == DateTimeKind.Unspecified)
                    dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);

                return dt;
            }

            return null;
        }

        /// <summary>
        /// Угадывает культуру по содержимому строки:
        /// - "-" → InvariantCulture (ISO-8601)
        /// - "." → ru-RU (dd.MM.yyyy)
        /// - "/" → en-US (MM/dd/yyyy)
        /// - иначе → InvariantCulture
        /// </summary>
        private static CultureInfo GuessCulture(string s)
        {
            if (s.Contains('-')) return CultureInfo.InvariantCulture;
            if (s.Contains('.')) return new CultureInfo("ru-RU", false);
            if (s.Contains('/')) return new CultureInfo("en-US", false);
            return CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Парсит строку даты в объект DateTime с именованием <c>Utc</c>,
        /// но фактически поддерживающий любые формат дат.
        /// <para>
        /// Поддерживаемые форматы:
        /// 1. yyyy-MM-ddTHH:mm:ssZ (например, "2025-06-10T09:07:45Z")
        /// 2. HH:mm dd.MM.yyyy (например, "12:34 10.06.2025")
        /// </para>
        /// Время всегда возвращается в формате UTC.
        /// </summary>
        /// <param name="value">Строка с датой в одном из поддерживаемых форматов.</param>
        /// <returns>DateTime в UTC или null, если формат не распознан.</returns>
        public static DateTime ParseUtcDateTime(string value)
        {
            var result = ParseUtcDateTimeNullable(value);

            if (result == null)
                throw new FormatException("Невозможно определить формат времени: " + value);

            return result.Value;
        }

        /// <summary>
        /// Парсит строку даты в объект DateTime с именованием <c>Utc</c>,
        /// но предполагается, что формат исключительно
        /// <c>yyyy-MM-ddTHH:mm:ssZ</c> (например, "2025-06-10T09:07:45Z").
        /// </summary>
        /// <param name="value">Строка с датой в указанном формате.</param>
        /// <returns>DateTime в UTC.</returns>
        public static DateTime? ParseIsoUtc(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;

            // Формат "yyyy-MM-ddTHH:mm:ssZ" — ISO-8601 UTC
            return DateTime.Parse(
                value,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal
            );
        }

        /// <summary>
        /// Парсит строку с числом в int.
        /// Если строка не содержит числа или равна null,
        /// метод вернет 0
        /// </summary>
        /// <param name="value">Строка.</param>
        /// <returns>Число или 0.</returns>
        public static int ParseIntOrDefault(string value)
        {
            if (string.IsNullOrEmpty(value)) return 0;

            if (int.TryParse(Regex.Replace(value, @"\D", ""), out int result))
                return result;

            return 0;
        }

        /// <summary>
        /// Парсит код статуса валидности сертификата в флаг <see cref="X509ChainStatusFlags"/>.
        /// </summary>
        /// <param name="value">Код статуса.</param>
        ///  <returns>Флаг статуса валидности сертификата.</returns>
        public static X509ChainStatusFlags ParseX509Flags(ulong value)
        {
            // CERT_TRUST_IS_PEER_TRUSTED некорректный код статуса валидности сертификата
            if (value == 16199)
            {
                return X509ChainStatusFlags.NoError;
            }

            return (X509ChainStatusFlags)value;
        }

        /// <summary>
        /// Разбивает строку по ';' с учётом кавычек.
        /// </summary>
        public static List<string> SplitTopLevelBySemicolon(string input)
        {
            var result = new List<string>();
            var sb = new StringBuilder(input.Length);

            bool inQuotes = false;

            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];

                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    sb.Append(c);
                    continue;
                }

                if (c == ';' && !inQuotes)
                {
                    result.Add(sb.ToString().Trim());
                    sb.Clear();
                }
                else
                {
                    sb.Append(c);
                }
            }

            if (sb.Length > 0)
                result.Add(sb.ToString().Trim());

            return result;
        }

        /// <summary>
        /// Удаляет двойные кавычки в начале и конце строки.
        /// Работает только с ASCII double quote (U+0022).
        /// </summary>
        public static string Unquote(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[^1] == '"')
                return s[1..^1];

            return s;
        }
    }
}
