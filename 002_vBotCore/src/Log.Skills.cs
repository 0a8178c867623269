namespace vBot.Core;

/// <summary>
/// The members the Skills view calls on Log.
/// </summary>
public static partial class Log
{
    public static bool DebugMode => IsDebugEnabled();

    public static void Trace(object message) => Debug(message);

    public static void Write(LogCategory category, string format, params object[] args) => Write(category, string.Format(format, args));
}
