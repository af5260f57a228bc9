// Пример использования клиента: подпись файла отсоединенной подписью и проверка ее через сервис КАРМА.
using Briraria.Bellaria.Crypto.Client.Application.Interfaces;
using Briraria.Bellaria.Crypto.Client.Application.Models;
using Microsoft.Extensions.DependencyInjection;

// Exactly four arguments are required, and both the PFX file and the file to sign must exist;
// otherwise usage is printed and the exit code is 1.
if (args.Length != 4 || !File.Exists(args[1]) || !File.Exists(args[3]))
{
    Console.Error.WriteLine("Использование: <адрес сервиса: http://host:port или pipe://имя> <файл PFX> <пароль PFX> <файл для подписи>");
    return 1;
}

var services = new ServiceCollection();
services.AddCryptoBellariaServices();
using var provider = services.BuildServiceProvider();

var client = provider.GetRequiredService<ICryptoClientFactory>()
    .Create(new CryptographySettings($"ServerUrl={args[0]}", "sscu:My"));

try
{
    // Ping is checked before any other call; it reports failure through ErrorMessage instead of
    // throwing, so this path also exits with 2.
    var ping = await client.PingAsync();
    if (!ping.Success)
    {
        Console.Error.WriteLine(ping.ErrorMessage);
        return 2;
    }

    // Only the first certificate returned is used; if the service returns an empty array, indexing
    // throws and the catch below reports it.
    var cert = (await client.SetCertWithPrivateKeyAsync(await File.ReadAllBytesAsync(args[1]), args[2]))[0];
    Console.WriteLine($"Сертификат: {cert.Subject}");
    Console.WriteLine($"Действителен: {cert.ValidFrom:yyyy-MM-dd HH:mm:ss} - {cert.ValidTo:yyyy-MM-dd HH:mm:ss}");

    byte[] signature;
    await using (var data = File.OpenRead(args[3]))
    await using (var signStream = await client.CreateDetachedSignatureAsync(data, cert.CertId))
    using (var buffer = new MemoryStream())
    {
        // The signature is copied into memory so that its bytes can be written to disk and reused
        // for verification.
        await signStream.CopyToAsync(buffer);
        signature = buffer.ToArray();
    }

    await File.WriteAllBytesAsync(args[3] + ".sig", signature);
    Console.WriteLine($"Подпись записана: {args[3]}.sig");

    // The data file is opened again because the first stream was read to the end and disposed.
    await using (var data = File.OpenRead(args[3]))
    {
        // The signature type is detected from its content, and each signer gets one output line.
        foreach (var info in await client.GetListSignInfoAsync(data, signature))
        {
            Console.WriteLine($"{info.SignCert?.Subject}: {(info.VerifyResult.IsSignatureValid ? "valid" : "invalid")}" +
                              $" ({info.VerifyResult.CertificateStatusMessage})");
        }
    }

    return 0;
}
catch (Exception ex)
{
    Console.Error.WriteLine($"Ошибка: {ex.Message}");
    return 2;
}
