using System.Diagnostics.Eventing.Reader;

namespace vBot.Core.Dump;

public static partial class ExitReasonSentinel
{
    // Marker body lines; TryReadMarker reads the values after fixed offsets 4 and 15.
    private const string MARKER_PID_PREFIX = "pid=";
    private const string MARKER_UTC_PREFIX = "started_at_utc=";
    private const string MARKER_BODY_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
    private const string MARKER_BODY_PLACEHOLDER_PROCESS_PATH = "path=";
    private const string MARKER_BODY_UNKNOWN = "(unknown)";

    private const int WER_WINDOW_PADDING_SECONDS = 60;
    private const string RUNTIME_ERROR_MARKER = "Application: " + FileSystem.VbotExecutableBaseName;
    private const int MAX_RUNTIME_ERROR_LEN = 300;
    private const string MESSAGE_TRUNCATION_SUFFIX = "...";

    /// <summary>The report of a stale session goes into the encrypted dump file.</summary>
    private static void PublishDump(string body) => DumpWriter.WriteImmediate(LogLevel.Debug, body);

    /// <summary>
    /// A Windows Error Reporting 1001 crash of this program: property 5 is the crashed program's
    /// name, 8 the faulting module and 11 the exception code (APPCRASH layout).
    /// </summary>
    private static bool TryBuildWerCrashSummary(EventRecord record, int pid, out string summary)
    {
        summary = null;
        string app = GetEventProperty(record, 5);
        if (app is null || !app.StartsWith(FileSystem.VbotExecutableBaseName, StringComparison.OrdinalIgnoreCase))
            return false;

        string code = NormalizeHex(GetEventProperty(record, 11));
        summary = $"Windows Error Reporting 1001: {app} (pid {pid}), module {GetEventProperty(record, 8) ?? "?"}, {DescribeNtStatus(code)}";
        return true;
    }
}
