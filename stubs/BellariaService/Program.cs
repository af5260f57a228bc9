// Заглушка (stand-in) криптосервиса для тестов и примера: настоящий сервис здесь недоступен.
// Запуск: BellariaService <http://127.0.0.1:PORT> <имя канала>.
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Net;
using System.Text;
using System.Web;

namespace BellariaService;

/// <summary>
/// Точка входа заглушки: обслуживает HTTP и именованный канал одновременно, пока процесс не остановят.
/// </summary>
internal static class Program
{
    private const int PipeListeners = 4;

    public static async Task<int> Main(string[] args)
    {
        if (args.Length < 2 || !Uri.TryCreate(args[0], UriKind.Absolute, out var url) || url.Scheme != Uri.UriSchemeHttp)
        {
            Console.Error.WriteLine("usage: BellariaService <http://127.0.0.1:PORT> <pipe name>");
            return 2;
        }

        var dispatcher = new Dispatcher(new CertStore());
        var http = new HttpListener();
        http.Prefixes.Add($"http://{url.Host}:{url.Port}/");
        http.Start();

        string pipeName = args[1];
        var pipes = Enumerable.Range(0, PipeListeners).Select(_ => NewPipe(pipeName)).ToList();

        Console.WriteLine($"listening http://{url.Host}:{url.Port} pipe {pipeName}");

        var loops = pipes.Select(p => ServePipeAsync(p, pipeName, dispatcher)).Append(ServeHttpAsync(http, dispatcher));
        await Task.WhenAll(loops);
        return 0;
    }

    private static async Task ServeHttpAsync(HttpListener http, Dispatcher dispatcher)
    {
        while (true)
        {
            var ctx = await http.GetContextAsync();
            _ = Task.Run(async () =>
            {
                try
                {
                    using var body = new MemoryStream();
                    await ctx.Request.InputStream.CopyToAsync(body);
                    string module = ctx.Request.QueryString["module"] ?? string.Empty;
                    byte[] answer = ctx.Request.HttpMethod == "GET"
                        ? dispatcher.VersionInfo(module)
                        : dispatcher.Handle(body.ToArray(), module);
                    ctx.Response.ContentType = "application/octet-stream";
                    ctx.Response.ContentLength64 = answer.Length;
                    await ctx.Response.OutputStream.WriteAsync(answer);
                    ctx.Response.Close();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"http: {e.Message}");
                    ctx.Response.Abort();
                }
            });
        }
    }

    private static NamedPipeServerStream NewPipe(string name) =>
        new(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
            PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

    /// <summary>Принимает соединения одного экземпляра канала: одно соединение — один запрос.</summary>
    private static async Task ServePipeAsync(NamedPipeServerStream pipe, string name, Dispatcher dispatcher)
    {
        while (true)
        {
            await pipe.WaitForConnectionAsync();
            var connected = pipe;
            pipe = NewPipe(name);
            _ = Task.Run(() => AnswerPipeAsync(connected, dispatcher));
        }
    }

    private static async Task AnswerPipeAsync(NamedPipeServerStream pipe, Dispatcher dispatcher)
    {
        await using (pipe)
        {
            try
            {
                string query = Encoding.UTF8.GetString(await ReadFrameAsync(pipe));
                byte[] body = await ReadFrameAsync(pipe);
                string module = HttpUtility.ParseQueryString(query)["module"] ?? string.Empty;
                byte[] answer = body.Length == 0 ? dispatcher.VersionInfo(module) : dispatcher.Handle(body, module);
                byte[] length = new byte[4];
                BinaryPrimitives.WriteInt32LittleEndian(length, answer.Length);
                await pipe.WriteAsync(length);
                await pipe.WriteAsync(answer);
                await pipe.FlushAsync();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"pipe: {e.Message}");
            }
        }
    }

    private static async Task<byte[]> ReadFrameAsync(Stream stream)
    {
        byte[] length = new byte[4];
        await stream.ReadExactlyAsync(length);
        byte[] frame = new byte[BinaryPrimitives.ReadInt32LittleEndian(length)];
        await stream.ReadExactlyAsync(frame);
        return frame;
    }
}
