/*
 * Appends timestamped error entries to errors.vbot in the application's base directory, each
 * followed by a line of 80 equals signs, but only while IsEnabled is set. The two helpers format
 * packet-read and skill-cast failures into a summary and details and pass them to LogError.
 */
using System;
using System.IO;

namespace vBot.Core.Diagnostics;

/// <summary>
/// Error log that appends entries to a file while enabled; file writes are locked.
/// </summary>
internal static class ErrorLogger
{
    private static readonly object _gate = new();
    private static string? _logPath;
    
    /// <summary>
    /// False until set, so nothing is written by default.
    /// </summary>
    internal static bool IsEnabled { get; set; }
    
    /// <summary>
    /// Resolved once on the first write and reused afterwards.
    /// </summary>
    private static string LogPath => _logPath ??= Path.Combine(AppContext.BaseDirectory, "errors.vbot");

    public static void LogError(string category, string summary, string? details = null)
    {
        if (!IsEnabled) return;

        try
        {
            string entry = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} | Error: {category} | {summary}";

            if (!string.IsNullOrEmpty(details))
                entry = string.Concat(entry, Environment.NewLine, details);

            entry = string.Concat(entry, Environment.NewLine, new string('=', 80), Environment.NewLine);

            // The lock keeps concurrent writers in this process from interleaving entries in the
            // file.
            lock (_gate)
            {
                File.AppendAllText(LogPath, entry);
            }
        }
        catch
        {
            // Logging must never throw
        }
    }

    /// <summary>Convenience helper for packet read failures.</summary>
    public static void LogPacketReadError(ushort opcode, int packetSize, int remaining, Exception ex)
    {
        // The opcode is written as four uppercase hex digits, so 0x1A becomes 0x001A. It is
        // followed by the sizes and the exception type, message and stack trace.
        var details = string.Concat(
            "Opcode: 0x", opcode.ToString("X4"), Environment.NewLine,
            "PacketSize: ", packetSize.ToString(), Environment.NewLine,
            "Remaining: ", remaining.ToString(), Environment.NewLine,
            "Exception: ", ex.GetType().FullName, ": ", ex.Message, Environment.NewLine,
            "StackTrace:", Environment.NewLine, ex.StackTrace);

        LogError("Packet",
            $"Read error on opcode 0x{opcode:X4}: {ex.Message}", details);
    }

    /// <summary>Convenience helper for skill cast errors.</summary>
    public static void LogSkillCastError(byte errorCode, string? context)
    {
        // Known codes map to a name and any other value maps to UNKNOWN. For example, code 14
        // gives the summary "Error 14 (OUT_OF_RANGE)".
        var error = errorCode switch
        {
            4 => "SCRIPT_CANCELED",
            5 => "TARGET_MISSING",
            6 => "INVALID_SCRIPT_ARGUMENTS",
            9 => "INSUFFICIENT_SP",
            12 => "INVALID_STATE",
            13 => "NOT_COMPATIBLE_WITH_CLASS",
            14 => "OUT_OF_RANGE",
            16 => "SUCCESS",
            19 => "OUT_OF_LOS",
            36 => "INSUFFICIENT_FP",
            _ => "UNKNOWN"
        };

        var summary = $"Error {errorCode} ({error})";
        var details = $"Code {errorCode} ({error})";

        // Context is added as its own line only when non-empty. Null or empty leaves details as
        // the code line alone.
        if (!string.IsNullOrEmpty(context))
            details = string.Concat(details, Environment.NewLine, "Context: ", context);

        LogError("SkillCast", summary, details);
    }
}
