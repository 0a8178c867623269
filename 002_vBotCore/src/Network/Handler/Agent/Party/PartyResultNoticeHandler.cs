/*
 * Handles a party result notice with the same layout as the event notice. A status byte of 2 is
 * followed by a ushort code, and the code selects a message built from SharedSlot169.vjl() text.
 * That message is logged as a warning and sent with its own event name. Status 1 and all other
 * values stop without reading more.
 */
using vBot.Core.Event;

namespace vBot.Core.Network.Handler.Agent.Party;

internal class PartyResultNoticeHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ConstantProvider.ned(287);

    public PacketDestination Destination => (PacketDestination)ConstantProvider.ned(6);

    public void Invoke(Packet packet)
    {
        byte b = packet.ReadByte();
        if (b == 1)
        {
            return;
        }
        if (b == 2)
        {
            // Codes are matched in order, and the first equal ConstantProvider.ned value wins. An
            // unknown code such as 77 yields "Unhandled member status ID: 77".
            ushort num = packet.ReadUShort();
            // If vjl() returns null, "Unknown channel" is used in its place.
            string text = SharedSlot169.vjl() ?? "Unknown channel";
            string name;
            if (num == ConstantProvider.ned(8) || num == ConstantProvider.ned(289))
            {
                name = string.Concat(text, " You have been expelled.");
            }
            else if (num == ConstantProvider.ned(288))
            {
                name = string.Concat(text, " You have been expelled.");
            }
            else if (num == ConstantProvider.ned(173))
            {
                name = string.Concat(text, " Challenge requested.");
            }
            else if (num == ConstantProvider.ned(290))
            {
                name = string.Concat("You have left the ", text);
            }
            else if (num == ConstantProvider.ned(291))
            {
                name = "Challenge accepted.";
            }
            else if (num == ConstantProvider.ned(292))
            {
                name = string.Concat(text, " Group challenge rejected.");
            }
            else
            {
                name = $"Unhandled member status ID: {num}";
            }
            Log.Warn(string.Concat("PartyResponseMemberStatus: Received member status notification : ", name));
            // Subscribers get the message text, not the numeric code.
            EventManager.FireEvent("PartyResponseMemberStatus: test mode for updates.", name);
        }
    }
}
