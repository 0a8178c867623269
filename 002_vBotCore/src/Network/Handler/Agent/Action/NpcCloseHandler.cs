/*
 * Watches server-bound NPC close requests. While the dialog is locked and the token matches the
 * NPC the bot asked to chat with, it stores that token as RequestedCloseNpcId. DialogCloseHandler
 * relies on this value.
 */
using vBot.Core.Network;
using vBot.Core.Network.Handler.Agent.Action;

namespace vBot.Core.Network.Handler.Agent.Action;

internal class NpcCloseHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ConstantProvider.ned(204);
    public PacketDestination Destination => PacketDestination.Server;

    public void Invoke(Packet packet)
    {
        var npcToken = packet.ReadUInt32();

        var dialog = Core.Bot.Player.State.Dialog;
        if (dialog is not null && dialog.DialogLocked)
            if (dialog.RequestedChatNpcToken is not null && dialog.RequestedChatNpcToken.ID == npcToken)
                dialog.RequestedCloseNpcId = npcToken;
    }
}
