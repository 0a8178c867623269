/*
 * Handles a client-bound spawn update. When the leading byte is 1, it finds the bionic by runtime
 * id and sets the screen to it. For monsters and NPCs it may also apply a new state value.
 */
using vBot.Core.Components;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Network.Handler.Agent.Action;

internal class SpawnUpdateHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ConstantProvider.ned(201);
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        if (packet.ReadUInt8() != 1)
            return;

        uint runtimeId = packet.ReadUInt32();

        if (!SpawnManager.TryGetEntity<SpawnedBionic>(runtimeId, out var spawn))
        {
            App.Core.Logger.Warning($"Couldn't find the spawn {runtimeId} to update.");
            return;
        }

        GraphicsHelper.Instance.SetScreen(spawn);

        // Only SpawnedMonster and SpawnedNpcNpc read any further: a true flag is followed by a
        // 32-bit state passed to UpdateState. Other bionic types leave the rest of the packet
        // unread.
        switch (spawn)
        {
            case SpawnedMonster:
                {
                    if (packet.ReadBool())
                        spawn.UpdateState(packet.ReadUInt32());

                    break;
                }
            case SpawnedNpcNpc:
                {
                    if (packet.ReadBool())
                        spawn.UpdateState(packet.ReadUInt32());

                    break;
                }
        }

        App.Core.Logger.Development("Position update has requested for {0}.", spawn);
    }
}
