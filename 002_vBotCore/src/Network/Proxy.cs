using System.Net;
using System.Net.Sockets;
using vBot.Core.Event;
using vBot.Core.Network.Protocol;

namespace vBot.Core.Network;

/// <summary>
/// Sits between the game client and the game servers. The client connects to 127.0.0.1:Port;
/// the proxy connects to the gateway, and after the gateway hands the client over to an agent
/// server (its address rewritten to the proxy's), the client's next connection goes to that
/// agent. Every packet passes the handlers and hooks of its direction before it is forwarded.
/// </summary>
public class Proxy
{
    private TcpListener? _listener;
    private string? _agentHost;
    private ushort _agentPort;

    /// <summary>gatewayHost may carry its own port as "host:port".</summary>
    public Proxy(string gatewayHost, ushort gatewayPort, ushort port = 0)
    {
        var parts = (gatewayHost ?? "127.0.0.1").Split(':');
        GatewayHost = parts[0];
        GatewayPort = parts.Length > 1 ? ushort.Parse(parts[1]) : gatewayPort;
        Port = port != 0 ? port : PortFinder.GetFreePort(20190, 20990, 1);
    }

    public string GatewayHost { get; }

    public ushort GatewayPort { get; }

    /// <summary>The local port the game client connects to.</summary>
    public ushort Port { get; }

    /// <summary>The connection to the gateway or agent server of the current session.</summary>
    public Server? Server { get; private set; }

    /// <summary>The game client's connection of the current session.</summary>
    public NetBase? Client { get; private set; }

    public bool IsRunning => _listener != null;

    public void Start()
    {
        _listener = new TcpListener(IPAddress.Loopback, Port);
        _listener.Start();
        _listener.BeginAcceptSocket(OnAccept, _listener);
        Log.Notify(LogCategory.System, $"Proxy listening on 127.0.0.1:{Port}, gateway {GatewayHost}:{GatewayPort}");
    }

    public void Stop()
    {
        _listener?.Stop();
        _listener = null;
        Server?.Disconnect();
        Client?.Disconnect();
    }

    public void Send(Packet packet, PacketDestination destination)
    {
        if (destination == PacketDestination.Client)
            Client?.Send(packet);
        else
            Server?.Send(packet);
    }

    public void QueuePacket(Packet packet, PacketDestination destination, params AwaitCallback[] callbacks) => PacketManager.SendPacket(packet, destination, callbacks);

    private void OnAccept(IAsyncResult result)
    {
        var listener = (TcpListener)result.AsyncState;
        Socket socket;
        try
        {
            socket = listener.EndAcceptSocket(result);
            listener.BeginAcceptSocket(OnAccept, listener);
        }
        catch (ObjectDisposedException)
        {
            return;
        }

        Server?.Disconnect();
        Client?.Disconnect();

        var toAgent = _agentHost != null;
        var server = new Server { IP = _agentHost ?? GatewayHost, Port = toAgent ? _agentPort : GatewayPort };
        var client = new NetBase(false);
        _agentHost = null;
        Server = server;
        Client = client;
        Log.Notify(LogCategory.System, $"Game client connected; connecting to the {(toAgent ? "agent" : "gateway")} server {server.IP}:{server.Port}");

        server.OnPacketReceived = (_, packet) => OnServerPacket(client, socket, packet);
        client.OnPacketReceived = (_, packet) =>
        {
            var forward = PacketManager.HandlePacket(packet, PacketDestination.Server);
            if (forward != null)
                server.Send(forward);
        };
        server.OnDisconnected = _ => client.Disconnect();
        client.OnDisconnected = _ => OnSessionEnd(server);

        try
        {
            server.Connect();
        }
        catch (SocketException ex)
        {
            Log.Error($"Could not connect to {server.IP}:{server.Port}: {ex.Message}");
            socket.Close();
        }
    }

    private void OnServerPacket(NetBase client, Socket clientSocket, Packet packet)
    {
        // The server's handshake belongs to this link; the client gets the proxy's own, under the
        // same identity.
        if (packet.Opcode == SecurityProtocol.HandshakeOpcode && !client.IsAlive)
        {
            client.Start(clientSocket, packet.ReadString());
            return;
        }

        var forward = PacketManager.HandlePacket(packet, PacketDestination.Client);
        if (forward == null)
            return;
        if (forward.Opcode == Opcodes.GatewayLoginResponse)
            forward = RedirectAgent(forward);
        client.Send(forward);
    }

    /// <summary>Keeps the agent's address and hands the client the proxy's instead.</summary>
    private Packet RedirectAgent(Packet packet)
    {
        if (packet.ReadByte() != 1)
            return packet;

        var token = packet.ReadUInt32();
        _agentHost = packet.ReadString();
        _agentPort = packet.ReadUInt16();
        var redirected = new Packet(packet.Opcode, packet.Encrypted);
        redirected.WriteByte(1);
        redirected.WriteUInt(token);
        redirected.WriteString("127.0.0.1");
        redirected.WriteUShort(Port);
        return redirected;
    }

    private void OnSessionEnd(Server server)
    {
        server.Disconnect();
        if (!Game.Ready && !Game.Started)
            return;
        Game.Reset();
        Log.Notify(LogCategory.System, "Disconnected from the game server.");
        EventManager.FireEvent("OnLeaveGame");
        EventManager.FireEvent("OnDisconnected");
    }
}
