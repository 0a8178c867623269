namespace vBot.Core.Objects;

/// <summary>The character in the game; only what entering the world fills.</summary>
public partial class Player
{
    public uint UniqueId { get; set; }

    public string Name { get; set; }

    public byte Level { get; set; }

    public int Health { get; set; }

    public int MaximumHealth { get; set; }

    public int Mana { get; set; }

    public int MaximumMana { get; set; }

    public Position Position { get; set; }
}
