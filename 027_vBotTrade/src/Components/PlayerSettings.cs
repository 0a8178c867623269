/*
 * Exposes per-player settings as static properties. Most of them read and write PlayerConfig under
 * a key from Strings.Get, with a default from Constants.Get or a literal when nothing is stored.
 * List settings are converted to and from text by StoredItem and Waypoint, and array settings by
 * PlayerConfig's array methods with a separator. PathsByName keeps one key per group name listed
 * in PathGroups.Names. Some setters clamp or replace the incoming value before storing it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using vBot.Core;

namespace vBot.Trade.Components;

internal static class PlayerSettings
{
    public static string StringSetting
    {
        get => PlayerConfig.Get(Strings.Get(10329), "");
        set => PlayerConfig.Set(Strings.Get(9450), value);
    }

    public static bool EnabledFlag
    {
        get => PlayerConfig.Get(Strings.Get(9461), Constants.Get(0) != 0);
        set => PlayerConfig.Set(Strings.Get(9438), value);
    }

    /// <summary>
    /// Reads no stored value; the result depends only on Constants.Get(0).
    /// </summary>
    public static bool AlwaysDisabled
    {
        get => Constants.Get(0) != 0;
    }

    public static bool ActiveFlag
    {
        get => PlayerConfig.Get(Strings.Get(12631), Constants.Get(0) != 0);
        set => PlayerConfig.Set(Strings.Get(12596), value);
    }

    public static int LevelSetting
    {
        get => PlayerConfig.Get(Strings.Get(13031), Constants.Get(0));
        set => PlayerConfig.Set(Strings.Get(13017), value);
    }

    public static bool VisibleFlag
    {
        get => PlayerConfig.Get(Strings.Get(12987), Constants.Get(0) != 0);
        set => PlayerConfig.Set(Strings.Get(12932), value);
    }

    public static bool LockedFlag
    {
        get => Constants.Get(0) != 0;
        set => PlayerConfig.Set(Strings.Get(12909), Constants.Get(0) != 0);
    }

    public static bool ResetFlag
    {
        get => Constants.Get(0) != 0;
        set => PlayerConfig.Set(Strings.Get(12918), Constants.Get(0) != 0);
    }

    public static bool ClearedFlag
    {
        get => Constants.Get(0) != 0;
        set => PlayerConfig.Set(Strings.Get(12884), Constants.Get(0) != 0);
    }

    public static int MinimumCount
    {
        get => PlayerConfig.Get(Strings.Get(12863), Constants.Get(75));
        // Values below Constants.Get(2) are raised to it before storing, so the stored count never
        // falls under that floor; larger values are stored as given.
        set => PlayerConfig.Set(Strings.Get(12817), (value < Constants.Get(2)) ? Constants.Get(2) : value);
    }

    public static bool PausedFlag
    {
        get => Constants.Get(0) != 0;
        set => PlayerConfig.Set(Strings.Get(13299), Constants.Get(0) != 0);
    }

    public static bool StoppedFlag
    {
        get => Constants.Get(0) != 0;
        set => PlayerConfig.Set(Strings.Get(13268), Constants.Get(0) != 0);
    }

    public static bool SkippedFlag
    {
        get => Constants.Get(0) != 0;
        set => PlayerConfig.Set(Strings.Get(13241), Constants.Get(0) != 0);
    }

    public static bool HiddenFlag
    {
        get => Constants.Get(0) != 0;
        set => PlayerConfig.Set(Strings.Get(13161), Constants.Get(0) != 0);
    }

    public static bool TooltipFlag
    {
        get => PlayerConfig.Get(Strings.Get(13111), Constants.Get(0) != 0);
        set => PlayerConfig.Set(Strings.Get(274), value);
    }

    public static bool SoundFlag
    {
        get => PlayerConfig.Get(Strings.Get(735), Constants.Get(0) != 0);
        set => PlayerConfig.Set(Strings.Get(951), value);
    }

    public static int RetryCount
    {
        get => PlayerConfig.Get(Strings.Get(924), Constants.Get(0));
        set => PlayerConfig.Set(Strings.Get(888), value);
    }

    public static List<StoredItem> StoredItems
    {
        // Each read parses the stored text into a new list, so editing the returned list changes
        // nothing until it is assigned back through the setter.
        get => StoredItem.ParseItems(PlayerConfig.Get(Strings.Get(836), ""));
        set => PlayerConfig.Set(Strings.Get(836), StoredItem.Serialize(value));
    }

    public static int SlotIndex
    {
        get => PlayerConfig.Get(Strings.Get(790), Constants.Get(10));
        // Only zero is replaced, by Constants.Get(2); negative and all other values are stored
        // unchanged.
        set => PlayerConfig.Set(Strings.Get(1224), (value == 0) ? Constants.Get(2) : value);
    }

    public static int SelectedIndex
    {
        // Defaults to the literal -1, while the other integer settings take their default from
        // Constants.Get.
        get => PlayerConfig.Get(Strings.Get(1192), -1);
        set => PlayerConfig.Set(Strings.Get(1161), value);
    }

    public static int Offset
    {
        get => PlayerConfig.Get(Strings.Get(1129), Constants.Get(0));
        set => PlayerConfig.Set(Strings.Get(1140), value);
    }

    public static bool CompactFlag
    {
        get => PlayerConfig.Get(Strings.Get(1119), Constants.Get(0) != 0);
        set => PlayerConfig.Set(Strings.Get(1072), value);
    }

    public static int Tier
    {
        get => PlayerConfig.Get(Strings.Get(1046), Constants.Get(0));
        set => PlayerConfig.Set(Strings.Get(1520), value);
    }

    public static int Limit
    {
        get => PlayerConfig.Get(Strings.Get(1498), Constants.Get(0));
        set => PlayerConfig.Set(Strings.Get(1465), value);
    }

    /// <summary>
    /// Calls TradePanels.Reset with -1 first, then sets the primary and secondary panels to the
    /// same constant; no stored setting is changed.
    /// </summary>
    public static void ResetPanels()
    {
        TradePanels.Reset(-1);
        TradePanels.SetPrimary(Constants.Get(0));
        TradePanels.SetSecondary(Constants.Get(0));
    }

    public static List<Waypoint> Waypoints
    {
        // As with StoredItems, each read returns a freshly parsed list, and changes persist only
        // through the setter.
        get => Waypoint.ParseWaypoints(PlayerConfig.Get(Strings.Get(1432), ""));
        set => PlayerConfig.Set(Strings.Get(1432), Waypoint.SerializeWaypoints(value));
    }

    public static uint SerialNumber
    {
        // InventoryHelper.FindTransportItem compares this value with Constants.Get(0) before using
        // it as an item id.
        get => PlayerConfig.Get(Strings.Get(1398), (uint)Constants.Get(0));
        set => PlayerConfig.Set(Strings.Get(1398), value);
    }

    public static int Priority
    {
        get => PlayerConfig.Get(Strings.Get(1292), Constants.Get(0));
        set => PlayerConfig.Set(Strings.Get(1303), value);
    }

    public static bool AutoCollectFlag
    {
        get => PlayerConfig.Get(Strings.Get(1778), Constants.Get(0) != 0);
        set => PlayerConfig.Set(Strings.Get(1757), value);
    }

    public static bool AutoSellFlag
    {
        get => PlayerConfig.Get(Strings.Get(1720), Constants.Get(0) != 0);
        set => PlayerConfig.Set(Strings.Get(1691), value);
    }

    public static bool AutoRepairFlag
    {
        get => PlayerConfig.Get(Strings.Get(1662), Constants.Get(0) != 0);
        set => PlayerConfig.Set(Strings.Get(1625), value);
    }

    public static List<string> ExcludedNames
    {
        get
        {
            // Splits the stored array on the char Constants.Get(76), then appends the
            // Strings.Get(1551) entry if it is missing, so the returned list always contains it
            // whatever was stored.
            List<string> names = PlayerConfig.GetArray<string>(Strings.Get(1572), (char)Constants.Get(76)).ToList();
            if (!names.Contains(Strings.Get(1551)))
                names.Add(Strings.Get(1551));
            return names;
        }
        set => PlayerConfig.SetArray(Strings.Get(2034), value, Strings.Get(2013));
    }

    public static Dictionary<string, List<string>> PathsByName
    {
        get
        {
            // Constants.Get(21) is only the starting capacity; the dictionary grows beyond it as
            // needed.
            var result = new Dictionary<string, List<string>>(Constants.Get(21));
            foreach (string name in PathGroups.Names)
            {
                // Each group's key is the Strings.Get(2015) prefix followed by the group name, and
                // its value is split on the char Constants.Get(48).
                string[] paths = PlayerConfig.GetArray<string>(string.Concat(Strings.Get(2015), name), (char)Constants.Get(48));
                // Paths whose file no longer exists on disk are left out of the result; the stored
                // array itself is not rewritten.
                List<string> existing = paths.Where(File.Exists).ToList() ?? new List<string>();
                // Dictionary.Add throws ArgumentException if PathGroups.Names contains the same
                // name twice.
                result.Add(name, existing);
            }

            return result;
        }
        set
        {
            // Each entry is stored under the Strings.Get(1979) prefix plus its key; stored arrays
            // for groups absent from value are not cleared.
            foreach (KeyValuePair<string, List<string>> entry in value)
                PlayerConfig.SetArray(string.Concat(Strings.Get(1979), entry.Key), entry.Value, Strings.Get(1927));

            // The name list is replaced with value's keys, so the getter afterwards iterates only
            // those groups.
            PathGroups.Names = value.Keys.ToList();
        }
    }
}
