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

    /// <summary>Agent to client: uint unique id, string name, byte level, uint hp, uint max hp, uint mp, uint max mp, position.</summary>
    public const ushort CharacterData = 0x3013;

    /// <summary>Client to agent, empty: the client has loaded the world.</summary>
    public const ushort GameReady = 0x3012;

    /// <summary>Agent to client: uint unique id of the spawned character.</summary>
    public const ushort CharacterSpawn = 0x3020;

    /// <summary>Client to agent: byte mode. Answered with byte result, then the agent closes.</summary>
    public const ushort Logout = 0x7005;

    public const ushort LogoutResponse = 0xB005;
}
