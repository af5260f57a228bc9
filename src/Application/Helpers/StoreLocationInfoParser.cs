using Briraria.Bellaria.Crypto.Client.Application.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Bellaria.Crypto.Client.Application.Helpers
{
  /// <summary>
  /// Читает строковое представление хранилищ сертификатов
  /// </summary>
  public static class StoreLocationInfoParser
  {
    // Разделители строки (табуляция, пробелы и знак ;).
    private static readonly char[] DefaultSeparators = ['\t', ' ', ';'];
    // Экранированный разделитель последовательности в сетевом хранилище.
    private const string EscapedSep = @"\\";

    /// <summary>
    /// Чтение строк описания хранилищ
    /// </summary>
    public static IEnumerable<StoreLocationInfo> ParseMany(string? rawConfigs)
    {
      if (string.IsNullOrEmpty(rawConfigs))
      {
        yield break;
      }

      var configs = rawConfigs.Split(DefaultSeparators, StringSplitOptions.RemoveEmptyEntries)
        .Select(s => s.Trim())
        .Where(s => s.Length > 0);

      foreach (var cfg in configs)
      {
        var parsed = TryParseSingle(cfg);
        if (parsed != null)
        {
          yield return parsed;
        }
      }
    }

    /// <summary>
    /// Попытка обработать строку описания хранилища
    /// </summary>
    /// <remarks>location:[\\address\]name</remarks>
    /// <param name="raw">Строка описания хранилища</param>
    public static StoreLocationInfo? TryParseSingle(string raw)
    {
      if (string.IsNullOrEmpty(raw))
      {
        return null;
      }

      var iConfigDelimiter = raw.IndexOf(':');
      if (iConfigDelimiter <= 0) // Не нашли связку <location>:<remainder>
      {
        return null;
      }

      var location = raw.Substring(0, iConfigDelimiter); // Часть location

      // Остаток с признаком [\\address\]name
      var remainder = raw.Substring(iConfigDelimiter + 1);

      var address = string.Empty;
      string name;

      if (remainder.StartsWith(EscapedSep)) // [\\address\]name...
      {
        // Отрезаем экранированный разделитель
        var remainderWithoutSep = remainder.Substring(EscapedSep.Length);

        // Последовательность address\ может не быть.
        // В этом случае будет найден только один разделитель.
        var addressName = remainderWithoutSep.Split('\\', StringSplitOptions.RemoveEmptyEntries);
        if (addressName.Length != 2)
        {
          return null;
        }

        address = addressName[0];
        name = addressName[1];
      }
      else // name...
      {
        name = remainder;
      }

      // Имя не задано.
      if (string.IsNullOrEmpty(name))
      {
        return null;
      }

      return new StoreLocationInfo
      {
        Location = location,
        Name = name,
        Address = address // Адрес может быть пустым
      };
    }
  }
}
