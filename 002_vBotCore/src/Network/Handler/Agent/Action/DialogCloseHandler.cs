/*
 * Handles a client-bound dialog-close result. Only a result byte of 1 does anything; it clears the
 * screen and logs.
 */
using vBot.Core.Network;
using vBot.Core.Network.Handler.Agent.Action;

namespace vBot.Core.Network.Handler.Agent.Action;

internal class DialogCloseHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ConstantProvider.ned(205);
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        byte result = packet.ReadUInt8();
        var dialog = Core.Bot.Player?.State?.Dialog;

        if (result != 1)
            return;

        // The player's dialog closes only when it is locked and NpcCloseHandler has already stored
        // a nonzero RequestedCloseNpcId.
        if (dialog is not null 
            && dialog.DialogLocked 
            && dialog.RequestedCloseNpcId != 0)
        {
            Core.Bot.Player.State.CloseDialog(null);
        }

        GraphicsHelper.Instance.SetScreen(null);
        App.Core.Logger.Development("Closed NPC dialog.");
    }
}
