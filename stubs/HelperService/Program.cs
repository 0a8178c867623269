// Stand-in for the helper web service that the Helper plug-in (010) asks when its local help has
// no answer; the real service can't be had. A plain HTTP server on 127.0.0.1 that takes the
// request as HelpApiClient sends it (POST, JSON with non-empty "question", "language" and "user",
// the X-Api-Secret header set) and answers from the question/answer file it is given: each line is
// "question words|answer" (a "#" line is a comment); the first line whose words are all words of the
// question (any order, any case) gives 200 {"answer": "..."}, and when none does it answers as the
// service does without an answer, 200 {"answer": null}. A request that is not of that form gets 400
// (405 for another method). A sample file is answers.txt beside this one.
// Usage: HelperService.exe <port> <answers file>   (then set renlaTra.Helper.ApiUrl to http://127.0.0.1:<port>/api/helper/ask)
using System.Net;
using System.Text;
using System.Text.Json;

namespace vBot.Stubs.HelperService;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 2 || !int.TryParse(args[0], out var port))
        {
            Console.Error.WriteLine("Usage: HelperService.exe <port> <answers file>");
            return 1;
        }

        Start(port, args[1]);
        Console.WriteLine($"Helper service stand-in on http://127.0.0.1:{port}/api/helper/ask (answers from {args[1]})");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    /// <summary>Starts listening and answers requests on a background thread until the listener is stopped.</summary>
    public static HttpListener Start(int port, string answersFile)
    {
        var answers = File.ReadAllLines(answersFile).Where(l => l.Contains('|') && !l.StartsWith("#"))
            .Select(l => (Words: Words(l.Substring(0, l.IndexOf('|'))), Answer: l.Substring(l.IndexOf('|') + 1).Trim())).ToList();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try { Answer(listener.GetContext(), answers); }
                catch { }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    static string[] Words(string text) => new string(text.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : ' ').ToArray()).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

    static void Answer(HttpListenerContext context, List<(string[] Words, string Answer)> answers)
    {
        using var response = context.Response;
        string body;
        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            body = reader.ReadToEnd();

        string question = null;
        string error = context.Request.HttpMethod != "POST" ? "method" : Check(body, context.Request.Headers["X-Api-Secret"], out question);
        response.StatusCode = error == null ? 200 : error == "method" ? 405 : 400;
        var asked = question == null ? new string[0] : Words(question);
        string answer = answers.FirstOrDefault(a => a.Words.Length > 0 && a.Words.All(asked.Contains)).Answer;
        var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(error == null ? new Dictionary<string, string> { ["answer"] = answer } : new Dictionary<string, string> { ["error"] = error }));
        response.ContentType = "application/json";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes, 0, bytes.Length);
        Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {response.StatusCode} {error ?? (answer == null ? "no answer" : "answered")}");
    }

    /// <summary>Null when the request has every field (the question then set); otherwise what is wrong with it.</summary>
    static string Check(string body, string secret, out string question)
    {
        question = null;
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
            question = doc.RootElement.GetProperty("question").GetString();
            return null;
        }
        catch (JsonException)
        {
            return "not JSON";
        }
    }
}
