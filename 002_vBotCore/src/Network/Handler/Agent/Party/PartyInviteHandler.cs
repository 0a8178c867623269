/*
 * Parses an incoming invite into Game.AcceptanceRequest, then branches on its Type to read any
 * extra data and raise a type-specific event.
 */
using vBot.Core.Objects;
using vBot.Core.Event;

namespace vBot.Core.Network.Handler.Agent.Party;

internal class PartyInviteHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ConstantProvider.ned(172);

    public PacketDestination Destination => (PacketDestination)ConstantProvider.ned(6);

    public void Invoke(Packet packet)
    {
        // The new request replaces any earlier one before the switch, so it is stored even for
        // types that no case handles.
        Game.AcceptanceRequest = AcceptanceRequest.FromPacket(packet);
        // A Type not listed below leaves the switch with no event.
        switch (Game.AcceptanceRequest.Type)
        {
            case InviteRequestType.PartyCreation:
            case InviteRequestType.PartyInvitation:
                // Only creation and invitation requests carry a trailing settings byte, read after
                // FromPacket has consumed its fields. Their event fires only when
                // SharedSlot159.vir(Game.Party) returns true.
                Game.AcceptanceRequest.Settings = (vBot.Core.Objects.Party.PartySettings)packet.ReadByte();
                if (SharedSlot159.vir(Game.Party))
                {
                    EventManager.FireEvent("Some invite request sent. Could be party or duel", Array.Empty<object>());
                }
                break;
            case InviteRequestType.Exchange:
                // The inviting player's unique ID is the event argument.
                EventManager.FireEvent("PartyResponseAskMakeAcceptance: received invitation from player.", Game.AcceptanceRequest.PlayerUniqueId);
                break;
            case InviteRequestType.Duel:
            case InviteRequestType.GuildDuel:
                EventManager.FireEvent("<insert text for handling duel request>", Array.Empty<object>());
                break;
        }
    }
}
