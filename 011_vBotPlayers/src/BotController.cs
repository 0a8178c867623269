using vBot.Core;
using vBot.Core.Network;
using vBot.Core.Network.Protocol;

namespace vBot.Players;

/// <summary>
/// Follows (traces) one player: the server is asked to trace the player's unique id
/// (0x7074 [1, 3, 1, id]) and the trace is kept in the character's settings
/// (vBot.Party.TracePlayer / TracePlayerName), as the scripting API's own trace does; stopping sends
/// 0x7074 [2]. A refused action answer (0xB074 not 1) while tracing ends the trace.
/// </summary>
public static class BotController
{
    private static int registered;

    public static bool IsRunning { get; private set; }

    /// <summary>The traced (or last saved) player's name.</summary>
    public static string TrackedName { get; private set; } = string.Empty;

    public static void RegisterHandlers()
    {
        if (Interlocked.Exchange(ref registered, 1) == 0)
            PacketManager.Register(new TraceResponseHandler());
    }

    public static void LoadConfig() => TrackedName = PlayerConfig.Get("vBot.Party.TracePlayerName", string.Empty);

    public static bool TryStartTracking(uint uniqueId, string name, string source)
    {
        var packet = new Packet(Opcodes.Action);
        packet.WriteByte(1);
        packet.WriteByte(3);
        packet.WriteByte(1);
        packet.WriteUInt(uniqueId);
        PacketManager.SendPacket(packet, PacketDestination.Server);

        PlayerConfig.Set("vBot.Party.TracePlayer", true);
        PlayerConfig.Set("vBot.Party.TracePlayerName", name);
        TrackedName = name;
        IsRunning = true;
        Log.Notify(LogCategory.TargetBot, $"[Trace] Tracing {name} ({source}).");
        return true;
    }

    public static void Stop(string source)
    {
        var packet = new Packet(Opcodes.Action);
        packet.WriteByte(2);
        PacketManager.SendPacket(packet, PacketDestination.Server);
        IsRunning = false;
        Log.Notify(LogCategory.TargetBot, $"[Trace] Trace of {TrackedName} stopped ({source}).");
    }

    private sealed class TraceResponseHandler : IPacketHandler
    {
        public ushort Opcode => 0xB074;

        public PacketDestination Destination => PacketDestination.Client;

        public void Invoke(Packet packet)
        {
            if (!IsRunning || packet.ReadByte() == 1)
                return;
            IsRunning = false;
            Log.Warn($"[Trace] The server refused the trace of {TrackedName}.");
        }
    }
}
