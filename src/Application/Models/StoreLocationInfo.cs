using System;
using System.Security.Cryptography.X509Certificates;

namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  /// <summary>
  /// Информация о хранилище
  /// </summary>
  /// <remarks>
  /// Как задаётся через INI файл:
  /// [StoreLocation]
  /// Location=sscu 
  /// Name=My
  /// Address=
  /// </remarks>
  public class StoreLocationInfo : IEquatable<StoreLocationInfo>
  {
    /// <summary>
    /// Расположение хранилища
    /// </summary>
    /// <remarks>
    /// Тип StoreLocation из CryptoPro.NET.SDK
    /// SYSTEM_STORE_CURRENT_USER - sscu - (по умолчанию) Хранилище текущего пользователя
    /// SYSTEM_STORE_LOCAL_MACHINE - sslm - Хранилище компьютера
    /// SYSTEM_STORE_LOCAL_NETWORK - sslw - Сетевое хранилище
    /// </remarks>
    public string Location { get; set; } = "sscu"; // Тип StoreLocation из CryptoPro.NET.SDK. 

    /// <summary>
    /// Название хранилища
    /// </summary>
    /// <remarks>
    /// C# StoreName с добавлением GOST
    /// My - (по умолчанию) Личное хранилище
    /// Root - Доверенные корневые ЦС
    /// TrustedPeople - Доверенное лицо
    /// CertificateAuthority - Промежуточные ЦС
    /// GOST - Крипто ПРО
    /// </remarks>
    public string Name { get; set; } = "My";

    /// <summary>
    /// Адрес хранилища
    /// </summary>
    public string Address { get; set; } = string.Empty;

    /// <summary>
    /// ctor
    /// </summary>
    public StoreLocationInfo()
    {
    }

    /// <summary>
    /// ctor
    /// </summary>
    /// <param name="location"></param>
    /// <param name="name"></param>
    /// <param name="address"></param>
    public StoreLocationInfo(string location, string name, string? address = null)
    {
      Location = location;
      Name = name;
      Address = address ?? string.Empty;
    }

    /// <summary>
    /// Конвертация в строковое представление хранилища 
    /// для использования в стандартном объекте хранилища ключей
    /// </summary>
    public override string ToString()
    {
      //Возвращаем пустую строку, если в исходном виде заведомо не валидно
      if (!IsValid())
      {
        return string.Empty;
      }

      // location:[\\address\]storeName
      var sLocName = Location ?? string.Empty; 
      var sAddr = string.Empty;
      
      if (!string.IsNullOrEmpty(Address))
      {
        sAddr = @"\\" + Address + @"\";
      }

      //Собираем полную строку
      return $"{sLocName}:{sAddr}{Name}";
    }

    /// <summary>
    /// Валидно-ли текущее представление хранилища
    /// </summary>
    public bool IsValid()
    {
      //Тип хранилища не указан - это ошибка
      if (string.IsNullOrEmpty(Location))
      { 
        return false;
      }

      //Имя хранилища не указано - это ошибка
      if (string.IsNullOrEmpty(Name))
      {  
        return false;
      }

      return true;
    }

    public bool Equals(StoreLocationInfo? other)
    {
      if (other == null)
      {
        return false;
      }

      var cmp = StringComparison.OrdinalIgnoreCase;

      return string.Equals(Location ?? string.Empty, other.Location ?? string.Empty, cmp)
             && string.Equals(Name ?? string.Empty, other.Name ?? string.Empty, cmp)
             && string.Equals(Address ?? string.Empty, other.Address ?? string.Empty, cmp);
    }

    public override bool Equals(object? obj)
    {
      return obj is StoreLocationInfo info && Equals(info);
    }

    public override int GetHashCode()
    {
      return HashCode.Combine(
        Location?.ToLowerInvariant() ?? string.Empty,
        Name?.ToLowerInvariant() ?? string.Empty,
        Address?.ToLowerInvariant() ?? string.Empty);
    }
  }
}
