/*
 * Collects per-script movement statistics in static fields guarded by one lock. Begin zeroes them
 * and stamps the start time, Record adds each finished walk from ScriptWalkEngine, and Report
 * writes a multi-line summary to the log. Heartbeat runs apart from the lock and throttles a debug
 * status line by its own timestamp. Times are milliseconds from Stopwatch, so they are monotonic
 * and unaffected by wall-clock changes.
 */
using vBot.Core.Logging;
using vBot.Core.Objects;

namespace vBot.Core.Components.Scripting;

/// <summary>
/// Accumulates movement instrumentation (see <see cref="ScriptWalkEngine"/>).
/// <see cref="Record"/> just folds numbers together, and <see cref="Report"/>
/// logs the tallies.
/// </summary>
public static class ScriptWalkStats
{
    /// <summary>
    /// Guards all tallies below, so Begin, Record and Report each see and leave a consistent set;
    /// the heartbeat timestamp is not covered by it.
    /// </summary>
    private static readonly object Sync = new();

    private static string? _scriptName;
    private static double _startedAtMs;
    private static int _moveCommands;
    private static int _requestsSent;
    private static int _resends;
    private static int _handovers;
    private static int _arrivals;
    private static int _failures;
    private static int _blockedEvents;
    private static double _distance;
    private static double _walkedMs;
    private static double _theoreticalMs;
    private static double _blockedMs;
    private static double _preMoveWaitMs;
    /// <summary>
    /// _longestStillMs keeps the single largest per-walk still gap, while _sumStillMs adds every
    /// walk's gap so Report can average it.
    /// </summary>
    private static double _longestStillMs;
    private static double _sumStillMs;

    private const double HeartbeatIntervalMs = 10_000;
    /// <summary>
    /// Starts at zero and is read and written with Interlocked, not under Sync.
    /// </summary>
    private static double _lastHeartbeatMs;

    /// <summary>
    /// Resets the tallies and records which script is starting. Instrumentation
    /// only - the walker is not touched.
    /// </summary>
    public static void Begin(string scriptName)
    {
        lock (Sync)
        {
            _scriptName = scriptName;
            // Stopwatch ticks are divided by ticks per millisecond in integer arithmetic. With a
            // frequency of 10,000,000 the divisor is 10,000, so a timestamp of 123,456,789 gives
            // 12,345 ms.
            _startedAtMs = (System.Diagnostics.Stopwatch.GetTimestamp() / (System.Diagnostics.Stopwatch.Frequency / 1000));
            _moveCommands = 0;
            _requestsSent = 0;
            _resends = 0;
            _handovers = 0;
            _arrivals = 0;
            _failures = 0;
            _blockedEvents = 0;
            _distance = 0;
            _walkedMs = 0;
            _theoreticalMs = 0;
            _blockedMs = 0;
            _preMoveWaitMs = 0;
            _longestStillMs = 0;
            _sumStillMs = 0;
        }
    }

    /// <summary>Folds one finished walk into the running tallies.</summary>
    public static void Record(double distance, double walkedMs, double theoreticalMs,
        in ScriptWalkEngine.WalkResult result)
    {
        lock (Sync)
        {
            _moveCommands++;
            _requestsSent += result.RequestsSent;
            _resends += result.Resends;
            _blockedEvents += result.BlockedEvents;

            _distance += distance;
            _walkedMs += walkedMs;
            _theoreticalMs += theoreticalMs;
            _blockedMs += result.BlockedMs;
            _preMoveWaitMs += result.PreMoveWaitMs;
            _sumStillMs += result.LongestStillMs;
            if (result.LongestStillMs > _longestStillMs)
                _longestStillMs = result.LongestStillMs;

            // Other outcomes still count as a move command but add to none of these three
            // counters.
            switch (result.Outcome)
            {
                case ScriptWalkEngine.WalkOutcome.Handover: _handovers++; break;
                case ScriptWalkEngine.WalkOutcome.Arrived: _arrivals++; break;
                case ScriptWalkEngine.WalkOutcome.Failed: _failures++; break;
            }
        }
    }

    /// <summary>
    /// Logs a compact per-run summary and clears the move counter.
    /// No-op when nothing was recorded.
    /// </summary>
    public static void Report(string reason)
    {
        lock (Sync)
        {
            // A report clears only the move counter; the other tallies stay until the next Begin,
            // so a Record after a Report makes the next report include the earlier totals too.
            if (_moveCommands == 0)
                return;

            double totalMs = (System.Diagnostics.Stopwatch.GetTimestamp() / (System.Diagnostics.Stopwatch.Frequency / 1000)) - _startedAtMs;
            // Overhead is walked time beyond the ideal, floored at zero. For example, 12,000 ms
            // walked against 9,000 ms ideal gives 3.0 s, shown as 25% of walked.
            double elapsedMs = Math.Max(0, _walkedMs - _theoreticalMs);

            Log.Write(LogLevel.Info, $"[WalkStats] Script '{_scriptName ?? "Script"}' ended ({reason}):");
            Log.Write(LogLevel.Info, $"[WalkStats]   Move commands {_moveCommands}: requests {_requestsSent}, resends {_resends}");
            Log.Write(LogLevel.Info, $"[WalkStats]   Distance {_distance:F0} m | walked {_walkedMs / 1000.0:F1}s | ideal {_theoreticalMs / 1000.0:F1}s | overhead {elapsedMs / 1000.0:F1}s ({(_walkedMs > 0 ? 100 * elapsedMs / _walkedMs : 0):F0}% of walked)");
            Log.Write(LogLevel.Info, $"[WalkStats]   Handover {_handovers}, arrived {_arrivals}, failed {_failures} | blocked {_blockedEvents}x / {_blockedMs / 1000.0:F1}s | pre-move waits {_preMoveWaitMs / 1000.0:F1}s");
            Log.Write(LogLevel.Info, $"[WalkStats]   Longest STILL gap per move: avg {(_moveCommands > 0 ? _sumStillMs / _moveCommands : 0):F0} ms, max {_longestStillMs:F0} ms | session {totalMs / 1000.0:F1}s{ScriptContext.GetStatusText()}");

            _moveCommands = 0; // avoid a duplicate report on a second call
        }
    }

    /// <summary>
    /// Periodic status line, written at most once every <see cref="HeartbeatIntervalMs"/>.
    /// </summary>
    public static void Heartbeat()
    {
        double now = (System.Diagnostics.Stopwatch.GetTimestamp() / (System.Diagnostics.Stopwatch.Frequency / 1000));
        // Comparing against 0 and writing back 0 leaves the field unchanged, which makes this an
        // atomic read of the double.
        double last = Interlocked.CompareExchange(ref _lastHeartbeatMs, 0, 0);
        if (now - last < HeartbeatIntervalMs)
            return;

        Interlocked.Exchange(ref _lastHeartbeatMs, now);

        var player = Player.Instance;
        Log.Write(LogLevel.Debug, $"[WalkStats]   heartbeat: {ScriptContext.GetStatusText()} | render {SpeedSource.GetCurrent():F0}fps (nominal {LeadCalculator.Calculate(SpeedSource.GetCurrent(), ConstantCodec.GetDouble(22), ConstantCodec.GetDouble(58)):F0}) | pos {player?.Movement.Source}");
    }
}
