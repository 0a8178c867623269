/*
 * When the status byte is 1, logs a status, resets the matcher and marks it unlisted, then
 * notifies. Reset runs before isListed is cleared. A missing matcher only skips those two steps.
 */
using vBot.Core;
using vBot.Core.Network;

namespace vBot.Party.Bundle.PartyMatching.Network;

public class PartyRefreshHandler : IPacketHandler
{
    public PacketDestination Destination => PacketDestination.Client;

    public ushort Opcode => (ushort)ValueLookup.Get(110);

    public void Invoke(Packet packet)
    {
        if (packet.ReadByte() != 1)
        {
            return;
        }

        Log.Status(StringLookup.Get(38207));
        if (Container.Matcher != null)
        {
            Container.Matcher.Reset();
            Container.Matcher.isListed = false;
        }

        Log.Notify(StringLookup.Get(38153));
    }
}
