namespace vBot.Core.Objects;

/// <summary>The player's walk, as the bot stops it.</summary>
public partial class Player
{
    public PlayerMovement Movement { get; } = new PlayerMovement();
}

/// <summary>A walk from Source to Destination; Moving while it lasts.</summary>
public class PlayerMovement
{
    public bool Moving { get; set; }

    public bool HasDestination { get; set; }

    public Position Source { get; set; }

    public Position Destination { get; set; }

    public MovementType Type { get; set; }
}

public enum MovementType : byte
{
    WALK = 0,
    RUNNING = 1
}
