using System;
using System.Threading;
using vBot.Core.Objects;

namespace vBot.Core.Components.Scripting;

/// <summary>
/// The single movement primitive behind <c>go</c> and <c>goxyz</c>: issues one walk toward a target, then holds the script until the
/// character arrives, or hands over early to the next waypoint while the current walk is still in flight.
/// </summary>
public static class ScriptWalkEngine
{
    /// <summary>
    /// This is the sleep between checks of position, cancellation and block state.
    /// </summary>
    private const int PollIntervalMs = 10;

    /// <summary>Done once within this distance of the destination.</summary>
    private const double ArrivalTolerance = 1.5;

    /// <summary>The floor of the time-based handover lead.</summary>
    private const double MinLeadDistance = 2.5;

    /// <summary>The smallest lead left after shrinking it for a sharp corner or a short segment.</summary>
    private const double MinLeadDistanceSharpTurn = 2.0;

    /// <summary>The upper clamp on the handover lead, whatever the speed.</summary>
    private const double MaxLeadDistance = 12.0;

    /// <summary>The share of the segment length the handover lead may take.</summary>
    private const double MaxLeadShareOfSegment = 0.45;

    /// <summary>
    /// This margin is added to the measured round trip before converting time into lead distance.
    /// </summary>
    private const double LeadMarginMs = 180.0;

    /// <summary>Movement below this distance counts as standing still.</summary>
    private const double StillEpsilon = 0.4;

    /// <summary>Standing still this long probes for a block or re-sends the walk.</summary>
    private const double StallProbeMs = 700.0;

    /// <summary>A movement block lasting this long gives up rather than blocking the script forever.</summary>
    private const double BlockedGiveUpMs = 12000.0;

    /// <summary>The bad states that pin a character where it stands.</summary>
    private const BadEffect ImmobilisingEffects = BadEffect.Frozen | BadEffect.Sleep | BadEffect.Bind | BadEffect.Petrify | BadEffect.Stunned;

    /// <summary>The target of the walk the last call handed over to; the next <see cref="WalkTo"/> to the same target reuses it.</summary>
    private static Position _pipelinedTarget;

    /// <summary>How close a carried target must be to the new <see cref="WalkTo"/> destination to count as the same walk.</summary>
    private const double PipelinedMatchDistance = 0.5;

    /// <summary>A carried walk is only reused while it is younger than this.</summary>
    private const double PipelinedMaxAgeMs = 5000.0;

    /// <summary>Walk speed used for timing the walk.</summary>
    public static double GetPlanningSpeed()
    {
        // Timing uses the speed the throttler has set, not a speed measured from movement.
        return ResendPacketsThrottler.MachineSetSpeed;
    }

    /// <summary>
    /// How far before the destination the next walk should go out: the distance covered in a round trip plus a margin, clamped,
    /// limited by the segment length, and shrunk on sharp corners.
    /// </summary>
    public static double GetLeadDistance(double speed, double segmentLength, double turnDegrees = -1)
    {
        // With the 150 ms fallback round trip the lead time is 330 ms. At speed 30 that gives 9.9,
        // which is within the 2.5–12 clamp. A 10-tile segment then caps it at 4.5, and a 90° turn
        // (factor 0.25) brings 1.125 back up to the 2.0 floor.
        var leadMs = LatencyProbe.GetRoundTripMs(150.0) + LeadMarginMs;
        var lead = speed * (leadMs / 1000.0);
        lead = Math.Clamp(lead, MinLeadDistance, MaxLeadDistance);
        var segmentCap = Math.Max(MinLeadDistanceSharpTurn, segmentLength * MaxLeadShareOfSegment);
        lead = Math.Min(lead, segmentCap);
        // A turn of -1 means there is no next waypoint, so the lead is not shrunk for a corner.
        if (turnDegrees >= 0)
        {
            lead = Math.Max(MinLeadDistanceSharpTurn, lead * GetTurnFactor(turnDegrees));
        }
        return lead;
    }

    /// <summary>The share of the lead kept for a turn: all of it on a near-straight leg, falling linearly on sharper corners.</summary>
    private static double GetTurnFactor(double turnDegrees)
    {
        if (turnDegrees <= 20)
            return 1.0;
        if (turnDegrees >= 55)
            return 0.25;
        // The factor falls linearly between 20° and 55° and meets both end values: 37.5° gives t =
        // 0.5 and a factor of 0.625.
        var t = (turnDegrees - 20) / 35;
        return 1.0 - t * 0.75;
    }

    /// <summary>The turn a walk makes at <paramref name="via"/>: 0 straight on, 90 at a right angle, 180 going back on itself; 0 when either leg is too short to tell.</summary>
    public static double GetTurnDegrees(Position from, Position via, Position to)
    {
        var inX = via.X - from.X; var inY = via.Y - from.Y;
        var outX = to.X - via.X; var outY = to.Y - via.Y;
        var inLen = Math.Sqrt(inX * inX + inY * inY); var outLen = Math.Sqrt(outX * outX + outY * outY);
        // Legs shorter than 0.3 give no reliable direction, and a zero-length leg would divide by
        // zero.
        if (inLen < 0.3 || outLen < 0.3)
            return 0;
        // The cosine is clamped because rounding can push it just outside [-1, 1], where Math.Acos
        // returns NaN.
        return Math.Acos(Math.Max(-1, Math.Min(1, (inX * outX + inY * outY) / (inLen * outLen)))) * 180 / Math.PI;
    }

    /// <summary>Forget any <see cref="_pipelinedTarget">carried walk</see>.</summary>
    public static void ClearPipelinedMove()
    {
        // Only the timestamp is reset. Since -double.MaxValue can never pass the age check, any
        // leftover target is ignored.
        _pipelinedAtMs = -double.MaxValue;
    }

    /// <summary>Walk to <paramref name="target"/> from the current position: issue one walk, then hold the script until the walk has arrived (or handed over to walking <paramref name="nextTarget"/>).
    /// </summary>
    public static WalkResult WalkTo(Position target, Func<bool> isCancelled, bool allowHandover = true, Position? nextTarget = null)
    {
        var result = new WalkResult { Outcome = WalkOutcome.Failed };
        var walker = Character.Player;
        if (walker == null)
        {
            result.FailureReason = "not in game";
            return result;
        }
        var position = walker.Movement.Source;
        var segmentLength = position.DistanceFrom(target);
        result.SegmentLength = segmentLength;
        result.TurnDegrees = nextTarget != null ? GetTurnDegrees(position, target, nextTarget.Value) : -1;
        result.Speed = GetPlanningSpeed();
        result.RoundTripMs = LatencyProbe.GetRoundTripMs(150.0);
        var pipelined = false;
        // A walk counts as carried only if a handover sent it within the last 5 s to a point
        // within 0.5 of this target. In that case no new walk is issued; the one already in flight
        // is awaited.
        if (_pipelinedAtMs > WatchDog.ElapsedMilliseconds - PipelinedMaxAgeMs
            && _pipelinedTarget.DistanceFrom(target) <= PipelinedMatchDistance)
        {
            pipelined = true;
        }
        ResendPacketsThrottler.ClearTickDuringTwoScriptWalk();
        // This check comes after the carried-walk test, so an already-reached target returns
        // Arrived with no request sent and WasPipelined left false.
        if (segmentLength <= ArrivalTolerance)
        {
            result.Outcome = WalkOutcome.Arrived;
            return result;
        }
        if (!pipelined)
        {
            // Only a fresh walk waits out blocks first. A carried walk is already moving.
            var blockedSince = WatchDog.ElapsedMilliseconds;
            if (!TryWaitUntilMovable(isCancelled, out var blockedReason, out var blockName))
            {
                result.FailureReason = blockedReason;
                result.BlockedMs = WatchDog.ElapsedMilliseconds - blockedSince;
                result.BlockReason = blockName;
                return result;
            }
            result.PreMoveWaitMs = WatchDog.ElapsedMilliseconds - blockedSince;
            {
                // Cancellation is checked again because the block wait may have taken up to the 12
                // s give-up time.
                if (isCancelled())
                {
                    result.Outcome = WalkOutcome.Cancelled;
                    return result;
                }
                // A refused walk is reported as Retry, not Failed, with the lock state included
                // for diagnosis.
                if (!WalkScripted.Walk(walker, target, false, false))
                {
                    result.Outcome = WalkOutcome.Retry;
                    result.FailureReason = $"the walk engine is not accepting moves (movement locked: {EffectChecker.IsMovementLocked(walker)})";
                    return result;
                }
            }
            result.RequestsSent = 1;
        }
        else
        {
            result.WasPipelined = true;
        }
        return AwaitHandover(target, allowHandover, isCancelled, nextTarget, result);
    }

    /// <summary>
    /// Waits out the walk issued by <see cref="WalkTo"/>: returns on arrival, on handover to the next target, on cancellation, on a
    /// movement block that outlasts the give-up time, or when the walk takes longer than its expected duration.
    /// </summary>
    private static WalkResult AwaitHandover(Position target, bool allowHandover, Func<bool> isCancelled, Position? nextTarget, WalkResult result)
    {
        var walker = Character.Player;
        var speed = result.Speed;
        // Without handover the lead equals the arrival tolerance. The arrival check runs first, so
        // the Handover branch can never be reached in that case.
        result.LeadUsed = allowHandover ? GetLeadDistance(speed, result.SegmentLength, result.TurnDegrees) : ArrivalTolerance;
        // The next walk goes out early only when it leads somewhere new (more than 0.5 away) and
        // is at most 20 tiles past this target.
        var armPipelined = allowHandover && nextTarget.HasValue && nextTarget.Value.DistanceFrom(target) > PipelinedMatchDistance
            && target.DistanceFrom(nextTarget.Value) <= 20.0;
        // For example, 10 tiles at speed 5 gives 2000 ms × 1.25 = 2500, plus a 150 ms round trip
        // and 500 ms, for 3150 ms. Speed is floored at 0.5 so a zero speed cannot divide by zero.
        var routineWindowMs = result.SegmentLength / Math.Max(speed, 0.5) * 1000.0 * 1.25 + result.RoundTripMs + 500.0;
        var start = WatchDog.ElapsedMilliseconds;
        var probePosition = walker.Movement.Source;
        var probeAt = start;
        // A value of 0.0 means no block is currently being timed.
        var blockedSince = 0.0;
        var minRemaining = result.SegmentLength;
        while (true)
        {
            if (isCancelled())
            {
                result.Outcome = WalkOutcome.Cancelled;
                result.ElapsedMs = WatchDog.ElapsedMilliseconds - start;
                return result;
            }
            var now = WatchDog.ElapsedMilliseconds;
            var here = walker.Movement.Source;
            var remaining = here.DistanceFrom(target);
            var probeGap = now - probeAt;
            if (probeGap > result.LongestStillMs)
            {
                result.LongestStillMs = probeGap;
            }
            if (remaining <= ArrivalTolerance)
            {
                result.Outcome = WalkOutcome.Arrived;
                result.Remaining = remaining;
                result.ElapsedMs = now - start;
                return result;
            }
            // The outcome is Handover even when no next walk was sent; PipelinedNext records
            // whether one was.
            if (remaining <= result.LeadUsed)
            {
                if (armPipelined)
                {
                    if (!isCancelled() && WalkScripted.Walk(walker, nextTarget!.Value, false, false))
                    {
                        // Recording the target and time lets the next WalkTo to this point skip
                        // sending and just await this walk.
                        _pipelinedTarget = nextTarget!.Value;
                        _pipelinedAtMs = now;
                        result.RequestsSent++;
                        result.PipelinedNext = true;
                    }
                }
                result.Outcome = WalkOutcome.Handover;
                result.Remaining = remaining;
                result.ElapsedMs = now - start;
                return result;
            }
            if (remaining < minRemaining)
            {
                minRemaining = remaining;
            }
            // Moving at least StillEpsilon restarts the stall timer and ends any block episode.
            if (here.DistanceFrom(probePosition) >= StillEpsilon)
            {
                probePosition = here;
                probeAt = now;
                blockedSince = 0.0;
            }
            else if (probeGap >= StallProbeMs)
            {
                var blockName = DescribeBlockingState();
                if (blockName != null)
                {
                    // Each block episode is logged and counted once, when it is first seen.
                    if (blockedSince == 0.0)
                    {
                        blockedSince = now;
                        result.BlockReason = blockName;
                        result.BlockedEvents++;
                        Logger.Log(LogLevel.Trace, $"walk paused: character flagged {blockName}, walking to {target} at {here}, remaining {remaining:0.#}, still for {probeGap:0} ms; {ScriptContext.Describe()}");
                    }
                    else if (now - blockedSince >= BlockedGiveUpMs)
                    {
                        result.Outcome = WalkOutcome.Failed;
                        result.FailureReason = $"movement blocked: {(now - blockedSince) / 1000.0:0.#} s while flagged {blockName}";
                        result.BlockedMs = now - blockedSince;
                        result.Remaining = remaining;
                        result.ElapsedMs = now - start;
                        return result;
                    }
                    // Moving start forward keeps blocked time out of the routine window. Resetting
                    // probeAt makes the next probe wait another full StallProbeMs.
                    result.BlockedMs += now - probeAt;
                    start = now;
                    probeAt = now;
                }
                else if (result.Resends < 2)
                {
                    // The count is raised before sending, so a refused send still uses up one of
                    // the two re-sends.
                    result.Resends++;
                    Logger.Log(LogLevel.Trace, $"walk {result.Resends} to {target} still at {here}, remaining {remaining:0.#}, after {probeGap:0} ms, moving {walker.Movement.Moving}; {ScriptContext.Describe()}");
                    if (WalkScripted.Walk(walker, target, false, false))
                    {
                        result.RequestsSent++;
                        // Only the timer is reset, not the probe position, so the character must
                        // still move StillEpsilon from where the stall began.
                        probeAt = now;
                    }
                    else
                    {
                        Thread.Sleep(PollIntervalMs);
                    }
                }
            }
            if (now - start >= routineWindowMs)
            {
                result.Outcome = WalkOutcome.Failed;
                result.FailureReason = $"still walking after {routineWindowMs:0} ms: {remaining:0.#} tiles away, closest {minRemaining:0.#} tiles, at a cruising {speed:0} cps";
                result.Remaining = remaining;
                result.ElapsedMs = now - start;
                return result;
            }
            Thread.Sleep(PollIntervalMs);
        }
    }

    /// <summary>
    /// Waits until <see cref="DescribeBlockingState"/> reports nothing standing in the way. Returns <c>false</c> with the reason when
    /// the wait is cancelled or the block outlasts <see cref="BlockedGiveUpMs"/>; <paramref name="lastBlockName"/> is the last block seen.
    /// </summary>
    private static bool TryWaitUntilMovable(Func<bool> isCancelled, out string? failureReason, out string? lastBlockName)
    {
        failureReason = null;
        lastBlockName = null;
        var started = WatchDog.ElapsedMilliseconds;
        string? waitingOn = null;
        while (true)
        {
            if (isCancelled())
            {
                failureReason = "cancelled while waiting out a movement block";
                return false;
            }
            var blockName = DescribeBlockingState();
            if (blockName == null)
            {
                var elapsed = WatchDog.ElapsedMilliseconds - started;
                if (waitingOn != null)
                {
                    Logger.Log(LogLevel.Debug, $"movement block cleared after {elapsed:0.#} ms ({waitingOn}), walking from {Character.Player.Movement.Source}");
                }
                return true;
            }
            lastBlockName = blockName;
            var waited = WatchDog.ElapsedMilliseconds - started;
            // A block is logged only when its name changes, not on every poll.
            if (!string.Equals(blockName, waitingOn, StringComparison.Ordinal))
            {
                waitingOn = blockName;
                Logger.Log(LogLevel.Debug, $"walk waiting for {blockName} to clear at {Character.Player?.Movement.Source}, {waited:0.#} ms so far");
            }
            // This wait has its own BlockedGiveUpMs budget, separate from the one in
            // AwaitHandover.
            if (waited >= BlockedGiveUpMs)
            {
                failureReason = $"movement still blocked after {waited / 1000.0:0.#} s by {blockName}";
                return false;
            }
            Thread.Sleep(PollIntervalMs);
        }
    }

    /// <summary>Why the character can't move right now: not in game, dead, sitting, locked, or flagged with an immobilising bad effect (on itself or its ridden pet); <c>null</c> when none of those stand.</summary>
    public static string? DescribeBlockingState()
    {
        var player = Character.Player;
        if (player == null)
        {
            return "not in game";
        }
        if (player.State.LifeState == LifeState.Dead)
        {
            return "character is dead";
        }
        if (player.State.MotionState == MotionState.Sit)
        {
            return "character is sitting";
        }
        if (EffectChecker.IsMovementLocked(player))
        {
            return "movement locked";
        }
        var badEffects = player.BadEffects;
        var cos = player.Cos;
        var bionic = cos == null ? null : cos.Bionic;
        if (bionic != null)
        {
            // Effects on the Bionic of Cos are merged in, so a flag on either one blocks the walk.
            badEffects |= bionic.BadEffects;
        }
        if ((badEffects & ImmobilisingEffects) != 0)
        {
            // The message names only the immobilising flags that are set.
            return $"bad effect {badEffects & ImmobilisingEffects}";
        }
        return null;
    }

    /// <summary>When the carried walk in <see cref="_pipelinedTarget"/> was issued, on <see cref="WatchDog"/>'s millisecond clock.</summary>
    private static double _pipelinedAtMs = -double.MaxValue;

    public enum WalkOutcome
    {
        Arrived = 0,
        Handover = 1,
        Retry = 2,
        Cancelled = 3,
        Failed = 4,
    }

    public struct WalkResult
    {
        public WalkOutcome Outcome;
        public string? FailureReason;
        public double SegmentLength;
        public double Remaining;
        public double LeadUsed;
        public double TurnDegrees;
        public double Speed;
        public double RoundTripMs;
        public double ElapsedMs;
        public double PreMoveWaitMs;
        public double LongestStillMs;
        public double BlockedMs;
        public string? BlockReason;
        public int BlockedEvents;
        public int RequestsSent;
        public int Resends;
        public bool WasPipelined;
        public bool PipelinedNext;
    }
}
