using vBot.Core.Network;
using vBot.Core.Network.Protocol;

namespace vBot.Core.Objects.Party;

/// <summary>The player's party, and the answer to a party invitation.</summary>
public static class PartyManager
{
    public static Party Current => Game.Party;

    public static void AcceptInvitation(AcceptanceRequest request) => Answer(request, true);

    public static void RefuseInvitation(AcceptanceRequest request) => Answer(request, false);

    /// <summary>Answers the invitation on the acceptance opcode: byte 1, byte accept (1) or refuse (0).</summary>
    private static void Answer(AcceptanceRequest request, bool accept)
    {
        if (request == null)
            return;
        var packet = new Packet(Opcodes.AcceptanceResponse);
        packet.WriteByte(1);
        packet.WriteByte((byte)(accept ? 1 : 0));
        PacketManager.SendPacket(packet, PacketDestination.Server);
        Game.AcceptanceRequest = null;
    }
}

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
