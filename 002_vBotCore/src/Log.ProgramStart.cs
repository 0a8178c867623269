namespace vBot.Core;

/// <summary>
/// The members the program's start calls on Log.
/// </summary>
public static partial class Log
{
    public static void Write(LogLevel level, string message)
    {
        AppendWithFallbacks(level, message);
        Dump.DiagnosticLog.Write(level, message);
    }

    public static void Write(LogCategory category, string message) => AppendWithFallbacks(LogLevel.Information, message, category);

    public static void Append(LogCategory category, string message) => AppendWithFallbacks(LogLevel.Information, message, category);

    public static void Notice(object message) => Notify(message);

    public static void CreateLog(string message) => Notify(message);

    public static void Exception(Exception exception)
    {
        Fatal(exception);
        Dump.DumpWriter.WriteFatal(exception);
    }

    /// <summary>Writes the message to the fatal log file.</summary>
    public static void Crash(string message) => WriteFatalExceptionToFile(new Exception(message));

    /// <summary>Log entries are written when logged; the dump writer's queue is written now.</summary>
    public static void Flush() => Dump.DumpWriter.Flush();
}
