namespace vBot.Core.Objects;

/// <summary>The character in the game; only what entering the world fills.</summary>
public partial class Player
{
    public uint UniqueId { get; set; }

    public string Name { get; set; }

    public byte Level { get; set; }

    public uint Health { get; set; }

    public uint MaximumHealth { get; set; }

    public uint Mana { get; set; }

    public uint MaximumMana { get; set; }

    public Position Position { get; set; }
}
