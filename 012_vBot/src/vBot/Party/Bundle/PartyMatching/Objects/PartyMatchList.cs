/*
 * Parses a list packet: a status byte, three header bytes, then as many PartyMemberInfo entries as
 * the third header byte, Difficulty, specifies. A null packet or a status other than 1 yields a
 * list with an empty, non-null Members, so callers can enumerate it without checking.
 */
using System.Collections.Generic;
using vBot.Core.Network;

namespace vBot.Party.Bundle.PartyMatching.Objects;

internal class PartyMatchList
{
    public byte Mode
    {
        get;
        set;
    }

    public byte Region
    {
        get;
        set;
    }

    public byte Difficulty
    {
        get;
        set;
    }

    public List<PartyMemberInfo> Members
    {
        get;
        set;
    }

    public static PartyMatchList Read(Packet packet)
    {
        if (packet == null || packet.ReadByte() != 1)
        {
            PartyMatchList empty = new PartyMatchList();
            empty.Members = new List<PartyMemberInfo>();
            return empty;
        }

        PartyMatchList list = new PartyMatchList();
        list.Members = new List<PartyMemberInfo>();
        list.Mode = packet.ReadByte();
        list.Region = packet.ReadByte();
        list.Difficulty = packet.ReadByte();
        // Difficulty 0 reads no entries. Each entry's length depends on its strings, so entries
        // can only be read one after another.
        for (int i = 0; i < list.Difficulty; i++)
        {
            list.Members.Add(PartyMemberInfo.Read(packet));
        }

        return list;
    }
}
