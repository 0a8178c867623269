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
