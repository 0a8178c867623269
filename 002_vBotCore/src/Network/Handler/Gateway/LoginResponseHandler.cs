using vBot.Core.Network.Protocol;

namespace vBot.Core.Network.Handler.Gateway;

/// <summary>Logs the gateway's answer to the login: the hand-over to an agent server, or the refusal.</summary>
internal class LoginResponseHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.GatewayLoginResponse;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        if (packet.ReadByte() != 1)
        {
            Log.Notify(LogCategory.Login, $"Login refused by the gateway (error {packet.ReadByte()}).");
            return;
        }

        packet.ReadUInt32();
        Log.Notify(LogCategory.Login, $"Login accepted; agent server {packet.ReadString()}:{packet.ReadUInt16()}.");
    }
}
