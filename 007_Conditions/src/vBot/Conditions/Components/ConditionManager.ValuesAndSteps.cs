/*
 * Turns a condition into a value read from the game state, tests that value against the
 * condition's expected text, and carries out the steps that run once a condition fires.
 * GetConditionValue returns a boxed int, bool, string or null, depending on the type.
 * CompareValues converts that object to text and then decides by operator. ExecuteAction hands
 * each step's argument to the item and script helpers through the condition's Parameters before
 * calling them. DelayAsync and WaitForConditionAsync are the timed pauses between steps.
 * ReportTransportState updates the pet-death counters, which the rest of the class also uses,
 * under _statsLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using vBot.Core;
using vBot.Core.Objects;
using vBot.Core.Objects.Skill;
using vBot.Core.Objects.Spawn;

namespace vBot.Conditions.Components;

/// <summary>
/// The other half of ConditionManager: what a condition reads from the world, how it is compared,
/// and what the steps do. A condition's Value is what it is compared with (Between: from Value to
/// Value2); where a type needs a name (item, quest, skill, buff) that name is Value2, and the
/// ActiveItem types read the slot from Value and compare with Value2. A value the world model does
/// not hold reads as null, which never meets a condition.
/// </summary>
public static partial class ConditionManager
{
    private static object GetConditionValue(Condition condition)
    {
        // With no player loaded every condition reads null and so is never met; all cases below
        // rely on player being set.
        var player = Game.Player;
        if (player == null)
            return null;

        string name = condition.Value2;
        // Null when nothing is selected or the selection isn't a SpawnedBionic; TargetExists and
        // TargetDistance read Game.SelectedEntity directly, so they also cover other selected
        // entities.
        var target = Game.SelectedEntity as SpawnedBionic;
        // With no party this is an empty list, so the party counts read 0 and the lowest-HP and
        // lowest-MP cases read null.
        var members = Game.Party?.Members ?? new List<vBot.Core.Objects.Party.PartyMember>();

        switch (condition.Type)
        {
            // For example, 750 health of 1000 reads 75.
            case ConditionType.PlayerHPPercentage: return Percent(player.Health, player.MaximumHealth);
            case ConditionType.PlayerMPPercentage: return Percent(player.Mana, player.MaximumMana);
            case ConditionType.PlayerLevel: return player.Level;
            case ConditionType.PlayerExperiencePercentage: return PlayerExperience.GetPercentInt(player);
            case ConditionType.PlayerGoldAmount: return player.Gold;
            case ConditionType.PlayerSkillPointsAvailable: return player.SkillPoints;
            case ConditionType.PlayerStatPointsAvailable: return player.StatPoints;
            case ConditionType.PlayerIsAlive: return player.State.LifeState == LifeState.Alive;
            case ConditionType.PlayerIsDead: return player.State.LifeState == LifeState.Dead;
            case ConditionType.PlayerIsInCombat: return player.InCombat;
            case ConditionType.PlayerIsMoving: return player.Movement.Moving;
            case ConditionType.PlayerIsCastingSkill: return player.InAction;
            case ConditionType.PlayerIsSitting: return player.State.MotionState == MotionState.Sit;
            // Comparing with true turns a missing party into false rather than null, so
            // IsFalse-style checks still see a value.
            case ConditionType.PlayerIsInParty: return Game.Party?.IsInParty == true;
            case ConditionType.PlayerIsPartyLeader: return Game.Party?.IsLeader == true;
            case ConditionType.PlayerInTrainingArea: return IsInConfiguredArea();
            // The safe-zone and town conditions read the same IsInTown result.
            case ConditionType.PlayerInSafeZone:
            case ConditionType.PlayerInTown: return IsInTown();
            case ConditionType.PlayerInDungeon: return player.IsInDungeon;
            case ConditionType.InventoryFreeSlots: return player.Inventory.FreeSlots;
            case ConditionType.InventoryItemCount: return player.Inventory.Count;
            case ConditionType.HasItemInInventory: return FindBagItems(name).Any();
            // Adds up the amounts of every matching stack in the bag slots, so two stacks of 20
            // and 5 read 25; no stack reads 0.
            case ConditionType.ItemQuantityInInventory: return FindBagItems(name).Sum(i => i.Amount);
            case ConditionType.TargetExists: return Game.SelectedEntity != null;
            case ConditionType.TargetHPPercentage: return target == null ? null : GetHealthPercent(target);
            case ConditionType.TargetDistance: return Game.SelectedEntity?.DistanceToPlayer;
            case ConditionType.TargetLevel: return target?.Record?.Level;
            // GetRange parses the Range parameter again for each living monster it filters.
            case ConditionType.EnemyCountInRange: return CountMonsters(m => m.DistanceToPlayer <= GetRange(condition));
            case ConditionType.MonsterCountNearby: return CountMonsters(_ => true);
            // True when any living monster nearby has one of the four unique rarities.
            case ConditionType.UniqueMonsterNearby: return CountMonsters(m => m.Rarity is MonsterRarity.Unique or MonsterRarity.Unique2 or MonsterRarity.UniqueParty or MonsterRarity.Unique2Party) > 0;
            // Reads 0 when TryGetEntities reports no players.
            case ConditionType.PlayerCountNearby: return SpawnManager.TryGetEntities<SpawnedPlayer>(out var players) ? players.Count : 0;
            // The local hour from 0 to 23, so 14:30 reads 14.
            case ConditionType.CurrentGameTime: return DateTime.Now.Hour;
            // Whole minutes since _programStartTime, truncated, so 90.9 minutes reads 90.
            case ConditionType.PlaySessionDuration: return (int)(DateTime.Now - _programStartTime).TotalMinutes;
            case ConditionType.PartyMemberCount:
            // Both party counts read the full member list; no online filter is applied here.
            case ConditionType.PartyMemberOnlineCount: return members.Count;
            // An empty party reads null instead of calling Min, which would throw on an empty
            // sequence.
            case ConditionType.PartyMemberLowestHP: return members.Count == 0 ? null : members.Min(m => m.Health);
            case ConditionType.PartyMemberLowestMP: return members.Count == 0 ? null : members.Min(m => m.Mana);
            // The quest lookups' result is compared as it is; a null result means the condition is
            // not met.
            case ConditionType.QuestIsActive: return GetQuestByName(name);
            case ConditionType.QuestReadyForDelivery: return GetActiveQuestByName(name);
            case ConditionType.QuestIsCompleted: return GetCompleteQuestByName(name);
            // Null when no known skill has that name, so the condition fails instead of reading
            // false.
            case ConditionType.SkillOnCooldown: return FindSkill(player.Skills.KnownSkills, name)?.HasCooldown;
            // A missing skill reads false, not null.
            case ConditionType.SkillAvailable: return FindSkill(player.Skills.KnownSkills, name)?.CanBeCasted == true;
            case ConditionType.BuffActive: return FindBuff(player, name) != null;
            case ConditionType.DebuffActive: return player.BadEffects != BadEffect.None;
            // Null when the buff is not active; otherwise TimeRemaining is divided by 1000, so
            // 45000 reads 45.
            case ConditionType.BuffTimeRemaining: return FindBuff(player, name)?.TimeRemaining / 1000;
            case ConditionType.TransportPetIsDead: return HasTransportPetDied(condition);
            case ConditionType.ActiveItemEquippedInSlot:
            case ConditionType.ActiveItemOnBelt:
                // Value must parse as a byte slot; "abc" or "300" reads null. An empty slot or an
                // unnamed record reads an empty string, so the comparison still runs.
                return byte.TryParse(condition.Value, out byte slot) ? player.Inventory.GetItemBySlot(slot)?.Record?.GetRealName(false) ?? string.Empty : null;
            // The first bag item matching Value2, by its own real name, or an empty string when
            // the bag holds none.
            case ConditionType.ActiveItemInBag: return FindBagItems(name).FirstOrDefault()?.Record?.GetRealName(false) ?? string.Empty;
            default: return null;
        }
    }

    /// <summary>
    /// Multiplies in long so large values cannot overflow, and truncates: 999 of 1000 reads 99. A
    /// maximum of zero or less reads 0.
    /// </summary>
    private static int Percent(int value, int maximum) => maximum > 0 ? (int)(value * 100L / maximum) : 0;

    /// <summary>
    /// Only slots from FirstBagSlot upward are searched, and names compare ignoring case.
    /// </summary>
    private static IEnumerable<InventoryItem> FindBagItems(string name) =>
        Game.Player.Inventory.GetItems(i => i.Slot >= CharacterInventory.FirstBagSlot && string.Equals(i.Record?.GetRealName(false), name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Only living monsters pass, and then the caller's filter; reads 0 when TryGetEntities fails.
    /// </summary>
    private static int CountMonsters(Func<SpawnedMonster, bool> filter) =>
        SpawnManager.TryGetEntities<SpawnedMonster>(m => m.IsAlive && filter(m), out var monsters) ? monsters.Count : 0;

    /// <summary>The range of EnemyCountInRange: the "Range" parameter, else 50.</summary>
    private static double GetRange(Condition condition) =>
        double.TryParse(GetParameterString(condition, "Range"), out double range) ? range : 50;

    /// <summary>
    /// Returns the first skill whose real name matches ignoring case, or null for a null list or no
    /// match.
    /// </summary>
    private static SkillInfo FindSkill(IEnumerable<SkillInfo> skills, string name) =>
        skills?.FirstOrDefault(s => string.Equals(s.Record?.GetRealName(), name, StringComparison.OrdinalIgnoreCase));

    private static SkillInfo FindBuff(Player player, string name)
    {
        // The buff list is copied and searched while ActiveBuffsLock is held, so no other holder
        // of that lock can change it during the search.
        lock (player.State.ActiveBuffsLock)
            return FindSkill(player.State.ActiveBuffs.ToList(), name);
    }

    private static bool CompareValues(object value, ConditionOperator op, string expected, string value2)
    {
        // A null value fails every operator, NotEqual and IsFalse included.
        if (value == null)
            return false;

        // Booleans become "True" or "False", and numbers use the current culture's format.
        string text = Convert.ToString(value);
        switch (op)
        {
            case ConditionOperator.Equal: return AreEqual(text, expected);
            case ConditionOperator.NotEqual: return !AreEqual(text, expected);
            // The ordering operators pass the boxed value and Value to CompareNumbers with the
            // matching comparison.
            case ConditionOperator.GreaterThan: return CompareNumbers(value, expected, (a, b) => a > b);
            case ConditionOperator.GreaterThanOrEqual: return CompareNumbers(value, expected, (a, b) => a >= b);
            case ConditionOperator.LessThan: return CompareNumbers(value, expected, (a, b) => a < b);
            case ConditionOperator.LessThanOrEqual: return CompareNumbers(value, expected, (a, b) => a <= b);
            // Value is the lower bound and Value2 the upper bound.
            case ConditionOperator.Between: return IsBetween(value, expected, value2);
            // An empty expected text never matches, although IndexOf would find it at 0.
            case ConditionOperator.Contains: return !string.IsNullOrEmpty(expected) && text.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0;
            // Only text that parses as a number counts: "1" is true, "0" is false, and text such
            // as "abc" fails both IsTrue and IsFalse.
            case ConditionOperator.IsTrue: return double.TryParse(text, out double number) && number != 0;
            case ConditionOperator.IsFalse: return double.TryParse(text, out double zero) && zero == 0;
            default: return false;
        }
    }

    /// <summary>Numbers compare by value (5 equals 5.0), anything else as text ignoring case.</summary>
    private static bool AreEqual(string text, string expected) =>
        double.TryParse(text, out double a) && double.TryParse(expected, out double b)
            ? a == b
            : string.Equals(text, expected, StringComparison.OrdinalIgnoreCase);

    private static void ExecuteAction(ActionType type, Condition context)
    {
        // A step without a SourceName gets an empty argument rather than null.
        string argument = GetParameterString(context, "SourceName") ?? string.Empty;
        // The log line is written before the action, so it is recorded even if the action throws.
        WriteLogFile($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {context.Name}: {type} {argument}");

        switch (type)
        {
            case ActionType.UseItem:
                // Writes the argument to the condition's Parameters under the helper's key,
                // replacing any earlier value, before the helper runs; the same order holds for
                // EquipItem and LoadScript.
                context.Parameters["UseItem"] = argument;
                UseConditionItem(context);
                break;
            case ActionType.EquipItem:
                context.Parameters["EquipItem"] = argument;
                EquipConditionItem(context);
                break;
            case ActionType.LoadScript:
                context.Parameters["ScriptPath"] = argument;
                LoadConditionScript(context);
                break;
            case ActionType.StartBot:
                // Starting and stopping the bot ignore the argument.
                Kernel.Bot.Start();
                break;
            case ActionType.StopBot:
                Kernel.Bot.Stop();
                break;
            case ActionType.Notify:
                // Always logs; the visual alert is raised, with a null sender, only when visual
                // alerts are enabled.
                Log.Notify($"[Condition] {context.Name}: {argument}");
                if (_settings.VisualAlertsEnabled)
                    StatusChanged?.Invoke(null, $"{context.Name}: {argument}");
                break;
            case ActionType.PlaySound:
                // Sound alerts ignore the argument and play only when enabled.
                if (_settings.SoundAlertsEnabled)
                    System.Media.SystemSounds.Exclamation.Play();
                break;
        }
    }

    private static async Task DelayAsync(Condition condition, int seconds)
    {
        // Zero or negative seconds return at once, without a log line.
        if (seconds <= 0)
            return;
        Log.Notify($"[Condition] Waiting {seconds}s: {condition.Name}");
        // Converts to milliseconds, so 5 seconds waits 5000 ms.
        await Task.Delay(seconds * 1000);
    }

    /// <summary>
    /// Waits until the condition named by the step's SourceName is met, at most TargetName seconds
    /// (60 when not a number), or until the monitor stops.
    /// </summary>
    private static async Task WaitForConditionAsync(Condition context)
    {
        string name = GetParameterString(context, "SourceName");
        // Names compare ignoring case, and when names repeat the first condition wins.
        var awaited = _settings.Conditions.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        if (awaited == null)
        {
            Log.Warn("[Condition] No condition named '" + name + "' to wait for");
            return;
        }

        // TargetName must be a positive whole number; "0", "-5" or "abc" all give 60 seconds.
        int timeout = int.TryParse(GetParameterString(context, "TargetName"), out int seconds) && seconds > 0 ? seconds : 60;
        DateTime end = DateTime.Now.AddSeconds(timeout);
        // The loop ends when the monitor stops, time runs out or the condition is met, and the
        // caller is not told which. Polling uses CheckInterval but never less than 100 ms.
        while (IsRunning && DateTime.Now < end && !IsConditionMet(awaited))
            await Task.Delay(Math.Max(100, _settings.CheckInterval));
    }

    /// <summary>
    /// Logs a transport's state; a death ("died", "dead", "... depleted") counts once per pet until
    /// that pet is reported alive again.
    /// </summary>
    private static void ReportTransportState(uint uniqueId, string state)
    {
        Log.Notify($"[Condition] Transport {uniqueId}: {state}");
        lock (_statsLock)
        {
            // Any state other than exactly "alive" (case-sensitive) counts as a death below. An
            // alive report clears the mark only for the pet that last died.
            if (state == "alive")
            {
                if (_lastDeadPetId == uniqueId)
                    _lastDeadPetId = 0;
                return;
            }

            // For example, pet 7 reported dead twice counts once; if pet 7 is reported alive and
            // then dead again, it counts a second time. A death of another pet replaces the mark
            // and counts.
            if (_lastDeadPetId == uniqueId)
                return;
            _lastDeadPetId = uniqueId;
            _petDeathCount++;
        }
    }
}
