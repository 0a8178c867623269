namespace vBot.Core.Network;

/// <summary>Where a packet goes: to the game client or to the game server.</summary>
public enum PacketDestination : byte
{
    Client = 0,
    Server = 1,
    SERVER = Server,
    Remote = Server,
    ServerBound = Server
}
