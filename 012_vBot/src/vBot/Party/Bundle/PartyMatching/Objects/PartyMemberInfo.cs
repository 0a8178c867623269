/*
 * Reads one party entry from the current packet position in a fixed order. The order is: id, a
 * discarded value, a further discarded value on some client types, a length-bounded name, then
 * country, rank, settings, purpose, level, class and title. PartyMatchList.Read calls this once
 * per entry, so each call must consume exactly one entry.
 */
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network;
using vBot.Core.Objects.Party;

namespace vBot.Party.Bundle.PartyMatching.Objects;

internal class PartyMemberInfo
{
    public uint Id
    {
        get;
        set;
    }

    public string Name
    {
        get;
        set;
    }

    public byte Rank
    {
        get;
        set;
    }

    public byte Level
    {
        get;
        set;
    }

    public byte Class
    {
        get;
        set;
    }

    public PartyPurpose Purpose
    {
        get;
        set;
    }

    public ObjectCountry Country
    {
        get;
        set;
    }

    public PartySettings Settings
    {
        get;
        set;
    }

    public string Title
    {
        get;
        set;
    }

    public static PartyMemberInfo Read(Packet packet)
    {
        PartyMemberInfo info = new PartyMemberInfo();
        info.Id = packet.ReadUInt();
        packet.ReadUInt();
        // The extra value is present only when the client type is at or above one lookup value and
        // not equal to another. Skipping it, or reading it when absent, shifts every later field.
        if ((int)Game.ClientType >= ValueLookup.Get(73) && (int)Game.ClientType != ValueLookup.Get(109))
        {
            packet.ReadUInt();
        }

        // The name is read with a length argument from the lookup table, unlike Title, which uses
        // the parameterless read.
        info.Name = packet.ReadString(ValueLookup.Get(93));
        info.Country = (ObjectCountry)packet.ReadByte();
        info.Rank = packet.ReadByte();
        info.Settings = (PartySettings)packet.ReadByte();
        info.Purpose = (PartyPurpose)packet.ReadByte();
        info.Level = packet.ReadByte();
        info.Class = packet.ReadByte();
        info.Title = packet.ReadString();
        return info;
    }
}
