// Stand-in for the update server, which can't be had: a plain HTTP server on 127.0.0.1 that serves
// update-manifest.json and the package files from a folder, the way UpdateChecker and the core's
// UpdateManager fetch them. It cannot sign manifests for the embedded key, so UpdateChecker refuses
// the manifests it serves.
// Usage: UpdateServer.exe <port> <folder>
using System.Net;

namespace vBot.Stubs.UpdateServer;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 2 || !int.TryParse(args[0], out var port) || !Directory.Exists(args[1]))
        {
            Console.Error.WriteLine("Usage: UpdateServer.exe <port> <folder>");
            return 1;
        }

        Start(port, args[1]);
        Console.WriteLine($"Update server stand-in on http://127.0.0.1:{port}/ serving {Path.GetFullPath(args[1])}");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    /// <summary>Starts listening and serves requests on a background thread until the listener is stopped.</summary>
    public static HttpListener Start(int port, string folder)
    {
        var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try { Serve(listener.GetContext(), root); }
                catch { }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    static void Serve(HttpListenerContext context, string root)
    {
        using var response = context.Response;
        var relativePath = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
        var path = Path.GetFullPath(Path.Combine(root, relativePath));
        if (context.Request.HttpMethod != "GET" || !path.StartsWith(root, StringComparison.Ordinal) || !File.Exists(path))
        {
            response.StatusCode = 404;
            Console.WriteLine($"{context.Request.HttpMethod} /{relativePath} -> 404");
            return;
        }

        var bytes = File.ReadAllBytes(path);
        response.ContentType = path.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? "application/json" : "application/octet-stream";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes, 0, bytes.Length);
        Console.WriteLine($"GET /{relativePath} -> 200 ({bytes.Length} bytes)");
    }
}
