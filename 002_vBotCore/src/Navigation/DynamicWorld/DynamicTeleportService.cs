/*
 * Runs one teleport hop between two flight-graph teleport nodes. It looks up the NPC code names
 * for both node IDs, finds a matching spawned NPC, walks to it with the injected autowalk delegate
 * and sends the interaction. It then waits briefly for a select-result packet and polls until the
 * player's region changes. Names are matched through alias sets: candidate names and live entity
 * names are both expanded with STORE_/NPC_/GATE_ variants, and hops whose names mention a ferry or
 * ship also get a relaxed set with trailing digits removed. The outcome is a TeleportHopResult
 * whose status tells the caller whether to continue, retry later or abort. Apart from the autowalk
 * delegate, no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using vBot.Core.Components;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Navigation.DynamicWorld
{
    /// <summary>
    /// Handles teleport execution during DynamicFlightNav navigation.
    /// At a teleport node, walks to the NPC, interacts, and waits for teleport completion.
    /// </summary>
    public sealed class DynamicTeleportService
    {
        // Configuration via GlobalConfig (overridable without recompiling)
        private const string MaxAttemptsKey = "vBot.DynamicWorld.Teleport.MaxAttempts";
        /// <summary>
        /// These keys, like the attempts key above, are read on every ExecuteTeleportHopAsync call,
        /// so a changed GlobalConfig value applies to the next hop; defaults are supplied at the
        /// read site.
        /// </summary>
        private const string WalkTimeoutMsKey = "vBot.DynamicWorld.Teleport.WalkTimeoutMs";
        private const string AckTimeoutMsKey = "vBot.DynamicWorld.Teleport.AckTimeoutMs";
        private const string TeleportTimeoutMsKey = "vBot.DynamicWorld.Teleport.TeleportTimeoutMs";
        /// <summary>
        /// Used only when the hop is a scheduled transport, and only if it is larger than the
        /// regular teleport timeout.
        /// </summary>
        private const string FerryTeleportTimeoutMsKey = "vBot.DynamicWorld.Teleport.FerryTeleportTimeoutMs";

        /// <summary>
        /// Both constructors end up storing a delegate of this four-argument shape (x, z, arrival
        /// tolerance, token), so the hop logic always calls it the same way.
        /// </summary>
        private readonly Func<float, float, float, CancellationToken, Task<bool>> _autowalkFunc;
        
        /// <summary>
        /// Creates a new DynamicTeleportService.
        /// </summary>
        /// <param name="autowalkFunc">Function to autowalk to a position (x, z, token).</param>
        public DynamicTeleportService(Func<float, float, CancellationToken, Task<bool>> autowalkFunc)
        {
            // Null is rejected here rather than inside the wrapping lambda, so a missing delegate
            // fails at construction instead of on the first walk.
            if (autowalkFunc == null) throw new ArgumentNullException(nameof(autowalkFunc));
            // Wrap the 3-arg autowalk to ignore the tolerance parameter
            _autowalkFunc = (x, z, arrivalTolerance, token) => autowalkFunc(x, z, token);
        }

        /// <summary>
        /// Creates a new DynamicTeleportService with arrival tolerance support.
        /// </summary>
        /// <param name="autowalkFunc">Function to autowalk to a position with tolerance (x, z, arrivalTolerance, token).</param>
        public DynamicTeleportService(Func<float, float, float, CancellationToken, Task<bool>> autowalkFunc)
        {
            // Same null guard as the three-argument constructor; this overload stores the delegate
            // as is, so the 1.5 tolerance used for NPC walks actually reaches the walker.
            if (autowalkFunc == null) throw new ArgumentNullException(nameof(autowalkFunc));
            _autowalkFunc = autowalkFunc;
        }

        /// <summary>
        /// Executes a teleport hop from a teleport node.
        /// </summary>
        /// <param name="ownerTeleportId">The teleport node ID we're currently on.</param>
        /// <param name="targetTeleportId">The target teleport node ID to reach.</param>
        /// <returns>Result of the teleport hop.</returns>
        public async Task<TeleportHopResult> ExecuteTeleportHopAsync(uint ownerTeleportId, uint targetTeleportId, CancellationToken ct)
        {
            // The relaxed candidate set: owner and target NPC names plus prefix variants, and for
            // ferry or ship names also the digit-trimmed base name; for example a target
            // "GATE_FERRY_A2" also yields "GATE_FERRY_A" and "FERRY_A".
            var npcCandidates = BuildNpcCandidates(
                DynamicFlightTeleportInfo.NormalizeCodeName(DynamicFlightTeleportInfo.GetNpcCodeName(ownerTeleportId)),
                DynamicFlightTeleportInfo.GetNpcCodeName(targetTeleportId));
            // The strict set gets the same prefix variants but no digit trimming, so with target
            // "FERRY_A2" a live "FERRY_A3" does not match, while the relaxed set above accepts it
            // through the shared "FERRY_A".
            var strictNpcCandidates = BuildNpcCandidatesInternal(
                includeRelaxedFerryAliases: false,
                DynamicFlightTeleportInfo.NormalizeCodeName(DynamicFlightTeleportInfo.GetNpcCodeName(ownerTeleportId)),
                DynamicFlightTeleportInfo.GetNpcCodeName(targetTeleportId));
            // True when either raw name contains Ferry, FlyShip or Ship in any case; this flag
            // decides whether relaxed matching is allowed and whether the longer completion
            // timeout is used.
            var isScheduledTransportHop = IsScheduledTransportHop(
                DynamicFlightTeleportInfo.GetNpcCodeName(ownerTeleportId),
                DynamicFlightTeleportInfo.GetNpcCodeName(targetTeleportId));

            // Searches around the player with the strict names first, and tries the relaxed names
            // only for transport hops when the caller allows it, logging when that looser match is
            // used.
            bool TryFindNpc(out SpawnedBionic foundNpc, float maxDistance, bool allowRelaxedTransportMatch = true)
            {
                if (TryFindTeleportNpc(strictNpcCandidates, out foundNpc, maxDistance))
                    return true;

                if (!isScheduledTransportHop || !allowRelaxedTransportMatch)
                    return false;

                var foundRelaxed = TryFindTeleportNpc(npcCandidates, out foundNpc, maxDistance);
                if (foundRelaxed)
                    ConsoleLogger.Info($"[Teleport] Exact transport NPC not found nearby, trying alternate match.");
                return foundRelaxed;
            }

            // Same strict-then-relaxed order as TryFindNpc, but measures distance from a given
            // center instead of from the player.
            bool TryFindNpcAtPosition(Position center, float radius, out SpawnedBionic foundNpc, bool allowRelaxedTransportMatch = true)
            {
                if (TryFindTeleportNpcNearPosition(strictNpcCandidates, center, radius, out foundNpc))
                    return true;

                if (!isScheduledTransportHop || !allowRelaxedTransportMatch)
                    return false;

                var foundRelaxed = TryFindTeleportNpcNearPosition(npcCandidates, center, radius, out foundNpc);
                if (foundRelaxed)
                    ConsoleLogger.Info($"[Teleport] Exact transport NPC not found at destination, trying alternate match.");
                return foundRelaxed;
            }
            
            // 3.4028235E+38f is float.MaxValue, so this first lookup has no distance limit and
            // only needs a matching NPC to be spawned.
            if (!TryFindNpc(out var npc, 3.4028235E+38f))
            {
                return new TeleportHopResult(TeleportHopStatus.RetryLater, ownerTeleportId, 
                    null, $"Teleport node {ownerTeleportId} NPC not visible nearby");
            }

            // Timeouts are in milliseconds; with the defaults a hop can take up to about 2 × (20 s
            // walk, plus 20 s more if the walk fails and the NPC is found again, plus 2 s ack,
            // plus 12 s teleport, or 30 s for ferries).
            var maxAttempts = GlobalConfig.Get<int>(MaxAttemptsKey, 2);
            var walkTimeoutMs = GlobalConfig.Get<int>(WalkTimeoutMsKey, 20_000);
            var ackTimeoutMs = GlobalConfig.Get<int>(AckTimeoutMsKey, 2_000);
            var teleportTimeoutMs = GlobalConfig.Get<int>(TeleportTimeoutMsKey, 12_000);
            var ferryTeleportTimeoutMs = GlobalConfig.Get<int>(FerryTeleportTimeoutMsKey, 30_000);

            // Every path inside the loop either returns or continues, and on the last attempt
            // every path returns, so the Abort after the loop is reached only when maxAttempts is
            // below 1.
            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                ct.ThrowIfCancellationRequested();

                // 1. Walk to NPC
                var player = vBot.Core.Objects.Player.Instance;
                // The player is read again on each attempt because the instance may not be
                // available after a failed teleport.
                if (player?.Movement == null)
                {
                    return new TeleportHopResult(TeleportHopStatus.RetryLater, ownerTeleportId,
                        null, "Player not available");
                }

                // Use tight arrival tolerance for NPC interaction (NPCs usually need close proximity)
                var walkArrivalTolerance = 1.5f;
                // The NPC's Source.Y is passed as the z argument of the autowalk delegate, here
                // and in the retry walk below.
                ConsoleLogger.Info($"[Teleport] Walking to NPC {npc.CodeName} at ({npc.Movement.Source.X:F1}, {npc.Movement.Source.Y:F1})");
                
                // WithTimeoutAsync turns a walk that exceeds walkTimeoutMs into false instead of
                // an exception, while cancellation of ct still propagates.
                var walkOk = await WithTimeoutAsync(
                    token => _autowalkFunc(npc.Movement.Source.X, npc.Movement.Source.Y, walkArrivalTolerance, token),
                    walkTimeoutMs,
                    ct);

                // A failed walk on a non-final attempt gets one fresh search and one more walk
                // inside the same attempt; on the final attempt the hop ends with RetryLater.
                if (!walkOk)
                {
                    if (attempt < maxAttempts)
                    {
                        ConsoleLogger.Info($"[Teleport] Walk to {npc.CodeName} failed, entity may have moved. Retrying...");
                        // The fresh search is again unlimited in distance and picks the nearest
                        // match, so it can choose a different entity from the first one.
                        var retryFound = TryFindNpc(out var retryNpc, 3.4028235E+38f);
                        if (retryFound)
                        {
                            ConsoleLogger.Info($"[Teleport] Found NPC {retryNpc.CodeName} at new position ({retryNpc.Movement.Source.X:F1}, {retryNpc.Movement.Source.Y:F1})");
                            var retryWalkOk = await WithTimeoutAsync(
                                token => _autowalkFunc(retryNpc.Movement.Source.X, retryNpc.Movement.Source.Y, walkArrivalTolerance, token),
                                walkTimeoutMs,
                                ct);
                            if (!retryWalkOk)
                            {
                                ConsoleLogger.Warn($"[Teleport] Retry walk to {retryNpc.CodeName} also failed");
                                // The next attempt walks toward the previously chosen npc, because
                                // npc is replaced only after a successful retry walk.
                                continue;
                            }
                            ConsoleLogger.Info($"[Teleport] Retry walk to {retryNpc.CodeName} succeeded");
                            // From here on the interaction and any later retry use the entity that
                            // was actually reached.
                            npc = retryNpc;
                        }
                        else
                        {
                            // No matching NPC is spawned anymore, so further attempts on this hop
                            // would have nothing to walk to.
                            return new TeleportHopResult(TeleportHopStatus.RetryLater, ownerTeleportId,
                                null, $"NPC {npc.CodeName} not found after retry");
                        }
                    }
                    else
                    {
                        return new TeleportHopResult(TeleportHopStatus.RetryLater, ownerTeleportId,
                            null, $"Walk to {npc.CodeName} failed after {maxAttempts} attempts");
                    }
                }

                // Track destination region before interaction
                var startRegion = player.Movement.Source.Region.Id;
                // The start region is the only value WaitForTeleportCompletionAsync compares; the
                // start position is passed along but not read there.
                var startPosition = player.Movement.Source;

                ConsoleLogger.Info($"[Teleport] Interacting with NPC {npc.CodeName}");

                // 2. Interact and wait for ack
                ushort? ackError = null;
                byte? ackResult = null;

                // Reads the select-result reply: first byte 1 is success; any other first byte is
                // failure, with an optional ushort error code when at least 2 bytes are present;
                // an empty packet fails without setting either field.
                AwaitCallbackResult AckCallback(Packet response)
                {
                    if (response.Length < 1)
                        return AwaitCallbackResult.Fail;

                    ackResult = response.NextByte();
                    if (ackResult == 1)
                        return AwaitCallbackResult.Success;

                    if (response.Length >= 2)
                        ackError = response.NextUShort();
                    return AwaitCallbackResult.Fail;
                }

                // The callback is created before InteractAsync sends anything, and its outcome is
                // only logged; the hop continues to the completion wait whatever the ack says.
                var ackCallback = CallbackFactory.For(
                    TeleportNpc.SelectResultOpcode,
                    AckCallback);

                // Interact with the NPC: select it, then ask it for the target teleport.
                await TeleportNpc.InteractAsync(npc.UniqueId, targetTeleportId);

                // Wait for ack
                var ackWait = ackCallback.Task;
                // A missing ack within ackTimeoutMs is not treated as failure; if ct is cancelled
                // the delay task simply wins and the completion wait below throws.
                var ackResult2 = await Task.WhenAny(ackWait, Task.Delay(ackTimeoutMs, ct));

                // Only logging follows, so ackResult and ackError serve diagnostics and do not
                // change control flow.
                if (ackResult2 == ackWait)
                {
                    if (ackResult == 1)
                    {
                        ConsoleLogger.Debug($"[Teleport] NPC ack success: {npc.CodeName}");
                    }
                    else if (ackError.HasValue)
                    {
                        ConsoleLogger.Warn($"[Teleport] NPC ack error on {npc.CodeName}: code={ackError.Value}");
                    }
                    else
                    {
                        ConsoleLogger.Warn($"[Teleport] NPC ack failed on {npc.CodeName}: result={ackResult?.ToString() ?? "<null>"}");
                    }
                }

                // 3. Wait for teleport completion (region change or player ready)
                if (isScheduledTransportHop)
                {
                    // Ferry transports can sit on the map far longer than world region teleports.
                    teleportTimeoutMs = Math.Max(teleportTimeoutMs, ferryTeleportTimeoutMs);
                }

                // With a null game-ready callback, completion means a change of region id; a
                // teleport that ends in the same region therefore shows up as a timeout here.
                var teleportComplete = await WaitForTeleportCompletionAsync(startRegion, startPosition, null, teleportTimeoutMs, ct);

                // The teleport counts as done; the remaining question is which arrival NPC name to
                // hand back as DestinationNpcCodeName.
                if (teleportComplete == true)
                {
                    // Teleport succeeded - but do we have a valid NPC to walk to next?
                    // After a ferry finishes, the player may land near an NPC with a
                    // different code name than what the flight graph expected.
                    // Try to find the actual arrival NPC so the pipeline can walk to it next.
                    if (isScheduledTransportHop)
                    {
                        var player2 = vBot.Core.Objects.Player.Instance;
                        if (player2?.Movement != null)
                        {
                            var arrivalFound = false;
                            const float arrivalRadii = 25.0f;
                            // After a ferry the arrival NPC must match a strict name within 25
                            // units of the player; relaxed aliases are turned off so the
                            // departure-side alias forms are not accepted.
                            if (TryFindNpcAtPosition(player2.Movement.Source, arrivalRadii, out var arrivalNpc, allowRelaxedTransportMatch: false))
                            {
                                ConsoleLogger.Info($"[Teleport] Arrived at destination, found NPC {arrivalNpc.CodeName}");
                                arrivalFound = true;
                            }
                            else
                            {
                                // Fallback: reuse the nearby search even if the first narrower arrival scan misses.
                                if (TryFindNpc(out arrivalNpc, 3.0f, allowRelaxedTransportMatch: false))
                                {
                                    ConsoleLogger.Info($"[Teleport] Arrived at destination, nearby NPC {arrivalNpc.CodeName}");
                                    arrivalFound = true;
                                }
                            }
                            if (arrivalFound)
                            {
                                // The returned name is the live entity's code name, which can
                                // differ from the name the flight graph lists for the target node.
                                return new TeleportHopResult(TeleportHopStatus.Success, ownerTeleportId, arrivalNpc.CodeName, "Teleport succeeded");
                            }
                        }
                    }
                    else
                    {
                        // For non-transport hops the relaxed set is used within 5 units of the
                        // player; since it holds both owner and target names, any matching node
                        // NPC nearby counts as the arrival NPC.
                        var arrivalFound = TryFindTeleportNpc(npcCandidates, out var arrivalNpc, 5.0f);
                        if (arrivalFound)
                        {
                            ConsoleLogger.Info($"[Teleport] Arrived at destination, found NPC {arrivalNpc.CodeName}");
                            return new TeleportHopResult(TeleportHopStatus.Success, ownerTeleportId, arrivalNpc.CodeName, "Teleport succeeded");
                        }
                    }
                    // Success is still reported without an arrival NPC, because the region change
                    // already confirms the teleport and the caller receives a null destination
                    // name.
                    ConsoleLogger.Info($"[Teleport] Teleport completed from node {ownerTeleportId}, but no arrival NPC found nearby");
                    return new TeleportHopResult(TeleportHopStatus.Success, ownerTeleportId, null, 
                        "Teleport succeeded but no arrival NPC found");
                }

                // Teleport failed (timeout without region change or NPC presence)
                if (attempt < maxAttempts)
                {
                    // The next attempt starts again from the player lookup and walks to the same
                    // npc.
                    ConsoleLogger.Warn($"[Teleport] Teleport not completed after interaction, retrying...");
                    continue;
                }

                // The last attempt timed out; RetryLater lets the caller try this hop again later
                // instead of aborting navigation.
                return new TeleportHopResult(TeleportHopStatus.RetryLater, ownerTeleportId,
                    null, $"Teleport not completed after {maxAttempts} attempts");
            }

            // Reached only when maxAttempts is zero or negative, so no attempt ran.
            return new TeleportHopResult(TeleportHopStatus.Abort, ownerTeleportId,
                null, "Teleport hop exhausted all attempts");
        }

        /// <summary>
        /// Picks the best spawned bionic whose code name matches a candidate within maxDistance of
        /// the player; portals are ranked ahead of other bionics, then the nearest one wins.
        /// </summary>
        private static bool TryFindTeleportNpc(string[] npcCodeNames, out SpawnedBionic npc, float maxDistance = float.MaxValue)
        {
            if (npcCodeNames == null || npcCodeNames.Length == 0)
            {
                npc = null;
                return false;
            }

            // The candidate names are expanded without digit stripping, while each live name is
            // expanded with it in MatchesAnyCandidate, so only the entity side drops its transport
            // number suffix.
            var candidateSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in npcCodeNames)
            {
                foreach (var alias in ExpandCodeNameAliases(name))
                    candidateSet.Add(alias);
            }

            // Failing to read the spawn list is treated the same as finding no match.
            if (!SpawnManager.TryGetEntities<SpawnedBionic>(out var bionics))
            {
                npc = null;
                return false;
            }

            var bionicList = bionics.ToList();
            // The player position is read without a null check; callers reach this only after
            // checking that the player and its movement exist.
            var playerPos = Player.Instance.Movement.Source;
            // Example: a portal 40 units away is ranked ahead of a plain NPC 2 units away; two
            // portals are then ordered by distance.
            var candidates = bionicList
                .Where(n => n.GameObject() != null
                            && MatchesAnyCandidate(n.GameObject().CodeName, candidateSet)
                            && playerPos.DistanceTo(n.Movement.Source) <= maxDistance)
                .OrderByDescending(n => n is SpawnedPortal ? 1 : 0)
                .ThenBy(n => playerPos.DistanceTo(n.Movement.Source))
                .ToList();
            
            if (candidates.Count > 0)
            {
                npc = candidates[0];
                return true;
            }
            
            npc = null;
            return false;
        }

        /// <summary>
        /// Same matching and ranking as TryFindTeleportNpc, but distances are measured from center,
        /// so it can look for NPCs near any chosen point.
        /// </summary>
        private static bool TryFindTeleportNpcNearPosition(string[] npcCodeNames, Position center, float radius, out SpawnedBionic npc)
        {
            // npc is set first so every early return leaves the out value null.
            npc = null;

            if (npcCodeNames == null || npcCodeNames.Length == 0)
            {
                return false;
            }

            var candidateSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in npcCodeNames)
            {
                foreach (var alias in ExpandCodeNameAliases(name))
                    candidateSet.Add(alias);
            }

            if (!SpawnManager.TryGetEntities<SpawnedBionic>(out var bionics))
            {
                return false;
            }

            var candidates = bionics.ToList()
                .Where(n => n.GameObject() != null
                            && MatchesAnyCandidate(n.GameObject().CodeName, candidateSet)
                            && center.DistanceTo(n.Movement.Source) <= radius)
                .OrderByDescending(n => n is SpawnedPortal ? 1 : 0)
                .ThenBy(n => center.DistanceTo(n.Movement.Source))
                .ToList();

            if (candidates.Count == 0)
            {
                return false;
            }

            npc = candidates[0];
            return true;
        }

        /// <summary>
        /// Polls every 40 ms until the region id differs from startRegion, the optional callback
        /// completes, or timeoutMs passes; returns true for completion and false for timeout.
        /// </summary>
        private static async Task<bool> WaitForTeleportCompletionAsync(
            ushort startRegion,
            Position startPosition,
            AwaitCallback gameReadyCallback,
            int timeoutMs,
            CancellationToken ct)
        {
            var sw = Stopwatch.GetTimestamp();

            while (true)
            {
                ct.ThrowIfCancellationRequested();

                var player = Player.Instance;
                // While the player instance or its movement is missing, only the timeout check
                // runs, so loading gaps do not end the wait early.
                if (player != null && player.Movement != null)
                {
                    // Check for region change (teleport completed)
                    var currentRegion = player.Movement.Source.Region.Id;
                    if (currentRegion != startRegion)
                    {
                        return true;
                    }
                    
                    // Check for "player ready" packet (teleport completed in-place)
                    if (gameReadyCallback?.IsCompleted == true)
                    {
                        return true;
                    }
                }

                // Elapsed milliseconds from Stopwatch ticks; with the 12 000 ms default the loop
                // makes about 300 checks before giving up.
                if ((Stopwatch.GetTimestamp() - sw) * 1000.0 / Stopwatch.Frequency > timeoutMs)
                {
                    return false;
                }

                // The delay observes ct, so cancellation during the pause throws instead of
                // waiting for the next loop check.
                await Task.Delay(40, ct);
            }
        }

        /// <summary>
        /// Waits up to timeoutMs for the callback and pauses 100 ms after it completes; a timeout
        /// returns with no pause, cancellation is rethrown, and any other exception is swallowed
        /// and followed by the same 100 ms pause.
        /// </summary>
        private static async Task WaitForGameReadyAsync(int timeoutMs, CancellationToken ct, AwaitCallback callback = null)
        {
            var failed = false;

            try
            {
                var task = callback.Task;
                var completed = await Task.WhenAny(task, Task.Delay(timeoutMs, ct));
                if (completed == task)
                    await Task.Delay(100, ct);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch
            {
                failed = true;
            }

            if (failed)
                await Task.Delay(100, ct);
        }

        /// <summary>
        /// Returns true as soon as one non-blank value contains Ferry, FlyShip or Ship in any case,
        /// so a transport name on either end of the hop is enough; blank values are skipped.
        /// </summary>
        private static bool IsScheduledTransportHop(params string[] values)
        {
            foreach (var value in values)
            {
                if (string.IsNullOrWhiteSpace(value))
                    continue;

                if (!value.Contains("Ferry", StringComparison.OrdinalIgnoreCase)
                    && !value.Contains("FlyShip", StringComparison.OrdinalIgnoreCase)
                    && !value.Contains("Ship", StringComparison.OrdinalIgnoreCase))
                    continue;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs func with a token cancelled after timeoutMs or when ct is cancelled; if func throws
        /// OperationCanceledException, the outer token decides: ct cancelled rethrows, otherwise
        /// the timeout returns false.
        /// </summary>
        private static async Task<bool> WithTimeoutAsync(Func<CancellationToken, Task<bool>> func, int timeoutMs, CancellationToken ct)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            try
            {
                cts.CancelAfter(timeoutMs);
                return await func(cts.Token);
            }
            catch (OperationCanceledException)
            {
                ct.ThrowIfCancellationRequested();
                return false;
            }
        }

        /// <summary>
        /// The relaxed variant, including digit-trimmed aliases for transport names.
        /// </summary>
        private static string[] BuildNpcCandidates(params string[] rawNames)
        {
            return BuildNpcCandidatesInternal(includeRelaxedFerryAliases: true, rawNames);
        }

        /// <summary>
        /// Builds a case-insensitive set of names: each trimmed raw name, plus NPC_ for a STORE_
        /// prefix and the bare remainder for GATE_ and NPC_ prefixes; blank entries are skipped.
        /// </summary>
        private static string[] BuildNpcCandidatesInternal(bool includeRelaxedFerryAliases, params string[] rawNames)
        {
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var raw in rawNames)
            {
                var normalized = NormalizeNpcCodeName(raw);
                if (string.IsNullOrWhiteSpace(normalized))
                    continue;

                set.Add(normalized);

                if (normalized.StartsWith("STORE_", StringComparison.OrdinalIgnoreCase))
                    set.Add("NPC_" + normalized.Substring(6));
                if (normalized.StartsWith("GATE_", StringComparison.OrdinalIgnoreCase))
                    set.Add(normalized.Substring(5));
                if (normalized.StartsWith("NPC_", StringComparison.OrdinalIgnoreCase))
                    set.Add(normalized.Substring(4));

                // The rest of the loop body runs only for relaxed sets whose name contains FERRY,
                // FLYSHIP or SHIP in any case.
                if (!includeRelaxedFerryAliases
                    || (!normalized.Contains("FERRY", StringComparison.OrdinalIgnoreCase)
                        && !normalized.Contains("FLYSHIP", StringComparison.OrdinalIgnoreCase)
                        && !normalized.Contains("SHIP", StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                // Example: "GATE_FERRY_A2" becomes "GATE_FERRY_A", which is added along with
                // "FERRY_A"; a name made only of digits trims to empty and is skipped.
                var trimmed = TrimTrailingDigits(normalized);
                if (string.IsNullOrWhiteSpace(trimmed))
                {
                    continue;
                }

                // The trimmed name is already present when the name had no trailing digits, and
                // then its GATE_ variant was added above as well.
                if (set.Contains(trimmed))
                    continue;

                set.Add(trimmed);
                if (trimmed.StartsWith("GATE_", StringComparison.OrdinalIgnoreCase))
                    set.Add(trimmed.Substring(5));
            }

            // Prefix stripping can produce an empty string, for example "NPC_" gives "", so blanks
            // are filtered out of the result.
            return set.Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();
        }

        /// <summary>
        /// Expands the live name with transport digit stripping and tests each alias against the
        /// candidate set; a blank name or an empty set never matches.
        /// </summary>
        private static bool MatchesAnyCandidate(string actualCodeName, HashSet<string> candidateSet)
        {
            if (string.IsNullOrWhiteSpace(actualCodeName) || candidateSet.Count == 0)
                return false;

            foreach (var alias in ExpandCodeNameAliases(actualCodeName, true))
            {
                if (candidateSet.Contains(alias))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Lazily yields the trimmed name and its prefix variants; the same string can appear more
        /// than once, which callers absorb through set operations.
        /// </summary>
        private static IEnumerable<string> ExpandCodeNameAliases(string rawCodeName, bool stripTransportDigits = false)
        {
            var normalized = NormalizeNpcCodeName(rawCodeName);
            if (string.IsNullOrWhiteSpace(normalized))
                yield break;

            yield return normalized;

            if (normalized.StartsWith("STORE_", StringComparison.OrdinalIgnoreCase))
                yield return "NPC_" + normalized.Substring(6);

            if (normalized.StartsWith("NPC_", StringComparison.OrdinalIgnoreCase))
                yield return normalized.Substring(4);

            if (normalized.StartsWith("GATE_", StringComparison.OrdinalIgnoreCase))
                yield return normalized.Substring(5);

            // Transport code names may carry numeric suffixes; optionally add the base name as an alias.
            if (stripTransportDigits &&
                (normalized.Contains("FERRY", StringComparison.OrdinalIgnoreCase)
                    || normalized.Contains("FLYSHIP", StringComparison.OrdinalIgnoreCase)
                    || normalized.Contains("SHIP", StringComparison.OrdinalIgnoreCase)))
            {
                // Example: "FERRY_A12" yields the extra alias "FERRY_A"; when nothing is trimmed,
                // no duplicate of the name itself is yielded.
                var baseName = TrimTrailingDigits(normalized);
                if (!string.IsNullOrWhiteSpace(baseName)
                    && !string.Equals(baseName, normalized, StringComparison.OrdinalIgnoreCase))
                {
                    yield return baseName;
                }
            }
        }

        /// <summary>
        /// Finds the bionic nearest to buildingPos within radius whatever its name, skipping blank
        /// names, names on the blocklist and STORE_ names; portals are again ranked first.
        /// </summary>
        private static bool TryFindNearestNpcAtPosition(Position buildingPos, float radius, out SpawnedBionic npc)
        {
            npc = null;

            if (!SpawnManager.TryGetEntities<SpawnedBionic>(out var bionics))
            {
                return false;
            }

            var bionicList = bionics.ToList();
            var playerPos = Player.Instance.Movement;

            // Find NPCs near the building position (search within radius)
            // This will find NPCs that are ON the building, not just near the player
            var candidates = bionicList
                .Where(n => n.GameObject() != null
                            && !string.IsNullOrEmpty(n.GameObject().CodeName)
                            && !IsDisallowedFallbackTeleportCodeName(n.GameObject().CodeName)
                            && !NormalizeNpcCodeName(n.GameObject().CodeName).StartsWith("STORE_", StringComparison.OrdinalIgnoreCase)
                            && buildingPos.DistanceTo(n.Movement.Source) <= radius)
                .OrderByDescending(n => n is SpawnedPortal ? 1 : 0)
                .ThenBy(n => buildingPos.DistanceTo(n.Movement.Source))
                .ToList();

            if (candidates.Count > 0)
            {
                npc = candidates[0];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the other checks in this class, these comparisons are ordinal and case-sensitive,
        /// so the exact letter case of each fragment matters; blank names are always disallowed.
        /// </summary>
        private static bool IsDisallowedFallbackTeleportCodeName(string codeName)
        {
            if (string.IsNullOrWhiteSpace(codeName))
                return true;

            var normalized = NormalizeNpcCodeName(codeName);
            return normalized.Contains("BlackMarket", StringComparison.Ordinal)
                || normalized.Contains("NPC_Market", StringComparison.Ordinal)
                || normalized.Contains("Pure_Dealer", StringComparison.Ordinal)
                || normalized.Contains("Trader_B", StringComparison.Ordinal)
                || normalized.Contains("Trader_C", StringComparison.Ordinal)
                || normalized.Contains("Silken_Trader", StringComparison.Ordinal)
                || normalized.Contains("bomember_d", StringComparison.Ordinal)
                || normalized.Contains("BOSign", StringComparison.Ordinal)
                || normalized.StartsWith("BO_Portal", StringComparison.Ordinal)
                || normalized.Contains("Teleport_Box", StringComparison.Ordinal)
                || normalized.Contains("Trigger", StringComparison.Ordinal)
                || normalized.Contains("Sacrificial_Pet", StringComparison.Ordinal);
        }

        /// <summary>
        /// Trims whitespace; blank input and a bare "GATE_" both become empty, which every caller
        /// treats as no name.
        /// </summary>
        private static string NormalizeNpcCodeName(string npcRef)
        {
            if (string.IsNullOrWhiteSpace(npcRef))
                return string.Empty;

            string normalized = npcRef.Trim();

            if (string.Equals(normalized, "GATE_", StringComparison.OrdinalIgnoreCase))
                return string.Empty;

            return normalized;
        }

        /// <summary>
        /// Removes the run of trailing digits: "FERRY_A12" becomes "FERRY_A", "123" becomes an
        /// empty string, and null or empty input is returned unchanged.
        /// </summary>
        private static string TrimTrailingDigits(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            int end = value.Length - 1;
            while (end >= 0 && char.IsDigit(value[end]))
                end--;

            if (end != value.Length - 1)
                return value.Substring(0, end + 1);

            return value;
        }
    }

    /// <summary>
    /// Result of a teleport hop attempt.
    /// </summary>
    public sealed class TeleportHopResult
    {
        /// <summary>
        /// Status of the teleport hop.
        /// </summary>
        public TeleportHopStatus Status { get; }

        /// <summary>
        /// The teleport node ID this hop started from.
        /// </summary>
        public uint OwnerTeleportId { get; }

        /// <summary>
        /// The destination NPC code name after teleport (if successful).
        /// </summary>
        public string DestinationNpcCodeName { get; }

        /// <summary>
        /// Human-readable reason for the status.
        /// </summary>
        public string Reason { get; }

        /// <summary>
        /// Creates a new TeleportHopResult.
        /// </summary>
        public TeleportHopResult(TeleportHopStatus status, uint ownerTeleportId, string destinationNpcCodeName, string reason)
        {
            // Stores the values without checking them; DestinationNpcCodeName is null for failures
            // and for successes where no arrival NPC was found.
            Status = status;
            OwnerTeleportId = ownerTeleportId;
            DestinationNpcCodeName = destinationNpcCodeName;
            Reason = reason;
        }
    }

    /// <summary>
    /// Status of a teleport hop.
    /// </summary>
    public enum TeleportHopStatus
    {
        /// <summary>Teleport succeeded.</summary>
        Success,
        /// <summary>Temporary failure, may retry.</summary>
        RetryLater,
        /// <summary>Permanently failed, abort navigation.</summary>
        Abort
    }
}
