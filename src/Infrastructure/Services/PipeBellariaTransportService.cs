/*
 * Sends one request over a local named pipe as length-prefixed frames and returns the single reply
 * frame as an in-memory stream. The constructor splits the address once into a pipe name and a
 * query string. Each SendAsync call opens a new connection and writes the query frame and then a
 * body frame: the content for POST, or an empty frame for any other method. It then flushes and
 * reads a 4-byte little-endian length followed by that many bytes. The pipe is disposed when the
 * method returns, so the reply is fully buffered in memory before that happens.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Text;
using Briraria.Bellaria.Crypto.Client.Application.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.IO;

namespace Briraria.Bellaria.Crypto.Client.Infrastructure.Services
{
    /// <summary>
    /// Транспорт до сервиса КАРМА по именованному каналу: pipe://NAME[?module=...].
    /// Один запрос на подключение; кадры с префиксом длины (int32, little-endian):
    /// клиент отправляет строку запроса и тело (пустое тело - GET), сервис - один кадр ответа.
    /// </summary>
    internal sealed class PipeBellariaTransportService : IBellariaTransportService
    {
        private const string Scheme = "pipe://";
        /// <summary>
        /// If no server accepts the connection within this many milliseconds, ConnectAsync throws
        /// TimeoutException.
        /// </summary>
        private const int ConnectTimeoutMs = 5000;

        private readonly ILogger<PipeBellariaTransportService> _logger;
        private readonly RecyclableMemoryStreamManager _streamManager;
        private readonly string _pipeName;
        private readonly string _query;

        public PipeBellariaTransportService(ILogger<PipeBellariaTransportService> logger,
            RecyclableMemoryStreamManager streamManager, string url)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _streamManager = streamManager ?? throw new ArgumentNullException(nameof(streamManager));

            var address = url.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase) ? url[Scheme.Length..] : url;
            var queryIndex = address.IndexOf('?');

            _query = queryIndex >= 0 ? address[queryIndex..] : string.Empty;
            _pipeName = (queryIndex >= 0 ? address[..queryIndex] : address).TrimEnd('/');
        }

        /// <inheritdoc />
        public async Task<Stream> SendAsync(Stream content, string method, CancellationToken token)
        {
            _logger.LogTrace("PipeBellariaTransportService: отправка запроса. Method={Method}, Pipe={Pipe}, Query={Query}",
                method, _pipeName, _query);

            // "." selects the local machine, and a new connection is made for every request.
            await using var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            await pipe.ConnectAsync(ConnectTimeoutMs, token).ConfigureAwait(false);

            // The query frame is always sent first, with length 0 when there is no query, so the
            // server always receives exactly two frames.
            await WriteFrameAsync(pipe, new ReadOnlySequence<byte>(Encoding.UTF8.GetBytes(_query)), token).ConfigureAwait(false);

            if (HttpMethod.Post.Method.Equals(method, StringComparison.OrdinalIgnoreCase))
            {
                if (content.CanSeek)
                {
                    content.Position = 0;
                }

                // The body is first copied into a pooled stream so that its total length is known
                // for the prefix before any body byte is written.
                using var body = _streamManager.GetStream("PipeRequestBody");
                await content.CopyToAsync(body, token).ConfigureAwait(false);
                await WriteFrameAsync(pipe, body.GetReadOnlySequence(), token).ConfigureAwait(false);
            }
            else
            {
                // A zero-length body frame is what marks a non-POST request.
                await WriteFrameAsync(pipe, ReadOnlySequence<byte>.Empty, token).ConfigureAwait(false);
            }

            await pipe.FlushAsync(token).ConfigureAwait(false);

            var lengthBytes = new byte[sizeof(int)];
            await pipe.ReadExactlyAsync(lengthBytes, token).ConfigureAwait(false);

            // The reply size comes from the first four bytes; ReadExactlyAsync throws
            // EndOfStreamException if the pipe closes before that many bytes arrive.
            var answer = new byte[BinaryPrimitives.ReadInt32LittleEndian(lengthBytes)];
            await pipe.ReadExactlyAsync(answer, token).ConfigureAwait(false);

            _logger.LogTrace("PipeBellariaTransportService: ответ получен. Length={Length}", answer.Length);

            return new MemoryStream(answer);
        }

        private static async Task WriteFrameAsync(Stream pipe, ReadOnlySequence<byte> frame, CancellationToken token)
        {
            var lengthBytes = new byte[sizeof(int)];
            // The prefix is the frame's total byte count cast to int. The segments of a
            // multi-segment sequence follow one after another with no separators.
            BinaryPrimitives.WriteInt32LittleEndian(lengthBytes, (int)frame.Length);

            await pipe.WriteAsync(lengthBytes, token).ConfigureAwait(false);
            foreach (var segment in frame)
            {
                await pipe.WriteAsync(segment, token).ConfigureAwait(false);
            }
        }
    }
}
