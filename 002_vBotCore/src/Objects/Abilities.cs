namespace vBot.Core.Objects;

/// <summary>The ability pets (item pickers) in the player's active slots.</summary>
public class Abilities
{
    private readonly Dictionary<ActiveSlot, Cos.Cos> _active = new();

    public Cos.Cos GetActiveAbility(ActiveSlot slot) => _active.TryGetValue(slot, out var cos) ? cos : null;

    public void SetActiveAbility(ActiveSlot slot, Cos.Cos cos)
    {
        if (cos == null) _active.Remove(slot);
        else _active[slot] = cos;
    }
}

public enum ActiveSlot : byte
{
    Slot1 = 1,
    Slot2,
    Slot3,
    Slot4
}
