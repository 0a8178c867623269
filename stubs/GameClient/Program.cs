// Stand-in for the game client, which can't be had: connects to vBot's proxy on 127.0.0.1, does
// the handshake, logs in with the user and password from its command line, follows the gateway's
// hand-over to the agent, selects the named character, tells the server it has loaded the world
// and then stays in it until the connection ends (or logs out after the given seconds).
// Usage: GameClient.exe <proxyPort> <user> <password> <character> [logoutAfterSeconds]
using vBot.Core.Network;
using vBot.Core.Network.Protocol;

namespace vBot.Stubs.GameClient;

public static class Program
{
    public const uint ClientVersion = 1;

    public static int Main(string[] args)
    {
        if (args.Length < 4 || !ushort.TryParse(args[0], out var port))
        {
            Console.Error.WriteLine("Usage: GameClient.exe <proxyPort> <user> <password> <character> [logoutAfterSeconds]");
            return 1;
        }

        var session = new Session(args[1], args[2], args[3]);
        session.Connect(port);
        if (args.Length > 4 && int.TryParse(args[4], out var seconds) && WaitHandle.WaitAny(new[] { session.InWorld.WaitHandle, session.Ended.WaitHandle }) == 0 && !session.Ended.Wait(seconds * 1000))
            session.Logout();
        session.Ended.Wait();
        return session.InWorld.IsSet ? 0 : 2;
    }

    public sealed class Session
    {
        private readonly string _user;
        private readonly string _password;
        private readonly string _character;
        private NetBase? _conn;
        private bool _toAgent;
        private int _handshakes;
        private uint _token;
        private string? _agentHost;
        private ushort _agentPort;

        public Session(string user, string password, string character)
        {
            _user = user;
            _password = password;
            _character = character;
        }

        /// <summary>Set once the character has spawned.</summary>
        public ManualResetEventSlim InWorld { get; } = new();

        /// <summary>Set when the session is over: refused, logged out or disconnected.</summary>
        public ManualResetEventSlim Ended { get; } = new();

        public string? Refusal { get; private set; }

        public void Connect(ushort port) => Connect("127.0.0.1", port);

        private void Connect(string host, ushort port)
        {
            _handshakes = 0;
            var conn = new NetBase(true);
            conn.OnPacketReceived = (_, packet) => Handle(packet);
            conn.OnDisconnected = OnDisconnected;
            _conn = conn;
            conn.Connect(host, port);
        }

        private void OnDisconnected(NetBase conn)
        {
            if (conn != _conn)
                return;
            if (_agentHost != null)
            {
                var host = _agentHost;
                _agentHost = null;
                _toAgent = true;
                new Thread(() => Connect(host, _agentPort)) { IsBackground = true }.Start();
                return;
            }
            Console.WriteLine("Disconnected.");
            Ended.Set();
        }

        public void Logout() => Send(Opcodes.Logout, p => p.WriteByte(1));

        /// <summary>A private message (chat type 2) to the character of that name.</summary>
        public void Whisper(string receiver, string message) => Send(Opcodes.ChatRequest, p => { p.WriteByte(2); p.WriteByte(1); p.WriteString(receiver); p.WriteString(message); });

        /// <summary>A local chat line (chat type 1), which the characters around hear.</summary>
        public void Say(string message) => Send(Opcodes.ChatRequest, p => { p.WriteByte(1); p.WriteByte(1); p.WriteString(message); });

        private void Send(ushort opcode, Action<Packet> body, bool encrypted = false)
        {
            var packet = new Packet(opcode, encrypted);
            body(packet);
            _conn!.Send(packet);
        }

        private void Handle(Packet packet)
        {
            switch (packet.Opcode)
            {
                case SecurityProtocol.HandshakeOpcode when _handshakes++ == 0:
                    Send(0xF1, p => { p.WriteByte(0); p.AddString("", 255); p.WriteUInt(ClientVersion); }, true);
                    break;
                case SecurityProtocol.HandshakeOpcode when !_toAgent:
                    Send(Opcodes.GatewayLogin, p => { p.WriteString(_user); p.WriteString(_password); p.WriteUShort(1); }, true);
                    break;
                case SecurityProtocol.HandshakeOpcode:
                    Send(Opcodes.AgentAuth, p => { p.WriteUInt(_token); p.WriteString(_user); p.WriteString(_password); }, true);
                    break;
                case Opcodes.GatewayLoginResponse:
                    if (packet.ReadByte() != 1)
                    {
                        Refuse($"Login refused (error {packet.ReadByte()})");
                        return;
                    }
                    _token = packet.ReadUInt32();
                    _agentHost = packet.ReadString();
                    _agentPort = packet.ReadUInt16();
                    Console.WriteLine($"Handed over to the agent at {_agentHost}:{_agentPort}");
                    _conn!.Disconnect();
                    break;
                case Opcodes.AgentAuthResponse:
                    if (packet.ReadByte() != 1)
                        Refuse("Agent refused the token");
                    else
                        Send(Opcodes.CharacterList, p => p.WriteByte(2));
                    break;
                case Opcodes.CharacterListResponse:
                    packet.ReadByte();
                    packet.ReadByte();
                    var names = Enumerable.Range(0, packet.ReadByte()).Select(_ => (packet.ReadString(), packet.ReadByte()).Item1).ToList();
                    Console.WriteLine("Characters: " + string.Join(", ", names));
                    if (names.Contains(_character))
                        Send(Opcodes.CharacterSelect, p => p.WriteString(_character));
                    else
                        Refuse($"No character {_character}");
                    break;
                case Opcodes.CharacterSelectResponse when packet.ReadByte() != 1:
                    Refuse($"Selection of {_character} refused");
                    break;
                case Opcodes.CharacterData:
                    Send(Opcodes.GameReady, _ => { });
                    break;
                case Opcodes.CharacterSpawn:
                    Console.WriteLine($"{_character} is in the world.");
                    InWorld.Set();
                    break;
            }
        }

        private void Refuse(string reason)
        {
            Refusal = reason;
            Console.WriteLine(reason);
            _conn!.Disconnect();
        }
    }
}
