using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Party;
using vBot.Core.Objects.Spawn;

namespace vBot.Core;

/// <summary>
/// The game session as the proxy sees it: Started once the selected character's data came in,
/// Ready once the client has entered the world, both false again after a disconnect.
/// </summary>
public static partial class Game
{
    /// <summary>Client versions the protocol branches on, oldest first.</summary>
    public enum ClientVersion
    {
        SR_188 = 188,
        SR_554 = 554,
        SR_598 = 598
    }

    public static bool Started { get; set; }

    public static bool Ready { get; set; }

    public static bool IsInGame => Ready;

    /// <summary>True when no game client is attached to the proxy.</summary>
    public static bool Clientless { get; set; }

    public static ClientVersion ClientType { get; set; } = ClientVersion.SR_188;

    /// <summary>The character in the game, from its data packet.</summary>
    public static Player Player { get; set; }

    public static uint UniqueId => Player?.UniqueId ?? 0;

    public static Player GetLocalPlayer() => Player;

    /// <summary>The player's party; empty while not in one.</summary>
    public static Objects.Party.Party Party { get; set; } = new Objects.Party.Party();

    /// <summary>The invitation waiting for an answer, or null.</summary>
    public static AcceptanceRequest AcceptanceRequest { get; set; }

    public static int TickCount => Environment.TickCount;

    /// <summary>The entity the player has selected, or null.</summary>
    public static SpawnedEntity SelectedEntity { get; set; }

    /// <summary>True while the bot talks to an NPC (shop, storage).</summary>
    public static bool IsInteracting { get; set; }

    /// <summary>Sell whole stacks in the shop dialog.</summary>
    public static bool ShopSellMaxEnabled { get; set; }

    /// <summary>Selects an entity: asks the server, and keeps it as SelectedEntity.</summary>
    public static void SelectEntity(SpawnedEntity entity)
    {
        if (entity == null)
            return;
        var packet = new Packet(CustomOpcodes.Select);
        packet.WriteUInt(entity.UniqueId);
        PacketManager.SendPacket(packet, PacketDestination.Server);
        SelectedEntity = entity;
    }

    /// <summary>Opens an NPC's talk with the option (shop, storage ...).</summary>
    public static void BeginTalk(uint npcUniqueId, TalkOption option)
    {
        var packet = new Packet(Network.Protocol.Opcodes.NpcTalk);
        packet.WriteUInt(npcUniqueId);
        packet.WriteByte((byte)option);
        PacketManager.SendPacket(packet, PacketDestination.Server);
        IsInteracting = true;
    }

    public static void EndTalk(uint npcUniqueId)
    {
        var packet = new Packet(Network.Protocol.Opcodes.NpcTalkEnd);
        packet.WriteUInt(npcUniqueId);
        PacketManager.SendPacket(packet, PacketDestination.Server);
        IsInteracting = false;
    }

    /// <summary>Shows a notice in the log (the client's notice area is the game's).</summary>
    public static void ShowNotification(string message) => Log.Notify(message);

    /// <summary>Clears the session's world: spawns, party, invitation, selection.</summary>
    public static void Reset()
    {
        Started = false;
        Ready = false;
        SpawnManager.Clear();
        Party = new Objects.Party.Party();
        AcceptanceRequest = null;
        SelectedEntity = null;
        IsInteracting = false;
        Network.Handler.Agent.Shop.NPCShop.Reset();
    }
}

public enum TalkOption : byte
{
    Store = 1,
    Teleport = 2,
    Storage = 3,
    BionicSellingAllWeapons = 4,
    BionicSellingNormalItems = 5
}
