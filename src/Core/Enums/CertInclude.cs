namespace Briraria.Bellaria.Crypto.Client.Core.Enums;

/// <summary>
/// Использование сертификатов при подписи.
/// </summary>
public enum CertInclude {

    /// <summary>
    /// Явно отключить включение сертификатов в подпись.
    /// </summary>
    No = 0,

    /// <summary>
    /// Включить в подпись только сертификат подписанта.
    /// </summary>
    OnlyEndCert = 1,

    /// <summary>
    /// Включить в подпись весь возможный путь сертификации.
    /// </summary>
    FullChain = 2
}
