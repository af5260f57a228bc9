/*
 * Builds a BellariaMessengerService for a given server URL and access token, handing each new
 * instance a typed logger plus the transport factory and recyclable stream manager this factory
 * holds. Instances made by the same factory share those two objects. The constructor throws on any
 * null dependency, so Create never passes a null one on.
 */
using Microsoft.Extensions.Logging;
using Microsoft.IO;
using System;

namespace Briraria.Bellaria.Crypto.Client.Infrastructure.Services
{
    internal sealed class BellariaMessengerServiceFactory
    {
        private readonly ILoggerFactory _logFactory;
        private readonly BellariaTransportServiceFactory _transportFactory;
        private readonly RecyclableMemoryStreamManager _streamManager;

        public BellariaMessengerServiceFactory(
            ILoggerFactory logFactory,
            BellariaTransportServiceFactory transportFactory,
            RecyclableMemoryStreamManager streamManager)
        {
            _logFactory = logFactory ?? throw new ArgumentNullException(nameof(logFactory));
            _transportFactory = transportFactory ?? throw new ArgumentNullException(nameof(transportFactory));
            _streamManager = streamManager ?? throw new ArgumentNullException(nameof(streamManager));
        }

        /// <summary>
        /// The URL and token are passed through unchecked; any validation is left to
        /// BellariaMessengerService.
        /// </summary>
        public BellariaMessengerService Create(
            string serverUrl,
            string accessToken)
        {
            return new BellariaMessengerService(
                _logFactory.CreateLogger<BellariaMessengerService>(),
                _transportFactory,
                _streamManager,
                serverUrl,
                accessToken);
        }
    }
}
