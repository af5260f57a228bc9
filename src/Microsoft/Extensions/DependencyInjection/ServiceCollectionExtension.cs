using Briraria.Bellaria.Crypto.Client.Application;
using Briraria.Bellaria.Crypto.Client.Application.Interfaces;
using Briraria.Bellaria.Crypto.Client.Infrastructure.Services;
using Microsoft.IO;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Provides extension methods for the IServiceCollection interface to simplify the registration 
/// of services required by the Crypto Client.
/// </summary>
public static class ServiceCollectionExtension
{
    public static void AddCryptoBellariaServices(this IServiceCollection services)
    {
        services.AddLogging();

        services
           .AddHttpClient("HttpClientWithoutLogging")
           .RemoveAllLoggers();

        services.AddSingleton<RecyclableMemoryStreamManager>();
        services.AddSingleton<ICryptoClientFactory, CryptoClientFactory>();
        services.AddSingleton<BellariaTransportServiceFactory>();
        services.AddSingleton<BellariaCommunicationServiceFactory>();
        services.AddSingleton<BellariaMessengerServiceFactory>();
        services.AddSingleton<ConnectionPointLoaderService>();
    }
}
