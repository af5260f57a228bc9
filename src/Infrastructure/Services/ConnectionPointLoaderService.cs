/*
 * Resolves the endpoint and access token to use for a URL. For a local host with a non-HTTP scheme
 * or a default port, it reads a JSON registration block from a named memory-mapped file. The
 * Global namespace is tried first, then Local. It takes the first matching connection point,
 * preferring one that has an access token. Any other URL, or a failed lookup, is returned
 * normalised with no token.
 */
using Briraria.Bellaria.Crypto.Client.Infrastructure.Helpers;
using Briraria.Bellaria.Crypto.Client.Infrastructure.Models;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text.Json;

namespace Briraria.Bellaria.Crypto.Client.Infrastructure.Services
{
    internal class ConnectionPointLoaderService
    {
        /// <summary>
        /// The whole view is read as one block of this fixed size; data beyond it is never seen.
        /// </summary>
        private const int MMF_OBJECT_SIZE = 65536;  //0.0625Mb

        private readonly ILogger<ConnectionPointLoaderService> _logger;

        public ConnectionPointLoaderService(ILogger<ConnectionPointLoaderService> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(_logger));
        }

        public ConnectionPointInfo GetConnectionPointInfo(string url)
        {
            // Null is read as empty and whitespace is trimmed; any string HostUrlHelper cannot
            // make absolute throws ArgumentException.
            if (!HostUrlHelper.TryEnsureAbsoluteUri((url ?? string.Empty).Trim(), out Uri uri))
                throw new ArgumentException("Invalid URL", nameof(url));

            // The Protocol in the result is always this scheme, including when the registry entry
            // is used.
            string protocol = uri.Scheme;

            if (HostUrlHelper.IsLocalHost(uri.Host))
            {
                if (!protocol.StartsWith("http", StringComparison.OrdinalIgnoreCase) || uri.IsDefaultPort)
                {
                    var connectionPointInfo = LoadConnectionPointInfo(protocol);
                    if (connectionPointInfo != null && !string.IsNullOrWhiteSpace(connectionPointInfo.Url))
                    {
                        // "localhost" in the registered URL becomes the loopback address. new Uri
                        // throws UriFormatException if the registered URL is not absolute.
                        connectionPointInfo.Url = connectionPointInfo.Url.Replace("://localhost", "://127.0.0.1");
                        var connectionPointUri = new Uri(connectionPointInfo.Url);

                        return new ConnectionPointInfo
                        {
                            Protocol = protocol,
                            Url = HostUrlHelper.UriToString(connectionPointUri),
                            AccessToken = connectionPointInfo.AccessToken
                        };
                    }
                }
            }

            return new ConnectionPointInfo
            {
                Protocol = protocol,
                Url = HostUrlHelper.UriToString(uri),
                AccessToken = null
            };
        }

        private ConnectionPointInfo? LoadConnectionPointInfo(string protocol)
        {
            var serviceRegInfo = LoadServiceRegInfo();
            if (serviceRegInfo?.connectionPoints == null)
                return null;

            // OrderByDescending on a bool puts true (token present) first. Being a stable sort, it
            // keeps file order among equals, so the first entry that has a token wins. With no
            // match, the result is null.
            return serviceRegInfo.connectionPoints
                .Where(p => string.Equals(p.Protocol, protocol, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(p => !string.IsNullOrEmpty(p.AccessToken))
                .FirstOrDefault();
        }

        private ServiceRegInfo? LoadServiceRegInfo()
        {
            // A missing or unreadable Global block returns null, so the Local block is tried only
            // then.
            ServiceRegInfo? regInfo = LoadFromMMF("Global\\bellaria");

            regInfo ??= LoadFromMMF("Local\\bellaria");

            return regInfo;
        }

        private ServiceRegInfo? LoadFromMMF(string mmfPath)
        {           
            try
            {
                using (var mmf = MemoryMappedFile.OpenExisting(mmfPath, MemoryMappedFileRights.Read))   // может завершиться неудачей, если пользователя нет в группе "Администраторы"
                using (MemoryMappedViewStream stream = mmf.CreateViewStream(0, MMF_OBJECT_SIZE, MemoryMappedFileAccess.Read))
                {
                    // The buffer is sized to the stream length, and only the bytes actually read
                    // are parsed.
                    byte[] bytes = new byte[stream.Length];
                    int readSize = stream.Read(bytes, 0, bytes.Length);

                    Span<byte> buffer = bytes.AsSpan(0, readSize);

                    // Example: the bytes of {"connectionPoints":[]} followed by zeros are cut at
                    // the first zero, and any bytes after the last '}' are cut too. The remaining
                    // JSON is parsed with case-insensitive property names.
                    int index = buffer.IndexOf((byte)0);
                    if (index >= 0) buffer = buffer.Slice(0, index);    // отсекаем нулевые байты файла

                    index = buffer.LastIndexOf((byte)'}');
                    if ((index >= 0) && (index + 1 < buffer.Length)) buffer = buffer.Slice(0, index + 1);   // отсекаем лишний хвост в конце

                    JsonSerializerOptions options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

                    // A malformed block makes this throw JsonException, which is not caught here
                    // and reaches the caller.
                    return JsonSerializer.Deserialize<ServiceRegInfo>(buffer, options);
                }

            }
            catch (Exception e) when (e is FileNotFoundException or UnauthorizedAccessException)
            {
                // Only a missing mapping or denied access is treated as "no data"; every other
                // exception propagates.
                _logger.LogTrace("Данные не найдены или недоступны по пути \"{Path}\"", mmfPath);
                return null;
            }
        }       
    }
}
