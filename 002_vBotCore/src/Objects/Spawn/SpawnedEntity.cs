namespace vBot.Core.Objects.Spawn;

/// <summary>Anything the server spawned near the player, keyed by its unique id.</summary>
public class SpawnedEntity
{
    public uint UniqueId { get; set; }

    /// <summary>Reference object id (RefObjChar or RefObjItem).</summary>
    public uint Id { get; set; }

    public PlayerMovement Movement { get; } = new PlayerMovement();

    public EntityState State { get; } = new EntityState();

    public Position Position { get => Movement.Source; set => Movement.Source = value; }

    public double DistanceToPlayer => Position.DistanceToPlayer();

    public override string ToString() => $"{GetType().Name} {UniqueId}";
}
