/*
 * Transport pet whose Dismount first sends the server a packet holding a zero byte and the pet's
 * unique id, then returns the base Dismount result.
 */
using vBot.Core.Components;
using vBot.Core.Interfaces.Entities;
using vBot.Core.Objects.Partying;
using vBot.Core.Network;

namespace vBot.Core.Objects.Cos;

public class Transport : Cos
{
    /// <inheritdoc />
    public override bool Dismount()
    {
        var packet = new Packet((ushort)ConstantProvider.ned(221));

        packet.WriteByte(0);

        packet.WriteUInt(UniqueId);

        PacketManager.SendPacket(packet, PacketDestination.Server);

        return base.Dismount();
    }
}
