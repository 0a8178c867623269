// Stand-in for the helper web service that the Helper plug-in (010) asks when its local help has
// no answer; the real service can't be had. A plain HTTP server on 127.0.0.1 that takes the
// request as HelpApiClient sends it (POST, JSON with non-empty "question", "language" and "user",
// the X-Api-Secret header set) and answers as the service does when it has no answer:
// 200 {"answer": null}. A request that is not of that form gets 400 (405 for another method).
// It holds no help content, so it never answers a question.
// Usage: HelperService.exe <port>   (then set renlaTra.Helper.ApiUrl to http://127.0.0.1:<port>/api/helper/ask)
using System.Net;
using System.Text;
using System.Text.Json;

namespace vBot.Stubs.HelperService;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out var port))
        {
            Console.Error.WriteLine("Usage: HelperService.exe <port>");
            return 1;
        }

        Start(port);
        Console.WriteLine($"Helper service stand-in on http://127.0.0.1:{port}/api/helper/ask (has no answers)");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    /// <summary>Starts listening and answers requests on a background thread until the listener is stopped.</summary>
    public static HttpListener Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try { Answer(listener.GetContext()); }
                catch { }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    static void Answer(HttpListenerContext context)
    {
        using var response = context.Response;
        string body;
        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            body = reader.ReadToEnd();

        string error = context.Request.HttpMethod != "POST" ? "method" : Check(body, context.Request.Headers["X-Api-Secret"]);
        response.StatusCode = error == null ? 200 : error == "method" ? 405 : 400;
        var bytes = Encoding.UTF8.GetBytes(error == null ? "{\"answer\":null}" : JsonSerializer.Serialize(new Dictionary<string, string> { ["error"] = error }));
        response.ContentType = "application/json";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes, 0, bytes.Length);
        Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {response.StatusCode} {error ?? "no answer"}");
    }

    /// <summary>Null when the request has every field; otherwise what is wrong with it.</summary>
    static string Check(string body, string secret)
    {
        if (string.IsNullOrEmpty(secret))
            return "missing X-Api-Secret";
        try
        {
            using var doc = JsonDocument.Parse(body);
            foreach (var name in new[] { "question", "language", "user" })
            {
                if (!doc.RootElement.TryGetProperty(name, out var value) || value.ValueKind != JsonValueKind.String || value.GetString().Trim().Length == 0)
                    return "missing " + name;
            }
            return null;
        }
        catch (JsonException)
        {
            return "not JSON";
        }
    }
}
