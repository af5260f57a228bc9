namespace Briraria.Bellaria.Crypto.Client.Application.Interfaces
{
    /// <summary>
    /// Настройки криптографии для создания клиента
    /// </summary>
    public interface ICryptographySettings
    {
        /// <summary>
        /// Строка инициализации вида <c>Key=Value;...</c>, в том числе с адресом сервера
        /// (<c>ServerUrl</c>)
        /// </summary>
        string InitString { get; }

        /// <summary>
        /// Строка хранилищ сертификатов: описания вида <c>location:[\\address\]name</c>,
        /// разделённые пробелами или знаком <c>;</c>
        /// </summary>
        string CertStores { get; }
    }
}
