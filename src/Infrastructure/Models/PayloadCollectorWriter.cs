namespace Briraria.Bellaria.Crypto.Client.Infrastructure.Models
{
    /// <summary>
    /// Собирает полезную нагрузку ответов сервиса КАРМА и отдает ее как поток для чтения
    /// </summary>
    internal sealed class PayloadCollectorWriter : IDisposable
    {
        private readonly MemoryStream _buffer = new();

        /// <summary>
        /// Дописывает фрагмент полезной нагрузки
        /// </summary>
        public ValueTask WriteAsync(ReadOnlyMemory<byte> data, CancellationToken token)
        {
            return _buffer.WriteAsync(data, token);
        }

        /// <summary>
        /// Возвращает собранные данные как поток, установленный в начало
        /// </summary>
        public Stream GetReadableStream()
        {
            _buffer.Position = 0;

            return _buffer;
        }

        public void Dispose()
        {
            _buffer.Dispose();
        }
    }
}
