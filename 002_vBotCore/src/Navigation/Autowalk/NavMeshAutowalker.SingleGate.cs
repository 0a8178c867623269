/*
 * Walks the player onto a gate tile and, once the player's region id changes, walks on to the
 * final destination. The first pass uses the nav-mesh walker in nav-mesh regions and the polling
 * walker elsewhere, both with a 1-unit tolerance. If the region is unchanged, the method re-issues
 * a move toward the gate and polls for up to three seconds. It fails if the player is more than 10
 * units away or the timer runs out.
 */
using vBot.Core.Components;
using vBot.Core.Objects;

namespace vBot.Core.Navigation.Autowalk;

public sealed partial class NavMeshAutowalker
{
    /// <summary>
    /// Walks the player to a single gate tile. When the walk carries the player
    /// into another region, the walk continues toward the final destination.
    /// </summary>
    public async Task<AutowalkResult> RunToSingleGateAsync(
        Position gatePosition,
        CancellationToken ct,
        Position finalDestination,
        AutowalkOptions? options = null,
        ushort expectedRegion = 0)
    {
        // Bounds only the re-engage loop below; the first-pass walkers run under their own limits.
        const int reengageTimeoutMs = 3000;

        var result2 = new AutowalkResult();
        NavigationState.MarkActive();
        ushort currentRegion = GameData.GetClientState().Movement.Source.Region.Id;

        // The walker is chosen from the region the player starts in, so a gate that leads out of a
        // nav-mesh region still uses the nav-mesh path for this pass.
        var region = new Region(currentRegion);
        bool firstPassSucceeded;
        if (region.IsNavMeshRegion)
        {
            AutowalkResult gateResult = await WalkToSingleGateAsync(
                gatePosition, new AutowalkOptions { DestinationTolerance = 1f }, ct);
            firstPassSucceeded = gateResult.IsSuccess;
            if (!firstPassSucceeded)
                Diag.Debug("[GateWalk] Gate walk returned: " + gateResult.FailureReason);
        }
        else
        {
            AutowalkResult gateResult = await WalkWithPollAsync(
                gatePosition, new AutowalkOptions { DestinationTolerance = 1f }, ct);
            firstPassSucceeded = gateResult.IsSuccess;
            if (!firstPassSucceeded)
                Diag.Debug("[GateWalk] Poll walk returned: " + gateResult.FailureReason);
        }

        ushort newRegion = GameData.GetClientState().Movement.Source.Region.Id;
        // Any region change ends the gate walk here, whatever expectedRegion is; only the polling
        // loop applies that filter.
        if (newRegion != currentRegion)
        {
            Diag.Debug($"[GateWalk] Region shift during gate walk {currentRegion} → {newRegion}");
            // Region data is refreshed before walking on, so the walk to finalDestination plans
            // against the new region.
            await GameData.EnsureFreshCurrentRegionAsync(ct);
            return await WalkWithPollAsync(finalDestination, options, ct);
        }

        // A first pass that succeeded without a region change also falls through to the re-engage
        // loop.
        if (!firstPassSucceeded)
        {
            double distToGate = GameData.GetClientState().Movement.Source.DistanceTo(gatePosition);
            // A stall within 10 units is treated as close enough to retry; beyond that the method
            // gives up.
            if (distToGate > 10.0)
            {
                result2.FailureReason = $"gate walk stalled {distToGate:F1} from the gate tile";
                Diag.Debug(result2.FailureReason);
                return result2;
            }
            Diag.Debug($"[GateWalk] First pass stalled {distToGate:F1} from the gate tile; re-engaging walk.");
        }

        Diag.Debug("[GateWalk] Re-engaging movement toward the gate tile.");
        GameData.GetClientState().MoveTo(gatePosition, true, false);
        // Converts the timestamp to milliseconds; with a frequency of 10,000,000 ticks per second
        // the divisor is 10,000.
        long startTick = (System.Diagnostics.Stopwatch.GetTimestamp() / (System.Diagnostics.Stopwatch.Frequency / 1000));
        while ((System.Diagnostics.Stopwatch.GetTimestamp() / (System.Diagnostics.Stopwatch.Frequency / 1000)) - startTick < reengageTimeoutMs)
        {
            ct.ThrowIfCancellationRequested();
            await Task.Delay(50, ct);

            newRegion = GameData.GetClientState().Movement.Source.Region.Id;
            // With expectedRegion 0 any new region counts; otherwise only that region ends the
            // loop.
            if (newRegion != currentRegion &&
                (expectedRegion == 0 || newRegion == expectedRegion))
            {
                Diag.Debug($"[GateWalk] Early break in this settle window: region shift {currentRegion} → {newRegion}");
                await GameData.EnsureFreshCurrentRegionAsync(ct);
                return await WalkWithPollAsync(finalDestination, options, ct);
            }

            // The move is re-issued only once the player has stopped, so a walk that is still
            // running is not restarted every 50 ms.
            if (!GameData.GetClientState().Movement.Moving)
                GameData.GetClientState().MoveTo(gatePosition, true, false);
        }

        // On timeout the reason records the player's position for diagnosis.
        result2.FailureReason = $"gate tile not reached within {reengageTimeoutMs}ms; player at {GameData.GetClientState().Movement.Source}";
        Diag.Debug(result2.FailureReason);
        return result2;
    }
}
