/*
 * Sends a request to one fixed URL over HTTP, with a bearer token if one is configured, and
 * returns the response body as a stream. Only POST sends the content stream as the request body,
 * and a non-success status throws instead of returning a body.
 */
using System.Net.Http.Headers;
using Briraria.Bellaria.Crypto.Client.Application.Interfaces;
using Microsoft.Extensions.Logging;

namespace Briraria.Bellaria.Crypto.Client.Infrastructure.Services
{
    /// <summary>
    /// Транспорт до сервиса КАРМА по HTTP
    /// </summary>
    internal sealed class HttpBellariaTransportService : IBellariaTransportService
    {
        private readonly ILogger<HttpBellariaTransportService> _logger;
        private readonly HttpClient _httpClient;
        private readonly string _url;
        private readonly string? _accessToken;

        public HttpBellariaTransportService(ILogger<HttpBellariaTransportService> logger, HttpClient httpClient,
            string url, string? accessToken)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _url = url ?? throw new ArgumentNullException(nameof(url));
            // A null or empty token means requests are sent without an Authorization header.
            _accessToken = accessToken;
        }

        /// <inheritdoc />
        public async Task<Stream> SendAsync(Stream content, string method, CancellationToken token)
        {
            _logger.LogTrace("HttpBellariaTransportService: отправка запроса. Method={Method}, Url={Url}", method, _url);

            using var request = new HttpRequestMessage(new HttpMethod(method), _url);

            if (!string.IsNullOrEmpty(_accessToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
            }

            // The comparison ignores case, so "post" also counts; any other method sends no body,
            // and the content stream is not read.
            if (HttpMethod.Post.Method.Equals(method, StringComparison.OrdinalIgnoreCase))
            {
                // A seekable stream is rewound so that content the caller has just written is sent
                // from its start; a non-seekable stream is sent from its current position.
                if (content.CanSeek)
                {
                    content.Position = 0;
                }

                request.Content = new StreamContent(content);
            }

            // The response is left open because the returned stream reads from its content.
            var response = await _httpClient.SendAsync(request, token).ConfigureAwait(false);
            // Any non-2xx status throws HttpRequestException before the body is read.
            response.EnsureSuccessStatusCode();

            _logger.LogTrace("HttpBellariaTransportService: ответ получен. StatusCode={StatusCode}", response.StatusCode);

            return await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
        }
    }
}
