using vBot.Core.Network;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;

namespace vBot.Core.Components.Command;

/// <summary>
/// What the player types in game chat (byte type, a byte, the receiver of a private message, the
/// message) goes through CommandManager: a "$cmd$arg" line runs that command.
/// </summary>
internal class ChatCommandHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.ChatRequest;
    public PacketDestination Destination => PacketDestination.Server;

    public void Invoke(Packet packet)
    {
        var type = (ChatType)packet.ReadByte();
        packet.ReadByte();
        if (type == ChatType.Private)
            packet.ReadString();
        var message = packet.ReadString();
        if (!message.StartsWith("$"))
            return;

        _ = Initialized.Value;
        CommandManager.ExecuteFromPlayer(message, Game.Player?.Name);
    }

    /// <summary>The commands are found once, on the first command typed.</summary>
    private static readonly Lazy<bool> Initialized = new(() => { CommandManager.Initialize(); return true; });
}
