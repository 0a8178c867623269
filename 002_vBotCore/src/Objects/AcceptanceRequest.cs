using vBot.Core.Network;
using vBot.Core.Objects.Party;

namespace vBot.Core.Objects;

/// <summary>An invitation from another player, waiting for an answer.</summary>
public class AcceptanceRequest
{
    public InviteRequestType Type { get; set; }

    public uint PlayerUniqueId { get; set; }

    public PartySettings Settings { get; set; }

    /// <summary>byte type, uint player unique id.</summary>
    public static AcceptanceRequest FromPacket(Packet packet) => new()
    {
        Type = (InviteRequestType)packet.ReadByte(),
        PlayerUniqueId = packet.ReadUInt()
    };
}

public enum InviteRequestType : byte
{
    Exchange = 1,
    PartyCreation = 2,
    PartyInvitation = 3,
    Duel = 4,
    GuildDuel = 5
}
