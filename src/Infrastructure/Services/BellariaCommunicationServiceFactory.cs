/*
 * Builds a BellariaCommunicationService for a given settings object by parsing its init string,
 * collecting certificate store locations, and resolving a connection point from the parsed server
 * URL. The logger and messenger factories held here are shared across every Create call.
 */
using System;
using System.Collections.Generic;
using Briraria.Bellaria.Crypto.Client.Application.Extensions;
using Briraria.Bellaria.Crypto.Client.Application.Helpers;
using Briraria.Bellaria.Crypto.Client.Application.Interfaces;
using Briraria.Bellaria.Crypto.Client.Application.Models;
using Briraria.Bellaria.Crypto.Client.Infrastructure.Models;
using Microsoft.Extensions.Logging;

namespace Briraria.Bellaria.Crypto.Client.Infrastructure.Services;

internal sealed class BellariaCommunicationServiceFactory
{
    private readonly ILoggerFactory _logFactory;
    private readonly BellariaMessengerServiceFactory _messengerFactory;
    private readonly ConnectionPointLoaderService _conPointLoaderService;

    public BellariaCommunicationServiceFactory(
        ILoggerFactory logFactory,
        BellariaMessengerServiceFactory messengerFactory,
        ConnectionPointLoaderService conPointLoaderService)
    {
        _logFactory = logFactory ?? throw new ArgumentNullException(nameof(logFactory));
        _messengerFactory = messengerFactory ?? throw new ArgumentNullException(nameof(messengerFactory));
        _conPointLoaderService = conPointLoaderService ?? throw new ArgumentNullException(nameof(conPointLoaderService));
    }

    public BellariaCommunicationService Create(ICryptographySettings settings)
    {
        var logger = _logFactory.CreateLogger<BellariaCommunicationService>();
        // A null settings object passes a null init string into ParseInitString instead of failing
        // here.
        var initStringInfo = (settings?.InitString).ParseInitString();
        // A default StoreLocationInfo is always included, even when CertStores is empty; the set
        // drops parsed entries that compare equal to existing ones.
        var certStores = new HashSet<StoreLocationInfo> { new() };

        if (settings is not null && !string.IsNullOrEmpty(settings.CertStores))
        {
            foreach (var r in StoreLocationInfoParser.ParseMany(settings.CertStores))
            {
                certStores.Add(r);
            }

        }

        // ServerUrl is not checked for null before the lookup.
        ConnectionPointInfo cp = _conPointLoaderService.GetConnectionPointInfo(initStringInfo.ServerUrl!);

        // The init string passed on is rebuilt from the parsed values, not copied from settings.
        return new BellariaCommunicationService(
            logger, _messengerFactory, initStringInfo.BuildInitString(), certStores, cp);
    }
}
