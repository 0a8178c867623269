using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects.Cos;
using vBot.Core.Objects.Quests;
using vBot.Core.Objects.Skill;

namespace vBot.Core.Objects;

/// <summary>The character in the game, as the server's packets fill it.</summary>
public partial class Player
{
    public uint UniqueId { get; set; }

    /// <summary>The unique id, as some callers name it.</summary>
    public uint Id => UniqueId;

    /// <summary>Reference id of the character's model (RefObjChar).</summary>
    public uint RefObjId { get; set; }

    public string Name { get; set; }

    public byte Level { get; set; }

    public byte MaxLevel { get; set; }

    public int Health { get; set; }

    public int MaximumHealth { get; set; }

    public int Mana { get; set; }

    public int MaximumMana { get; set; }

    public int Healthpoints => Health;

    public int CurMP => Mana;

    public Position Position { get => Movement.Source; set => Movement.Source = value; }

    public EntityState State { get; } = new EntityState();

    public BadEffect BadEffects { get => State.BadEffects; set => State.BadEffects = value; }

    public CharacterInventory Inventory { get; } = new CharacterInventory();

    public Skill.Skills Skills { get; } = new Skill.Skills();

    public Skill.Skills MasteryTree => Skills;

    public List<MasteryInfo> Masteries => Skills.Masteries;

    public QuestLog QuestLog { get; } = new QuestLog();

    public Abilities Abilities { get; } = new Abilities();

    /// <summary>The player's pets by kind; null when none is summoned.</summary>
    public Transport Transport { get; set; }

    public JobTransport JobTransport { get; set; }

    public Growth Growth { get; set; }

    public Fellow Fellow { get; set; }

    /// <summary>The pet summoned last, of any kind.</summary>
    public Cos.Cos Cos => (Cos.Cos)Transport ?? (Cos.Cos)JobTransport ?? (Cos.Cos)Growth ?? Fellow;

    /// <summary>The ridden transport.</summary>
    public Cos.Cos Vehicle => (Cos.Cos)Transport ?? JobTransport;

    public bool HasActiveVehicle => Vehicle != null;

    public bool OnTransport => HasActiveVehicle;

    public ObjectCountry Race => Game.ReferenceManager?.GetCharObj(RefObjId)?.Country ?? ObjectCountry.Chinese;

    public JobType JobType { get; set; }

    /// <summary>The capture-the-flag team (255: none) and its name.</summary>
    public byte CtfTeam { get; set; } = 255;

    public string CtfTeamName { get; set; }

    public Teleportation Teleportation { get; } = new Teleportation();

    public uint TargetId { get; set; }

    public float RawSpeed { get; set; }

    public bool IsInDungeon => Position.Region.IsDungeon;

    public bool IsWalking => Movement.Moving;

    /// <summary>True while the bot talks to an NPC (shop, storage).</summary>
    public bool IsBusy => Game.IsInteracting;

    /// <summary>A component of the player by type (QuestLog, CharacterInventory, Skills ...).</summary>
    public T GetComponent<T>() where T : class => QuestLog as T ?? Inventory as T ?? Skills as T ?? Abilities as T;

    public override string ToString() => Name;

    public static Player GetPlayer() => Game.Player;
}

/// <summary>Whether the player is between a teleport's start and its arrival.</summary>
public class Teleportation
{
    public bool IsTeleporting { get; set; }
}
