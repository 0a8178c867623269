using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;

namespace vBot.Notifications.Components;

/// <summary>
/// The alarms behind the handlers NotificationPlugin registers: each alarm is on when alarms are
/// enabled and its own box is checked (PlayerConfig "vBot.Notifications.&lt;alarm&gt;"); a raised
/// alarm plays the system sound SoundRepeat times, is logged and kept in Records for the view.
/// </summary>
public static class NotificationManager
{
    public const string KeyPrefix = "vBot.Notifications.";
    public const string InventoryFullAlarm = "InventoryFull";

    private static readonly HashSet<uint> _alertedBionics = new();
    private static readonly List<string> _records = new();

    /// <summary>Raised with the alarm's name and text after an alarm went off.</summary>
    public static event Action<string, string> AlarmRaised;

    public static bool AlarmsEnabled => PlayerConfig.Get(KeyPrefix + "Enabled", false);

    public static SoundRepeatCount SoundRepeat => PlayerConfig.GetEnum(KeyPrefix + "SoundRepeat", SoundRepeatCount.Once);

    public static List<uint> WatchedUniques => PlayerConfig.GetArray<uint>(KeyPrefix + "UniqueMonsters").ToList();

    public static List<string> Records
    {
        get { lock (_records) return _records.ToList(); }
    }

    public static bool IsEnabled(string alarm) => AlarmsEnabled && PlayerConfig.Get(KeyPrefix + alarm, false);

    public static void ResetState()
    {
        lock (_alertedBionics)
            _alertedBionics.Clear();
    }

    public static void ClearBionicAlerts(SpawnedBionic bionic)
    {
        if (bionic == null)
            return;
        lock (_alertedBionics)
            _alertedBionics.Remove(bionic.UniqueId);
    }

    public static void ResetBionicAlerts(SpawnedBionic bionic) => ClearBionicAlerts(bionic);

    public static void LogEntityAlert(SpawnedEntity entity)
    {
        if (entity is SpawnedBionic bionic)
            NotifyPlayerEntered(bionic);
    }

    /// <summary>
    /// A watched unique monster raises UniqueMonsterAlarm1..5 by its place in the watch list; a
    /// player with a job raises the Hunter/Trader/Thief alarm. Each spawn alarms once until it is
    /// cleared.
    /// </summary>
    public static void NotifyPlayerEntered(SpawnedBionic bionic)
    {
        if (bionic == null)
            return;

        AlarmType? alarm = null;
        string text = null;
        if (bionic is SpawnedMonster monster && monster.Record != null)
        {
            int index = WatchedUniques.IndexOf(monster.Record.ID);
            if (index < 0)
                return;
            alarm = (AlarmType)Math.Min(index, (int)AlarmType.UniqueMonsterAlarm5);
            text = "Unique monster appeared: " + monster.Record.GetRealName();
        }
        else if (bionic is SpawnedPlayer player)
        {
            alarm = player.JobType switch
            {
                JobType.Hunter => AlarmType.HunterPlayerDetected,
                JobType.Trader => AlarmType.TraderPlayerDetected,
                JobType.Thief => AlarmType.ThiefPlayerDetected,
                _ => null
            };
            text = "Player nearby: " + player.Name;
        }

        if (alarm == null)
            return;
        lock (_alertedBionics)
        {
            if (!_alertedBionics.Add(bionic.UniqueId))
                return;
        }
        Raise(alarm.Value, text);
    }

    public static void ClearAlertRecords()
    {
        lock (_records)
            _records.Clear();
    }

    public static void NotifyChatMessage(string sender, string message, ChatType type)
    {
        if (type == ChatType.Private)
            Raise(AlarmType.PrivateMessage, $"Private message from {sender}: {message}");
    }

    /// <summary>A player that targets the character raises PlayerAttack.</summary>
    public static void NotifyTargetChanged(uint sourceId, uint targetId, uint skillId, int damage, bool critical)
    {
        if (Game.Player == null || targetId != Game.Player.UniqueId)
            return;
        if (SpawnManager.TryGetEntity<SpawnedPlayer>(sourceId, out var player))
            Raise(AlarmType.PlayerAttack, "Attacked by " + player.Name);
    }

    public static void CheckNearbyPlayer()
    {
        if (SpawnManager.TryGetEntities<SpawnedPlayer>(out var players))
            foreach (var player in players)
                NotifyPlayerEntered(player);
    }

    public static void NotifyWarning() => Raise(AlarmType.DeathNotification, "The character died.");

    /// <summary>A higher plus level after alchemy is a success, the same or lower a failure.</summary>
    public static void NotifyAlchemyResult(InventoryItem oldItem, InventoryItem newItem, AlchemyType type)
    {
        if (oldItem == null || newItem == null)
            return;
        string name = newItem.Record?.GetRealName() ?? newItem.ItemId.ToString();
        if (newItem.OptLevel > oldItem.OptLevel)
            Raise(AlarmType.AlchemySuccess, $"Alchemy succeeded: {name} +{newItem.OptLevel}");
        else
            Raise(AlarmType.AlchemyFailure, $"Alchemy failed: {name} +{newItem.OptLevel}");
    }

    public static void NotifyItemChanged(InventoryItem oldItem, InventoryItem newItem, AlchemyType type) => NotifyAlchemyResult(oldItem, newItem, type);

    /// <summary>An item placed in the inventory checks whether it is now full.</summary>
    public static void NotifyItemSlot(InventoryItem item, byte slot)
    {
        if (Game.Player?.Inventory?.Full == true)
            NotifyInventoryFull();
    }

    public static void NotifyItemRemoved(InventoryItem item, AlchemyType type)
    {
        if (item != null)
            Raise(AlarmType.AlchemyDestroyed, "Item destroyed by alchemy: " + (item.Record?.GetRealName() ?? item.ItemId.ToString()));
    }

    public static void NotifyInventoryFull() => Raise(InventoryFullAlarm, "The inventory is full.");

    public static void Raise(AlarmType alarm, string text) => Raise(alarm.ToString(), text);

    public static void Raise(string alarm, string text)
    {
        if (!IsEnabled(alarm))
            return;

        lock (_records)
            _records.Add($"[{DateTime.Now:HH:mm:ss}] {text}");
        Log.Notify("[Notifications] " + text);
        for (int i = 0; i < (int)SoundRepeat; i++)
            System.Media.SystemSounds.Exclamation.Play();
        AlarmRaised?.Invoke(alarm, text);
    }
}
