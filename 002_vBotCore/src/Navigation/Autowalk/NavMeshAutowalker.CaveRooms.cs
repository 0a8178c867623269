/*
 * Helpers for stepping through cave rooms. MoveTowardAsync makes up to three attempts to reach a
 * point. Each attempt waits out teleports, then either reuses a walk already headed near the
 * target or issues a new MoveTo, and waits through WaitOrLogoutAsync. EnsureRoomIndexAsync
 * refreshes the workspace and resolves the current room, falling back to the expected one. It
 * walks to the room center when the destination is unreachable but the center is not.
 * WaitConfiguredDelayAsync pauses between steps for a configured time.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using vBot.Core.Events;
using vBot.Core.Navigation;
using vBot.Core.Objects;
using vBot.NavMeshApi;
using Position = vBot.Core.Objects.Position;

namespace vBot.Core.Navigation.Autowalk
{
    public sealed partial class NavMeshAutowalker
    {
        private async Task<MoveResult> MoveTowardAsync(Position target, float arrivalTolerance, CancellationToken ct)
        {
            const int maxAttempts = 3;

            for (int i = 0; i < maxAttempts; i++)
            {
                ct.ThrowIfCancellationRequested();

                // Wait stable position before use
                if (GlobalInfo.IsTeleporting(_bot))
                {
                    // Polls every 250 ms for at most 60 seconds; after that the attempt goes on
                    // with whatever position the bot reports.
                    var stableStart = Stopwatch.GetTimestamp();
                    while (GlobalInfo.IsTeleporting(_bot)
                           && Stopwatch.GetElapsedTime(stableStart) < TimeSpan.FromSeconds(60))
                    {
                        await Task.Delay(250, ct);
                    }
                }

                // Only X and Z are compared, so a height difference does not stop arrival.
                if (Formulas.PositionsEqualXY(_bot.Movement.Source, target, arrivalTolerance))
                    return MoveResult.Succeeded;

                if (_bot.Movement.Moving && _bot.Movement.HasDestination)
                {
                    var cur = _bot.Movement.Destination;
                    // A current destination within 7 units of the target counts as the same walk,
                    // so MoveTo is not issued again.
                    if (Formulas.PositionsEqualXY(cur, target, 7))
                    {
                        DebugLog($"[{_instanceId}] Already walking to [{cur.X}, {cur.Z}] for target [{target.X}, {target.Z}]");
                        var w = await WaitOrLogoutAsync(target, 2000, ct, arrivalTolerance);
                        if (w == WaitResult.Arrived) return MoveResult.Succeeded;
                        if (w is WaitResult.ClientDisconnected or WaitResult.Shutdown) return MoveResult.Cancelled;
                        if (Formulas.PositionsEqualXY(_bot.Movement.Source, target, arrivalTolerance))
                            return MoveResult.Succeeded;
                        // Going back to the loop uses up one of the three attempts.
                        continue;
                    }
                }

                var pos = _bot.Movement.Source;
                DebugLog($"[{_instanceId}] AutowalkWithStep [{pos.X}, {pos.Z}] -> [{target.X}, {target.Z}] dist {pos.DistanceTo(target)}");

                var moveOk = _bot.MoveTo(target, false, true);
                if (!moveOk)
                {
                    // A rejected MoveTo also uses up an attempt, after a 500 ms pause.
                    await Task.Delay(500, ct);
                    continue;
                }

                var moveWait = await WaitOrLogoutAsync(target, 2000, ct, arrivalTolerance);
                if (moveWait == WaitResult.Arrived)
                    return MoveResult.Succeeded;
                if (moveWait is WaitResult.ClientDisconnected or WaitResult.Shutdown)
                    return MoveResult.Cancelled;

                // A wait that ends without Arrived may still leave the bot within tolerance, so
                // the position is checked again before the next attempt.
                if (Formulas.PositionsEqualXY(_bot.Movement.Source, target, arrivalTolerance))
                    return MoveResult.Succeeded;
            }

            return MoveResult.Failed;
        }

        private async Task<int> EnsureRoomIndexAsync(
            int expectedRoom, Position destination, CancellationToken ct)
        {
            _bot.Workspace.Update();
            DebugLog("Workspace updated, waiting for stabilization");
            // Gives the refreshed workspace a second to settle before the position is read.
            await Task.Delay(1000, ct);

            var source = _bot.Movement.Source;
            var roomIndex = FindCurrentJgB2RoomId(source);
            // A negative result means no room matched the position.
            if (roomIndex < 0)
                roomIndex = expectedRoom;

            // Conditions run in order, so the center is tried only when the destination has no
            // path, the bot is more than 40 units from the center, and the center itself has a
            // path.
            if (JgB2RoomCenters.TryGetValue(roomIndex, out var roomCenter)
                && !CalculatePath(source, destination, out _, out _)
                && !Formulas.PositionsEqualXY(source, roomCenter, 40f)
                && CalculatePath(source, roomCenter, out _, out _))
            {
                DebugLog($"Room JG_{roomIndex} has no path from [{source.ToShortString()}], moving to room center [{roomCenter.ToShortString()}]");
                await AutowalkOnceAsync(roomCenter, new AutowalkOptions { ArrivalTolerance = 40f }, ct);
                _bot.Workspace.Update();
            }

            // The index found before any walk to the center is the one returned.
            return roomIndex;
        }

        private async Task WaitConfiguredDelayAsync(CancellationToken ct)
        {
            // The floor keeps the pause at 100 ms or more; a setting of 50 yields 100, and an
            // unset key yields 500.
            var delay = Math.Max(100, GlobalConfig.Get<int>("NavMeshStepDelayMs", 500));
            DebugLog($"Waiting {delay} ms before continuing");
            await Task.Delay(delay, ct);
        }
    }
}
