namespace vBot.Core.Network;

/// <summary>Runs on every packet of its opcode going to its destination, before it is forwarded.</summary>
public interface IPacketHandler
{
    ushort Opcode { get; }

    PacketDestination Destination { get; }

    void Invoke(Packet packet);
}
