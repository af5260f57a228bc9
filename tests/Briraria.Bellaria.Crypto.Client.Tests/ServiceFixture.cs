/*
 * Starts the crypto service stub as a child `dotnet` process on a loopback HTTP URL and a named
 * pipe, and blocks until the stub prints a line starting with "listening". It also builds a DI
 * container with the crypto client registrations, so `CreateClient` goes through the registered
 * factory, defaulting to the stub's URL. `ServiceCollectionDefinition` lets every test in the
 * "Service" collection share one fixture, and `DisposeAsync` stops the process tree.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Briraria.Bellaria.Crypto.Client.Application.Interfaces;
using Briraria.Bellaria.Crypto.Client.Application.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Bellaria.Crypto.Client.Tests;

/// <summary>
/// Запускает заглушку криптосервиса (stubs/BellariaService) на свободном порту loopback и именованном канале
/// и создает клиентов так, как это делает вызывающая программа.
/// </summary>
public sealed class ServiceFixture : IAsyncLifetime
{
    private Process? _service;
    private ServiceProvider? _provider;

    /// <summary>
    /// The port is picked once per fixture and passed to the stub as its first argument.
    /// </summary>
    public string HttpUrl { get; } = $"http://127.0.0.1:{FreePort()}";

    public string PipeName { get; } = $"bellaria-{Guid.NewGuid():N}";

    public ICryptoClient CreateClient(string? serverUrl = null, string certStores = "sscu:My") =>
        _provider!.GetRequiredService<ICryptoClientFactory>()
            .Create(new CryptographySettings($"ServerUrl={serverUrl ?? HttpUrl}", certStores));

    /// <summary>
    /// Binding to port 0 makes the OS choose a free port; the listener is stopped so the stub can
    /// bind it.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public async Task InitializeAsync()
    {
        var services = new ServiceCollection();
        services.AddCryptoBellariaServices();
        _provider = services.BuildServiceProvider();

        _service = Process.Start(new ProcessStartInfo("dotnet",
            [Path.Combine(AppContext.BaseDirectory, "BellariaService.dll"), HttpUrl, PipeName])
        {
            RedirectStandardOutput = true,
            UseShellExecute = false
        })!;

        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        // A stream that ends before "listening" (stub exited) reaches the throw below; the
        // 60-second timeout instead throws `OperationCanceledException` from `ReadLineAsync`.
        while (await _service.StandardOutput.ReadLineAsync(timeout.Token) is { } line)
        {
            if (line.StartsWith("listening", StringComparison.Ordinal))
            {
                // Draining the rest of stdout in the background keeps the stub from blocking on a
                // full output pipe.
                _ = _service.StandardOutput.ReadToEndAsync();
                return;
            }
        }

        throw new InvalidOperationException("Заглушка криптосервиса не запустилась.");
    }

    public Task DisposeAsync()
    {
        // `Kill(true)` also ends child processes of the stub.
        _service?.Kill(true);
        _service?.Dispose();
        _provider?.Dispose();
        return Task.CompletedTask;
    }
}

[CollectionDefinition(Name)]
public sealed class ServiceCollectionDefinition : ICollectionFixture<ServiceFixture>
{
    public const string Name = "Service";
}
