using System.Diagnostics;
using System.Text.Json;

namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  [DebuggerDisplay("{ID}|{Surname} {GivenName}")]
  public class SesCertInfo
  {
    /// <summary>
    /// Сериализация в массив байт JSON
    /// </summary>
    public byte[] SerializeToBytes(JsonSerializerOptions? opts = null)
    {
      return JsonSerializer.SerializeToUtf8Bytes(this, opts);
    }

    /// <summary>
    /// Идентификатор
    /// </summary>
    public string ID { get; set; } = string.Empty;

    /// <summary>
    /// Фамилия
    /// </summary>
    public string Surname { get; set; } = string.Empty;

    /// <summary>
    /// Имя
    /// </summary>
    public string GivenName { get; set; } = string.Empty;

    /// <summary>
    /// Организация
    /// </summary>
    public string Organization { get; set; } = string.Empty;

    /// <summary>
    /// Подразделение
    /// </summary>
    public string OrganizationUnit { get; set; } = string.Empty;

    /// <summary>
    /// Должность
    /// </summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Эл. почта
    /// </summary>
    public string Email { get; set; } = string.Empty;

    /// <summary>
    /// Номер телефона
    /// </summary>
    public string Phone { get; set; } = string.Empty;

    /// <summary>
    /// Страна
    /// </summary>
    public string Country { get; set; } = string.Empty;

    /// <summary>
    /// Населённый пункт
    /// </summary>
    public string Locality { get; set; } = string.Empty;

    /// <summary>
    /// Адрес
    /// </summary>
    public string Address { get; set; } = string.Empty;
  }
}
