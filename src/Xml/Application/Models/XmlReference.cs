namespace Briraria.Bellaria.Crypto.Xml.Application.Models;

/// <summary>
/// Ссылка на подписываемый элемент XML документа
/// </summary>
public class XmlReference
{
    /// <summary>
    /// Значение атрибута Id (ID, id) подписываемого элемента;
    /// пустая строка - подписывается весь документ
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Тип ссылки (атрибут Type элемента Reference), необязательный
    /// </summary>
    public string? Type { get; set; }
}
