/*
 * Turns a script "Say" call into a chat packet. Execute reads the first argument as a possible
 * channel word, splits off an optional receiver and the message text, and maps the channel to a
 * ChatType. Send then lays out the packet fields for the current protocol version and dispatches
 * it to the server. Invalid or empty input is logged and returns false, and nothing is sent.
 */
using vBot.Core.Logging;
using vBot.Core.Objects;
using vBot.Core.Network;

namespace vBot.Core.Components.Scripting.Commands;

internal class ChatCommand : IScriptCommand
{
    #region Properties

    public string Name => "Say";

    public string Description => "Talks in chat (';'-separated lists are split, empty parts are skipped - one comma-separated word is sent without the comma)";

    /// <summary>
    /// Lower-case channel words accepted as a first argument; a first argument not in this set is
    /// treated as part of the message instead.
    /// </summary>
    private static readonly HashSet<string> ChannelCandidates = new()
    {
        StringTable.Get(128728), StringTable.Get(127335), StringTable.Get(127422), StringTable.Get(127373),
        StringTable.Get(127468), StringTable.Get(127480), StringTable.Get(127164)
    };

    /// <summary>
    /// Always false: Execute finishes synchronously and keeps no running state.
    /// </summary>
    public bool IsBusy => false;

    public Dictionary<string, string> Arguments
    {
        get
        {
            // A new dictionary is built on every read, so changes a caller makes to it do not
            // persist.
            return new Dictionary<string, string>
            {
                { "Word", "Word or sentence that you want to send to chat (not case sensitive), e.g. 'eat food' - multiple '; separated words will be randomised" },
                { "Channel", "Optional - Channel id or word - (/say, /yell, /trade, /local, /advertising, /loot, /talk, /hc, /redteam, /blueteam, /s, /y, /flood, /monsterinfo)" },
                { "IgnoreIfTimeMsLeft", "Optional - Ignore talking if there is time in ms left to break cooldown of word said" }
            };
        }
    }

    #endregion

    public bool Execute(string[]? arguments = null)
    {
        if (arguments == null || arguments.Length == 0)
        {
            Log.WriteAction("Script said: Invalid say command format!");
            return false;
        }

        // Only this lookup copy is trimmed and lower-cased; the message below is joined from the
        // untouched arguments, so its case is kept.
        var channel = arguments[0].Trim().ToLowerInvariant();
        string? receiver = null;
        string message;

        // For example, with arguments "hello" and "there", if "hello" is not a candidate the
        // default channel is used and both words become the message, joined by the separator
        // string.
        if (!ChannelCandidates.Contains(channel))
        {
            channel = StringTable.Get(128022);
            message = string.Join(StringTable.Get(128018), arguments).Trim();
        }
        else if (channel == StringTable.Get(128016))
        {
            // This channel also takes a receiver, so it needs the channel word, a receiver and at
            // least one message part.
            if (arguments.Length < 3)
            {
                Log.WriteAction(StringTable.Get(128024));
                return false;
            }

            receiver = arguments[1].Trim();
            message = string.Join(StringTable.Get(128018), arguments.Skip(2)).Trim();
        }
        else
        {
            message = string.Join(StringTable.Get(128018), arguments.Skip(1)).Trim();
        }

        if (string.IsNullOrWhiteSpace(message))
        {
            Log.WriteAction(StringTable.Get(128142));
            return false;
        }

        ChatType? chat =
            channel == StringTable.Get(128022) ? ChatType.Say :
            channel == StringTable.Get(128016) ? ChatType.PrivateMessage :
            channel == StringTable.Get(128205) ? (ChatType)ConstantCodec.GetInt32(20) :
            channel == StringTable.Get(128213) ? (ChatType)ConstantCodec.GetInt32(8) :
            channel == StringTable.Get(128223) ? (ChatType)ConstantCodec.GetInt32(9) :
            channel == StringTable.Get(128823) ? (ChatType)ConstantCodec.GetInt32(15) :
            channel == StringTable.Get(128831) ? (ChatType)ConstantCodec.GetInt32(13) :
            (ChatType?)null;

        // A candidate word with no entry in the mapping above ends here without sending.
        if (!chat.HasValue)
        {
            Log.WriteAction($"{StringTable.Get(128865)}{channel}{StringTable.Get(128859)}");
            return false;
        }

        Send(chat.Value, message, receiver);
        Log.Write(LogCategory.System, $"{StringTable.Get(128913)}{channel}{StringTable.Get(129001)}{message}");
        return true;
    }

    private static void Send(ChatType chatType, string message, string? receiver = null)
    {
        // Fields are written in wire order: the header bytes that depend on the protocol version,
        // then the receiver for private messages only, then the message. Changing this order
        // changes what the server reads.
        Packet packet = new((ushort)ConstantCodec.GetInt32(588));
        if ((byte)ByteSource.GetProtocolVersion() > 2)
        {
            packet.AddByte(1);
            packet.Add(chatType);
            packet.AddByte(0);
        }

        if ((byte)ByteSource.GetProtocolVersion() >= ConstantCodec.GetInt32(10))
            packet.AddByte(0);

        if (chatType == ChatType.PrivateMessage)
            packet.AddString(receiver, ConstantCodec.GetInt32(183));
        packet.AddString(message, ConstantCodec.GetInt32(183));
        PacketDispatcher.SendPacket(packet, PacketDestination.Server);
    }

    /// <summary>
    /// Performs no active work.
    /// </summary>
    public void Stop() { }
}
