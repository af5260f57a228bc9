namespace Briraria.Bellaria.Crypto.Client.Application.Interfaces
{
    /// <summary>
    /// Фабрика клиентов для работы с сервисом КАРМА
    /// </summary>
    public interface ICryptoClientFactory
    {
        /// <summary>
        /// Создать клиент по настройкам
        /// </summary>
        /// <param name="settings">Настройки криптографии</param>
        /// <returns>Клиент для работы с сервисом КАРМА</returns>
        ICryptoClient Create(ICryptographySettings settings);
    }
}
