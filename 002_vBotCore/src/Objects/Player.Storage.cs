namespace vBot.Core.Objects;

public partial class Player
{
    /// <summary>The storage the server sent when it was opened at an NPC; null while none is open.</summary>
    public Inventory.Storage Storage { get; set; }

    /// <summary>Walks to the destination (MoveTo); the two flags change nothing in the server's walk.</summary>
    public bool MoveTo(Position destination, bool wait, bool useNavMesh) => MoveTo(destination);
}
