/*
 * Records spawn-packet parsing problems in a daily log file and shows a single UI warning the
 * first time something goes wrong. A group parse is wrapped by BeginGroup and EndGroup, with
 * LogUnknownObject and LogGroupEntityFailure reporting problems from inside it, while
 * LogSingleFailure handles lone spawns. Each entry point returns at once when Enabled is false,
 * takes the shared lock, builds one line with player context and packet position, and appends it
 * through WriteLocked, sometimes followed by a size-capped hex dump. Static counters cap hex
 * dumps, unknown-ID lines and healthy summaries for the life of the process, and every exception
 * is swallowed so that packet handling carries on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using vBot.Core.Environments;
using vBot.Core.Extensions;
using vBot.Core.Logging;
using vBot.Core.Network;
using vBot.Core.Objects;

namespace vBot.Core.Dump
{
    public static class SpawnParseDiagnostics
    {
        /// <summary>
        /// Volume caps for the whole process lifetime, since no counter is ever reset: 8 hex dumps,
        /// 200 unknown-ID lines and 20 healthy summaries, with unhealthy summaries uncapped. A dump
        /// shows at most 16384 bytes, and a log file larger than 10 MiB is renamed before the next
        /// append.
        /// </summary>
        private const int MaxHexDumpsPerSession = 8;
        private const int MaxUnknownIdLinesPerSession = 200;
        private const int MaxHealthyGroupSummariesPerSession = 20;
        private const int MaxHexDumpBytes = 16 * 1024;
        private const long MaxLogFileBytes = 10L * 1024 * 1024;

        /// <summary>
        /// Guards all mutable static state below; every entry point takes it before touching
        /// counters or writing.
        /// </summary>
        private static readonly object _sync = new object();
        /// <summary>
        /// Holds every ID that already produced a WARN line, so each unknown ID is written once per
        /// run even if it shows up in many packets.
        /// </summary>
        private static readonly HashSet<uint> _loggedUnknownIds = new HashSet<uint>();

        private static string _logDirectory;
        /// <summary>
        /// Null until Enabled is first read, then holds that value for the rest of the run.
        /// </summary>
        private static bool? _enabled;
        private static bool _sessionHeaderWritten;
        /// <summary>
        /// Pending is raised by any problem report, and Shown makes sure the UI warning appears at
        /// most once per run.
        /// </summary>
        private static bool _uiNoticePending;
        private static bool _uiNoticeShown;
        private static int _hexDumpsWritten;
        private static int _unknownIdLinesWritten;
        private static int _healthySummariesWritten;
        /// <summary>
        /// Identity of the last dumped packet, so several failures on one packet give a single hex
        /// dump.
        /// </summary>
        private static object _lastDumpedPacket;
        /// <summary>
        /// Packet of the group that is open; unknown IDs seen on this same packet are counted for
        /// the EndGroup summary.
        /// </summary>
        private static object _currentGroupPacket;
        private static int _currentGroupUnknownCount;

        public static bool Enabled
        {
            get
            {
                var value = _enabled ?? EnvironmentReader.IsSpawnParseDiagnosticsEnabled();
                _enabled = value;
                return value;
            }
        }

        /// <summary>
        /// Writes the session header at once, so the log shows diagnostics were on even when
        /// nothing fails; later calls do nothing.
        /// </summary>
        public static void StartSession()
        {
            if (!Enabled) return;

            lock (_sync)
            {
                WriteHeaderLocked();
            }
        }

        /// <summary>
        /// Calling this again with another packet replaces the open group without writing a summary
        /// for the earlier one.
        /// </summary>
        internal static void BeginGroup(Packet packet)
        {
            if (!Enabled) return;

            lock (_sync)
            {
                _currentGroupPacket = packet;
                _currentGroupUnknownCount = 0;
            }
        }

        internal static void LogUnknownObject(Packet packet, uint refObjId, bool isGroup)
        {
            if (!Enabled) return;

            try
            {
                lock (_sync)
                {
                    // Counted before the cap and duplicate checks, so the summary includes IDs
                    // that produce no WARN line; the same ID seen twice in a group counts 2 but is
                    // written once.
                    if (ReferenceEquals(packet, _currentGroupPacket))
                        _currentGroupUnknownCount++;

                    // After 200 distinct IDs, further ones are dropped silently but are still
                    // counted for the group.
                    if (_unknownIdLinesWritten >= MaxUnknownIdLinesPerSession)
                        return;
                    if (!_loggedUnknownIds.Add(refObjId))
                        return;

                    _unknownIdLinesWritten++;

                    var builder = new StringBuilder();
                    builder.Append("WARN unknown spawn ID ").Append(refObjId);
                    builder.Append(" (0x").Append(refObjId.ToString("X")).Append(")");
                    builder.Append(" rx=").Append(SafeContext());
                    builder.Append(" group=").Append(isGroup);
                    builder.Append(" bytesConsumedSinceGroupStart=").Append(SafeConsumed(packet));
                    builder.Append(" remainingInPacket=").Append(SafeRemaining(packet));

                    WriteLocked(builder.ToString() + (isGroup ? " (group record)" : string.Empty));

                    // Only non-group records get a hex dump here; a group with unknown IDs gets
                    // none from EndGroup either.
                    if (!isGroup)
                        TryDumpPacketLocked(packet, "unknown-id packet dump");

                    // Only flags the warning; the finally block shows it after the lock has been
                    // released.
                    _uiNoticePending = true;
                }
            }
            catch
            {
                // Diagnostics must never disconnect the client.
            }
            finally
            {
                // Also runs after the early returns above, but shows the warning only if some call
                // left the pending flag set.
                FlushUiNotice();
            }
        }

        internal static void LogGroupEntityFailure(
            Packet packet,
            int index,
            int amount,
            byte groupType,
            int entityStartOffset,
            Exception ex)
        {
            if (!Enabled) return;

            try
            {
                lock (_sync)
                {
                    var builder = new StringBuilder();
                    builder.Append("EXCEPTION ").Append(ex.GetType().Name);
                    builder.Append(": ").Append(ex.Message);
                    builder.Append(" rx=").Append(SafeContext());
                    // index is zero-based and is logged one-based; with index 2 and amount 5 this
                    // writes recordIndex=3 and skippedRecords=4-5.
                    builder.Append(" recordIndex=").Append(index + 1);
                    builder.Append(" recordTotal=").Append(amount);
                    builder.Append(" groupType=0x").Append(groupType.ToString("X2"));
                    builder.Append(" entityStartOffset=").Append(entityStartOffset);
                    builder.Append(" bytesConsumedSinceGroupStart=").Append(SafeConsumed(packet));
                    builder.Append(" remainingInPacket=").Append(SafeRemaining(packet));
                    builder.Append(" skippedRecords=").Append(index + 2).Append("-").Append(amount);

                    WriteLocked(builder.ToString());
                    TryDumpPacketLocked(packet, "spawn family failure dump");

                    _uiNoticePending = true;
                }
            }
            catch
            {
                // Diagnostics must never disconnect the client.
            }
            finally
            {
                FlushUiNotice();
            }
        }

        internal static void EndGroup(
            Packet packet,
            int amount,
            byte groupType,
            int parsedWithoutException,
            int failedIndex,
            int despawnMisses)
        {
            if (!Enabled) return;

            try
            {
                lock (_sync)
                {
                    // The unknown count is used only when BeginGroup opened this same packet;
                    // otherwise it is taken as 0.
                    var unknownCount = ReferenceEquals(packet, _currentGroupPacket)
                        ? _currentGroupUnknownCount
                        : 0;

                    // The group is closed whether or not a summary line is written below.
                    _currentGroupPacket = null;
                    _currentGroupUnknownCount = 0;

                    // Is -1 when Remaining throws, which does not count as leftover bytes.
                    var remainingInPacket = SafeRemainingValue(packet);
                    // Leftover bytes after all records mean the parser read less than the packet
                    // holds, so that alone marks the group unhealthy.
                    var unhealthy = failedIndex >= 0 ||
                        unknownCount > 0 ||
                        remainingInPacket > 0 ||
                        despawnMisses > 0;

                    // Healthy summaries stop after 20, while unhealthy ones are always written.
                    if (!unhealthy && _healthySummariesWritten >= MaxHealthyGroupSummariesPerSession)
                        return;

                    if (!unhealthy)
                        _healthySummariesWritten++;

                    var builder = new StringBuilder();
                    builder.Append("SUMMARY group");
                    builder.Append(" rx=").Append(SafeContext());
                    builder.Append(" totalRecords=").Append(amount);
                    builder.Append(" groupType=0x").Append(groupType.ToString("X2"));
                    builder.Append(" parsedWithoutException=").Append(parsedWithoutException);
                    builder.Append(" failedIndex=").Append(failedIndex < 0 ? "(none)" : (failedIndex + 1).ToString());
                    builder.Append(" unknownIdsInGroup=").Append(unknownCount);
                    builder.Append(" lengthInPreamble=").Append(SafeLength(packet));
                    builder.Append(" remainingInPacket=").Append(remainingInPacket);
                    builder.Append(" despawnMisses=").Append(despawnMisses);
                    builder.Append(" parallel=false");

                    WriteLocked(builder.ToString() + (unhealthy ? " status=unhealthy" : " status=healthy"));

                    // Dumps only when leftover bytes are the sole sign of trouble; a failed record
                    // was already dumped by LogGroupEntityFailure, and _lastDumpedPacket stops a
                    // second dump of that packet.
                    if (unhealthy &&
                        remainingInPacket > 0 &&
                        failedIndex < 0 &&
                        unknownCount == 0)
                    {
                        TryDumpPacketLocked(packet, "byte-drift packet dump");
                    }

                    // Healthy groups never raise the UI warning.
                    if (unhealthy)
                        _uiNoticePending = true;
                }
            }
            catch
            {
                // Diagnostics must never disconnect the client.
            }
            finally
            {
                FlushUiNotice();
            }
        }

        /// <summary>
        /// Unlike unknown IDs, single failures have no line cap; only the hex dump is limited by
        /// the last-packet and count checks.
        /// </summary>
        internal static void LogSingleFailure(Packet packet, Exception ex)
        {
            if (!Enabled) return;

            try
            {
                lock (_sync)
                {
                    var builder = new StringBuilder();
                    builder.Append("SINGLE FAILURE ").Append(ex.GetType().Name);
                    builder.Append(": ").Append(ex.Message);
                    builder.Append(" rx=").Append(SafeContext());
                    // Offset is read null-safely here, while the Safe helpers catch the exception
                    // a null packet throws.
                    builder.Append(" packetOffset=").Append(packet?.Offset.ToString() ?? "(unknown)");
                    builder.Append(" bytesConsumedSincePacketOpen=").Append(SafeConsumed(packet));
                    builder.Append(" remainingInPacket=").Append(SafeRemaining(packet));

                    WriteLocked(builder.ToString());
                    TryDumpPacketLocked(packet, "single-spawn failure dump");

                    _uiNoticePending = true;
                }
            }
            catch
            {
                // Diagnostics must never disconnect the client.
            }
            finally
            {
                FlushUiNotice();
            }
        }

        /// <summary>
        /// The flag is set before writing because WriteLocked calls back into this method; setting
        /// it later would recurse without end.
        /// </summary>
        private static void WriteHeaderLocked()
        {
            if (_sessionHeaderWritten)
                return;

            _sessionHeaderWritten = true;
            WriteLocked("SESSION START vBot spawn parse diagnostics enabled via vBot.json SpawnParseDiagnostics=true");
        }

        private static void WriteLocked(string message)
        {
            try
            {
                // Makes sure the header comes before the first line even if StartSession was never
                // called.
                WriteHeaderLocked();

                var directory = GetLogDirectory();
                // With no writable directory the line is dropped, and the next write tries the
                // candidates again.
                if (directory == null)
                    return;

                // The file is named by the local date, so writes after midnight start a new file.
                var filePath = Path.Combine(directory, "spawn-parse-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                // Rotation is checked before the append, so a file can pass 10 MiB by at most one
                // line.
                RotateIfNeeded(filePath);

                var line = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + message + Environment.NewLine;
                File.AppendAllText(filePath, line, Encoding.UTF8);
            }
            catch
            {
                // Diagnostics must never disconnect the client.
            }
        }

        private static void TryDumpPacketLocked(Packet packet, string label)
        {
            try
            {
                // A second failure on a packet already dumped writes no dump.
                if (ReferenceEquals(packet, _lastDumpedPacket))
                    return;

                if (_hexDumpsWritten >= MaxHexDumpsPerSession)
                    return;

                // A null or empty buffer writes no dump and uses none of the eight allowed.
                var data = packet?.GetDataToProcess();
                if (data == null || data.Length <= 0)
                    return;

                // Recorded before writing, so a write that fails still uses up one dump.
                _lastDumpedPacket = packet;
                _hexDumpsWritten++;

                // A 20000-byte buffer shows its first 16384 bytes as 32768 hex characters, with
                // the suffix "(truncated from 20000B)".
                var length = Math.Min(data.Length, MaxHexDumpBytes);
                var suffix = length < data.Length
                    ? " (truncated from " + data.Length + "B)"
                    : string.Empty;

                var builder = new StringBuilder();
                builder.Append("HEXDUMP ").Append(label);
                builder.Append(" returnedByGetDataToProcess=").Append(length).Append(suffix);
                builder.Append(Environment.NewLine);
                // Convert.ToHexString writes uppercase pairs with no separators, all on one line
                // after the header line.
                builder.Append(Convert.ToHexString(data, 0, length));

                WriteLocked(builder.ToString());
            }
            catch
            {
                // Diagnostics must never disconnect the client.
            }
        }

        private static void FlushUiNotice()
        {
            // The decision is made under the lock, but the warning is raised outside it, so the UI
            // call never runs while _sync is held.
            bool shouldShow;
            lock (_sync)
            {
                shouldShow = _uiNoticePending && !_uiNoticeShown;
                if (shouldShow)
                {
                    _uiNoticeShown = true;
                    _uiNoticePending = false;
                }
            }

            if (!shouldShow)
                return;

            try
            {
                var builder = new StringBuilder();
                // The name uses the date at display time, which can differ from the file written
                // if the day changed in between.
                builder.Append("Spawn parsing diagnostics generated a log file: spawn-parse-");
                builder.Append(DateTime.Now.ToString("yyyy-MM-dd"));
                builder.Append(".log");

                ClientView.TriggerWarning(builder.ToString());
            }
            catch
            {
                // Diagnostics must never disconnect the client.
            }
        }

        /// <summary>
        /// Gives map and rounded X/Z position when the self player exists, a fallback naming only
        /// the client type when it is null, and a fixed text if anything throws.
        /// </summary>
        private static string SafeContext()
        {
            try
            {
                var player = Session.GetSelfPlayer();
                if (player != null)
                {
                    var position = player.GetSpawnWorldPosition();
                    var builder = new StringBuilder();
                    builder.Append("map=").Append(position.Region.Id);
                    builder.Append(" pos=(").Append(position.X.ToString("0"));
                    builder.Append(",").Append(position.Z.ToString("0"));
                    builder.Append(") client=").Append(Session.GetGameClientType());
                    return builder.ToString();
                }

                return "selfPlayer=unavailable client=" + Session.GetGameClientType();
            }
            catch
            {
                return "(context unavailable)";
            }
        }

        /// <summary>
        /// Bytes read so far is Length minus Remaining; a null packet or a throwing property gives
        /// "(unavailable)".
        /// </summary>
        private static string SafeConsumed(Packet packet)
        {
            try
            {
                var consumed = packet.Length - packet.Remaining;
                return consumed.ToString();
            }
            catch
            {
                return "(unavailable)";
            }
        }

        private static string SafeRemaining(Packet packet)
        {
            var remaining = SafeRemainingValue(packet);
            return remaining < 0 ? "(unavailable)" : remaining.ToString();
        }

        /// <summary>
        /// -1 stands for unknown, which callers print as "(unavailable)" and do not treat as
        /// leftover bytes.
        /// </summary>
        private static int SafeRemainingValue(Packet packet)
        {
            try
            {
                return packet.Remaining;
            }
            catch
            {
                return -1;
            }
        }

        private static string SafeLength(Packet packet)
        {
            try
            {
                return packet.Length.ToString();
            }
            catch
            {
                return "(unavailable)";
            }
        }

        /// <summary>
        /// The first candidate whose "diagnostics" subfolder can be created is cached for the run;
        /// blank paths and case-insensitive duplicates are skipped, in the order local app data,
        /// base directory, process directory.
        /// </summary>
        private static string GetLogDirectory()
        {
            if (_logDirectory != null)
                return _logDirectory;

            var candidates = new []
            {
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                AppContext.BaseDirectory,
                Path.GetDirectoryName(Environment.ProcessPath) ?? string.Empty
            };

            foreach (var candidate in candidates.Where(d => !string.IsNullOrWhiteSpace(d)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    var directory = Path.Combine(candidate, "diagnostics");
                    Directory.CreateDirectory(directory);
                    _logDirectory = directory;
                    return directory;
                }
                catch
                {
                    // Try the next writable location.
                }
            }

            return null;
        }

        /// <summary>
        /// A full file is renamed to the same name plus "-HHmmss"; if that name already exists,
        /// File.Move throws, the error is swallowed, and the append goes to the existing file.
        /// </summary>
        private static void RotateIfNeeded(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                    return;

                var info = new FileInfo(filePath);
                if (info.Length <= MaxLogFileBytes)
                    return;

                var directory = info.DirectoryName ?? string.Empty;
                var extension = Path.GetExtension(filePath);
                var name = Path.GetFileNameWithoutExtension(filePath);
                var rotated = name + "-" + DateTime.Now.ToString("HHmmss") + extension;
                File.Move(filePath, Path.Combine(directory, rotated));
            }
            catch
            {
                // Never fail packet handling because diagnostics cannot rotate.
            }
        }
    }
}
