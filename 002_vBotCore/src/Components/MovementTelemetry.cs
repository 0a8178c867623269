using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using vBot.Core.Components;
using vBot.Core.Managers;
using vBot.Core.Objects;
using vBot.Core.Objects.Cos;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Components
{
    /// <summary>
    /// Measures the movement loop off the live connection.
    ///
    /// Three things are measured here:
    ///   1. The request->echo round trip (the real server RTT).
    ///   2. The true movement speed, derived from consecutive echo positions.
    ///   3. Client stalls: an echo arriving later than the distance covered
    ///      since the previous echo explains at the simulated speed.
    /// </summary>
    public static class MovementTelemetry
    {
        private const double RoundTripAlpha = 0.25;
        private const double SpeedAlpha = 0.20;
        private const double MinRoundTripMs = 3.0;       // filter bad timestamps
        private const double MaxRoundTripMs = 3000.0;    // a request-echo gap never exceeds ~3 s
        private const double MinPlausibleSpeed = 0.5;   // tiles/second
        private const double MaxPlausibleSpeed = 80.0;
        private const double MinSpeedSampleDistance = 3.0;   // short echoes are too noisy
        private const double MaxSpeedSampleDeviation = 4.0;  // off-segment echoes are deceleration

        private static readonly object Sync = new object();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>
        /// An entry stays here until its echo arrives or Reset clears it.
        /// </summary>
        private static readonly Dictionary<uint, double> PendingRequests = new Dictionary<uint, double>();
        private static readonly Dictionary<uint, EchoSample> LastEcho = new Dictionary<uint, EchoSample>();

        private static double _roundTripMs = 0.0;
        private static double _lastRoundTripMs = 0.0;
        private static int _roundTripSamples = 0;
        private static double _measuredSpeed = 0.0;
        private static double _lastSpeedSample = 0.0;
        private static int _speedSamples = 0;
        private static double _pendingStallNotice = 0.0;
        private static double _stallTotalMs = 0.0;
        private static double _stallWorstMs = 0.0;
        private static double _lastStallMs = 0.0;
        private static int _stallEvents = 0;

        public static double RoundTripMs { get { lock (Sync) return _roundTripMs; } }
        public static double LastRoundTripMs { get { lock (Sync) return _lastRoundTripMs; } }
        public static int RoundTripSamples { get { lock (Sync) return _roundTripSamples; } }

        public static double MeasuredSpeed { get { lock (Sync) return _measuredSpeed; } }
        public static double LastSpeedSample { get { lock (Sync) return _lastSpeedSample; } }
        public static int SpeedSamples { get { lock (Sync) return _speedSamples; } }

        /// <summary>
        /// Stopwatch time is monotonic and counts from class initialisation, so it is unaffected by
        /// wall-clock changes.
        /// </summary>
        public static double NowMs => Clock.Elapsed.TotalMilliseconds;

        /// <summary>Called when a MsgMoveDir/MsgMoveDirRequest leaves the client.</summary>
        public static void OnMoveRequestSent(uint uniqueId)
        {
            if (uniqueId == 0) return;
            lock (Sync)
            {
                // Sending the same id again before its echo overwrites the send time, so the round
                // trip is measured from the latest send.
                PendingRequests[uniqueId] = Clock.Elapsed.TotalMilliseconds;
            }
        }

        /// <summary>
        /// Called when a MsgMoveEcho arrives. <paramref name="source"/> is the
        /// authoritative position the client was at when it issued that request;
        /// <paramref name="destination"/> is the movement target shipped with it.
        /// </summary>
        public static void OnMoveEchoReceived(uint uniqueId, bool hasSource, Position source, bool hasDestination, Position destination)
        {
            if (uniqueId == 0) return;

            double nowMs;
            lock (Sync)
            {
                nowMs = Clock.Elapsed.TotalMilliseconds;

                if (PendingRequests.TryGetValue(uniqueId, out var sentMs))
                {
                    // The request is removed whether or not its round trip is accepted, so a
                    // repeated echo of the same id yields no second round-trip sample.
                    PendingRequests.Remove(uniqueId);
                    var rtt = nowMs - sentMs;
                    if (rtt >= MinRoundTripMs && rtt <= MaxRoundTripMs)
                    {
                        _lastRoundTripMs = rtt;
                        _roundTripSamples++;
                        // The first sample seeds the average outright. After that each sample
                        // moves it a quarter of the way, so a smoothed 100 ms and a sample of 140
                        // ms give 110 ms.
                        _roundTripMs = _roundTripSamples == 1
                            ? rtt
                            : _roundTripMs + RoundTripAlpha * (rtt - _roundTripMs);
                    }
                }

                // Without a source, LastEcho is not updated, so the next echo with a source pairs
                // with an older one.
                if (!hasSource) return;

                var stallMs = TrySampleClientStall(uniqueId, source, nowMs);
                TrySampleSpeed(uniqueId, source, nowMs);

                LastEcho[uniqueId] = new EchoSample
                {
                    Source = source,
                    Destination = destination,
                    HasDestination = hasDestination,
                    AtMs = nowMs,
                };
                // The notice is only stored here, so classification and logging run after the lock
                // is released; a zero excess leaves any earlier notice in place.
                if (stallMs > 0.0)
                    _pendingStallNotice = stallMs;
            }

            // A pending stall is dropped unless stall reporting is switched on.
            var stallNoticeMs = _pendingStallNotice;
            if (stallNoticeMs > 0 && !Settings.Bot.StallDetectionReport)
            {
                _pendingStallNotice = 0.0;
                return;
            }

            if (stallNoticeMs > 0)
            {
                _pendingStallNotice = 0.0;

                var cause = ClassifyStallCause();
                // Only stalls of 40 ms or more are published; shorter ones above the 12 ms floor
                // still reach both logs below.
                if (stallNoticeMs >= 40.0)
                {
                    var log = new DefaultInterpolatedStringHandler(31, 4);
                    log.AppendLiteral("Stall ");
                    log.AppendFormatted(stallNoticeMs, "F0");
                    log.AppendLiteral(" ms | ");
                    log.AppendFormatted(cause);
                    log.AppendLiteral(" | idle=");
                    log.AppendFormatted((Managers.FPSManager.Elapsed) / 1000.0, "F0");
                    log.AppendLiteral("s (states=");
                    log.AppendFormatted(ClientStateManager.PredictionCount);
                    log.AppendLiteral(")");
                    var message = log.ToStringAndClear();
                    // A failure to publish is swallowed so the two log writes below still happen.
                    try
                    {
                        Log.Warn(message);
                    }
                    catch
                    {
                    }
                }

                var entry = new DefaultInterpolatedStringHandler(50, 5);
                entry.AppendLiteral("[Movement] stall ");
                entry.AppendFormatted(stallNoticeMs, "F0");
                entry.AppendLiteral(" ms | ");
                entry.AppendFormatted(cause);
                entry.AppendLiteral(" | from=");
                entry.AppendFormatted(source);
                entry.AppendLiteral(" | idle=");
                entry.AppendFormatted((Managers.FPSManager.Elapsed) / 1000.0, "F0");
                entry.AppendLiteral("s (states=");
                entry.AppendFormatted(ClientStateManager.PredictionCount);
                entry.AppendLiteral(")");
                Logger.Log(LogCategory.Component, entry.ToStringAndClear());

                var range = new DefaultInterpolatedStringHandler(54, 7);
                range.AppendLiteral("[Movement] burst=");
                range.AppendFormatted(stallNoticeMs, "F0");
                range.AppendLiteral("ms ");
                range.AppendFormatted(cause);
                range.AppendLiteral(" from=");
                range.AppendFormatted(source);
                range.AppendLiteral(" idle=");
                // This line logs idle time in milliseconds, while the lines above log it in
                // seconds.
                range.AppendFormatted(Managers.FPSManager.Elapsed, "F0");
                range.AppendLiteral("ms states=");
                range.AppendFormatted(ClientStateManager.PredictionCount);
                range.AppendLiteral(" |");
                range.AppendLiteral(" rtt=");
                range.AppendFormatted(_roundTripMs, "F0");
                range.AppendLiteral("ms/");
                range.AppendFormatted(_lastRoundTripMs, "F0");
                range.AppendLiteral("ms");
                FatalLogger.Write(LogLevel.Trace, range.ToStringAndClear());
            }
        }

        /// <summary>
        /// Classifies a stall from the state the client was in around it. A dead
        /// local player wins, then the dominant cause reported by the client state,
        /// then a round-trip spike; anything else is reported as unknown.
        /// </summary>
        private static string ClassifyStallCause()
        {
            // Order sets priority: death first, then the client state's dominant cause, then a
            // round-trip spike.
            var dead = WorldState.GetLocalPlayer();
            if (dead != null && dead.State.LifeState == LifeState.Dead)
                return "death/respawn";

            var cause = ClientStateManager.DominantJumpCause();
            if (cause != null)
                return cause;

            // Require both a proportional jump over the smoothed round trip and a
            // meaningful absolute margin.
            double rttBefore, lastRttSample;
            // The caller is outside the lock here, so both values are read under one lock to keep
            // them consistent with each other.
            lock (Sync) { rttBefore = _roundTripMs; lastRttSample = _lastRoundTripMs; }
            // With a smoothed 40 ms and a last 110 ms, both tests pass (110 > 100 and 70 > 25).
            // With a smoothed 8 ms and a last 30 ms, the 22 ms margin fails the absolute test.
            if (lastRttSample > rttBefore * 2.5 && lastRttSample - rttBefore > 25.0)
            {
                var log = new DefaultInterpolatedStringHandler(14, 2);
                log.AppendLiteral("RTT spike ");
                log.AppendFormatted(lastRttSample, "F0");
                log.AppendLiteral("->");
                log.AppendFormatted(rttBefore, "F0");
                log.AppendLiteral("ms");
                return log.ToStringAndClear();
            }

            return "unknown context";
        }

        /// <summary>
        /// Measures a client stall as the time between two echoes of the same
        /// request id minus the time the covered distance takes at the simulated
        /// speed. Returns the excess, or zero when nothing was measured.
        /// </summary>
        private static double TrySampleClientStall(uint uniqueId, Position source, double nowMs)
        {
            // Excesses under 12 ms are treated as timing noise and neither counted nor reported.
            const double stallFloorMs = 12.0;

            if (!Globals.IsConnected || Settings.Bot.StallDetectionDisabled)
                return 0.0;

            if (!LastEcho.TryGetValue(uniqueId, out var prev) || !prev.HasDestination)
                return 0.0;

            var gap = nowMs - prev.AtMs;
            // Gaps under 8 ms or over 2500 ms are not judged at all.
            if (gap < 8.0 || gap > 2500.0)
                return 0.0;

            var speed = GetSimSpeed();
            if (speed < MinPlausibleSpeed) return 0.0;

            var dist = prev.Source.DistanceTo(source);
            // This is the time the covered distance takes at the simulated speed. For example, 5
            // tiles at 10 t/s is 500 ms, so a 560 ms gap leaves a 60 ms excess.
            var honestMs = dist / speed * 1000.0;
            var excess = gap - honestMs;

            if (excess < stallFloorMs)
                return 0.0;

            _stallEvents += 1;
            _stallTotalMs += excess;
            if (excess > _stallWorstMs)
                _stallWorstMs = excess;
            _lastStallMs = excess;

            return excess;
        }

        /// <summary>
        /// Simulated speed in tiles per second, taken from the ridden pet when it
        /// has a speed and from the player otherwise.
        /// </summary>
        public static double GetSimSpeed()
        {
            var player = WorldState.GetLocalPlayer();
            if (player == null) return MinPlausibleSpeed;

            var cos = player.Cos;
            var bionic = cos?.Bionic;
            // A ridden pet's speed is used only when it is positive; otherwise the player's raw
            // speed applies.
            double sim = bionic != null && bionic.RawSpeed > 0f
                ? bionic.RawSpeed
                : (double)player.RawSpeed;

            // For example, a raw speed of 32 gives 13.5 tiles/second.
            var speed = sim * 0.421875;

            // The floor keeps the result at 0.5 or above, so callers that divide by it never
            // divide by zero.
            return speed >= MinPlausibleSpeed ? speed : MinPlausibleSpeed;
        }

        public static double ClientStallTotalMs { get { lock (Sync) return _stallTotalMs; } }
        public static double ClientStallWorstMs { get { lock (Sync) return _stallWorstMs; } }
        public static int ClientStallEvents { get { lock (Sync) return _stallEvents; } }

        /// <summary>
        /// The speed to use for the prediction frame's leading edge. Prefers the
        /// value measured from real echoes; falls back to the model speed until
        /// measurement is trustworthy.
        /// </summary>
        public static double GetGroundSpeed(double modelSpeed)
        {
            double measured;
            int samples;
            lock (Sync) { measured = _measuredSpeed; samples = _speedSamples; }

            // Six accepted samples are required before the measured speed replaces the model
            // speed.
            if (samples >= 6 && measured >= MinPlausibleSpeed)
                return measured;

            return modelSpeed >= MinPlausibleSpeed ? modelSpeed : MinPlausibleSpeed;
        }

        /// <summary>
        /// The round-trip to use for the dead-reckoning cap. Conservative (higher
        /// of the two estimates, the last one capped) so latency is never
        /// under-counted; falls back to a generous default until measurements exist.
        /// </summary>
        public static double GetRoundTripMs(double fallbackMs = 250.0)
        {
            lock (Sync)
            {
                // Until a round trip is accepted, the fallback (250 ms by default) is returned.
                if (_roundTripSamples < 1 || _roundTripMs < MinRoundTripMs)
                    return fallbackMs;
                // The higher estimate wins: a smoothed 80 ms with a last 120 ms gives 120, and a
                // smoothed 80 ms with a last 60 ms gives 80.
                return Math.Max(_roundTripMs, Math.Min(_lastRoundTripMs, MaxRoundTripMs));
            }
        }

        public static void Reset()
        {
            lock (Sync)
            {
                PendingRequests.Clear();
                LastEcho.Clear();
                _roundTripMs = 0.0;
                _lastRoundTripMs = 0.0;
                _roundTripSamples = 0;
                _measuredSpeed = 0.0;
                _lastSpeedSample = 0.0;
                _speedSamples = 0;
                _stallTotalMs = 0.0;
                _stallWorstMs = 0.0;
                _lastStallMs = 0.0;
                _stallEvents = 0;
            }
        }

        /// <summary>
        /// Forgets remembered echo positions only. Speed and round-trip samples
        /// are kept.
        /// </summary>
        public static void ResetPositionHistory()
        {
            lock (Sync)
            {
                // After this, the next echo for each id produces no stall or speed sample, because
                // there is no previous echo to pair with.
                LastEcho.Clear();
            }
        }

        public static string Describe()
        {
            lock (Sync)
            {
                var sb = new DefaultInterpolatedStringHandler(134, 9);
                sb.AppendLiteral("rtt ");
                sb.AppendFormatted(_roundTripMs, "F0");
                sb.AppendLiteral("ms (last ");
                sb.AppendFormatted(_lastRoundTripMs, "F0");
                sb.AppendLiteral(" over ");
                sb.AppendFormatted(_roundTripSamples);
                sb.AppendLiteral(" samples)");
                sb.AppendLiteral(" | speed ");
                sb.AppendFormatted(_measuredSpeed, "F2");
                sb.AppendLiteral(" t/s (last ");
                sb.AppendFormatted(_lastSpeedSample, "F2");
                sb.AppendLiteral(" over ");
                sb.AppendFormatted(_speedSamples);
                sb.AppendLiteral(" samples)");
                sb.AppendLiteral(" | stall total ");
                sb.AppendFormatted(_stallTotalMs, "F0");
                sb.AppendLiteral("ms (worst ");
                sb.AppendFormatted(_stallWorstMs, "F0");
                sb.AppendLiteral("ms) over ");
                sb.AppendFormatted(_stallEvents);
                sb.AppendLiteral(" events, latest ");
                sb.AppendFormatted(_lastStallMs, "F0");
                sb.AppendLiteral("ms");
                return sb.ToStringAndClear();
            }
        }

        /// <summary>
        /// Smooth per-second speed from position deltas between echoes. A pair
        /// counts only for the same UniqueId, a previous echo with a destination,
        /// a gap within range, enough distance, a source that lies near the segment
        /// between the previous source and destination (rejects deceleration near
        /// a waypoint) and a plausible resulting speed.
        /// </summary>
        private static void TrySampleSpeed(uint uniqueId, Position source, double nowMs)
        {
            if (!LastEcho.TryGetValue(uniqueId, out var prev) || !prev.HasDestination) return;

            var gap = nowMs - prev.AtMs;
            // Speed needs at least a 100 ms gap, which is stricter than the 8 ms gap the stall
            // check accepts.
            if (gap < 100.0 || gap > 2500.0) return;

            var dist = prev.Source.DistanceTo(source);
            if (dist < MinSpeedSampleDistance) return;

            // An echo more than 4 tiles off the previous segment is not used as a speed sample.
            if (DistanceToSegment(source, prev.Source, prev.Destination) > MaxSpeedSampleDeviation)
                return;

            // For example, 6 tiles in 400 ms is 15 t/s; values outside 0.5 to 80 are dropped.
            var speed = dist / (gap / 1000.0);
            if (speed < MinPlausibleSpeed || speed > MaxPlausibleSpeed) return;

            _lastSpeedSample = speed;
            _speedSamples++;
            // The average is seeded the same way with alpha 0.2: a smoothed 10 t/s and a sample of
            // 15 t/s give 11 t/s.
            _measuredSpeed = _speedSamples == 1
                ? speed
                : _measuredSpeed + SpeedAlpha * (speed - _measuredSpeed);
        }

        private static double DistanceToSegment(Position point, Position a, Position b)
        {
            var ax = (double)a.XTile; var ay = (double)a.YTile;
            var dx = b.XTile - ax;
            var dy = b.YTile - ay;
            var lenSq = dx * dx + dy * dy;

            // A segment of near-zero length has no direction, so the distance to its start point
            // is used.
            if (lenSq <= 0.0001f)
                return point.DistanceTo(a);

            // This is the projection of the point onto the line, as a fraction of the segment from
            // a to b.
            var tIndex = ((point.XTile - ax) * dx + (point.YTile - ay) * dy) / lenSq;
            // Clamping makes points beyond either end measure to the nearest endpoint rather than
            // to the infinite line.
            tIndex = Math.Clamp(tIndex, 0.0, 1.0);

            var cx = ax + tIndex * dx;
            var cy = ay + tIndex * dy;

            return Math.Sqrt((point.XTile - cx) * (point.XTile - cx) + (point.YTile - cy) * (point.YTile - cy));
        }

        /// <summary>
        /// This holds the last echo per id: its source, optional destination and arrival time on
        /// the stopwatch clock.
        /// </summary>
        private readonly struct EchoSample
        {
            public Position Source { get; init; }
            public Position Destination { get; init; }
            public bool HasDestination { get; init; }
            public double AtMs { get; init; }
        }
    }
}
