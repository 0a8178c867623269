/*
 * Picks up ground items for the player character. StartCharPickup saves the search area and filter
 * mode, then queues one action packet for the nearest matching item. TickCharPickup, called from
 * the main tick loop, moves the session between Picking, Settling and Idle until nothing is left
 * or the session times out. A pickup counts as done once the item vanishes from the spawn list,
 * and a timed-out item gets a short per-item cooldown. The file also checks items against the
 * configured categories and the code-name filter list, loads and saves that list under
 * _filterLock, and picks up quest items on its own path.
 */
using System;
using System.Collections.Concurrent;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Internal;
using vBot.Core.Objects.Spawn;
using vBot.Core.ProxifiedObjects;
using InventoryItemCollection = vBot.Core.Objects.CharacterInventory;

namespace vBot.Core.Components;

using System.Collections.Generic;
using System.Linq;
using Objects.Cos;
using Security;

public partial class PickupManager
{
    /// <summary>
    /// Maps item UniqueId to the tick until which FindNextPickupItem skips it after a failed
    /// pickup; guarded by _failedPlayerPickupLock, and expired entries are removed lazily when
    /// read.
    /// </summary>
    private static readonly Dictionary<uint, long> _failedPlayerPickupUntil = [];
    private static readonly object _failedPlayerPickupLock = new();
    /// <summary>
    /// Guards PickupFilter; readers copy it to an array under this lock and evaluate the copy
    /// outside it.
    /// </summary>
    private static readonly object _filterLock = new();

    /// <summary>
    /// Idle means no session; Picking means a packet was queued for _currentPickupTarget and the
    /// tick loop waits for the item to vanish or time out; Settling means no target was found and
    /// the area is rescanned for a few ticks before exiting.
    /// </summary>
    private enum CharPickupState { Idle, Picking, Settling }
    private static CharPickupState _charPickupState = CharPickupState.Idle;
    private static SpawnedItem? _currentPickupTarget;
    private static Network.AwaitCallback? _pickupCallback;
    private static long _pickupSentTick;
    /// <summary>
    /// Per-item deadline in milliseconds, computed from the distance to the item in
    /// BeginPickingItem.
    /// </summary>
    private static int _pickupTimeoutMs;
    /// <summary>
    /// Written by the packet response callback and read by TickPicking to choose the cooldown
    /// length; volatile so the tick loop sees the callback's write.
    /// </summary>
    private static volatile bool _pickupReceivedBegin;

    /// <summary>
    /// Search area and filter mode saved at session start so every later rescan in TickSettling and
    /// AdvanceToNextItem uses the same values; StartCharPickup may widen the two flags before the
    /// first search.
    /// </summary>
    private static Position _pickupCenterPosition;
    private static int _pickupRadius;
    private static bool _pickupFilterCharOnly;
    private static bool _pickupAllFiltered;

    /// <summary>
    /// UniqueIds picked successfully in this session, excluded from FindNextPickupItem until
    /// ExitPickupMode clears the set.
    /// </summary>
    private static readonly HashSet<uint> _smSkipItems = [];
    /// <summary>
    /// Empty Settling ticks left before exit: 2 at session start, 8 when nothing was picked yet but
    /// matching items are still visible.
    /// </summary>
    private static int _settleTicksRemaining;
    private static bool _smPickedAny;
    /// <summary>
    /// Session start; both TickPicking and TickSettling end the session once the elapsed time
    /// exceeds LootingTimeoutMs, however many items remain.
    /// </summary>
    private static long _pickupSessionStartTick64;
    /// <summary>
    /// Set by RunQuestItems for the length of its loop so RunningPlayerPickup reports true while
    /// quest items are picked.
    /// </summary>
    private static bool _questPickupActive;

    private const int PetPickupCommandSpacingMs = 150;
    private const int PetPickupCommandWindowMs = 3000;
    /// <summary>
    /// Maps item UniqueId to the tick at which a pet pickup command for it expires; read by
    /// IsPetPickupCommanded, pruned by PruneExpiredPetPickupCommands and cleared by Stop.
    /// </summary>
    private static readonly Dictionary<uint, long> _petPickupCommandedUntil = [];
    private static long _nextPetPickupCommandTick;
    private static long _lastDiagnosticTick;
    /// <summary>
    /// True while the char state machine is not Idle or quest pickup runs; the private setter only
    /// changes the quest flag, so setting it false does not end a running char session.
    /// </summary>
    public static bool RunningPlayerPickup
    {
        get => _charPickupState != CharPickupState.Idle || _questPickupActive;
        private set => _questPickupActive = value;
    }
    public static bool RunningAbilityPetPickup { get; private set; }
    /// <summary>
    /// Each entry is an item code name plus a PickOnlyChar flag; mutate only under _filterLock.
    /// </summary>
    public static List<(string CodeName, bool PickOnlyChar)> PickupFilter { get; } = [];

    /// <summary>
    /// Returns true while the item's failure deadline lies in the future; once the deadline passes,
    /// the entry is removed and false is returned. Example: marked at tick 10000 with 3000 ms, it
    /// cools down until tick 13000.
    /// </summary>
    private static bool IsPlayerPickupCoolingDown(uint uniqueId)
    {
        lock (_failedPlayerPickupLock)
        {
            if (!_failedPlayerPickupUntil.TryGetValue(uniqueId, out var cooldownUntil))
            {
                return false;
            }

            if (TimeHelper.Ticks >= cooldownUntil)
            {
                _failedPlayerPickupUntil.Remove(uniqueId);
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Overwrites any earlier deadline, so a new 250 ms cooldown replaces a 3000 ms one still
    /// running.
    /// </summary>
    private static void MarkPlayerPickupFailed(uint uniqueId, int cooldownMs = 3_000)
    {
        lock (_failedPlayerPickupLock)
        {
            _failedPlayerPickupUntil[uniqueId] = TimeHelper.Ticks + cooldownMs;
        }
    }

    private static void ClearPlayerPickupFailure(uint uniqueId)
    {
        lock (_failedPlayerPickupLock)
        {
            _failedPlayerPickupUntil.Remove(uniqueId);
        }
    }

    #region Config Properties
    /// <summary>
    /// Each property reads PlayerConfig on every access, so config changes apply to the next filter
    /// check.
    /// </summary>
    public static bool PickupGold => PlayerConfig.Get<bool>("PPickup.Gold");
    public static bool PickupRareItems => PlayerConfig.Get<bool>("PPickup.Rare");
    public static bool PickupBlueItems => PlayerConfig.Get<bool>("PPickup.Blue");
    public static bool PickupQuestItems => PlayerConfig.Get<bool>("PPickup.QuestItems");
    public static bool PickupAnyEquips => PlayerConfig.Get<bool>("PPickup.Equips");
    public static bool PickupEverything => PlayerConfig.Get<bool>("PPickup.All");
    public static bool UseAbilityPet => PlayerConfig.Get<bool>("Pickup.Pet");
    public static bool JustPickMyItems => PlayerConfig.Get<bool>("PPickup.JustPickMyItems");

    #endregion Config Properties

    /// <summary>
    /// playerPosition is not used; petFallback is always true here, which makes the search accept
    /// any filter-list entry.
    /// </summary>
    public static void RunPlayer(Position playerPosition, Position centerPosition, int radius) => StartCharPickup(centerPosition, radius, petFallback: true);

    /// <summary>
    /// Begins asynchronous char pickup for filtered items.
    /// Packet exchange happens in TickCharPickup on the main tick loop.
    /// Returns true while pickup is in progress; false when done or not applicable.
    /// </summary>
    public static bool StartCharPickup(Position centerPosition, int radius, bool petFallback = false)
    {
        if (_charPickupState != CharPickupState.Idle)
            return true;

        // usePet is false only when pet pickup is enabled, a slot-4 ability exists, its inventory
        // is not null and that inventory has no items; any other case makes it true.
        var usePet = !UseAbilityPet
            || Game.Player.Abilities.GetActiveAbility(ActiveSlot.Slot4) is null
            || Game.Player.Abilities.GetActiveAbility(ActiveSlot.Slot4)?.GetInventory() is null
            || Game.Player.Abilities.GetActiveAbility(ActiveSlot.Slot4)!.GetInventory()!.Any() == true;

        // Traced: petFallback true gives charFilter false and petFilter true, so any filter entry
        // matches; petFallback false with usePet true gives both false, so only PickOnlyChar
        // entries match; petFallback false with usePet false gives both true, so only PickOnlyChar
        // entries match and gold is excluded.
        var stricFilter = !usePet;
        var charFilter = !petFallback && (!usePet || petFallback);
        var petFilter = petFallback || (!usePet);

        // Search done only to log the first candidate; it runs before the session state is reset,
        // and the real search repeats below.
        if (FindNextPickupItem(centerPosition, radius, charFilter, petFilter) is { } diagTarget)
        {
            var pdist = VhMath.Distance2D(Game.Movement.Position, diagTarget.Movement.Source);
            Log.Debug($"[Pickup:Diag:Char] pick_target={diagTarget.RefObjItem?.CodeName ?? "?"}"
                + $" UniqueId={diagTarget.UniqueId} dist={pdist:F1}"
                + $" usePet={usePet} petFallback={petFallback}");
        }

        _pickupCenterPosition = centerPosition;
        _pickupRadius = radius;
        _pickupFilterCharOnly = charFilter;
        _pickupAllFiltered = petFilter;
        _smPickedAny = false;
        _smSkipItems.Clear();
        // Reset for each new session so values left by the last one do not carry over.
        _settleTicksRemaining = 2;
        _pickupSessionStartTick64 = TimeHelper.Ticks;

        // Find first target
        var target = FindNextPickupItem(centerPosition, radius, _pickupFilterCharOnly, _pickupAllFiltered);
        if (target is null)
        {
            // _pickupFilterCharOnly is passed both as the apply flag and as the required flag, the
            // same way FindNextPickupItem calls Condition.
            LogGroundItemDiagnostics("pickup-check:char-none", centerPosition, radius, _pickupFilterCharOnly, _pickupFilterCharOnly, _pickupAllFiltered);
            // When usePet is false and the strict search found nothing, widen to any filter entry
            // if such an item is visible. The retry can still find nothing if every such item is
            // cooling down.
            if (stricFilter && HasVisiblePickupItem(centerPosition, radius, filterCharOnly: false, pickAllFiltered: true))
            {
                _pickupFilterCharOnly = false;
                _pickupAllFiltered = true;
                target = FindNextPickupItem(centerPosition, radius, _pickupFilterCharOnly, _pickupAllFiltered);
            }
        }
        if (target is null)
        {
            // State stays Idle; false tells the caller there is nothing to pick.
            return false;
        }

        BeginPickingItem(target);
        return true;
    }

    /// <summary>
    /// Called from the main tick loop. Drives the asynchronous pickup state machine.
    /// </summary>
    public static void TickCharPickup()
    {
        // Idle needs no work; a session only starts through StartCharPickup.
        switch (_charPickupState)
        {
            case CharPickupState.Picking:
                TickPicking();
                break;
            case CharPickupState.Settling:
                TickSettling();
                break;
        }
    }

    private static void TickPicking()
    {
        // Checked first so a session that keeps finding new items still ends.
        if (TimeHelper.Ticks - _pickupSessionStartTick64 > bBot.Constants.Pickup.LootingTimeoutMs)
        {
            ExitPickupMode();
            return;
        }
        // Success is detected only by the target disappearing from SpawnManager, not by the packet
        // response.
        if (_currentPickupTarget is not null && !SpawnManager.TryGetEntity<SpawnedItem>(_currentPickupTarget.UniqueId, out _))
        {
            OnPickupSuccess();
            return;
        }
        // On timeout the cooldown is 250 ms if the server answered Begin and 3000 ms if it did
        // not; OnPickupFailed then chooses the next state.
        if (_currentPickupTarget is not null && TimeHelper.Ticks - _pickupSentTick > _pickupTimeoutMs)
        {
            Log.Debug($"[Pickup:Char] TIMEOUT item={_currentPickupTarget.RefObjItem?.CodeName ?? "?"}"
                + $" UniqueId={_currentPickupTarget.UniqueId}"
                + $" response={_pickupReceivedBegin}");
            OnPickupFailed(_pickupReceivedBegin ? 250 : 3_000);
        }
    }

    private static void TickSettling()
    {
        if (TimeHelper.Ticks - _pickupSessionStartTick64 > bBot.Constants.Pickup.LootingTimeoutMs)
        {
            ExitPickupMode();
            return;
        }
        // A match found here returns to Picking without using up a settle tick. The counter is not
        // reset, so a later Settling phase continues from the value left here.
        var next = FindNextPickupItem(_pickupCenterPosition, _pickupRadius, _pickupFilterCharOnly, _pickupAllFiltered);
        if (next is not null)
        {
            BeginPickingItem(next);
            return;
        }
        // With the default of 2, the first empty tick leaves 1 and the second reaches 0 and exits.
        _settleTicksRemaining--;
        if (_settleTicksRemaining <= 0)
        {
            ExitPickupMode();
        }
    }

    private static void OnPickupSuccess()
    {
        _smPickedAny = true;
        if (_currentPickupTarget is not null)
        {
            Log.Debug($"[Pickup:Char] SUCCESS item={_currentPickupTarget.RefObjItem?.CodeName ?? "?"} UniqueId={_currentPickupTarget.UniqueId}");
            // Added to the skip set so the item is not targeted again in this session.
            _smSkipItems.Add(_currentPickupTarget.UniqueId);
            ClearPlayerPickupFailure(_currentPickupTarget.UniqueId);
        }
        AdvanceToNextItem();
    }

    private static void OnPickupFailed(int cooldownMs)
    {
        if (_currentPickupTarget is not null)
        {
            Log.Debug($"[Pickup:Char] FAILED item={_currentPickupTarget.RefObjItem?.CodeName ?? "?"} UniqueId={_currentPickupTarget.UniqueId} cooldown={cooldownMs}ms");
            MarkPlayerPickupFailed(_currentPickupTarget.UniqueId, cooldownMs);
        }
        AdvanceToNextItem();
    }

    /// <summary>
    /// Order: pick the next match; else settle briefly if something was picked; else settle longer
    /// if matching items are visible but excluded; else exit.
    /// </summary>
    private static void AdvanceToNextItem()
    {
        var next = FindNextPickupItem(_pickupCenterPosition, _pickupRadius, _pickupFilterCharOnly, _pickupAllFiltered);
        if (next is not null)
        {
            BeginPickingItem(next);
            return;
        }
        if (_smPickedAny)
        {
            _charPickupState = CharPickupState.Settling;
            return;
        }
        // HasVisiblePickupItem ignores cooldowns and the skip set, and the skip set is empty in
        // this branch because nothing was picked, so true means matching items exist but are
        // cooling down. Eight ticks give a 250 ms cooldown time to expire.
        if (HasVisiblePickupItem(_pickupCenterPosition, _pickupRadius, _pickupFilterCharOnly, _pickupAllFiltered))
        {
            _settleTicksRemaining = 8;
            _charPickupState = CharPickupState.Settling;
            return;
        }
        ExitPickupMode();
    }

    /// <summary>
    /// The state is set to Picking before the packet is queued, so the response callback never sees
    /// Idle for this item.
    /// </summary>
    private static void BeginPickingItem(SpawnedItem item)
    {
        _currentPickupTarget = item;
        _pickupReceivedBegin = false;
        _charPickupState = CharPickupState.Picking;
        // Packet layout: command type byte, action Get, target mode, then the item's UniqueId.
        var mPickup = new Packet(PacketHeader.Begin_Action);
        mPickup.Write((byte)ActionCommandType.Command);
        mPickup.Write(ActionType.Get);
        mPickup.Write(ActionTarget.Target);
        mPickup.Write(item.UniqueId);
        // Returns Fail once the session has ended. Otherwise it reads the state byte and a bool
        // and records a Begin answer; any other state returns ConditionFailed. Success itself is
        // still decided by TickPicking.
        _pickupCallback = new AwaitCallback(response =>
        {
            if (_charPickupState == CharPickupState.Idle)
                return AwaitCallbackResult.Fail;
            var state = (ActionState)response.Read<byte>();
            response.Read<bool>();
            Log.Debug($"[Pickup:Char] Response: State={state} item={_currentPickupTarget?.RefObjItem?.CodeName ?? "?"} UniqueId={_currentPickupTarget?.UniqueId ?? 0}");

            if (state == ActionState.Begin)
            {
                _pickupReceivedBegin = true;
                return AwaitCallbackResult.Success;
            }
            return AwaitCallbackResult.ConditionFailed;
        }, PacketHeader.Begin_Action);

        var itemDist = VhMath.Distance2D(item.Movement.Source, Game.Movement.Position);
        // The timeout grows with distance. Example: distance 10 gives 10*150+80 = 1580, plus 50 =
        // 1630 ms.
        _pickupTimeoutMs = (int)(itemDist * 150 + 80) + 50;
        _pickupSentTick = TimeHelper.Ticks;
        Game.Proxy.QueuePacket(mPickup, PacketDestination.Server, _pickupCallback);

        Log.Debug($"[Pickup:Char] SEND item={item.RefObjItem?.CodeName ?? "?"} UniqueId={item.UniqueId}"
            + $" dist={itemDist:F1} timeout={_pickupTimeoutMs}ms");
    }

    /// <summary>
    /// Drops skipped, cooling-down and non-matching items. It keeps equipment only when
    /// TrueFreeSlotCount has no value, then returns the item nearest the player's current position,
    /// not the search center.
    /// </summary>
    private static SpawnedItem? FindNextPickupItem(Position centerPosition, int radius, bool filterCharOnly, bool pickAllFiltered)
    {
        if (!SpawnManager.TryGetEntities<SpawnedItem>(
            i => !_smSkipItems.Contains(i.UniqueId)
                 && !IsPlayerPickupCoolingDown(i.UniqueId)
                 && Condition(i, centerPosition, radius, filterCharOnly, filterCharOnly, pickAllFiltered),
            out var allItems)) return null;

        return allItems
            .Where(i => !i.RefObjItem.IsEquip || !Game.Player.Inventory.TrueFreeSlotCount.HasValue)
            .OrderBy(i => VhMath.Distance2D(i.Movement.Source, Game.Movement.Position))
            .FirstOrDefault();
    }

    /// <summary>
    /// Same check as FindNextPickupItem but without the skip set and cooldowns, so it also sees
    /// items that are currently excluded.
    /// </summary>
    private static bool HasVisiblePickupItem(Position centerPosition, int radius, bool filterCharOnly, bool pickAllFiltered)
    {
        return SpawnManager.TryGetEntities<SpawnedItem>(
            i => Condition(i, centerPosition, radius, filterCharOnly, filterCharOnly, pickAllFiltered)
                && (!i.RefObjItem.IsEquip || !Game.Player.Inventory.TrueFreeSlotCount.HasValue),
            out _);
    }

    /// <summary>
    /// Clears the session state and skip set. _smPickedAny and the settle counter are left as they
    /// are; StartCharPickup resets them.
    /// </summary>
    private static void ExitPickupMode()
    {
        Log.Debug($"[Pickup:Char] EXIT states: pickedAny={_smPickedAny} sNeedsMovement={Game.Player.Flying}"
            + $" timeout={_pickupTimeoutMs}ms");

        _charPickupState = CharPickupState.Idle;
        _pickupCallback = null;
        _currentPickupTarget = null;
        _smSkipItems.Clear();

        // While flying, movement protection is reset when the session ends.
        if (Game.Player.Flying)
        {
            Game.Movement.CancelMovement.ResetProtection();
            Log.Debug("[Pickup:Char] Landing — ResetProtection");
        }
    }

    /// <summary>
    /// Same lazy expiry as IsPlayerPickupCoolingDown, but without a lock.
    /// </summary>
    private static bool IsPetPickupCommanded(uint uniqueId, long now)
    {
        if (!_petPickupCommandedUntil.TryGetValue(uniqueId, out var until)) return false;
        if (now >= until) { _petPickupCommandedUntil.Remove(uniqueId); return false; }
        return true;
    }

    private static void PruneExpiredPetPickupCommands(long now)
    {
        if (_petPickupCommandedUntil.Count == 0) return;
        // Keys are copied to a list first because removing from a Dictionary while enumerating it
        // throws.
        var expired = _petPickupCommandedUntil.Where(kv => now >= kv.Value).Select(kv => kv.Key).ToList();
        foreach (var key in expired) _petPickupCommandedUntil.Remove(key);
    }

    /// <summary>
    /// Returns true when there is no inventory or the item has no positive MaxStack. Otherwise it
    /// returns true only if an existing stack has the same code name, ignoring case, and is below
    /// its own MaxStack. Example: 49 of 50 gives true; a full 50 gives false.
    /// </summary>
    private static bool CanStackWithPetInventory(InventoryItemCollection? inventory, SpawnedItem item)
    {
        if (inventory is null) return true;
        var maxStack = item.RefObjItem?.MaxStack;
        if (maxStack is not > 0) return true;
        return inventory.Any(existing =>
            existing?.TryGetDetailedItem() is not null
            && string.Equals(existing.TryGetDetailedItem()!.CodeName, item.RefObjItem!.CodeName, StringComparison.OrdinalIgnoreCase)
            && existing.StackSize < existing.TryGetDetailedItem()!.MaxStack);
    }

    /// <summary>
    /// Needs an exact code-name match ignoring case. A match is rejected when the item is a static
    /// monster and the filter name contains "ITEM_NPC".
    /// </summary>
    private static bool MatchesPickupFilter(string filterCodeName, SpawnedItem item)
    {
        if (!string.Equals(filterCodeName, item.RefObjItem.CodeName, StringComparison.OrdinalIgnoreCase))
            return false;
        if (item.RefObjItem.IsStaticMonster() && filterCodeName.IndexOf("ITEM_NPC", StringComparison.OrdinalIgnoreCase) >= 0)
            return false;
        return true;
    }

    /// <summary>
    /// Determines whether the entity passes all configured pickup filters.
    /// Snapshots the filter list under _filterLock into a local array to avoid lock-during-evaluation deadlocks
    /// and race conditions with concurrent filter mutations.
    /// </summary>
    /// <param name="e">The spawned item to evaluate</param>
    /// <param name="centerPosition">Search center position</param>
    /// <param name="radius">Maximum radius from center</param>
    /// <param name="applyPickOnlyChar">Only apply the pickOnlyChar filter when true</param>
    /// <param name="pickOnlyChar">When applying pickOnlyChar, require filter pickOnlyChar flag to match</param>
    /// <param name="pickAllFiltered">Accept any filter entry regardless of its pickOnlyChar flag</param>
    private static bool Condition(SpawnedItem e, Position centerPosition, int radius,
        bool applyPickOnlyChar = false, bool pickOnlyChar = false, bool pickAllFiltered = false)
        => EvaluateCondition(e, centerPosition, radius, applyPickOnlyChar, pickOnlyChar,
            pickAllFiltered, out _);

    /// <summary>
    /// Same filter logic as <see cref="Condition"/> but outputs a human-readable
    /// rejection reason.
    /// </summary>
    private static bool EvaluateCondition(SpawnedItem e, Position centerPosition, int radius,
        bool applyPickOnlyChar, bool pickOnlyChar, bool pickAllFiltered, out string? reason)
    {
        // Checks run in order: owner rules, distance, category toggles, then the filter list. The
        // first category that matches accepts the item.
        var playerJid = Game.Player.UniqueId;

        // With JustPickMyItems, even unowned items are rejected unless OwnerJID equals the
        // player's UniqueId.
        if (JustPickMyItems && e.OwnerJID != playerJid)
        {
            reason = "owner_mismatch";
            return false;
        }

        if (e.HasOwner && e.OwnerJID != playerJid)
        {
            reason = $"has_owner({e.OwnerJID})";
            return false;
        }

        // Allows 19 units beyond the radius. Example: with radius 30, an item 49 away passes and
        // one 49.5 away is rejected.
        var dist = VhMath.Distance2D(e.Movement.Source, centerPosition);
        if (dist > radius + 19)
        {
            reason = $"distance({dist:F1}/{radius}+19)";
            return false;
        }

        // Gold is accepted by this toggle only when the PickOnlyChar filter is not being applied.
        if (PickupGold && e.RefObjItem.IsCurrency() && !applyPickOnlyChar)
        {
            reason = "passed:gold";
            return true;
        }

        if (PickupRareItems && e.Rarity >= ObjectRarity.AccessoryRare)
        {
            reason = "passed:rare";
            return true;
        }

        if (PickupBlueItems && e.Rarity >= ObjectRarity.Blue)
        {
            reason = "passed:blue";
            return true;
        }

        if (PickupQuestItems && e.RefObjItem.IsQuestItem())
        {
            reason = "passed:quest";
            return true;
        }

        if (PickupAnyEquips && e.RefObjItem.IsEquip)
        {
            reason = "passed:equip";
            return true;
        }

        if (PickupEverything)
        {
            reason = "passed:all";
            return true;
        }

        (string CodeName, bool PickOnlyChar)[] filterSnapshot;
        // Snapshot so the list is not enumerated while AddFilter or RemoveFilter changes it.
        lock (_filterLock)
            filterSnapshot = PickupFilter.ToArray();

        // With the apply flag, an entry's PickOnlyChar must equal pickOnlyChar; with
        // pickAllFiltered, any entry matches; otherwise only entries with PickOnlyChar true match.
        if (applyPickOnlyChar)
        {
            if (filterSnapshot.Any(p => MatchesPickupFilter(p.Item1, e) && p.Item2 == pickOnlyChar))
            {
                reason = $"passed:filterMatch(onlyChar={pickOnlyChar})";
                return true;
            }
            reason = $"failed:noFilterMatch(onlyChar={pickOnlyChar})";
            return false;
        }

        if (pickAllFiltered)
        {
            if (filterSnapshot.Any(p => MatchesPickupFilter(p.Item1, e)))
            {
                reason = "passed:filterMatch(pickAll)";
                return true;
            }
            reason = "failed:noFilterMatch(pickAll)";
            return false;
        }

        if (filterSnapshot.Any(p => p.Item2 && MatchesPickupFilter(p.Item1, e)))
        {
            reason = "passed:filterMatch(charOnly)";
            return true;
        }
        reason = "failed:noFilterMatch(charOnly)";
        return false;
    }

    /// <summary>
    /// Logs every visible item with its verdict and reason when Diag is enabled, at most once per
    /// 250 ms.
    /// </summary>
    private static void LogGroundItemDiagnostics(
        string context,
        Position centerPosition,
        int radius,
        bool applyPickOnlyChar,
        bool pickOnlyChar,
        bool pickAllFiltered)
    {
        if (!Diag.Enabled) return;

        var now = TimeHelper.Ticks;
        if (now - _lastDiagnosticTick < 250) return;

        if (!SpawnManager.TryGetEntities<SpawnedItem>(_ => true, out var allItems))
            return;

        var itemsSnapshot = allItems.ToArray();
        if (itemsSnapshot.Length == 0) return;

        // The throttle tick is updated only when items exist, so empty scans do not use up the 250
        // ms window.
        _lastDiagnosticTick = now;
        Log.Debug($"[Pickup] {context} visibleItems={itemsSnapshot.Length}"
            + $" radius={radius} applyChar={applyPickOnlyChar}"
            + $" onlyChar={pickOnlyChar} allFiltered={pickAllFiltered}");

        foreach (var item in itemsSnapshot)
        {
            var passed = EvaluateCondition(item, centerPosition, radius,
                applyPickOnlyChar, pickOnlyChar, pickAllFiltered, out var reason);
            // Reports only the failure cooldown; the session skip set is not shown.
            var skipped = IsPlayerPickupCoolingDown(item.UniqueId);

            Log.Debug($"[Pickup] {context} "
                + $"{item.RefObjItem?.CodeName ?? "?"} UniqueId={item.UniqueId}"
                + $" Rarity={item.Rarity} OwnerJID={(item.HasOwner ? item.OwnerJID.ToString() : "-1")}"
                + $" dist={VhMath.Distance2D(item.Movement.Source, centerPosition):F1}"
                + $" distToMe={VhMath.Distance2D(item.Movement.Source, Game.Movement.Position):F1}"
                + $" {(passed ? "Eligible" : "Rejected")} reason={reason}"
                + $" skipped={skipped}");
        }
    }

    /// <summary>
    /// Adds an item to the pickup filter
    /// </summary>
    public static void AddFilter(string codeName, bool pickOnlyChar = false, bool save = true)
    {
        // Removes only entries with the same name, ignoring case, and the same flag, so one name
        // can appear once per flag value; re-adding moves the entry to the end.
        lock (_filterLock)
        {
            PickupFilter.RemoveAll(p => string.Equals(p.CodeName, codeName, StringComparison.OrdinalIgnoreCase)
                                        && p.PickOnlyChar == pickOnlyChar);
            PickupFilter.Add((codeName, pickOnlyChar));
        }

        if (save)
            SaveFilter();
    }

    /// <summary>
    /// Removes an item from the pickup filter and updates the config file
    /// </summary>
    public static void RemoveFilter(string codeName)
    {
        // Removes the name under both flag values, then always saves.
        lock (_filterLock)
            PickupFilter.RemoveAll(p => string.Equals(p.CodeName, codeName, StringComparison.OrdinalIgnoreCase));

        SaveFilter();
    }

    /// <summary>
    /// Loads filter list from config file
    /// </summary>
    public static void LoadFilter()
    {
        // Appends to PickupFilter without clearing it, so a second call adds the entries again.
        var arrayConfig = PlayerConfig.GetArray<string>("PPickup.Filter", '§');
        lock (_filterLock)
        {
            foreach (var item in arrayConfig)
            {
                var split = item.Split('|');
                bool parsedBool;
                // The two-part form "name|flag" is what SaveFilter writes. A flag that fails to
                // parse becomes false, and single-part entries are skipped.
                if (split.Length == 2)
                {
                    parsedBool = bool.TryParse(split[1], out var parsedUpgradableItem) && parsedUpgradableItem;
                    PickupFilter.Add((split[0], parsedBool));
                }
                else if (split.Length >= 3)
                {
                    // Three or more parts are read as flag first and name second; any parts after
                    // the second are ignored.
                    var name = split[1];
                    PickupFilter.Add((name, bool.TryParse(split[0], out var pickOnly) && pickOnly));
                }
            }
        }
    }

    /// <summary>
    /// Saves filter list to config file
    /// </summary>
    public static void SaveFilter()
    {
        (string CodeName, bool PickOnlyChar)[] snapshot;
        lock (_filterLock)
            snapshot = PickupFilter.ToArray();

        // Written as "name|flag", the two-part form LoadFilter reads back.
        var array = snapshot.Select(p => $"{p.CodeName}|{p.PickOnlyChar}").ToArray();

        // An empty list removes the config key instead of writing an empty array.
        if (array.Length == 0)
        {
            PlayerConfig.Remove("PPickup.Filter");
            return;
        }

        PlayerConfig.SetArray("PPickup.Filter", array, "PPickup.FilterHelp");
    }

    /// <summary>
    /// Looks for quest items nearby
    /// </summary>
    public static bool HasQuestItemsNearby(Position playerPosition, int radius)
    {
        // Accepts unowned or own quest items within radius + 15 of playerPosition; with
        // JustPickMyItems the item must be owned by the player.
        var playerJid = Game.Player.UniqueId;
        return SpawnManager.TryGetEntities<SpawnedItem>(
            i => i.RefObjItem!.IsQuestItem()
                 && (!i.HasOwner || i.OwnerJID == playerJid)
                 && (!JustPickMyItems || i.OwnerJID == playerJid)
                 && VhMath.Distance2D(i.Movement.Source, playerPosition) <= radius + 15,
            out _);
    }

    /// <summary>
    /// Runs pickup for quest items
    /// </summary>
    public static bool RunQuestItems(Position playerPosition, int radius)
    {
        // Returns true when there is nothing to do: the quest toggle is off, the inventory is
        // full, or no items match. It returns false after a pickup pass.
        if (!PickupQuestItems || Game.Player.Inventory.TrueFreeSlotCount == 0)
        {
            return true;
        }
        // In a party, only items owned by this UniqueId are taken.
        var playerJid = Game.UniqueId;
        if (!SpawnManager.TryGetEntities<SpawnedItem>(
                i => i.RefObjItem!.IsQuestItem()
                     && (!i.HasOwner || i.OwnerJID == playerJid)
                     && (!Game.Player.PlayerParty.IsInParty || i.OwnerJID == playerJid)
                     && VhMath.Distance2D(i.Movement.Source, playerPosition) <= radius + 15,
                out var items))
        {
            return true;
        }

        try
        {
            // The quest flag is set for the whole loop; finally clears it even if a pickup throws.
            // Exceptions are logged with Log.Fatal and not rethrown.
            RunningPlayerPickup = true;
            foreach (var item in items.OrderBy(i => VhMath.Distance2D(i.Movement.Source, playerPosition)))
            {
                // Checked again before each item because every pickup can fill a slot.
                if (Game.Player.Inventory.TrueFreeSlotCount == 0)
                {
                    break;
                }
                PickItemByMove(item, false);
            }
        }
        catch (Exception e)
        {
            Log.Fatal(e);
        }
        finally
        {
            RunningPlayerPickup = false;
        }

        return false;
    }

    /// <summary>
    /// Stops pickup
    /// </summary>
    public static void Stop()
    {
        // Ends any char session, clears the quest flag and pet command state, and drops every
        // failure cooldown at once.
        ExitPickupMode();
        RunningPlayerPickup = false;
        _nextPetPickupCommandTick = 0;
        RunningAbilityPetPickup = false;
        _petPickupCommandedUntil.Clear();
        lock (_failedPlayerPickupLock)
        {
            _failedPlayerPickupUntil.Clear();
        }
    }
}
