using vBot.Core.Network.Protocol;
using vBot.Core.Objects;

namespace vBot.Core.Network.Handler.Agent.Action;

/// <summary>A chat line for the client (byte type, string sender, string message): logged and handed to ChatManager's subscribers.</summary>
internal class ChatReceiveHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.ChatReceive;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        var type = (ChatType)packet.ReadByte();
        var sender = packet.ReadString();
        var message = packet.ReadString();
        Log.Notify(LogCategory.Chat, $"[{type}] {sender}: {message}");
        ChatManager.Receive(sender, message, type);
    }
}
