/*
 * Inspects server-bound packets. Only when the first three bytes are 1, 4 and 2, in that order,
 * does it push a chat message naming the fourth byte as the pressed skill.
 */
using vBot.Core.Network;
using vBot.Core.Network.Handler.Agent.Action;

namespace vBot.Core.Network.Handler.Agent.Action;

internal class PacketLogHandler : IPacketHandler
{
    public void Invoke(Packet packet)
    {
        if (packet.ReadUInt8() != 1)
            return;

        if (packet.ReadUInt8() != 4)
            return;

        if (packet.ReadUInt8() != 2)
            return;

        byte unk = packet.ReadUInt8();

        string msg = string.Format("We've manually pressed skill numbered with {0}.", unk);
        App.Core.ChatManager.Push(msg);
    }

    public ushort Opcode => (ushort)ConstantProvider.ned(206);
    public PacketDestination Destination => PacketDestination.Server;
}
