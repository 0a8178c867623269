// Stand-in for the licence server, which can't be had: a plain HTTP server on 127.0.0.1 that
// answers every licence request (login, sign-up, session, feature grant, probe, time) with a
// refusal in the shape the core's AuthService reads: HTTP 403 and a JSON body whose success,
// granted and valid flags are false, with a status/code and a message naming the account asked
// for. It holds no licences and no keys, so nothing it sends can pass the client's checks.
// Usage: LicenseServer.exe <port>
using System.Net;
using System.Text;
using System.Text.Json;

namespace vBot.Stubs.LicenseServer;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out var port))
        {
            Console.Error.WriteLine("Usage: LicenseServer.exe <port>");
            return 1;
        }

        Start(port);
        Console.WriteLine($"Licence server stand-in on http://127.0.0.1:{port}/ (refuses every request)");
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
                try { Refuse(listener.GetContext()); }
                catch { }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    static void Refuse(HttpListenerContext context)
    {
        using var response = context.Response;
        string body;
        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            body = reader.ReadToEnd();

        var account = ReadAccount(body);
        var message = account == null ? "This server grants no licences." : $"No licence for {account}.";
        var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new Dictionary<string, object>
        {
            ["success"] = false,
            ["granted"] = false,
            ["valid"] = false,
            ["status"] = "refused",
            ["code"] = "refused",
            ["message"] = message,
        }));
        response.StatusCode = 403;
        response.ContentType = "application/json";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes, 0, bytes.Length);
        Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} ({account ?? "-"}) -> 403 refused");
    }

    /// <summary>The account (or feature) a JSON request names: email, username or feature.</summary>
    static string ReadAccount(string body)
    {
        try
        {
            using var doc = JsonDocument.Parse(body);
            foreach (var name in new[] { "email", "username", "feature" })
            {
                if (doc.RootElement.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String && value.GetString().Length > 0)
                    return value.GetString();
            }
        }
        catch (JsonException) { }
        return null;
    }
}
