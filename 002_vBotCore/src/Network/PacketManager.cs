namespace vBot.Core.Network;

/// <summary>
/// Keeps the packet handlers, hooks and awaited callbacks, runs them on each packet the proxy
/// passes on, and sends packets to the client or the server through the proxy
/// (Kernel.Proxy). The core's own handlers and hooks are registered on first use.
/// </summary>
public static class PacketManager
{
    private static readonly List<IPacketHandler> _handlers = new();
    private static readonly List<IPacketHook> _hooks = new();
    private static readonly List<AwaitCallback> _callbacks = new();

    static PacketManager()
    {
        foreach (var type in typeof(PacketManager).Assembly.GetTypes())
        {
            if (type.IsAbstract || type.IsInterface || type.GetConstructor(Type.EmptyTypes) == null)
                continue;
            if (typeof(IPacketHandler).IsAssignableFrom(type))
                _handlers.Add((IPacketHandler)Activator.CreateInstance(type));
            if (typeof(IPacketHook).IsAssignableFrom(type))
                _hooks.Add((IPacketHook)Activator.CreateInstance(type));
        }
    }

    /// <summary>While true, packets from the client are not forwarded to the server.</summary>
    public static bool BlockClientPackets { get; set; }

    public static void Register(IPacketHandler handler)
    {
        lock (_handlers) _handlers.Add(handler);
    }

    public static void RegisterHook(IPacketHook hook)
    {
        lock (_hooks) _hooks.Add(hook);
    }

    public static void AddCallback(AwaitCallback callback)
    {
        lock (_callbacks) _callbacks.Add(callback);
    }

    public static void RegisterCallback(AwaitCallback callback) => AddCallback(callback);

    internal static void RemoveCallback(AwaitCallback callback)
    {
        lock (_callbacks) _callbacks.Remove(callback);
    }

    /// <summary>Registers the callbacks, then sends the packet; without a proxy connection it is dropped.</summary>
    public static void SendPacket(Packet packet, PacketDestination destination, params AwaitCallback[] callbacks)
    {
        foreach (var callback in callbacks ?? [])
            AddCallback(callback);
        Kernel.Proxy?.Send(packet, destination);
    }

    public static void Send(Packet packet, PacketDestination destination, params AwaitCallback[] callbacks) => SendPacket(packet, destination, callbacks);

    /// <summary>
    /// Runs the hooks, handlers and callbacks of a packet going to destination; returns the packet
    /// to forward, or null to drop it.
    /// </summary>
    internal static Packet? HandlePacket(Packet packet, PacketDestination destination)
    {
        PacketEvents.Raise(destination == PacketDestination.Server ? "ClientPacket" : "ServerPacket", packet);
        IPacketHook[] hooks;
        lock (_hooks) hooks = _hooks.Where(h => h.Opcode == packet.Opcode && h.Destination == destination).ToArray();
        foreach (var hook in hooks)
        {
            packet.SeekRead(0);
            packet = hook.ReplacePacket(packet);
            if (packet == null)
                return null;
        }

        IPacketHandler[] handlers;
        // A destination other than Server (handlers whose destination comes from the number table)
        // means the client.
        lock (_handlers) handlers = _handlers.Where(h => h.Opcode == packet.Opcode && (h.Destination == PacketDestination.Server) == (destination == PacketDestination.Server)).ToArray();
        foreach (var handler in handlers)
        {
            try
            {
                packet.SeekRead(0);
                handler.Invoke(packet);
            }
            catch (Exception ex)
            {
                Log.Error($"Packet handler {handler.GetType().Name} (0x{packet.Opcode:X4}): {ex.Message}");
            }
        }

        AwaitCallback[] callbacks;
        lock (_callbacks)
        {
            _callbacks.RemoveAll(c => c.IsClosed);
            callbacks = _callbacks.Where(c => c.Opcode == packet.Opcode).ToArray();
        }
        foreach (var callback in callbacks)
        {
            try
            {
                packet.SeekRead(0);
                callback.Invoke(packet);
            }
            catch (Exception ex)
            {
                Log.Error($"Packet callback (0x{packet.Opcode:X4}): {ex.Message}");
            }
        }

        packet.SeekRead(0);
        return destination == PacketDestination.Server && BlockClientPackets ? null : packet;
    }
}
