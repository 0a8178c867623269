namespace vBot.Core.Network.Protocol;

/// <summary>
/// Opcodes of the login to the game world, as the proxy and the core's login handlers read them
/// (payloads little-endian, strings as SecurityProtocol writes them). Server answers to a client
/// request 0x6xxx/0x7xxx carry 0xAxxx/0xBxxx.
/// </summary>
public static class Opcodes
{
    /// <summary>Client to gateway: string user, string password, ushort server id.</summary>
    public const ushort GatewayLogin = 0x6101;

    /// <summary>Byte result; 1: uint token, string agent host, ushort agent port; else byte error.</summary>
    public const ushort GatewayLoginResponse = 0xA101;

    /// <summary>Client to agent: uint token, string user, string password.</summary>
    public const ushort AgentAuth = 0x6103;

    /// <summary>Byte result; else byte error.</summary>
    public const ushort AgentAuthResponse = 0xA103;

    /// <summary>Client to agent: byte action (2 = list).</summary>
    public const ushort CharacterList = 0x7007;

    /// <summary>Byte action, byte result, byte count, then count times string name, byte level.</summary>
    public const ushort CharacterListResponse = 0xB007;

    /// <summary>Client to agent: string name.</summary>
    public const ushort CharacterSelect = 0x7001;

    /// <summary>Byte result.</summary>
    public const ushort CharacterSelectResponse = 0xB001;

    /// <summary>
    /// Agent to client: uint unique id, string name, byte level, uint hp, uint max hp, uint mp,
    /// uint max mp, position; then ulong gold, uint skill points, long experience, long experience
    /// of the level, ushort strength, ushort intelligence, byte inventory size, byte item count and
    /// the items (see InventoryItem.FromPacket), byte mastery count and (uint id, byte level) each,
    /// byte skill count and (uint id, bool enabled) each.
    /// </summary>
    public const ushort CharacterData = 0x3013;

    /// <summary>Client to agent, empty: the client has loaded the world.</summary>
    public const ushort GameReady = 0x3012;

    /// <summary>Agent to client: uint unique id of the spawned character.</summary>
    public const ushort CharacterSpawn = 0x3020;

    /// <summary>Client to agent: byte mode. Answered with byte result, then the agent closes.</summary>
    public const ushort Logout = 0x7005;

    public const ushort LogoutResponse = 0xB005;

    /// <summary>Client to agent: byte slot, uint target unique id (0: none).</summary>
    public const ushort ItemUse = 0x704C;

    /// <summary>Byte result; 1: byte slot, ushort amount left.</summary>
    public const ushort ItemUseResponse = 0xB04C;

    /// <summary>Client to agent: byte type (0 inventory), byte from slot, byte to slot, ushort amount.</summary>
    public const ushort ItemMove = 0x7034;

    /// <summary>Byte result; 1: byte type, byte from slot, byte to slot, ushort amount; a pickup: byte 6, the item (InventoryItem.FromPacket; slot 0xFE: gold).</summary>
    public const ushort ItemMoveResponse = 0xB034;

    /// <summary>
    /// Agent to client, a pet summoned: uint unique id, uint reference id, uint owner, byte inventory
    /// size, byte item count and the items (see InventoryItem.FromPacket).
    /// </summary>
    public const ushort CosData = 0x30C8;

    /// <summary>Client to agent: uint npc unique id, byte talk option.</summary>
    public const ushort NpcTalk = 0x7046;

    /// <summary>Client to agent: uint npc unique id.</summary>
    public const ushort NpcTalkEnd = 0x704B;

    /// <summary>Byte result (1: the talk is open); else u16 error.</summary>
    public const ushort NpcTalkResponse = 0xB046;

    /// <summary>Byte result (1: the talk is closed).</summary>
    public const ushort NpcTalkEndResponse = 0xB04B;

    /// <summary>Client to agent: uint npc unique id, byte 0 (open the storage).</summary>
    public const ushort StorageOpen = 0x703C;

    /// <summary>Agent to client: ulong gold in the storage.</summary>
    public const ushort StorageGold = 0x3047;

    /// <summary>Agent to client: byte capacity, byte item count, the items (see InventoryItem.FromPacket).</summary>
    public const ushort StorageItems = 0x3049;

    /// <summary>Client to agent: byte 1, byte accept (1) or refuse (0) of the pending invitation.</summary>
    public const ushort AcceptanceResponse = 0x3080;

    /// <summary>Client to agent: byte 1, byte action (1 attack, 2 pick up, 4 cast), uint id, byte target kind, target.</summary>
    public const ushort Action = 0x7074;

    /// <summary>Client to agent: byte chat type, byte 1, string receiver (private only), string message.</summary>
    public const ushort ChatRequest = 0x7025;

    /// <summary>Byte result; else byte error (3: no such character in the world).</summary>
    public const ushort ChatResponse = 0xB025;

    /// <summary>Agent to client: byte chat type, string sender, string message.</summary>
    public const ushort ChatReceive = 0x3026;

    /// <summary>Client to agent: byte 1, ushort region, float x, y, z offsets.</summary>
    public const ushort Movement = 0x7021;

    /// <summary>Agent to client: uint unique id, byte 1, ushort region, float x, y, z offsets (the destination).</summary>
    public const ushort EntityMovement = 0xB021;

    /// <summary>Client to agent: byte 1.</summary>
    public const ushort Berzerk = 0x70A7;

    /// <summary>Client to agent: uint quest id.</summary>
    public const ushort QuestAbandon = 0x70D9;

    /// <summary>Client to agent: uint npc unique id (the teleporter the return point is set at).</summary>
    public const ushort SetReturnPoint = 0x7059;

    /// <summary>
    /// Agent to client: byte kind (1 monster, 2 NPC, 3 player, 4 item, 5 portal), uint unique id,
    /// uint reference id, position; a monster then byte rarity, uint hp; a player string name,
    /// byte job, string guild; an item ushort amount, uint owner id; a portal string owner.
    /// </summary>
    public const ushort EntitySpawn = 0x3015;

    /// <summary>Agent to client: uint unique id.</summary>
    public const ushort EntityDespawn = 0x3016;

    /// <summary>Agent to client: uint unique id, uint hp, uint mp.</summary>
    public const ushort EntityHealth = 0x3057;

    /// <summary>Agent to client: uint unique id, byte life state.</summary>
    public const ushort EntityLifeState = 0x30BF;

    /// <summary>Agent to client: byte level, long experience, long experience of the level.</summary>
    public const ushort Experience = 0x3056;

    /// <summary>Agent to client: ulong gold.</summary>
    public const ushort Gold = 0x304E;
}
