using System.Net.Sockets;
using vBot.Core.Network.Protocol;

namespace vBot.Core.Network;

/// <summary>
/// One TCP connection speaking the game's framing (SecurityProtocol). A thread per connection
/// reads and decodes packets, hands each to OnPacketReceived, and writes what was queued.
/// The connecting side (isClient) checks the peer's handshake; the accepting side opens it.
/// </summary>
public class NetBase
{
    protected Socket _socket = default!;
    protected SecurityProtocol _protocol = default!;
    private readonly bool _isClient;
    private int _dead;

    public NetBase(bool isClient)
    {
        _isClient = isClient;
    }

    /// <summary>Raised with a code and a reason when a connection attempt fails.</summary>
    public static event Action<int, string>? ConnectionEvent;

    public Action<NetBase, Packet>? OnPacketReceived;
    public Action<NetBase, Packet>? OnPacketSend;
    public Action<NetBase, bool>? OnConnectionClose;
    public Action<NetBase, bool>? OnConnectionClosed;

    /// <summary>Raised once when the connection is gone, whichever side ended it.</summary>
    public Action<NetBase>? OnDisconnected;

    public bool IsAlive => _socket != null && _dead == 0;

    protected static void ConnectEvent(int code, string reason) => ConnectionEvent?.Invoke(code, reason);

    /// <summary>Connects to host:port and starts reading; the peer opens the handshake.</summary>
    public void Connect(string host, ushort port)
    {
        var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        try
        {
            socket.Connect(host, port);
        }
        catch (SocketException ex)
        {
            socket.Close();
            ConnectEvent(ex.ErrorCode, ex.Message);
            throw;
        }
        Start(socket, string.Empty);
    }

    /// <summary>Starts reading an accepted socket; a non-empty identity opens the handshake.</summary>
    public void Start(Socket socket, string identity)
    {
        _socket = socket;
        _protocol = new SecurityProtocol(_isClient ? string.Empty : identity);
        new Thread(Run) { IsBackground = true, Name = "NetBase" }.Start();
    }

    public void Send(Packet packet)
    {
        OnPacketSend?.Invoke(this, packet);
        _protocol.Send(packet);
    }

    private void Run()
    {
        var buffer = new byte[8192];
        try
        {
            while (_socket is { } socket)
            {
                if (socket.Poll(10_000, SelectMode.SelectRead))
                {
                    var count = socket.Receive(buffer);
                    if (count == 0)
                        break;
                    _protocol.AddReceivedBytes(buffer, 0, count);
                    foreach (var packet in _protocol.GetIncomingPackets())
                        OnPacketReceived?.Invoke(this, packet);
                }
                foreach (var chunk in _protocol.GetOutgoingPackets())
                    socket.Send(chunk);
            }
        }
        catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
        {
        }
        catch (Exception ex)
        {
            Log.Error($"Connection: {ex.Message}");
        }
        Disconnect();
    }

    /// <summary>Sends what is still queued, then closes the socket.</summary>
    public void Disconnect()
    {
        var socket = _socket;
        _socket = null!;
        try
        {
            if (socket != null)
            {
                foreach (var chunk in _protocol.GetOutgoingPackets())
                    socket.Send(chunk);
                socket.Shutdown(SocketShutdown.Both);
            }
        }
        catch (Exception)
        {
        }
        socket?.Close();
        ConnectionDeath();
    }

    protected void ConnectionFailed()
    {
        ConnectEvent(-1, "Handshake timed out.");
        Disconnect();
    }

    protected void ConnectionDeath()
    {
        if (Interlocked.Exchange(ref _dead, 1) == 0)
            OnDisconnected?.Invoke(this);
    }
}
