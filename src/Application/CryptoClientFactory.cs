/*
 * Builds ICryptoClient instances. The constructor resolves one BellariaCommunicationServiceFactory
 * from the service provider and keeps it alongside the logger factory. Each Create call turns the
 * given settings into a new communication service and wraps it, together with a CryptoClient
 * logger, in a new CryptoClient.
 */
using Briraria.Bellaria.Crypto.Client.Application.Interfaces;
using Briraria.Bellaria.Crypto.Client.Infrastructure.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Bellaria.Crypto.Client.Application
{
  public class CryptoClientFactory : ICryptoClientFactory
  {
    private readonly ILoggerFactory _logFactory;
    private readonly BellariaCommunicationServiceFactory _bellariaCommunicationServiceFactory;

    public CryptoClientFactory(ILoggerFactory logFactory, IServiceProvider serviceProvider)
    {
      _logFactory = logFactory ?? throw new ArgumentNullException(nameof(logFactory));
      if (serviceProvider == null)
      {
        throw new ArgumentNullException(nameof(serviceProvider));
      }

      // The factory is resolved once here, so a missing registration throws when this class is
      // constructed rather than on the first Create call.
      _bellariaCommunicationServiceFactory = serviceProvider.GetRequiredService<BellariaCommunicationServiceFactory>();
    }

    public ICryptoClient Create(ICryptographySettings settings)
    {
      var logger = _logFactory.CreateLogger<CryptoClient>();
      var communicationSvc = _bellariaCommunicationServiceFactory.Create(settings);

      return new CryptoClient(logger, communicationSvc);
    }
  }
}
