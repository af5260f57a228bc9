namespace Briraria.Bellaria.Crypto.Common.Exceptions
{
    /// <summary>
    /// Исключение: сервис КАРМА вернул ошибку
    /// </summary>
    public class BellariaServiceException : Exception
    {
        /// <summary>
        /// Код ошибки сервиса КАРМА
        /// </summary>
        public long ErrorCode { get; }

        /// <summary>
        /// Создает исключение
        /// </summary>
        /// <param name="message">Сообщение сервиса</param>
        /// <param name="operation">Название операции</param>
        /// <param name="inner">Внутреннее исключение</param>
        /// <param name="errorCode">Код ошибки сервиса</param>
        public BellariaServiceException(string message, string operation, Exception? inner, long errorCode)
            : base($"{message} Операция: {operation}. Код ошибки: {errorCode}", inner)
        {
            ErrorCode = errorCode;
        }
    }
}
