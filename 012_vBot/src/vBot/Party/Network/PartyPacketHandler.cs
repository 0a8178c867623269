/*
 * Handles chat packets sent to the client. It reads the chat type byte first and then reads the
 * sender fields for that type. Public chat identifies the sender by unique ID, while private and
 * party chat identify the sender by name. The fields are read in sequence, so the order of reads
 * must match the packet layout.
 */
using vBot.Core;
using vBot.Core.Network;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using vBot.Core.Components;

namespace vBot.Party.Network
{
    class PartyPacketHandler : IPacketHandler
    {
        public ushort Opcode => Opcodes.ChatReceive;
        public PacketDestination Destination => PacketDestination.Client;

        public void Invoke(Packet packet)
        {
            var chatType = ((ChatType)packet.ReadByte());
            switch (chatType)
            {
                case ChatType.All:
                case ChatType.AllGM:
                    {
                        // Messages whose sender ID matches the local player's ID are ignored.
                        uint playerId = packet.ReadUInt();
                        packet.ReadByte();

                        if (playerId == Game.Player.UniqueId)
                            return;

                        SpawnManager.TryGetEntity<SpawnedPlayer>(playerId, out var player);
                        break;
                    }

                case ChatType.Private:
                case ChatType.Party:
                    {
                        string partyMembername = packet.ReadString(15);

                        packet.ReadByte();

                        // The sender is looked up by matching the name read from the packet.
                        SpawnManager.TryGetEntity<SpawnedPlayer>(p => p.Name == partyMembername, out var player);
                        break;
                    }
            }
        }
    }
}
