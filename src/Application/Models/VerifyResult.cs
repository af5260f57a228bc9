using System;
using System.Diagnostics;

namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  /// <summary>
  /// Информация о результатах проверки подписи
  /// </summary>
  [DebuggerDisplay("{SignatureStatusCode}|{CertificateStatusCode}|{SignatureStatusMessage}|{CertificateStatusMessage}")]
  public class VerifyResult
  {
    private const int NO_ERROR = 0;
    private const int NoVerify = 16199;

    /// <summary>
    /// Код ошибки верификации подписи
    /// </summary>
    public long SignatureStatusCode { get; set; }

    /// <summary>
    /// Корректна ли подпись
    /// </summary>
    public bool IsSignatureValid => SignatureStatusCode == NO_ERROR;

    /// <summary>
    /// Код ошибки верификации сертификата
    /// </summary>
    public long CertificateStatusCode { get; set; }

    /// <summary>
    /// Корректен ли сертификат
    /// </summary>
    public bool IsCertificateValid => CertificateStatusCode == NO_ERROR;

    /// <summary>
    /// Сообщение о статусе верификации подписи
    /// </summary>
    public string SignatureStatusMessage { get; set; } = string.Empty;

    /// <summary>
    /// Сообщение о статусе верификации сертификата
    /// </summary>
    public string CertificateStatusMessage { get; set; } = string.Empty;

    /// <summary>
    /// Приведение объекта к строке
    /// </summary>
    public override string ToString()
    {
      return $"{SignatureStatusMessage}, {CertificateStatusMessage.ToLowerInvariant()}";
    }

    /// <summary>
    /// Возвращает информацию о статусе верификации в строковом представления
    /// </summary>
    public string ToDetailedStatusString()
    {
      if (SignatureStatusCode == NoVerify)
      {
        return "ERROR: signature not verified";
      }

      var sVerifyResult = "DONE ";
      if (SignatureStatusCode == NO_ERROR)
      {
        sVerifyResult += IsCertificateValid ? "Valid" : "Invalid" + ": " + CertificateStatusMessage;
      }
      else
      {
        sVerifyResult += "Invalid";
      }

      return sVerifyResult;
    }
  }
}
