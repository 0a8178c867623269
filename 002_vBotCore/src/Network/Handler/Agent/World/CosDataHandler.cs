using vBot.Core.Network.Protocol;
using vBot.Core.Objects;
using vBot.Core.Objects.Cos;

namespace vBot.Core.Network.Handler.Agent.World;

/// <summary>
/// A pet summoned (Opcodes.CosData): a job transport of the character (its record's code name holds
/// "COS_T_", as its ticket's holds "_COS_T_") becomes Player.JobTransport, with its inventory.
/// </summary>
internal class CosDataHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.CosData;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        var transport = new JobTransport { UniqueId = packet.ReadUInt(), Id = packet.ReadUInt(), OwnerUniqueId = packet.ReadUInt() };
        var player = Game.Player;
        if (player == null || transport.OwnerUniqueId != player.UniqueId || transport.Record?.CodeName?.IndexOf("COS_T_", StringComparison.OrdinalIgnoreCase) is not >= 0)
            return;
        transport.Inventory.Capacity = packet.ReadByte();
        for (int count = packet.ReadByte(); count > 0; count--)
            transport.Inventory.Add(InventoryItem.FromPacket(packet));
        player.JobTransport = transport;
    }
}
