/*
 * Reads a client-bound notice whose second byte switches the player's shard system. A value of
 * zero enables it and any other value disables it. Either case logs a warning and a development
 * entry.
 */
using vBot.Core.Network;
using vBot.Core.Network.Handler.Agent.Action;

namespace vBot.Core.Network.Handler.Agent.Action;

internal class ExitNoticeHandler : IPacketHandler
{
    public void Invoke(Packet packet)
    {
        // The first byte is read and discarded.
        packet.ReadUInt8();
        var shardCfgChange = packet.ReadUInt8();
        if (shardCfgChange == 0)
        {
            Core.Bot.Player.DisableShardSystem(false);
            App.Core.Logger.Warning("The shard system has been enabled.");
            App.Core.Logger.Development("Shard system enabled.");
            return;
        }

        Core.Bot.Player.DisableShardSystem(true);
        App.Core.Logger.Warning("The shard system has been disabled.");
        App.Core.Logger.Development("Shard system disabled.");
    }

    public ushort Opcode => (ushort)ConstantProvider.ned(207);
    public PacketDestination Destination => PacketDestination.Client;
}
