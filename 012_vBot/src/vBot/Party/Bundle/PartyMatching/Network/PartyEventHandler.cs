/*
 * Handles a client-bound packet whose leading status byte must be 1. On success it marks the
 * matcher as listed, copies the party id, party settings and search criteria from the packet, then
 * calls Update. Reads are strictly sequential, so their order must match the incoming bytes.
 */
using vBot.Core;
using vBot.Core.Network;
using vBot.Core.Objects.Party;

namespace vBot.Party.Bundle.PartyMatching.Network;

internal class PartyEventHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ValueLookup.Get(101);

    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        if (packet.ReadByte() != 1)
        {
            return;
        }

        // This check runs after the status byte has been consumed. A null matcher leaves the rest
        // of the packet unread.
        if (Container.Matcher == null)
        {
            return;
        }

        Container.Matcher.isListed = true;

        Container.Matcher.partyId = packet.ReadUInt();
        // The value is discarded but must still be read, or every later field would be misaligned.
        packet.ReadUInt();
        Game.Party.Settings = (PartySettings)packet.ReadByte();
        Container.Matcher.searchCriteria.Purpose = (PartyPurpose)packet.ReadByte();
        Container.Matcher.searchCriteria.MinLevel = packet.ReadByte();
        Container.Matcher.searchCriteria.MaxLevel = packet.ReadByte();
        Container.Matcher.searchCriteria.DefaultName = packet.ReadString();
        Container.Matcher.Update();
        Log.Notify(StringLookup.Get(38653));
    }
}
