/*
 * Answers incoming join requests. When NotifyOnJoin is off, it sends no reply and only checks
 * whether the party is full. Otherwise it reads the request and applies up to two filters: a
 * case-insensitive name allow-list from Container.Commands, then a code pair check through
 * PartyRules. It replies accept or reject, then runs the same full-party check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using vBot.Core;
using vBot.Core.Network;
using vBot.Core.Objects.Party;

namespace vBot.Party.Bundle.PartyMatching.Network;

internal class PartyMatchHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ValueLookup.Get(103);

    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        string targetName;
        // This early path reads nothing from the packet, so the request goes unanswered.
        if (!Container.Matcher.searchCriteria.NotifyOnJoin)
        {
            if (Container.Matcher.searchCriteria.AutoAccept && Game.Party != null)
            {
                // Worked example: with 7 members and a maximum of 8, 7 + 1 >= 8 is true, so page 0
                // is requested on a background task. When Members is null, the sum is null and the
                // comparison is false.
                if (Game.Party.Members?.Count + 1 >= Game.Party.Settings.GetMaxMemberCount())
                {
                    Task.Run(() => Container.Matcher.RequestPage(0));
                }
            }

            return;
        }

        uint requestId = packet.ReadUInt();
        uint playerId = packet.ReadUInt();
        packet.ReadUInt();
        uint firstCode = packet.ReadUInt();
        uint secondCode = packet.ReadUInt();
        packet.ReadByte();
        PartyMember member = PartyMember.FromPacket(packet);

        // A null member becomes an empty name. An empty name fails the allow-list unless an alias
        // trims to empty.
        targetName = member?.Name ?? string.Empty;

        List<uint> ids = PartyRules.GetAllowedIds();
        bool checkNames = Container.Matcher.searchCriteria.Enabled;
        bool hasIds = ids.Count > 0;
        bool accept = true;
        // Each alias is trimmed before the comparison, so " Bob " matches "bob". A null alias
        // array rejects every name.
        if (checkNames)
        {
            string[] allowedNames = Container.Commands.Options.Aliases;
            if (allowedNames == null)
            {
                allowedNames = Array.Empty<string>();
            }

            if (!allowedNames.Any(x => string.Equals(x?.Trim(), targetName, StringComparison.InvariantCultureIgnoreCase)))
            {
                accept = false;
                Log.Write((LogCategory)ValueLookup.Get(38), string.Concat(StringLookup.Get(38600), targetName, StringLookup.Get(38590)));
            }
        }

        // The code check runs only when the name check passed and PartyRules returned at least one
        // allowed id. With no ids, every request that passed the name check is accepted.
        if (accept && hasIds)
        {
            accept = PartyRules.Check(firstCode, secondCode);
            if (!accept)
            {
                Log.Debug($"{StringLookup.Get(38600)}{targetName}{StringLookup.Get(38507)}{firstCode}{StringLookup.Get(38891)}{secondCode}{StringLookup.Get(38505)}");
            }
        }

        // The reply opcode switches to a second lookup value when the client type is greater than
        // a lookup threshold.
        ushort opcode = (ushort)ValueLookup.Get(112);
        if ((int)Game.ClientType > ValueLookup.Get(50))
        {
            opcode = (ushort)ValueLookup.Get(113);
        }

        Packet response = new Packet(opcode);
        response.WriteUInt(requestId);
        response.WriteUInt(playerId);
        // The reply byte is 1 to accept and 2 to reject.
        response.WriteByte((byte)(accept ? 1 : 2));
        PacketManager.Send(response, PacketDestination.Server);

        if (accept)
        {
            Log.Write((LogCategory)ValueLookup.Get(38), string.Concat(StringLookup.Get(38877), targetName, StringLookup.Get(38835)));
        }

        if (Container.Matcher.searchCriteria.AutoAccept && Game.Party != null)
        {
            if (Game.Party.Members?.Count + 1 >= Game.Party.Settings.GetMaxMemberCount())
            {
                Task.Run(() => Container.Matcher.RequestPage(0));
            }
        }
    }
}
