using System.Collections.Concurrent;

namespace vBot.Core.Network;

/// <summary>
/// Every packet the proxy passes on, by name: "ClientPacket" for one from the client (going to
/// the server), "ServerPacket" for one from the server (going to the client). PacketManager
/// raises them; a handler that throws does not stop the packet.
/// </summary>
public static class PacketEvents
{
    private static readonly ConcurrentDictionary<string, List<Action<Packet>>> _handlers = new();

    public static void Subscribe(string name, Action<Packet> handler)
    {
        var list = _handlers.GetOrAdd(name, _ => new List<Action<Packet>>());
        lock (list) list.Add(handler);
    }

    public static void Unsubscribe(string name, Action<Packet> handler)
    {
        if (_handlers.TryGetValue(name, out var list))
            lock (list) list.Remove(handler);
    }

    public static void Raise(string name, Packet packet)
    {
        if (!_handlers.TryGetValue(name, out var list))
            return;
        Action<Packet>[] handlers;
        lock (list) handlers = list.ToArray();
        foreach (var handler in handlers)
        {
            try
            {
                packet.SeekRead(0);
                handler(packet);
            }
            catch (Exception ex)
            {
                Log.Error($"Packet event {name} (0x{packet.Opcode:X4}): {ex.Message}");
            }
        }
    }
}
