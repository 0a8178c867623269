/*
 * Keeps the in-memory choices for automatic skill and mastery upgrading, loads them from player
 * config and passes work to one shared SkillManager scheduler. Ids set through SetAutoSkillState
 * and ids set through UpdateMastery live in separate sets, and a third set flags ids for full
 * upgrade. LoadSkillConfig clears everything, checks the stored ids against reference data and
 * re-adds them with persist off, then schedules one update. Enabling an id with persist on queues
 * per-id work on the Tracker unless the bot is paused. TryUpgradeSkill requests a mastery upgrade
 * only when the game is ready and the mastery level is below the player level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects.Skill;

namespace vBot.Skills.Components;

public static class SkillAutomation
{
    /// <summary>
    /// Player-config keys read by LoadSkillConfig, each a list of id strings split on Separator.
    /// Ids under the mastery key go to SetAutoSkillState, ids under the auto-skill key go to
    /// UpdateMastery, and ids under the full-upgrade key mark CurrentPerfectionSkills.
    /// </summary>
    private const string AutoMasteryOptionName = "vBot.Skills.AutoMastery_Enabled";
    private const string FullUpgradeOptionName = "vBot.Skills.AutoMastery_FullUpgrade";
    private const string AutoSkillOptionName = "vBot.Skills.AutoSkill_Enabled";

    /// <summary>
    /// One scheduler shared by every method here; scheduling, per-id queueing, level, tier and rank
    /// settings all go through it, and it is cleared along with the sets.
    /// </summary>
    private static readonly SkillManager Tracker = new();
    /// <summary>
    /// Ids enabled through SetAutoSkillState; at load time only ids found in the reference
    /// masteries are added.
    /// </summary>
    private static readonly HashSet<uint> EnabledSkills = [];
    /// <summary>
    /// Skill ids enabled through UpdateMastery; an id that RefSkillHelper.IsIgnored rejects is
    /// never added here.
    /// </summary>
    private static readonly HashSet<uint> EnabledPerfectionSkills = [];
    /// <summary>
    /// Ids flagged by SetFullUpgrade; an id's flag is also dropped when its auto skill is disabled
    /// or the id is reset.
    /// </summary>
    private static readonly HashSet<uint> CurrentPerfectionSkills = [];
    private static bool _autoMasteryActive;
    private static bool _fullUpgradeActive;

    /// <summary>
    /// Read from ArrayData on every access rather than stored.
    /// </summary>
    private static char Separator => (char)ArrayData.GetInt32(38);

    public static bool IsAutoMasteryActive
    {
        get => _autoMasteryActive;
        set => _autoMasteryActive = value;
    }

    /// <summary>
    /// True when either enabled set holds an id; full-upgrade flags alone do not count.
    /// </summary>
    public static bool HasMasteryToUpgrade => EnabledSkills.Count > 0 || EnabledPerfectionSkills.Count > 0;

    public static bool IsFullUpgradeActive
    {
        get => _fullUpgradeActive;
        set => _fullUpgradeActive = value;
    }

    internal static SkillManager MasteryTracker => Tracker;

    public static bool IsFullUpgradeSkill(uint id) => CurrentPerfectionSkills.Contains(id);

    internal static bool IsMasterySkill(uint id) => EnabledPerfectionSkills.Contains(id);

    /// <summary>
    /// True when any skill RefSkillHelper lists for this id is in the perfection set; the count
    /// check skips that lookup when nothing is enabled.
    /// </summary>
    internal static bool CanUpgradeSkill(uint id)
    {
        if (EnabledPerfectionSkills.Count == 0)
            return false;

        return RefSkillHelper.GetMasterySkills(id).Any(reference => EnabledPerfectionSkills.Contains(reference.ID));
    }

    internal static IEnumerable<uint> AutoSkillIds => EnabledSkills;

    /// <summary>
    /// Builds a new set: EnabledSkills plus the id of each player mastery whose skill list holds an
    /// enabled perfection skill. With EnabledSkills {1} and perfection skill 500 belonging to
    /// player mastery 2, the result is {1, 2}. A mastery reached from several skills appears once,
    /// and with no player the inner loop has nothing to visit.
    /// </summary>
    internal static IEnumerable<uint> ExpandedAutoSkillIds
    {
        get
        {
            HashSet<uint> result = [.. EnabledSkills];

            foreach (uint perfectionSkillId in EnabledPerfectionSkills)
            {
                foreach (MasteryInfo mastery in Game.Player?.Skills?.Masteries ?? [])
                {
                    if (mastery?.Reference is null)
                        continue;

                    var refSkills = RefSkillHelper.GetMasterySkills(mastery.RefMastery.ID);
                    if (refSkills.Any(reference => reference.ID == perfectionSkillId))
                        result.Add(mastery.RefMastery.ID);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Enabling adds the id and, only when it is new and persist is true, queues an Enabled update
    /// for it. Disabling removes the id, its full-upgrade flag and its Tracker entry, whatever
    /// persist is. Exceptions are logged, not rethrown.
    /// </summary>
    public static void SetAutoSkillState(uint id, bool enabled, bool persist = true)
    {
        try
        {
            bool changed;
            if (enabled)
            {
                changed = EnabledSkills.Add(id);
                if (changed && persist)
                    QueueUpdate(id, SkillFlags.Enabled);
            }
            else
            {
                changed = EnabledSkills.Remove(id);
                CurrentPerfectionSkills.Remove(id);
                Tracker.Remove(id);
            }

            // Traces only on a real change, so repeating the current state is silent.
            if (changed)
                Logger.Trace($"ID {id} auto skill enabled: {enabled} Count: {EnabledSkills.Count}");
        }
        catch (Exception ex)
        {
            Logger.Error($"SetAutoSkillState => {ex.Message}");
        }
    }

    /// <summary>
    /// A newly added skill with persist on queues an update for the player mastery that owns the
    /// skill, not for the skill id itself.
    /// </summary>
    public static void UpdateMastery(uint id, bool enabled, bool persist = true)
    {
        try
        {
            bool changed;
            if (enabled)
            {
                RefSkill reference = Game.ReferenceManager.GetRefSkill(id);
                // An ignored skill is refused on enable, and if it was already enabled it is
                // removed instead; the trace fires only when it was present.
                if (RefSkillHelper.IsIgnored(reference))
                {
                    if (EnabledPerfectionSkills.Remove(id))
                        Logger.Trace($"{reference?.Basic_Code ?? id.ToString()} is not perfected!");
                    return;
                }

                changed = EnabledPerfectionSkills.Add(id);
                if (changed && persist)
                    QueueMasteryUpdate(id, SkillFlags.Enabled);
            }
            else
            {
                changed = EnabledPerfectionSkills.Remove(id);
            }

            if (changed)
                Logger.Trace($"ID {id} auto perfection enabled: {enabled} Count: {EnabledPerfectionSkills.Count}");
        }
        catch (Exception ex)
        {
            Logger.Error($"UpdateMastery => {ex.Message}");
        }
    }

    /// <summary>
    /// Clears one id from every structure, including each skill RefSkillHelper lists for it in the
    /// perfection set, so none of that mastery's enabled skills remain.
    /// </summary>
    public static void ResetSkill(uint id)
    {
        try
        {
            Tracker.Remove(id);
            EnabledSkills.Remove(id);
            CurrentPerfectionSkills.Remove(id);

            foreach (RefSkill reference in RefSkillHelper.GetMasterySkills(id))
                EnabledPerfectionSkills.Remove(reference.ID);

            Logger.Trace($"ID {id} configuration cleared. Auto skills: {EnabledSkills.Count} Perfection skills: {EnabledPerfectionSkills.Count}");
        }
        catch (Exception ex)
        {
            Logger.Error($"ResetSkill => {ex.Message}");
        }
    }

    /// <summary>
    /// Empties all three sets and the Tracker and switches auto mastery off; the full-upgrade flag
    /// is left as it is.
    /// </summary>
    public static void ClearAll()
    {
        try
        {
            EnabledSkills.Clear();
            EnabledPerfectionSkills.Clear();
            CurrentPerfectionSkills.Clear();
            Tracker.Clear();
            IsAutoMasteryActive = false;
            Logger.Trace(StringResources.GetString(20053));
        }
        catch (Exception ex)
        {
            Logger.Error(StringResources.GetString(20150) + ex.Message);
        }
    }

    public static void LoadSkillConfig(string name)
    {
        try
        {
            // Starting from ClearAll makes the result reflect only the stored config and leaves
            // auto mastery switched off.
            ClearAll();
            ReferenceManager references = Game.ReferenceManager;
            // With no reference data nothing can be checked, so loading stops with everything
            // cleared.
            if (references?.Skills == null)
                return;

            HashSet<uint> fullUpgradeIds = ParseIds(PlayerConfig.GetArray<string>(FullUpgradeOptionName, Separator)).ToHashSet();
            bool changed = false;

            foreach (uint id in ParseIds(PlayerConfig.GetArray<string>(AutoMasteryOptionName, Separator)))
            {
                if (!references.Masteries.ContainsKey(id))
                    continue;

                // Persist false queues no per-id update; one scheduled update follows the loop
                // instead.
                SetAutoSkillState(id, enabled: true, persist: false);
                SetFullUpgrade(id, fullUpgradeIds.Contains(id));
                changed = true;
            }

            foreach (uint id in ParseIds(PlayerConfig.GetArray<string>(AutoSkillOptionName, Separator)))
            {
                if (references.GetRefSkill(id) == null)
                    continue;

                UpdateMastery(id, enabled: true, persist: false);
                changed = true;
            }

            // The name reaches only the paused trace in SendSkillMessage.
            if (changed)
                SendSkillMessage(name, true);
        }
        catch (Exception ex)
        {
            Logger.Error(StringResources.GetString(23391) + ex.Message);
        }
    }

    /// <summary>
    /// Yields nothing for a null list and skips entries that uint.TryParse rejects, so the values
    /// "5", "x" and "-1" give only 5.
    /// </summary>
    private static IEnumerable<uint> ParseIds(IEnumerable<string> values)
    {
        if (values == null)
            yield break;

        foreach (string value in values)
        {
            if (uint.TryParse(value, out uint id))
                yield return id;
        }
    }

    /// <summary>
    /// Does not check that the id exists or is enabled, and traces even when the set is unchanged.
    /// </summary>
    public static void SetFullUpgrade(uint id, bool enabled)
    {
        if (enabled)
            CurrentPerfectionSkills.Add(id);
        else
            CurrentPerfectionSkills.Remove(id);

        Logger.Trace($"ID {id} full upgrade configuration: {enabled}");
    }

    public static void ApplyMasteryLevel(ushort level)
    {
        Tracker.SetMasteryLevel(level);
        Logger.Log(LogCategory.Skills, StringResources.GetString(20897));
    }

    public static void ShowMasteryWindow()
    {
        SkillActions.OpenMasteryWindow((ushort)ArrayData.GetInt32(71));
    }

    public static void NotifyMastery(uint id)
    {
        Tracker.Notify(id, StringResources.GetString(20688));
    }

    public static void SetSkillTier(ushort tier)
    {
        Tracker.SetTier(tier);
    }

    public static void SetSkillRank(ushort rank)
    {
        Tracker.SetRank(rank);
    }

    /// <summary>
    /// Does nothing unless the bot is running. When paused with log true it only traces the
    /// message; with log false it schedules an Update even while paused.
    /// </summary>
    public static void SendSkillMessage(string message, bool log = true)
    {
        if (!Bot.Running)
            return;

        if (log && Bot.Paused)
        {
            Logger.Trace(StringResources.GetString(20681) + message + StringResources.GetString(20728));
            return;
        }

        Tracker.Schedule(DateTime.Now, SkillFlags.Update);
    }

    /// <summary>
    /// Runs synchronously: it schedules an immediate Update when running and returns an already
    /// completed task in both cases.
    /// </summary>
    public static Task RunMasteryUpdateAsync()
    {
        if (!Bot.Running)
            return Task.CompletedTask;

        Tracker.Schedule(DateTime.Now, SkillFlags.Update);
        return Task.CompletedTask;
    }

    internal static void RefreshMasteries()
    {
        // The Tracker is reset before the Refresh is scheduled, so the reset cannot clear that
        // request.
        Tracker.Reset();
        Tracker.Schedule(DateTime.Now, SkillFlags.Refresh);
    }

    internal static void QueueMasteryCheck()
    {
        Tracker.Schedule(DateTime.Now, SkillFlags.Check);
    }

    /// <summary>
    /// While paused the request is traced and dropped, not deferred; the caller's set still keeps
    /// the id.
    /// </summary>
    private static void QueueUpdate(uint id, SkillFlags flags)
    {
        if (Bot.Paused)
        {
            Logger.Trace($"{StringResources.GetString(22360)}{id}{StringResources.GetString(22399)}");
            return;
        }

        Tracker.Enqueue(id, flags);
    }

    /// <summary>
    /// Queues for the first player mastery whose skill list contains skillId and stops there; no
    /// player or no match queues nothing.
    /// </summary>
    private static void QueueMasteryUpdate(uint skillId, SkillFlags flags)
    {
        List<MasteryInfo> masteries = Game.Player?.Skills?.Masteries;
        if (masteries == null)
            return;

        foreach (MasteryInfo mastery in masteries)
        {
            if (mastery?.Reference is null)
                continue;

            var refSkills = RefSkillHelper.GetMasterySkills(mastery.RefMastery.ID);
            if (refSkills.Any(reference => reference.ID == skillId))
            {
                QueueUpdate(mastery.RefMastery.ID, flags);
                return;
            }
        }
    }

    /// <summary>
    /// If the player's mastery tree lacks this id but reference data knows it, the upgrade is
    /// requested directly without a level check. Exceptions are logged.
    /// </summary>
    public static void TryUpgradeSkill(uint masteryId)
    {
        try
        {
            if (!Game.Ready || Game.Player == null)
            {
                Logger.Warn(StringResources.GetString(22527));
                return;
            }

            Logger.Trace($"{StringResources.GetString(22052)}{masteryId}{StringResources.GetString(22123)}{Game.Player.Level}{StringResources.GetString(22217)}{Game.Player.SkillPoints}");

            MasteryInfo mastery = Game.Player.MasteryTree.Masteries
                .FirstOrDefault(info => info.RefMastery != null && info.RefMastery.ID == masteryId);

            if (mastery == null)
            {
                if (Game.ReferenceManager.Masteries.TryGetValue(masteryId, out RefSkillMastery refMastery))
                {
                    Logger.Log(LogCategory.Skills, StringResources.GetString(22259) + refMastery.Name);
                    SkillActions.UpgradeMastery(masteryId);
                    return;
                }

                Logger.Warn($"{StringResources.GetString(22185)}{masteryId}{StringResources.GetString(22205)}");
                return;
            }

            // Upgrading stops at the player level: mastery 40 with player 40 is refused, while
            // mastery 39 requests level 40.
            if (mastery.Level >= Game.Player.Level)
            {
                Logger.Log(LogCategory.Skills,
                    $"{StringResources.GetString(21828)}{mastery.RefMastery.Name}{StringResources.GetString(21950)}{mastery.Level}{StringResources.GetString(21587)}{Game.Player.Level}{StringResources.GetString(21616)}");
                return;
            }

            Logger.Log(LogCategory.Skills,
                $"{StringResources.GetString(21722)}{mastery.RefMastery.Name}{StringResources.GetString(21711)}{mastery.Level}{StringResources.GetString(21744)}{mastery.Level + 1}");
            SkillActions.UpgradeMastery(masteryId);
        }
        catch (Exception ex)
        {
            Logger.Error(StringResources.GetString(21749) + ex.Message);
        }
    }
}
