/*
 * Passes client-bound packets to PlayerFactory.Process once their first byte is read. That byte
 * must be 1; any other value drops the packet.
 */
using vBot.Core.Network;
using vBot.Core.Network.Handler.Agent.Action;

namespace vBot.Core.Network.Handler.Agent.Action;

internal class ZeroStatusHandler : IPacketHandler
{
    public void Invoke(Packet packet)
    {
        if (packet.ReadUInt8() != 1)
            return;

        PlayerFactory.Process(packet);
    }

    public ushort Opcode => (ushort)ConstantProvider.ned(367);
    public PacketDestination Destination => PacketDestination.Client;
}
