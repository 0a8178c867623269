using System.Collections.Generic;
using System.Linq;
using vBot.Core;
using vBot.Core.Objects.Quests;
using vBot.Quest.Data;

namespace vBot.Quest.Engine;

/// <summary>
/// Auto quest: takes the next quest the character can accept (QuestStore.GetAvailableQuests for
/// its level and quest log) into its QuestState, and hands it to the delivery engine.
/// </summary>
public class AutoQuestController
{
    private readonly QuestStore _store;
    private bool _enabled;

    public AutoQuestController(QuestStore store)
    {
        _store = store;
    }

    public QuestState State { get; } = new QuestState();

    public bool IsRunning => State.IsActive;

    public bool IsEnabled => _enabled;

    public void SetEnabled(bool enabled) => _enabled = enabled;

    /// <summary>The quests the character can take now; all of them when no character is in the game.</summary>
    public List<QuestDefinition> GetAvailableQuests()
    {
        var (active, completed) = QuestLogIds();
        return _store.GetAvailableQuests(Game.Player?.Level ?? int.MaxValue, completed, active);
    }

    /// <summary>
    /// The quest log's ids: the quests running, and those done (CompletedQuests, and those the core's
    /// quest update keeps in ActiveQuests with the status Completed).
    /// </summary>
    internal static (HashSet<uint> Active, HashSet<uint> Completed) QuestLogIds()
    {
        var log = Game.Player?.QuestLog;
        var quests = log?.ActiveQuests.ToArray() ?? new KeyValuePair<uint, ActiveQuest>[0];
        var completed = new HashSet<uint>((log?.CompletedQuests ?? new uint[0]).Concat(quests.Where(q => q.Value.Status == QuestStatus.Completed).Select(q => q.Key)));
        return (new HashSet<uint>(quests.Select(q => q.Key).Where(id => !completed.Contains(id))), completed);
    }

    /// <summary>Takes the first available quest and starts its delivery; false when there is none.</summary>
    public bool Start(QuestDeliveryEngine engine)
    {
        SetEnabled(true);
        var quest = GetAvailableQuests().FirstOrDefault();
        if (quest == null)
            return false;

        State.Start();
        State.Data = quest;
        State.Title = quest.Name;
        State.IsActive = true;
        engine?.Deliver(quest);
        return true;
    }

    public void Stop()
    {
        State.IsActive = false;
    }

    public void ClearState()
    {
        State.Data = null;
        State.StepIndex = 0;
    }

    public void Reset()
    {
        State.Reset();
    }
}
