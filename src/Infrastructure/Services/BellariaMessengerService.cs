/*
 * Sends requests to a server through a transport that the factory creates for each call, splitting
 * outgoing data into chunks of at most 4 MiB. Each POST chunk is the request serialized as JSON,
 * then one zero byte, then the chunk's raw bytes. Each reply is split the same way. Its JSON is
 * parsed as ChunkResponseDto and checked for an error code, and its bytes after the zero go to one
 * PayloadCollectorWriter shared across the whole exchange. The StreamId from each reply is written
 * back into the request, so the next chunk carries it. The non-generic POST methods return the
 * collected payload as a stream, while the generic ones parse that stream as the final typed
 * response and check it again.
 */
using System.Buffers;
using System.IO;
using System.Text;
using System.Text.Json;
using Briraria.Bellaria.Crypto.Client.Application.Interfaces;
using Briraria.Bellaria.Crypto.Client.Core.DTOs;
using Briraria.Bellaria.Crypto.Client.Core.DTOs.Responses;
using Briraria.Bellaria.Crypto.Client.Core.Enums;
using Briraria.Bellaria.Crypto.Client.Core.Extensions;
using Briraria.Bellaria.Crypto.Client.Infrastructure.Helpers;
using Briraria.Bellaria.Crypto.Client.Infrastructure.Models;
using Briraria.Bellaria.Crypto.Common.Exceptions;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.IO;

namespace Briraria.Bellaria.Crypto.Client.Infrastructure.Services;

internal sealed class BellariaMessengerService(
    ILogger<BellariaMessengerService> logger,
    BellariaTransportServiceFactory transportFactory,
    RecyclableMemoryStreamManager streamManager,
    string serverUrl, string accessToken)
{
    private readonly ILogger<BellariaMessengerService> _logger =
        logger ?? throw new ArgumentNullException(nameof(_logger));

    private readonly BellariaTransportServiceFactory _transportFactory =
        transportFactory ?? throw new ArgumentNullException(nameof(transportFactory));

    private readonly RecyclableMemoryStreamManager _streamManager =
        streamManager ?? throw new ArgumentNullException(nameof(streamManager));

    private readonly string _serverUrl = serverUrl;
    /// <summary>
    /// Passed unchanged to every transport the factory creates; unlike the three dependencies
    /// above, the URL and token are not checked for null here.
    /// </summary>
    private readonly string? _accessToken = accessToken;

    /// <summary>
    /// 4 * 1024 * 1024 = 4,194,304 bytes: the largest data part of one POST chunk and the read
    /// target of ReadUpToAsync.
    /// </summary>
    private const int BufferSize = 4 * 1024 * 1024;
    /// <summary>
    /// Every array rented from this shared pool in the class is returned in a finally block, so
    /// exceptions do not leak pooled buffers.
    /// </summary>
    private static readonly ArrayPool<byte> _arrayPool = ArrayPool<byte>.Shared;

    private string GetUrlWithModuleName(string moduleName)
    {
        // A null or empty module name leaves the server URL unchanged; otherwise QueryHelpers
        // appends a module query parameter with the encoded name.
        return string.IsNullOrEmpty(moduleName) ? _serverUrl : QueryHelpers.AddQueryString(_serverUrl, "module", moduleName);
    }

    private void WriteToTraceLog(string request, string response)
    {
        _logger.LogTrace("request: {request}\n\t  response: {response}", request, response);
    }

    /// <summary>
    /// Обрабатывает ошибку транспортного сервиса
    /// </summary>
    /// <param name="response">Обрабатываемый ответ</param>
    /// <param name="bellariaMode">Режим работы BELLARIA</param>
    /// <exception cref="InvalidOperationException">Исключение в случае если запрос вернул null</exception>
    /// <exception cref="NeedCertException">Исключение в случае, если запрос вернул ошибку NeedCert</exception>
    /// <exception cref="BellariaServiceException">Исключение в случае, если запрос вернул ошибку</exception>
    private static void ThrowIfError(ResponseBase? response, BellariaModeEnum bellariaMode)
    {
        // Computed first so that every exception thrown below carries the operation name.
        string operationName = bellariaMode.GetDescription();

        if (response == null)
            throw new InvalidOperationException(operationName);

        // Error code 0 is success; 16104 becomes NeedCertException carrying NeedCertId, and any
        // other nonzero code becomes BellariaServiceException with the server's message and code.
        if (response.ErrorCode == 0)
            return;

        if (response.ErrorCode == 16104)
            throw new NeedCertException(response.NeedCertId, operationName);

        throw new BellariaServiceException(response.ErrorMessage, operationName, null, response.ErrorCode);
    }

    /// <summary>
    /// Асинхронно читает из потока до заполнения полного объема буфера или до конца потока
    /// </summary>
    /// <param name="stream">Поток из которого производится чтение</param>
    /// <param name="buffer">Буфер в который производится чтение</param>
    /// <param name="token">Токен отмены</param>
    private static async Task<int> ReadUpToAsync(Stream stream, Memory<byte> buffer, CancellationToken token = default)
    {
        int totalRead = 0;
        // Stops once BufferSize bytes are read or a read returns 0, so a result below BufferSize
        // means the stream ended; SendPostStreamAsync relies on this to spot the last chunk.
        // Example: a 5 MiB stream yields 4 MiB, then 1 MiB, then 0.
        while (totalRead < BufferSize)
        {
            // Each read fills only the unfilled tail, because one ReadAsync may return fewer bytes
            // than requested.
            int c = await stream.ReadAsync(buffer.Slice(totalRead), token).ConfigureAwait(false);
            if (c == 0) break;
            totalRead += c;
        }

        return totalRead;
    }

    /// <summary>
    /// Асинхронно читает JSON из потока, разделяя остаток на полезную нагрузку
    /// </summary>
    /// <param name="responseStream">Входной поток с ответом</param>
    /// <param name="payloadWriter">Write-only поток полезной нагрузки</param>
    /// <param name="token">Токен отмены</param>
    /// <returns>Массив байт JSON</returns>
    private async Task<byte[]> ReadJsonAndForwardPayloadAsync(Stream responseStream, PayloadCollectorWriter payloadWriter, CancellationToken token)
    {
        // Reads 512 bytes at a time; bytes before the first zero byte are kept as JSON, and every
        // byte after it is streamed on to the payload writer.
        const int chunkBufferSize = 512;

        byte[] buffer = _arrayPool.Rent(chunkBufferSize);
        List<byte> jsonBytes = new List<byte>(chunkBufferSize);

        int c = 0;
        bool foundZeroPos = false;

        try
        {
            // The rented array may be longer than 512, so each read is capped at 512 and the zero
            // search below is limited to the c bytes actually read.
            while ((c = await responseStream.ReadAsync(buffer.AsMemory(0, chunkBufferSize), token).ConfigureAwait(false)) > 0)
            {
                // Once the separator has been seen, everything is payload, including any further
                // zero bytes.
                if (foundZeroPos)
                {
                    await payloadWriter.WriteAsync(buffer.AsMemory(0, c), token).ConfigureAwait(false);
                    continue;
                }

                int zeroIndex = Array.IndexOf(buffer, (byte)0, 0, c);
                if (zeroIndex >= 0)
                {
                    foundZeroPos = true;

                    if (zeroIndex > 0)
                    {
                        jsonBytes.AddRange(buffer.AsSpan(0, zeroIndex).ToArray());
                    }

                    // Example: a 512-byte read with the zero at index 100 keeps bytes 0 to 99 as
                    // JSON, drops the separator and forwards 512 - 100 - 1 = 411 payload bytes.
                    int remaining = c - zeroIndex - 1;
                    if (remaining > 0)
                    {
                        await payloadWriter.WriteAsync(buffer.AsMemory(zeroIndex + 1, remaining), token).ConfigureAwait(false);
                    }
                }
                else
                {
                    jsonBytes.AddRange(buffer.AsSpan(0, c).ToArray());
                }
            }

            // If no zero byte ever arrives, the whole reply is treated as JSON and nothing is
            // forwarded.
            return jsonBytes.ToArray();
        }
        finally
        {
            _arrayPool.Return(buffer);
        }
    }

    /// <summary>
    /// Асинхронная отправка GET-запроса (статус выполнения модуля)
    /// </summary>
    /// <param name="moduleName">Имя модуля</param>
    /// <param name="token">Токен отмены</param>
    /// <returns>Статус выполнения модуля</returns>
    public async Task<VersionInfoDto> SendGetAsync(string moduleName, CancellationToken token)
    {
        // GET sends an empty body (Stream.Null), and the reply is parsed directly as the version
        // status, with no zero-byte split and no ThrowIfError check.
        string url = GetUrlWithModuleName(moduleName);
        IBellariaTransportService transport = _transportFactory.Create(url, _accessToken);

        using Stream? response = await transport.SendAsync(Stream.Null, "GET", token).ConfigureAwait(false);

        try
        {
            return await JsonHelpers.DeserializeFromStreamAsync<VersionInfoDto>(response).ConfigureAwait(false);
        }
        catch (JsonException ex)
        {
            // Wraps the JsonException in InvalidDataException, keeping the original as the inner
            // exception.
            throw new InvalidDataException($"Ошибка в сериализации/десериализации данных. Операция: Get статус запрос. " +
                                           $"Ошибка: {ex.Message}", ex);
        }
    }

    /// <inheritdoc cref="IBellariaMessengerService.SendPostStreamAsync{TResponse}"/>
    /// <remarks>
    /// Выполняет витки передачи данных с сервером до момента получения с сервера конечного фрагмента входного потока.
    /// Ответ, полученный в ответ на запрос, проверяется на null и на содержание внутри ошибки. В случае неудачи генерируется
    /// исключение
    /// </remarks>
    /// <exception cref="InvalidOperationException">Исключение в случае неудачной передачи получателю запроса или ответ вернул null</exception>
    public async Task<TResponse> SendPostStreamAsync<TResponse>(IRequestBase request, Stream inputStream, string moduleName, CancellationToken token)
        where TResponse: ResponseBase
    {
        // Runs the whole chunked exchange first; the returned stream holds only the payload bytes
        // collected from all chunk replies and is disposed when this method returns.
        await using Stream stream = await SendPostStreamAsync(request, inputStream, moduleName, token).ConfigureAwait(false);
        TResponse response = await JsonHelpers.DeserializeFromStreamAsync<TResponse>(stream, token).ConfigureAwait(false);

        // Serializes for the trace only when trace logging is enabled, and does so before
        // ThrowIfError, so failed responses are logged too.
        if (_logger.IsEnabled(LogLevel.Trace))
        {
            string requestJson = Encoding.UTF8.GetString(JsonHelpers.SerializeToBytes(request));
            string responseJson = Encoding.UTF8.GetString(JsonHelpers.SerializeToBytes(response));
            WriteToTraceLog(requestJson, responseJson);
        }

        // A second error check on the final typed response, separate from the per-chunk checks
        // made during the exchange.
        ThrowIfError(response, request.Mode);

        return response;
    }
    
    /// <inheritdoc cref="IBellariaMessengerService.SendPostStreamAsync" />
    /// <remarks>
    /// Выполняет витки передачи данных с сервером до момента получения с сервера конечного фрагмента входного потока.
    /// Ответ, полученный в ответ на запрос, проверяется на null и на содержание внутри ошибки. В случае неудачи генерируется
    /// исключение
    /// </remarks>
    /// <exception cref="InvalidOperationException">Исключение в случае неудачной передачи получателю запроса или ответ вернул null</exception>
    public async Task<Stream> SendPostStreamAsync(IRequestBase request, Stream inputStream, string moduleName, CancellationToken token)
    {
        if (!inputStream.CanRead)
            throw new ArgumentException("Стрим невозможно прочитать");

        // Rented once and reused for every chunk; the finally block returns it even when an
        // exception escapes.
        byte[] buffer = _arrayPool.Rent(BufferSize);
        // Accumulates payload across all chunk replies; on success the caller owns the returned
        // stream, and on any failure it is disposed here.
        PayloadCollectorWriter payloadCollectorWriter = new();
        try
        {
            string url = GetUrlWithModuleName(moduleName);
            IBellariaTransportService transport = _transportFactory.Create(url, _accessToken);

            bool isFinal = false;
            int bytesRead = 0;

            if (_logger.IsEnabled(LogLevel.Trace))
            {
                string requestJson = Encoding.UTF8.GetString(JsonHelpers.SerializeToBytes(request));
                WriteToTraceLog(requestJson, "Payload");
            }

            // Runs while data was read or the final chunk is not yet sent. Empty input: the first
            // read gives 0 with isFinal false, so one final chunk with FileDataSize 0 is sent.
            // Input of exactly 4 MiB: a full non-final chunk, then a read of 0 forces an empty
            // final chunk.
            while ((bytesRead = await ReadUpToAsync(inputStream, buffer.AsMemory(0, buffer.Length), token).ConfigureAwait(false)) > 0 || !isFinal)
            {
                // A short read means the input ended, so this chunk is marked as the last.
                isFinal = bytesRead < buffer.Length;

                request.StreamFinalChunk = isFinal;
                request.FileDataSize = bytesRead;

                // One pooled memory stream per chunk, disposed at the end of each iteration.
                await using RecyclableMemoryStream chunkRequest = _streamManager.GetStream("SendPostStreamOutStream");

                byte[] js = JsonHelpers.SerializeToBytes(request);
                await chunkRequest.WriteAsync(js, token).ConfigureAwait(false);
                // The single zero byte separates the JSON header from the raw data, the same
                // layout ReadJsonAndForwardPayloadAsync expects in replies.
                await chunkRequest.WriteAsync(new byte[] {0}, token).ConfigureAwait(false);
                await chunkRequest.WriteAsync(buffer.AsMemory(0, bytesRead), token).ConfigureAwait(false);
                
                await using Stream chunkResponse = await transport.SendAsync(chunkRequest, "POST", token).ConfigureAwait(false);
                
                var response = JsonHelpers.DeserializeFromBytes<ChunkResponseDto>(
                    await ReadJsonAndForwardPayloadAsync(chunkResponse, payloadCollectorWriter, token)
                        .ConfigureAwait(false));
                // A chunk reply with an error stops the loop; the catch below disposes the
                // collector.
                ThrowIfError(response, request.Mode);
                // The StreamId from each reply goes into the next chunk's request, so all chunks
                // belong to one server-side stream.
                request.StreamId = response.StreamId;
            }

            return payloadCollectorWriter.GetReadableStream();
        }
        catch (JsonException ex)
        {
            payloadCollectorWriter.Dispose();
            // A JsonException from serializing the request or parsing any chunk reply becomes
            // InvalidDataException naming the operation.
            throw new InvalidDataException($"Ошибка в сериализации/десериализации данных. Операция: {request.Mode.GetDescription()}. " +
                                           $"Ошибка: {ex.Message}", ex);
        }
        catch
        {
            // Any other exception is rethrown unchanged after the collector is disposed.
            payloadCollectorWriter.Dispose();
            throw;
        }
        finally
        {
            _arrayPool.Return(buffer);
        }
    }
    
    /// <inheritdoc cref="IBellariaMessengerService.SendPostBytesAsync{TResponse}"/>
    /// <remarks>
    /// Выполняет витки передачи данных с сервером до момента отправки всех данных из массива.
    /// Ответ, полученный в ответ на запрос, проверяется на null и на содержание внутри ошибки. В случае неудачи генерируется
    /// исключение
    /// </remarks>
    /// <exception cref="InvalidOperationException">Исключение в случае неудачной передачи получателю запроса или ответ вернул null</exception>
    public async Task<TResponse> SendPostBytesAsync<TResponse>(IRequestBase request, byte[]? data, string moduleName,
                                                        CancellationToken token)
        where TResponse : ResponseBase
    {
        // Same as the stream variant, but the chunks are taken from the byte array.
        await using Stream stream = await SendPostBytesAsync(request, data, moduleName, token).ConfigureAwait(false);
        TResponse response = await JsonHelpers.DeserializeFromStreamAsync<TResponse>(stream, token).ConfigureAwait(false);

        if (_logger.IsEnabled(LogLevel.Trace))
        {
            string requestJson = Encoding.UTF8.GetString(JsonHelpers.SerializeToBytes(request));
            string responseJson = Encoding.UTF8.GetString(JsonHelpers.SerializeToBytes(response));
            WriteToTraceLog(requestJson, responseJson);
        }

        ThrowIfError(response, request.Mode);

        return response;
    }

    public async Task<Stream> SendPostBytesAsync(IRequestBase request, byte[]? data, string moduleName,
                                                        CancellationToken token)
    {
        PayloadCollectorWriter payloadCollectorWriter = new();
        try
        {
            string url = GetUrlWithModuleName(moduleName);
            IBellariaTransportService transport = _transportFactory.Create(url, _accessToken);

            // Null data is treated as zero length.
            int dataLength = data?.Length ?? 0;
            int totalBytesSent = 0;
            bool isFinal = false;

            if (_logger.IsEnabled(LogLevel.Trace))
            {
                string requestJson = Encoding.UTF8.GetString(JsonHelpers.SerializeToBytes(request));
                WriteToTraceLog(requestJson, "Payload");
            }

            while (!isFinal)
            {
                // Example with 10 MiB: chunks of 4, 4 and 2 MiB, with the third final since 10 >=
                // 10. Exactly 8 MiB gives two chunks, the second final, with no empty trailing
                // chunk. Null or empty data gives one iteration with bytesToSend 0 and isFinal
                // true.
                int bytesToSend = Math.Min(BufferSize, dataLength - totalBytesSent);
                isFinal = totalBytesSent + bytesToSend >= dataLength;

                // When bytesToSend is 0, StreamFinalChunk and FileDataSize keep whatever values
                // the request already holds, and only the header and separator are sent.
                if (bytesToSend != 0)
                {
                    request.StreamFinalChunk = isFinal;
                    request.FileDataSize = bytesToSend;
                }

                await using RecyclableMemoryStream chunkRequest = _streamManager.GetStream("SendPostBytesOutStream");

                byte[] js = JsonHelpers.SerializeToBytes(request);
                await chunkRequest.WriteAsync(js, token).ConfigureAwait(false);
                await chunkRequest.WriteAsync(new byte[] {0}, token).ConfigureAwait(false);

                if (bytesToSend != 0)
                {
                    // Reached only when bytesToSend is above 0, which requires dataLength above 0,
                    // so data is non-null here.
                    await chunkRequest.WriteAsync(data.AsMemory(totalBytesSent, bytesToSend), token)
                        .ConfigureAwait(false);
                }

                await using Stream chunkResponse = await transport.SendAsync(chunkRequest, "POST", token)
                    .ConfigureAwait(false);

                var response = JsonHelpers.DeserializeFromBytes<ChunkResponseDto>(
                    await ReadJsonAndForwardPayloadAsync(chunkResponse, payloadCollectorWriter, token)
                        .ConfigureAwait(false));
                ThrowIfError(response, request.Mode);
                request.StreamId = response.StreamId;

                // The offset advances only after the chunk's reply has passed the error check.
                totalBytesSent += bytesToSend;
            }

            return payloadCollectorWriter.GetReadableStream();
        }
        catch (JsonException ex)
        {
            payloadCollectorWriter.Dispose();
            throw new InvalidDataException($"Ошибка в сериализации/десериализации данных. Операция: {request.Mode.GetDescription()}. " +
                                           $"Ошибка: {ex.Message}", ex);
        }
        catch
        {
            payloadCollectorWriter.Dispose();
            throw;
        }
    }
}
