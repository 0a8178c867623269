using System.Collections.Generic;
using System.Linq;
using vBot.Core;
using vBot.Core.Event;
using vBot.Core.Objects;
using vBot.Core.Objects.Skill;

namespace vBot.Scripting.API;

/// <summary>
/// Script-facing masteries API. Wraps the core <see cref="Skills"/> data so scripts
/// can list, query and level up masteries.
/// </summary>
public static class Masteries
{
    /// <summary>
    /// This is null when there is no player; lookups then return null or an empty list, and
    /// level-up calls return false.
    /// </summary>
    private static Skills PlayerSkills => Game.Player?.Skills;

    /// <summary>
    /// List every mastery the player currently has.
    /// </summary>
    public static List<MasteryInfoData> GetAll()
    {
        var list = PlayerSkills?.Masteries;
        if (list == null) return new List<MasteryInfoData>();
        return list.Where(m => m != null).Select(m => new MasteryInfoData(m)).ToList();
    }

    /// <summary>
    /// Get a mastery by id (or null if not found).
    /// </summary>
    public static MasteryInfoData GetById(uint masteryId)
    {
        var info = PlayerSkills?.GetMasteryInfoById(masteryId);
        return info == null ? null : new MasteryInfoData(info);
    }

    /// <summary>
    /// Get a mastery by name (case-insensitive).
    /// </summary>
    public static MasteryInfoData GetByName(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        var info = PlayerSkills?.Masteries?.FirstOrDefault(x => x?.Record != null && string.Equals(x.Record.Name, name, System.StringComparison.OrdinalIgnoreCase));
        return info == null ? null : new MasteryInfoData(info);
    }

    /// <summary>
    /// Request a single mastery to be leveled up by the given number of levels.
    /// </summary>
    public static bool LevelUp(uint masteryId, int levels = 1)
    {
        // Id 0 and a levels value below 1 are rejected before any lookup.
        if (masteryId == 0 || levels < 1) return false;
        if (PlayerSkills?.GetMasteryInfoById(masteryId) == null)
        {
            vBot.Scripting.API.Log.Warn($"Masteries.LevelUp: mastery {masteryId} not found");
            return false;
        }

        // True only means the request event was fired. The level-up itself is left to whatever
        // handles the event.
        EventManager.FireEvent("Scripting.Mastery.LevelUp", masteryId, levels);
        return true;
    }

    /// <summary>
    /// Request a single mastery to be leveled up by name.
    /// </summary>
    public static bool LevelUp(string name, int levels = 1)
    {
        var info = GetByName(name);
        // The name must equal the mastery name, ignoring case; substrings do not match, unlike the
        // inventory name search.
        return info != null && LevelUp(info.Id, levels);
    }

    /// <summary>
    /// Request a single mastery to be leveled up to the maximum.
    /// </summary>
    public static bool LevelUpMax(uint masteryId)
    {
        if (masteryId == 0) return false;
        if (PlayerSkills?.GetMasteryInfoById(masteryId) == null)
        {
            vBot.Scripting.API.Log.Warn($"Masteries.LevelUpMax: mastery {masteryId} not found");
            return false;
        }

        EventManager.FireEvent("Scripting.Mastery.LevelUpMax", masteryId);
        return true;
    }

    /// <summary>
    /// Request a single mastery to be leveled up to the maximum, by name.
    /// </summary>
    public static bool LevelUpMax(string name)
    {
        var info = GetByName(name);
        return info != null && LevelUpMax(info.Id);
    }

    /// <summary>
    /// Start the auto-upgrade loop.
    /// </summary>
    public static bool StartAutoUpgrade()
    {
        // This always returns true, with no check for a player or that the loop actually started.
        EventManager.FireEvent("Scripting.Mastery.StartAutoUpgrade");
        return true;
    }

    /// <summary>
    /// Setting key holding the mastery ids enabled for auto-upgrade.
    /// </summary>
    private const string CfgAutoMasteryEnabled = "vBot.Skills.AutoMastery_Enabled";

    /// <summary>
    /// Stop the auto-upgrade loop.
    /// </summary>
    public static bool StopAutoUpgrade()
    {
        EventManager.FireEvent("Scripting.Mastery.StopAutoUpgrade");
        return true;
    }

    /// <summary>
    /// True when the auto-upgrade loop is running (any id is enabled).
    /// Reads <c>vBot.Skills.AutoMastery_Enabled</c> directly.
    /// </summary>
    public static bool AutoUpgradeEnabled
    {
        get
        {
            // The setting holds comma-separated ids, and a missing or empty value counts as off.
            var enabled = PlayerConfig.GetArray<string>(CfgAutoMasteryEnabled, ',');
            return enabled != null && enabled.Length > 0;
        }
        set
        {
            // The setter only fires an event. The getter reads the saved setting, not the result
            // of this call.
            if (value) StartAutoUpgrade();
            else StopAutoUpgrade();
        }
    }
}
