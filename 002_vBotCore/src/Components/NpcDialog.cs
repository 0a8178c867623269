using vBot.Core.Network;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Components;

/// <summary>The character's talk with an NPC: the NPC, the talk option, and whether the server opened it.</summary>
public sealed class DialogState
{
    public uint NpcUniqueId { get; internal set; }

    public TalkOption Action { get; internal set; }

    public bool IsActive { get; internal set; }
}

/// <summary>
/// Talks to NPCs (Bot.Dialog): Opcodes.NpcTalk [npc, option] -> Opcodes.NpcTalkResponse [1, option]
/// (or [2, u16 error]); Opcodes.NpcTalkEnd [npc] -> Opcodes.NpcTalkEndResponse [1]. The state follows
/// the requests and answers, the game client's too.
/// </summary>
public sealed class NpcDialog
{
    internal readonly DialogState State = new();

    /// <summary>Set while a script buys goods, so job cards offered meanwhile are taken.</summary>
    public bool AutoAcceptJobCards { get; set; }

    /// <summary>The NPC of the talk, while it is spawned.</summary>
    public SpawnedNpc Npc => SpawnManager.GetEntity<SpawnedNpc>(State.NpcUniqueId);

    /// <summary>The talk of the character in game; null for any other.</summary>
    public DialogState GetState(Player player) => player != null && player == Game.Player ? State : null;

    /// <summary>
    /// Selects the spawned NPC of that name (or code name) and opens the talk option; with wait, true
    /// once the server opened it (up to 5 s), else true once asked.
    /// </summary>
    public bool TrySelectTalkOption(string name, TalkOption option, bool wait)
    {
        if (!SpawnManager.TryGetEntity<SpawnedNpc>(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(n.CodeName, name, StringComparison.OrdinalIgnoreCase), out var npc))
            return false;
        Game.SelectEntity(npc);
        // The bot's own requests pass no handler: the talk is noted here (the client's by DialogTalkRequestHandler).
        (State.NpcUniqueId, State.Action, State.IsActive) = (npc.UniqueId, option, false);
        var answer = new AwaitCallback(p => p.ReadByte() == 1 ? AwaitCallbackResult.Success : AwaitCallbackResult.Fail, Opcodes.NpcTalkResponse);
        if (wait)
            PacketManager.RegisterCallback(answer);
        Game.BeginTalk(npc.UniqueId, option);
        return !wait || answer.AwaitResponse(5000) == AwaitCallbackResult.Success;
    }
}

internal class DialogTalkRequestHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.NpcTalk;
    public PacketDestination Destination => PacketDestination.Server;

    public void Invoke(Packet packet)
    {
        var state = Bot.Dialog.State;
        state.NpcUniqueId = packet.ReadUInt();
        state.Action = (TalkOption)packet.ReadByte();
        state.IsActive = false;
    }
}

internal class DialogTalkResponseHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.NpcTalkResponse;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet) => Bot.Dialog.State.IsActive = packet.ReadByte() == 1;
}

internal class DialogTalkEndResponseHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.NpcTalkEndResponse;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        if (packet.ReadByte() == 1)
            Bot.Dialog.State.IsActive = false;
    }
}
