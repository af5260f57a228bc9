/*
 * Chooses a transport implementation from the form of a URL string. HTTP-style URLs get an HTTP
 * transport with a client taken from the injected IHttpClientFactory. Pipe URLs, and bare names
 * without a scheme, get a pipe transport that shares the stream manager. The checks run in a fixed
 * order, and the first match wins.
 */
using Briraria.Bellaria.Crypto.Client.Application.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.IO;
using System;
using System.Net.Http;
using ILoggerFactory = Microsoft.Extensions.Logging.ILoggerFactory;

namespace Briraria.Bellaria.Crypto.Client.Infrastructure.Services
{
    internal sealed class BellariaTransportServiceFactory
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILoggerFactory _logFactory;
        private readonly RecyclableMemoryStreamManager _streamManager;

        public BellariaTransportServiceFactory(
            ILoggerFactory logFactory,
            IHttpClientFactory httpClientFactory,
            RecyclableMemoryStreamManager streamManager)
        {
            _logFactory = logFactory ?? throw new ArgumentNullException(nameof(logFactory));
            _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            _streamManager = streamManager ?? throw new ArgumentNullException(nameof(streamManager));
        }

        /// <summary>
        /// The access token reaches only the HTTP transport; the pipe branches ignore it. A null
        /// url throws NullReferenceException on the first check.
        /// </summary>
        public IBellariaTransportService Create(string url, string? accessToken = null)
        {
            if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                return new HttpBellariaTransportService(
                    _logFactory.CreateLogger<HttpBellariaTransportService>(),
                    _httpClientFactory.CreateClient("HttpClientWithoutLogging"),
                    url,
                    accessToken);

            if (url.StartsWith("pipe:", StringComparison.OrdinalIgnoreCase))
                return new PipeBellariaTransportService(_logFactory.CreateLogger<PipeBellariaTransportService>(), _streamManager, url);

            if (url.IndexOf("://") == -1)
                return new PipeBellariaTransportService(_logFactory.CreateLogger<PipeBellariaTransportService>(), _streamManager, $"pipe://{url}");

            throw new InvalidOperationException($"Протокол \"{url}\" не поддерживается.");
        }
    }
}
