namespace vBot.Core.Network;

/// <summary>Replaces a packet of its opcode going to its destination before it is forwarded; null drops it.</summary>
public interface IPacketHook
{
    ushort Opcode { get; }

    PacketDestination Destination { get; }

    Packet ReplacePacket(Packet packet);
}
