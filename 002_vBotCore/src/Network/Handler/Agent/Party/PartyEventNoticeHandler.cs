/*
 * Handles a party notice that starts with a status byte. Only status 2 carries more data: a ushort
 * code that picks a message, prefixed or suffixed with the text from SharedSlot169.vjl(). That
 * message is logged as a warning and passed to an event. Status 1 and every other value end the
 * call without further reads or an event.
 */
using vBot.Core.Event;

namespace vBot.Core.Network.Handler.Agent.Party;

internal class PartyEventNoticeHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ConstantProvider.ned(294);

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
            // The code is tested against the ConstantProvider.ned values in order, and the first
            // match wins. An unmatched code, for example 500, gives "PartyResponseSummonOut:
            // Unhandled member status ID: 500".
            ushort num = packet.ReadUShort();
            // A null result falls back to "Unknown channel", so every branch that uses this text
            // has a readable prefix.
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
                name = string.Concat(text, " Challenge requested. ");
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
                name = string.Concat(text, " Group challenge rejected");
            }
            else
            {
                name = $"PartyResponseSummonOut: Unhandled member status ID: {num}";
            }
            Log.Warn(string.Concat("PartyResponseSummonOut: Received member status notification: ", name));
            // The event's only argument is the same message that was logged.
            EventManager.FireEvent("PartyResponseSummonOut: test mode for updates.", name);
        }
    }
}
