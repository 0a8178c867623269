// Stand-in chat, part of the game server stand-in (Program.cs): a private message (0x7025, type 2)
// goes to the agent session whose character has the receiver's name, as 0x3026 [type, sender,
// message], and the sender gets 0xB025 [1], or [2, 3] when no such character is in the world.
// Local chat (type 1) goes the same way to every other character in the world (the stand-in world
// is one place). Other chat types are answered 0xB025 [1] and go nowhere.
using vBot.Core.Network;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;

namespace vBot.Stubs.GameServer;

public static partial class Program
{
    private sealed partial class Session
    {
        private void Chat(Packet packet)
        {
            var type = packet.ReadByte();
            packet.ReadByte();
            var receiver = type == (byte)ChatType.Private ? packet.ReadString() : null;
            var message = packet.ReadString();
            Session? target = null;
            var delivered = receiver == null || _shared.Characters.TryGetValue(receiver, out target);
            Action<Packet> line = p => { p.WriteByte(type); p.WriteString(_character!); p.WriteString(message); };
            target?.Reply(Opcodes.ChatReceive, line);
            if (type == (byte)ChatType.All)
                foreach (var other in _shared.Characters.Values.Where(s => s != this))
                    other.Reply(Opcodes.ChatReceive, line);
            Reply(Opcodes.ChatResponse, p => { p.WriteByte((byte)(delivered ? 1 : 2)); if (!delivered) p.WriteByte(3); });
        }
    }
}
