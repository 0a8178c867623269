using static vBot.Core.CrossCutting.Logging.ErrorManager;

namespace vBot.Core.Dump;

/// <summary>
/// Writes vBot.log entries when the bot stops because of a security event.
/// </summary>
public static class SecurityStopReport
{
    /// <summary>
    /// Bot-wide stop: logs the reason and clears the session marker.
    /// </summary>
    public static void RecordStop(string reason)
    {
        // The log write and the marker clear are wrapped separately, so a logging failure still
        // clears the marker.
        try { Write($"vBot.log header: {reason}"); }
        catch { /* diagnostics must never throw */ }

        // The stop is deliberate, so the next run must not report this session as an unexplained exit.
        try { ExitReasonSentinel.Clear(); }
        catch { /* diagnostics must never throw */ }
    }

    /// <summary>
    /// Logs a security verdict for a single module.
    /// </summary>
    public static void RecordModule(string verdict, string moduleName, string modulePath)
    {
        // A null path is logged as "(unknown path)" rather than left empty.
        try { Write($"[security] {verdict} detected - module: {moduleName} from {modulePath ?? "(unknown path)"}"); }
        catch { /* diagnostics must never throw */ }
    }

    private static void Write(string body) => Log(LogLevel.Error, body);
}
