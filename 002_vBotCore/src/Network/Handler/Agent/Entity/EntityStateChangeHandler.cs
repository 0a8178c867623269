/*
 * Reads an entity id, a state kind and a state value from a server packet, then writes the value
 * into the matching field of the spawned entity's State. Kind 0 sets the life state and may log
 * death messages for the bionic, for entries from SharedSlot305.vtx on the player, and for the
 * player. Kind 1 sets the motion state and the movement type. Kinds 4, 7, 8 and 11 set a single
 * state field, and any other kind is logged as an error.
 */
namespace vBot.Core.Network.Handler.Agent.Entity;

using System.Linq;
using vBot.Core.Components;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using vBot.Core.Utils;

internal class EntityStateChangeHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ConstantProvider.ned(339);
    public PacketDestination Destination => PacketDestination.SERVER;

    public void Invoke(Packet packet)
    {
        // Both state fields are single bytes and are read in packet order.
        var entityId = packet.ReadUInt();
        var stateType = packet.ReadByte();
        var stateValue = packet.ReadByte();

        // Packets for unknown ids are ignored, including any for the player when the player is not
        // in SpawnManager.
        if (!SpawnManager.TryGetEntity<SpawnedEntity>(entityId, out var entity))
        {
            return;
        }

        switch (stateType)
        {
            case 0:
                {
                    entity.State.LifeState = (LifeState)stateValue;

                    // A match on either the bionic id or any UniqueId from SharedSlot305.vtx is
                    // enough to log the first death message.
                    var bionicId = SpawnedEntityManager.GetBionic()?.UniqueId;
                    if (entityId == bionicId ||
                        SharedSlot305.vtx(vBot.Core.API.ObjectManager.Player).Any(x => x.UniqueId == entityId))
                    {
                        if (entity.State.LifeState == LifeState.Dead)
                        {
                            ConsoleIO.WriteLineFormatted(StringTable.ndx(1476));
                        }
                    }

                    var currentBionicId = SpawnedEntityManager.GetBionic()?.UniqueId;
                    // When the bionic dies, two messages are logged in total and Chat.Flush is
                    // called.
                    if (entityId == currentBionicId &&
                        entity.State.LifeState == LifeState.Dead)
                    {
                        ConsoleIO.WriteLineFormatted(StringTable.ndx(1500));
                        Chat.Flush(null);
                    }

                    // This line runs for every kind 0 packet, whatever the life value is.
                    ConsoleIO.WriteLineFormatted(StringTable.ndx(1064), entityId);

                    // The player's death is logged only after the general state line.
                    if (entityId == vBot.Core.API.ObjectManager.Player.UniqueId &&
                        entity.State.LifeState == LifeState.Dead)
                    {
                        ConsoleIO.WriteLineFormatted(StringTable.ndx(1024));
                    }

                    return;
                }
            case 1:
                {
                    var motionState = (MotionState)stateValue;
                    entity.State.MotionState = motionState;
                    // Motion values other than Walking and Running leave Movement.Type as it was.
                    if (motionState == MotionState.Walking)
                    {
                        entity.Movement.Type = MovementType.WALK;
                    }
                    else if (motionState == MotionState.Running)
                    {
                        entity.Movement.Type = MovementType.RUNNING;
                    }

                    ConsoleIO.WriteLineFormatted(StringTable.ndx(1045), entityId);
                    return;
                }
            case 4:
                entity.State.BodyState = (BodyState)stateValue;
                ConsoleIO.WriteLineFormatted(StringTable.ndx(1131), entityId);
                return;
            case 7:
                entity.State.PvpState = (PvpState)stateValue;
                ConsoleIO.WriteLineFormatted(StringTable.ndx(1209), entityId);
                return;
            case 8:
                entity.State.BattleState = (BattleState)stateValue;
                ConsoleIO.WriteLineFormatted(StringTable.ndx(1277), entityId);
                return;
            case 11:
                entity.State.ScrollState = (ScrollState)stateValue;
                ConsoleIO.WriteLineFormatted(StringTable.ndx(1235), entityId);
                return;
            // State kinds 2, 3, 5, 6, 9, 10 and any above 11 reach this branch, and nothing in
            // State is changed.
            default:
                Log.Error(string.Concat(StringTable.ndx(1868), stateType.ToString()));
                return;
        }
    }
}
