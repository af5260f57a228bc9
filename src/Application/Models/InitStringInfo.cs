using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  public class InitStringInfo
  {
    /// <summary>
    /// Идентификатор клиента
    /// </summary>
    public string? ClientId { get; set; }

    /// <summary>
    /// фильтр (CAPICOM - формат)
    /// </summary>
    public string? CertFilter { get; set; }

    /// <summary>
    /// Формат вывода строки: %SURNAME %GIVENNAME %AGENTCODE, системные переменные окружения: %COMPUTERNAME %COMMONPROGRAMFILES $ALLUSERSPROFILE и др.
    /// </summary>
    public string? DescriptionFormat { get; set; }

    /// <summary>
    /// url сервера ЦПКП
    /// </summary>
    public string ServerUrl { get; set; } = "http://127.0.0.1:8080";

    /// <summary>
    /// Отображать ли диалоговое окно расширения графических изображений сканированных документов
    /// </summary>
    public bool ShowGraphExtensionDialog { get; set; } = true;

    /// <summary>
    /// Отображаемый масштаб графического изображения сканированного документа при добавлении в PDF
    /// </summary>
    public double GraphExtensionImageScale { get; set; } = 2;

    /// <summary>
    /// Полный путь к лог-файлу
    /// </summary>
    public string? LogFile { get; set; }

    /// <summary>
    /// Режим журнализации лог-файла
    /// </summary>
    public BellariaCryptoServiceLogModeEnum LogMode { get; set; }

    /// <summary>
    /// Url сервера TSP
    /// </summary>
    public string? TspUrl { get; set; }

    /// <summary>
    /// путь к файлу расширений графических изображений сканированных документов для добавления в PDF
    /// </summary>
    public string? GraphExtensionImageFile { get; set; }
  }
}
