/*
 * Applies incremental party changes to Game.Party. Invoke and PartyForwardHandler both call the
 * static PartyUpdateResponseCommon. It reads a type byte, then only the fields that type carries,
 * and updates members, stats or the leader, raising an event for each outcome. Every case except
 * SettingsChanged and the default reads Game.Party without a null check, so a party object must
 * already be assigned. JoinedMemberHolder supplies the predicate used to detect a member who joins
 * twice.
 */
using vBot.Core.Objects;
using vBot.Core.Objects.Party;
using vBot.Core.Event;

namespace vBot.Core.Network.Handler.Agent.Party;

internal class PartyUpdateHandler : IPacketHandler
{
    /// <summary>
    /// Treats a member as the joined one when the IDs are equal or, if they differ, when the names
    /// match ignoring case. For example, an existing ID 5 "Bob" matches a joined ID 9 "bob".
    /// </summary>
    internal sealed class JoinedMemberHolder
    {
        public PartyMember memberJoined;

        internal bool MatchesJoinedMember(PartyMember member)
        {
            if (member.MemberId != memberJoined.MemberId)
            {
                return string.Equals(member.Name, memberJoined.Name, StringComparison.OrdinalIgnoreCase);
            }
            return true;
        }
    }

    public ushort Opcode => (ushort)ConstantProvider.ned(295);

    public PacketDestination Destination => (PacketDestination)ConstantProvider.ned(6);

    public void Invoke(Packet packet)
    {
        // Parsing is delegated to PartyUpdateResponseCommon, the same call PartyForwardHandler makes.
        PartyUpdateHandler.PartyUpdateResponseCommon(packet);
    }

    public static void PartyUpdateResponseCommon(Packet packet)
    {
        // The type byte comes first, and each case then reads its own fields in a fixed order.
        // Reading out of order would misalign the remaining bytes.
        PartyUpdateType updateType = (PartyUpdateType)packet.ReadByte();
        switch (updateType)
        {
            case PartyUpdateType.CreateParty:
                // Clears the current party state. No further bytes are read.
                Game.Party.Clear();
                EventManager.FireEvent("CreateParty parsed succesfully", Array.Empty<object>());
                break;
            case PartyUpdateType.MemberJoined:
            {
                JoinedMemberHolder holder = new();
                holder.memberJoined = PartyMember.FromPacket(packet);
                // A null member list is replaced with an empty one so that Any below can run.
                if (Game.Party.Members == null)
                {
                    Game.Party.Members = new();
                }
                // A duplicate is logged and skipped, with no add and no event.
                if (Game.Party.Members.Any(holder.MatchesJoinedMember))
                {
                    Log.Notify($"Player '{holder.memberJoined.Name}' with character ID {holder.memberJoined.MemberId} is already in the party.");
                    break;
                }
                List<PartyMember> list = Game.Party.Members;
                if (list != null)
                {
                    list.Add(holder.memberJoined);
                }
                EventManager.FireEvent("MemberJoined parsed succesfully", holder.memberJoined);
                break;
            }
            case PartyUpdateType.MemberLeft:
            {
                uint num3 = packet.ReadUInt();
                PartyMember partyMember2 = Game.Party.GetMemberById(num3);
                // The reason byte is read before the membership check, so the whole record is
                // consumed even when the member is unknown.
                PartyResponseType leaveReason = (PartyResponseType)packet.ReadByte();
                if (partyMember2 == null)
                {
                    Log.Notify($"\"Member leave party\" : Unable to process party as member with ID:{num3} is not in the party. Reason: {leaveReason}");
                    break;
                }
                // The member is removed before any event fires, so subscribers see the party
                // without them.
                Game.Party.Members.Remove(partyMember2);
                switch (leaveReason)
                {
                    case PartyResponseType.Left:
                        Log.Notify(string.Concat("Player ", partyMember2.Name, " leaved the party."));
                        EventManager.FireEvent("MemberLeft parsed succesfully", partyMember2);
                        break;
                    case PartyResponseType.Kicked:
                        Log.Notify(string.Concat("Player ", partyMember2.Name, " has been kicked from the party."));
                        EventManager.FireEvent("MemberKicked parsed succesfully", partyMember2);
                        break;
                    case PartyResponseType.Banished:
                        Log.Notify(string.Concat("Player ", partyMember2.Name, " has been banished from the party."));
                        EventManager.FireEvent("MemberBanished parsed succesfully", partyMember2);
                        break;
                    case PartyResponseType.Disauthorized:
                        Log.Notify(string.Concat("Player ", partyMember2.Name, " disauthorized from the party."));
                        EventManager.FireEvent("MemberDisauthorized parsed succesfully", partyMember2);
                        break;
                    // Unknown reasons raise the same event as a kick.
                    default:
                        Log.Notify($"Player {partyMember2.Name}'s party leave reason type is unknown: {leaveReason}");
                        EventManager.FireEvent("MemberKicked parsed succesfully", partyMember2);
                        break;
                }
                // The name is compared case-insensitively with the local player's name. If a
                // different member left, handling ends here.
                if (!string.Equals(partyMember2.Name, Game.Player?.Name, StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
                // When the local player is the one who left, the CreateParty event fires before
                // Clear, so handlers still see the old members.
                EventManager.FireEvent("CreateParty parsed succesfully", Array.Empty<object>());
                Game.Party.Clear();
                return;
            }
            case PartyUpdateType.Strength:
            {
                uint num = packet.ReadUInt();
                // An update for a member ID that is not in the party is logged and ignored.
                PartyMember partyMember = Game.Party.GetMemberById(num);
                if (partyMember == null)
                {
                    Log.Notify($"\"Member stats update\" : Unable to process party as member with ID:{num} is not in the party.");
                    break;
                }
                // The field byte decides what follows. Name carries a string plus a uint object
                // ID, and Mastery carries two uints. An unlisted field changes nothing, but the
                // stats event still fires.
                switch ((PartyMemberField)packet.ReadByte())
                {
                    case PartyMemberField.Name:
                        partyMember.Name = packet.ReadString(ConstantProvider.ned(183));
                        partyMember.ObjectId = packet.ReadUInt();
                        break;
                    case PartyMemberField.Level:
                        partyMember.Level = packet.ReadByte();
                        break;
                    case PartyMemberField.HealthMana:
                        partyMember.HealthMana = packet.ReadByte();
                        break;
                    case PartyMemberField.Mastery:
                        partyMember.MasteryId1 = packet.ReadUInt();
                        partyMember.MasteryId2 = packet.ReadUInt();
                        break;
                    case PartyMemberField.Position:
                        partyMember.Position = packet.ReadPosition();
                        break;
                    case PartyMemberField.Guild:
                        partyMember.Guild = packet.ReadString(ConstantProvider.ned(183));
                        break;
                }
                EventManager.FireEvent("MemberStatsUpdated parsed succesfully", partyMember);
                break;
            }
            // Enter and exit both read a member ID and pass the matching member, or null, to
            // the party as its leader (LeaderId 0 for null).
            case PartyUpdateType.EnterGameParty:
                Game.Party.LeaderId = Game.Party.GetMemberById(packet.ReadUInt())?.MemberId ?? 0;
                EventManager.FireEvent("EnterGameParty parsed succesfully", Array.Empty<object>());
                break;
            case PartyUpdateType.ExitGameParty:
                Game.Party.LeaderId = Game.Party.GetMemberById(packet.ReadUInt())?.MemberId ?? 0;
                EventManager.FireEvent("ExitGameParty parsed succesfully", Array.Empty<object>());
                break;
            // No further bytes are read and no event is raised.
            case PartyUpdateType.SettingsChanged:
                break;
            default:
                // Unknown types are logged with the opcode (packet.Opcode), and nothing more
                // is read.
                Log.Notify($"PartyUpdateResponseCommon: Unknown update type: {updateType} with opcode {packet.Opcode}");
                break;
        }
    }
}
