/*
 * Turns a client-bound packet into text using code page 950 and removes every non-ASCII character.
 * Messages that mention any of the handler keywords are dropped. Any other message calls the
 * shared slot with two provider constants and writes a development log entry.
 */
using System;
using System.Linq;
using vBot.Core.Network;
using vBot.Core.Network.Handler.Agent.Job;
using vBot.Core.Security;

namespace vBot.Core.Network.Handler.Agent.Action;

internal class ChatFilterHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ConstantProvider.ned(368);
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        var msg = System.Text.Encoding.GetEncoding(950).GetString(packet.ReadBytes());
        // Only characters below 128 remain. A message with no ASCII characters becomes empty, so
        // it passes the keyword checks and still reaches the shared slot call.
        msg = new string(msg.Where(c => c < 128).ToArray());
        if (msg.IndexOf("Skill", StringComparison.OrdinalIgnoreCase) >= 0 || msg.IndexOf("SkillHandler", StringComparison.OrdinalIgnoreCase) >= 0 || msg.IndexOf("SnackBarHandler", StringComparison.OrdinalIgnoreCase) >= 0)
            return;

        SharedSlot439.wef(ConstantProvider.ned(90), (byte)ConstantProvider.ned(52));
        App.Core.Logger.Development("(Notice) message received.");
    }
}
