using Briraria.Bellaria.Crypto.Client.Core.Enums;

namespace Briraria.Bellaria.Crypto.Client.Application.Interfaces
{
    /// <summary>
    /// Базовый запрос к сервису КАРМА, передаваемый по частям (чанкам)
    /// </summary>
    internal interface IRequestBase
    {
        /// <summary>
        /// Режим работы (операция) сервиса КАРМА
        /// </summary>
        BellariaModeEnum Mode { get; }

        /// <summary>
        /// Признак последнего фрагмента потока
        /// </summary>
        bool? StreamFinalChunk { get; set; }

        /// <summary>
        /// Размер данных в текущем фрагменте
        /// </summary>
        int? FileDataSize { get; set; }

        /// <summary>
        /// Идентификатор потока, выданный сервисом
        /// </summary>
        ulong? StreamId { get; set; }
    }
}
