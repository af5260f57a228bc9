/*
 * Parses a timestamp-bearing signature extension into a TstInfo. Its raw bytes are decoded as
 * UTF-16 text of semicolon-separated key=value pairs, which are collected into a case-insensitive
 * map; named fields are then read from it, and absent keys become empty strings.
 */
using Briraria.Bellaria.Crypto.Client.Application.Models;
using Briraria.Bellaria.Crypto.Client.Infrastructure.Helpers;
using System.Text;

namespace Briraria.Bellaria.Crypto.Client.Core.Extensions;

internal static class TstInfoExtensions
{
    public static TstInfo? ToTstInfo(this SignExtension ext)
    {
        if (ext?.RawData == null || ext.Oid?.Value != "1.2.840.113549.1.9.16.2.14")
        {
            return null;
        }
        // The text is decoded as UTF-16 little-endian. Surrounding whitespace, byte-order-mark and
        // replacement characters are stripped so they don't stick to the first key or last value.
        var text = Encoding.Unicode
            .GetString(ext.RawData)
            .Trim()
            .Trim('\uFEFF')
            .Trim('�');
        // Разбиваем только по ';', не попадающим внутрь ""...""
        var parts = ParserHelper.SplitTopLevelBySemicolon(text);
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var part in parts)
        {
            if (string.IsNullOrWhiteSpace(part)) continue;
            var idx = part.IndexOf('=');
            // This skips parts with no '=' or an empty key. Splitting at the first '=' keeps any
            // later ones in the value, so 'Nonce=a=b' gives Nonce = 'a=b'.
            if (idx <= 0) continue;
            var key = part[..idx].Trim();
            var val = part[(idx + 1)..].Trim();
            // Снимаем кавычки у UtcTime и прочих полей
            val = ParserHelper.Unquote(val);
            // A repeated key overwrites the earlier entry, so its last occurrence wins.
            dict[key] = val;
        }
        return new TstInfo()
        {
            Version = GetOrEmpty(dict, "Version"),
            Serial = GetOrEmpty(dict, "Serial"),
            Policy = GetOrEmpty(dict, "Policy"),
            HashAlgorithm = GetOrEmpty(dict, "HashAlg"),
            HashValue = GetOrEmpty(dict, "HashValue"),
            Accuracy = GetOrEmpty(dict, "Accuracy"),
            Ordering = GetOrEmpty(dict, "Ordering"),
            Nonce = GetOrEmpty(dict, "Nonce"),
            Tsa = GetOrEmpty(dict, "Tsa"),
            TimeStampUTC = ParserHelper.ParseUtcDateTime(GetOrEmpty(dict, "UtcTime"))
        };
        static string GetOrEmpty(Dictionary<string, string> map, string key)
            => map.TryGetValue(key, out var v) ? (v ?? string.Empty) : string.Empty;
    }
}
