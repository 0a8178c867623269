using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Text;

using vBot.FileSystem;

using static vBot.Core.CrossCutting.Logging.ErrorManager;

namespace vBot.Core.Dump;

/// <summary>
/// Captures WHY vBot exited when the process terminated outside of our crash paths
/// (Watchdog kill, Task Manager, power loss, Windows shutdown, auto-update relaunch).
/// </summary>
/// <remarks>
/// Strategy:
/// <list type="number">
///   <item>At startup, scan the dumps folder for <c>session_*.marker</c> files. Each leftover marker
///   identifies a session that never ran the registered exit handler - its reason is unknown.</item>
///   <item>For every leftover, query the Windows Application event log for matching evidence:
///   <list type="bullet">
///     <item>Windows Error Reporting (event id 1001) - native crash (access violation, etc.).</item>
///     <item>.NET Runtime 1026 - runtime termination.</item>
///   </list></item>
///   <item>Log a report for the leftover session and delete its marker.</item>
///   <item>Write a fresh marker for the current session and register a process exit handler so that a clean
///   shutdown deletes the marker - which means a surviving marker ALWAYS indicates an unclean termination.</item>
/// </list>
/// </remarks>
public static partial class ExitReasonSentinel
{
    /// <summary>
    /// Guards _ownMarkerPath, which WriteOwnMarker sets and Clear reads and nulls from the
    /// ProcessExit handler or from SecurityStopReport.RecordStop.
    /// </summary>
    private static readonly object _sync = new();

    private const string MarkerPrefix = "session_";
    private const string MarkerExtension = ".marker";
    /// <summary>
    /// Markers older than this are dropped unreported, and the event log search never looks back
    /// further than this.
    /// </summary>
    private const int MaxMarkerAgeDays = 30;

    private static string _ownMarkerPath;

    /// <summary>
    /// Call once at startup.
    /// </summary>
    public static void Start()
    {
        try
        {
            // A null directory turns the whole sentinel off for this run, with no marker and no
            // exit handler.
            string dumpDir = GetDumpDirectory();
            if (dumpDir is null)
                return;

            // Stale markers are scanned before our own is written, so the scan only sees files
            // left by earlier sessions.
            ReportStaleSessions(dumpDir);
            WriteOwnMarker(dumpDir);
            // Registered only after the marker exists. If WriteOwnMarker throws, the catch below
            // skips this line and nothing is cleaned up.
            System.AppDomain.CurrentDomain.ProcessExit += static (_, _) => Clear();
            // Note: SIGKILL-like termination from outside (Task Manager, Watchdog.Kill) does NOT fire ProcessExit -
            // the marker remains and will be reported as a stale session by the next run.
        }
        catch
        {
            // Diagnostic infra must never crash the launcher.
        }
    }

    /// <summary>
    /// Delete our own marker so the next run does NOT treat this session as an unexplained termination.
    /// </summary>
    public static void Clear()
    {
        lock (_sync)
        {
            string marker = _ownMarkerPath;
            if (string.IsNullOrEmpty(marker))
                return;

            // Nulled before deleting, so a second call (ProcessExit after a security stop) returns
            // early.
            _ownMarkerPath = null;
            try { File.Delete(marker); } catch { /* ignore */ }
        }
    }

    #region Stale-session reporting

    private static void ReportStaleSessions(string dumpDir)
    {
        foreach (string marker in Directory.EnumerateFiles(dumpDir, MarkerPrefix + "*" + MarkerExtension))
        {
            // Unreadable, incomplete or over-age markers are deleted without a report.
            if (!TryReadMarker(marker, out int pid, out DateTime startedUtc))
            {
                try { File.Delete(marker); } catch { }
                continue;
            }

            // The marker is kept, not deleted, while a vBot process with that PID is still alive,
            // for example a second instance.
            if (IsVbotProcessRunning(pid))
                continue;

            string runtimeError = null;
            // Any event log failure falls back to the generic report below.
            try { runtimeError = TryReadWindowsCrashRecord(pid, startedUtc); } catch { }

            string body = runtimeError is null
                ? $@"vBot dump - session exited without a Watchdog dump or AppDomain.UnhandledException handler firing.
Detected pid: {pid}
Marker est.utc: {startedUtc:yyyy-MM-dd HH:mm:ss}

NOTE:
No C# exception was captured for this session. The cause is almost certainly one of:
 - Manually killed via Task Manager / Process Explorer / 'taskkill'
 - Killed by the safety Watchdog process (vBot stopped responding > 5min)
 - Windows shutdown / logoff / restart
 - Power loss / BSOD / hardware reset
 - Auto-update relaunch (intentional - check the log for 'Application restart')

Check the matching Event Viewer entries for the same PID / time window.
"
                : $@"vBot dump - session exited without a Watchdog dump or AppDomain.UnhandledException handler firing.
Detected pid: {pid}
Marker est.utc: {startedUtc:yyyy-MM-dd HH:mm:ss}
Detected via: {runtimeError}";

            try { PublishDump(body); } catch { }

            try { Log(LogLevel.Error, body); } catch { }

            // Deleted only after reporting, so each session is reported once. If the delete fails,
            // the next run reports it again.
            try { File.Delete(marker); } catch { }
        }
    }

    private static bool IsVbotProcessRunning(int pid)
    {
        try
        {
            using Process p = Process.GetProcessById(pid);
            // A reused PID held by a process with another name counts as not running. Lookup
            // errors, such as no such process or access denied, also return false.
            return p.ProcessName.StartsWith(FileSystem.VbotExecutableBaseName, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Query the Windows Application event log, newest first, for crash evidence matching our PID since the marker
    /// timestamp. Returns a description of the first match, or <c>null</c> when nothing matches. Handled events:
    /// <list type="number">
    ///   <item>Windows Error Reporting (event id 1001) - native crash with exception code (access violation, etc.).</item>
    ///   <item>.NET Runtime 1026 - runtime brought down the process.</item>
    /// </list>
    /// </summary>
    private static string TryReadWindowsCrashRecord(int pid, DateTime sinceUtc)
    {
        // A marker written 3600 s ago gives a window of 3600 s plus the padding. A future
        // timestamp from clock skew goes negative and is clamped up to the padding. The cap is 30
        // days, which is 2,592,000 s.
        double windowSeconds = (TimeProvider.System.GetUtcNow().UtcDateTime - sinceUtc).TotalSeconds + WER_WINDOW_PADDING_SECONDS;
        double min = WER_WINDOW_PADDING_SECONDS;
        TimeSpan maxWindow = TimeSpan.FromDays(MaxMarkerAgeDays);

        long clampedSeconds = (long)Math.Clamp(windowSeconds, min, maxWindow.TotalSeconds);

        // timediff works in milliseconds, so 3660 s becomes 3,660,000.
        string wevtQuery = $"*[System[Provider[@Name='Windows Error Reporting' or @Name='.NET Runtime' or @Name='Application Error'] and TimeCreated[timediff(@SystemTime) <= {clampedSeconds * 1000}]]]";

        // Reading newest first makes the first match the most recent crash, and it lets the loop
        // stop at the first event older than the marker.
        var query = new EventLogQuery("Application", PathType.LogName, wevtQuery)
        {
            ReverseDirection = true,
        };

        using var reader = new EventLogReader(query);
        for (EventRecord record = reader.ReadEvent(); record is not null; record = reader.ReadEvent())
        {
            using EventRecord evt = record;

            DateTime? timestamp = evt.TimeCreated;
            // Events with no timestamp are still examined rather than ending the scan.
            if (timestamp.HasValue && timestamp.Value.ToUniversalTime() < sinceUtc.AddSeconds(-WER_WINDOW_PADDING_SECONDS))
                break;

            // Event ids other than 1001 and 1026 are skipped.
            switch (evt.Id)
            {
                case 1001 when TryBuildWerCrashSummary(record, pid, out string werSummary):
                    return werSummary;
                case 1026 when TryBuildRuntimeErrorSummary(record, pid, out string netSummary):
                    return netSummary;
            }
        }
        return null;
    }

    /// <summary>
    /// Reads .NET Runtime 1026 and extracts the short exception message. The full stack trace is already in the
    /// per-session log file - we only want a one-line summary here.
    /// </summary>
    private static bool TryBuildRuntimeErrorSummary(EventRecord record, int pid, out string summary)
    {
        summary = null;

        // Property 0 of a 1026 event holds the message text. Events without RUNTIME_ERROR_MARKER
        // in it are skipped.
        string message = GetEventProperty(record, 0);
        if (message is null || message.IndexOf(RUNTIME_ERROR_MARKER, StringComparison.OrdinalIgnoreCase) < 0)
            return false;

        string shortMessage = message
            .Replace("Application: ", "")
            .Replace("Exception: ", "")
            .Trim();

        if (shortMessage.Length > MAX_RUNTIME_ERROR_LEN)
            shortMessage = shortMessage[..MAX_RUNTIME_ERROR_LEN] + MESSAGE_TRUNCATION_SUFFIX;

        summary = ".NET Runtime 1026: " + shortMessage;
        return true;
    }

    /// <summary>
    /// Translates a 0x-prefixed exception code into a human-readable description.
    /// Unknown codes get a generic description.
    /// </summary>
    private static string DescribeNtStatus(string hexCode)
    {
        // Expects NormalizeHex output. The first two characters are dropped as the "0x" prefix
        // before parsing.
        if (hexCode is null || !uint.TryParse(hexCode[2..], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint code))
            return "(unrecognized exception code)";

        return code switch
        {
            0xc0000005 => "ACCESS_VIOLATION (0xc0000005) - null pointer or write to read-only memory",
            0xc0000374 => "HEAP_CORRUPTION (0xc0000374) - detected by the Windows heap allocator",
            0xc0000409 => "STACK_BUFFER_OVERRUN (0xc0000409) - stack smashing / buffer overflow",
            0xc00000fd => "STACK_OVERFLOW (0xc00000fd) - recursion exceeded the stack guard",
            0xc000041d => "FATAL_USER_CALLBACK_EXCEPTION (0xc000041d) - .NET marshaller threw an unhandled managed exception across a native boundary",
            0xc0000135 => "DLL_NOT_FOUND (0xc0000135) - failed to load a native or .NET DLL",
            0xc0000139 => "ENTRYPOINT_NOT_FOUND (0xc0000139) - native function the .NET runtime expected is missing",
            0xc000013a => "CONTROL_C_EXIT (0xc000013a) - vBot received CTRL+C/CTRL+BREAK from the console host (app closed)",
            0x80131506 => "EXECUTIONENGINE_EXCEPTION - hard NET Runtime FailFast; check Application Error 1000 in Event Viewer",
            0x80131509 => "OVERFLOWEXCEPTION - arithmetic overflow inside managed code",
            _ => "(unknown exception code)",
        };
    }

    /// <summary>
    /// Read a single event-record property as a trimmed string, or null if missing or unreadable.
    /// </summary>
    private static string GetEventProperty(EventRecord record, int index)
    {
        try
        {
            if (record.Properties is null || index < 0 || index >= record.Properties.Count)
                return null;

            var prop = record.Properties[index];
            object raw = prop?.Value;
            string asString = raw is null ? null : Convert.ToString(raw);
            return string.IsNullOrWhiteSpace(asString) ? null : asString.Trim();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Parse a numeric value from an event property. Tries hex first (with or without a 0x prefix), then decimal.
    /// </summary>
    private static int? ParseEventProcessId(string value)
    {
        if (value is null)
            return null;

        // Hex wins, so "1234" returns 4660, not 1234. Decimal is only reached when hex parsing
        // fails, for example with 9 or more digits.
        if (int.TryParse(value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? value[2..] : value.AsSpan(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int hex))
            return hex;

        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int dec))
            return dec;

        return null;
    }

    /// <summary>Normalize WER hex strings: events sometimes include a "0x" prefix, sometimes not. Output is lowercase 0x-prefixed.</summary>
    private static string NormalizeHex(string value)
    {
        if (value is null)
            return null;

        // "C0000005" becomes "0xc0000005", and "0XC0000005" also becomes "0xc0000005".
        if (!value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            return "0x" + value.ToLowerInvariant();

        return value.ToLowerInvariant();
    }

    #endregion

    #region Marker file

    private static void WriteOwnMarker(string dumpDir)
    {
        int pid = Environment.ProcessId;
        // One marker per PID. The name matches the pattern that ReportStaleSessions enumerates.
        string marker = Path.Combine(dumpDir, $"{MarkerPrefix}{pid}{MarkerExtension}");

        string body = $"{MARKER_PID_PREFIX}{pid}{Environment.NewLine}{MARKER_UTC_PREFIX}{TimeProvider.System.GetUtcNow().UtcDateTime.ToString(MARKER_BODY_DATE_FORMAT, CultureInfo.InvariantCulture)}{Environment.NewLine}{MARKER_BODY_PLACEHOLDER_PROCESS_PATH}{MARKER_BODY_UNKNOWN}{Environment.NewLine}";

        File.WriteAllText(marker, body, Encoding.UTF8);

        // Hiding the file is best effort. The marker works without it.
        try { File.SetAttributes(marker, File.GetAttributes(marker) | FileAttributes.Hidden); } catch { }

        // The path is published only after the file has been written, so Clear never deletes a
        // file that does not exist yet.
        lock (_sync)
            _ownMarkerPath = marker;
    }

    private static bool TryReadMarker(string markerPath, out int pid, out DateTime startedUtc)
    {
        pid = 0;
        startedUtc = DateTime.MinValue;

        try
        {
            string[] lines = File.ReadAllLines(markerPath);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                // The fixed offsets 4 and 15 must equal the lengths of MARKER_PID_PREFIX and
                // MARKER_UTC_PREFIX.
                if (line.StartsWith(MARKER_PID_PREFIX, StringComparison.Ordinal))
                    int.TryParse(line[4..], NumberStyles.Integer, CultureInfo.InvariantCulture, out pid);
                else if (line.StartsWith(MARKER_UTC_PREFIX, StringComparison.Ordinal))
                    DateTime.TryParse(line[15..], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out startedUtc);
            }
        }
        catch
        {
            return false;
        }

        // Both the PID and the timestamp must be present. Otherwise the caller deletes the marker.
        if (pid <= 0 || startedUtc == DateTime.MinValue)
            return false;

        // Discard markers older than 30 days.
        TimeSpan age = TimeProvider.System.GetUtcNow().UtcDateTime - startedUtc;
        if (age.TotalDays > MaxMarkerAgeDays)
            return false;

        return true;
    }

    #endregion

    #region Directory resolution

    private static string GetDumpDirectory()
    {
        try
        {
            // Created here so that both the enumeration and the marker write can assume the folder
            // exists.
            string path = Path.Combine(FileSystem.AppDirectory, FileSystem.DumpsDirectory);
            Directory.CreateDirectory(path);
            return path;
        }
        catch
        {
            return null;
        }
    }

    #endregion
}
