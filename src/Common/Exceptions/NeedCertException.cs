namespace Briraria.Bellaria.Crypto.Common.Exceptions
{
    /// <summary>
    /// Исключение: для операции нужен сертификат (не найден или нет закрытого ключа)
    /// </summary>
    public class NeedCertException : Exception
    {
        /// <summary>
        /// Идентификатор требуемого сертификата (если известен)
        /// </summary>
        public string? CertId { get; }

        /// <summary>
        /// Создает исключение
        /// </summary>
        /// <param name="certId">Идентификатор требуемого сертификата</param>
        /// <param name="operation">Название операции</param>
        public NeedCertException(string? certId, string operation)
            : base($"Требуется сертификат '{certId}'. Операция: {operation}")
        {
            CertId = certId;
        }
    }
}
