/*
 * Outbound connection to IP:Port guarded by a one-shot handshake deadline. Connect arms a timer
 * that fires once after 15 seconds; if the protocol layer is not connected by then, the failure is
 * logged and ConnectionFailed runs. Disconnect raises close events, disposes the same timer, shuts
 * the socket down and marks the connection dead.
 */
using System;
using System.Threading;
using vBot.Core.Network.Protocol;
using Timer = System.Threading.Timer;

namespace vBot.Core.Network;

/// <summary>
/// Represents a direct TCP/IP connection to a remote host.
/// </summary>
public class Server : NetBase
{
    private const int HandshakeTimeoutMs = 15000;
    private Timer? _handshakeTimer;

    public string IP { get; set; } = default!;

    public ushort Port { get; set; }

    public Server() : base(true)
    {
    }

    /// <summary>Connects to IP:Port; a handshake not done within the time limit drops the connection.</summary>
    public void Connect()
    {
        // The Timeout.Infinite period makes the callback run once; arming it before connecting
        // means a stalled connect also times out.
        _handshakeTimer = new Timer(OnHandshakeTimeout, null, HandshakeTimeoutMs, Timeout.Infinite);
        Connect(IP, Port);
    }

    private static void NotifyConnectionFailure(int code, string reason)
    {
        ConnectEvent(code, reason);
    }

    private void OnHandshakeTimeout(object? state)
    {
        var timer = _handshakeTimer;
        if (timer != null) timer.Dispose();
        _handshakeTimer = null;

        // The handshake finished in time, so there is nothing to do.
        if (_protocol != null && _protocol.IsConnected())
            return;

        LogSystem.Instance.LogError("Server.HandshakeTimeout");
        try
        {
            ConnectionFailed();
        }
        catch (Exception ex)
        {
            LogSystem.Instance.LogError(string.Format("Server.HandshakeTimeout fail: {0}", ex));
        }
    }

    public void Send(Packet packet)
    {
        OnPacketSend?.Invoke(this, packet);
        _protocol.Send(packet);
    }

    public new void Disconnect()
    {
        OnConnectionClose?.Invoke(this, true);
        // OnConnectionClosed fires twice: with false before cleanup and with true after it.
        OnConnectionClosed?.Invoke(this, false);

        var timer = _handshakeTimer;
        if (timer != null) timer.Dispose();
        _handshakeTimer = null;

        try
        {
            if (_socket == null)
                return;

            if (_socket.Connected)
            {
                _socket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                _socket.Close();
            }
        }
        catch (Exception ex)
        {
            LogSystem.Instance.LogError(string.Format("Server.Disconnect : {0}", ex));
        }
        finally
        {
            // Done in finally so the socket reference is dropped and ConnectionDeath runs even if
            // shutdown throws.
            _socket = null!;
            ConnectionDeath();
        }

        OnConnectionClosed?.Invoke(this, true);
    }
}
