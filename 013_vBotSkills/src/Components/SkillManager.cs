namespace vBot.Skills.Components;
using vBot.Core;

/// <summary>
/// The work SkillAutomation tracks: masteries queued for an upgrade and the last levels reported.
/// A scheduled update or check raises each enabled mastery in turn (SkillAutomation.TryUpgradeSkill).
/// </summary>
internal sealed class SkillManager
{
    private readonly Dictionary<uint, SkillFlags> _queued = new();

    internal ushort MasteryLevel { get; private set; }

    internal ushort Tier { get; private set; }

    internal ushort Rank { get; private set; }

    internal IReadOnlyDictionary<uint, SkillFlags> Queued => _queued;

    internal void Enqueue(uint id, SkillFlags flags)
    {
        lock (_queued)
            _queued[id] = _queued.TryGetValue(id, out var old) ? old | flags : flags;
    }

    internal void Remove(uint id)
    {
        lock (_queued)
            _queued.Remove(id);
    }

    internal void Clear() => Reset();

    internal void Reset()
    {
        lock (_queued)
            _queued.Clear();
    }

    internal void SetMasteryLevel(ushort level) => MasteryLevel = level;

    internal void SetTier(ushort tier) => Tier = tier;

    internal void SetRank(ushort rank) => Rank = rank;

    internal void Notify(uint id, string message) => Logger.Trace(message + id);

    internal void Schedule(DateTime at, SkillFlags flags)
    {
        if ((flags & (SkillFlags.Update | SkillFlags.Check)) == 0)
            return;

        List<uint> ids;
        lock (_queued)
        {
            ids = SkillAutomation.ExpandedAutoSkillIds.Union(_queued.Keys).ToList();
            _queued.Clear();
        }

        foreach (uint id in ids)
            SkillAutomation.TryUpgradeSkill(id);
    }
}
