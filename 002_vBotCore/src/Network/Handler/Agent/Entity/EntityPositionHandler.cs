/*
 * Reads an entity id and a position from a server packet and hands the position to
 * Movement.LocalPosition, either for the local player or for an entity found in SpawnManager.
 */
#region

using vBot.Core.Components;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using vBot.Core.Utils;

#endregion

namespace vBot.Core.Network.Handler.Agent.Entity;

internal class EntityPositionHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ConstantProvider.ned(338);
    public PacketDestination Destination => PacketDestination.SERVER;

    public void Invoke(Packet packet)
    {
        // The id is read before the position, which must match the field order in the packet.
        var entityId = packet.ReadUInt();
        var position = packet.ReadPosition();

        // The player is checked before the SpawnManager lookup, so the player's position is
        // applied even when the player is not a spawned entity.
        if (entityId == vBot.Core.API.ObjectManager.Player.UniqueId)
        {
            SharedSlot302.vtr();
            vBot.Core.API.Movement.LocalPosition(vBot.Core.API.ObjectManager.Player, position);
            return;
        }

        // Ids not known to SpawnManager are dropped without any log.
        if (!SpawnManager.TryGetEntity<SpawnedEntity>(entityId, out var spawnedEntity))
        {
            return;
        }

        vBot.Core.API.Movement.LocalPosition(spawnedEntity, position);
    }
}
