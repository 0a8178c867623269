// Stand-in for the game's gateway and agent servers, which can't be had: two plain TCP servers on
// 127.0.0.1 speaking the core's framing and handshake (identity "Canary"). The gateway answers the
// server list (one server whose load is the number of agent sessions) and the login: the password
// is taken when it is the user name reversed, and the client is handed over to the agent with a
// token. The agent checks the token, lists the user's characters (<user>_1 and <user>_2, levels 1
// and 2), sends the selected character's data (all computed from its name and level) and its
// spawn, answers a logout and closes, and answers any other request 0x6xxx/0x7xxx with
// 0xAxxx/0xBxxx: the byte 1 followed by the request's own payload. The world around the character
// is in World.cs, its walks in Movement.cs.
// Usage: GameServer.exe <gatewayPort> <agentPort>
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using vBot.Core.Network;
using vBot.Core.Network.Protocol;

namespace vBot.Stubs.GameServer;

public static partial class Program
{
    private const string Identity = "Canary";

    public static int Main(string[] args)
    {
        if (args.Length < 2 || !ushort.TryParse(args[0], out var gatewayPort) || !ushort.TryParse(args[1], out var agentPort))
        {
            Console.Error.WriteLine("Usage: GameServer.exe <gatewayPort> <agentPort>");
            return 1;
        }

        Start(gatewayPort, agentPort);
        Console.WriteLine($"Game server stand-in: gateway 127.0.0.1:{gatewayPort}, agent 127.0.0.1:{agentPort}");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    /// <summary>Starts both listeners; stopping them ends the stand-in.</summary>
    public static TcpListener[] Start(ushort gatewayPort, ushort agentPort)
    {
        var shared = new Shared();
        var gateway = Listen(gatewayPort, socket => new Session(socket, agentPort, false, shared));
        var agent = Listen(agentPort, socket => new Session(socket, agentPort, true, shared));
        return [gateway, agent];
    }

    private static TcpListener Listen(ushort port, Action<Socket> accept)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                    accept(listener.AcceptSocket());
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }) { IsBackground = true }.Start();
        return listener;
    }

    /// <summary>What the gateway and the agent of one stand-in share: login tokens and the agent's session count.</summary>
    private sealed class Shared
    {
        public readonly ConcurrentDictionary<uint, string> Tokens = new();
        public int AgentSessions;

        /// <summary>The agent sessions by their character's name, for private chat.</summary>
        public readonly ConcurrentDictionary<string, Session> Characters = new();

        /// <summary>Each character's quest log (Quest.cs), kept between its sessions.</summary>
        public readonly ConcurrentDictionary<string, Dictionary<uint, vBot.Core.Objects.Quests.QuestStatus>> Quests = new();
    }

    private sealed partial class Session
    {
        private readonly Shared _shared;
        private readonly NetBase _conn = new(false);
        private readonly ushort _agentPort;
        private readonly bool _isAgent;
        private bool _handshakeDone;
        private string? _user;
        private string? _character;
        private uint _uniqueId;

        public Session(Socket socket, ushort agentPort, bool isAgent, Shared shared)
        {
            _shared = shared;
            _agentPort = agentPort;
            _isAgent = isAgent;
            _conn.OnPacketReceived = (_, packet) => Handle(packet);
            if (isAgent)
            {
                Interlocked.Increment(ref shared.AgentSessions);
                _conn.OnDisconnected = _ => Interlocked.Decrement(ref shared.AgentSessions);
            }
            _conn.Start(socket, Identity);
        }

        private void Reply(ushort opcode, Action<Packet> body)
        {
            var packet = new Packet(opcode);
            body(packet);
            _conn.Send(packet);
        }

        private void Handle(Packet packet)
        {
            switch (packet.Opcode)
            {
                case 0xF1 when !_handshakeDone:
                    // byte, string, uint client version
                    _handshakeDone = true;
                    Reply(SecurityProtocol.HandshakeOpcode, _ => { });
                    break;
                case 0xF1 when !_isAgent:
                    Reply(0xF1, p =>
                    {
                        p.WriteByte(0);
                        p.WriteByte(1);
                        p.WriteUShort(1);
                        p.WriteString("Stand-in");
                        p.WriteUShort((ushort)_shared.AgentSessions);
                        p.WriteUShort(1000);
                        p.WriteByte(1);
                        p.WriteByte(0);
                    });
                    break;
                case Opcodes.GatewayLogin when !_isAgent:
                    Login(packet.ReadString(), packet.ReadString(), packet.ReadUInt16());
                    break;
                case Opcodes.AgentAuth when _isAgent:
                    var token = packet.ReadUInt32();
                    var user = packet.ReadString();
                    var ok = _shared.Tokens.TryRemove(token, out var owner) && owner == user && packet.ReadString() == Reverse(user);
                    _user = ok ? user : null;
                    Reply(Opcodes.AgentAuthResponse, p => { p.WriteByte((byte)(ok ? 1 : 2)); if (!ok) p.WriteByte(1); });
                    break;
                case Opcodes.CharacterList when _user != null:
                    Reply(Opcodes.CharacterListResponse, p =>
                    {
                        p.WriteByte(packet.ReadByte());
                        p.WriteByte(1);
                        p.WriteByte(2);
                        for (byte level = 1; level <= 2; level++)
                        {
                            p.WriteString($"{_user}_{level}");
                            p.WriteByte(level);
                        }
                    });
                    break;
                case Opcodes.CharacterSelect when _user != null:
                    SelectCharacter(packet.ReadString());
                    break;
                case Opcodes.GameReady when _uniqueId != 0:
                    Reply(Opcodes.CharacterSpawn, p => p.WriteUInt(_uniqueId));
                    SpawnWorld();
                    SendQuestLog();
                    break;
                case Opcodes.ItemUse or Opcodes.ItemMove when _uniqueId != 0 && Transport(packet):
                    break;
                case Opcodes.ItemMove when _uniqueId != 0 && ShopMove(packet):
                    break;
                case Opcodes.NpcTalk when _uniqueId != 0 && packet.GetBytes() is { Length: 5 } talk && talk[4] == 2:
                    QuestTalk(packet);
                    break;
                case Opcodes.NpcTalk when _uniqueId != 0 && packet.GetBytes() is { Length: 5 } shopTalk && shopTalk[4] is 4 or 5:
                    ShopTalk(packet);
                    break;
                case var optionTalk when optionTalk == Hidden(67) && _uniqueId != 0:
                    OptionTalk(packet, Hidden(68));
                    break;
                case Opcodes.NpcTalk or Opcodes.NpcTalkEnd or Opcodes.StorageOpen when _uniqueId != 0:
                    Talk(packet);
                    break;
                case Opcodes.ItemMove when _uniqueId != 0:
                    MoveItem(packet);
                    break;
                case Opcodes.ItemUse when _uniqueId != 0:
                    UseItem(packet);
                    break;
                case Opcodes.AcceptanceResponse when _uniqueId != 0:
                    Answer(packet);
                    break;
                case Opcodes.Action when _uniqueId != 0:
                    Act(packet);
                    break;
                case var select when select == CustomOpcodes.Select && _uniqueId != 0:
                    var selected = packet.ReadUInt32();
                    Reply((ushort)(select + 0x4000), p => { p.WriteByte(1); p.WriteUInt(selected); });
                    Select(selected);
                    break;
                case MoveRequest when _uniqueId != 0:
                    Move(packet);
                    break;
                case var teleport when teleport == CustomOpcodes.Teleport && _uniqueId != 0:
                    Teleport(packet);
                    break;
                case 0x70A2 when _uniqueId != 0:
                    RaiseMastery(packet);
                    break;
                case Opcodes.ChatRequest when _uniqueId != 0:
                    Chat(packet);
                    break;
                case 0x70B1 or 0x70B2 or 0x70BA when _uniqueId != 0:
                    Stall(packet);
                    break;
                case 0x7069 or 0x706B or 0x706C or 0x706D when _uniqueId != 0:
                case var answer when (answer == Hidden(112) || answer == Hidden(113)) && _uniqueId != 0:
                    PartyMatching(packet);
                    break;
                case var alchemy when IsAlchemy(alchemy) && _uniqueId != 0:
                    Alchemy(packet);
                    break;
                case 0x30D4 when _uniqueId != 0:
                    QuestChoice(packet);
                    break;
                case Opcodes.Logout:
                    Reply(Opcodes.LogoutResponse, p => p.WriteByte(1));
                    _conn.Disconnect();
                    break;
                default:
                    if ((packet.Opcode & 0xE000) == 0x6000)
                        Reply((ushort)(packet.Opcode + 0x4000), p => { p.WriteByte(1); p.WriteBytes(packet.ReadBytes()); });
                    break;
            }
        }

        private void Login(string user, string password, ushort serverId)
        {
            // Error 1: wrong password; error 2: no such server.
            byte error = password != Reverse(user) || user.Length == 0 ? (byte)1 : serverId != 1 ? (byte)2 : (byte)0;
            var token = (uint)Guid.NewGuid().GetHashCode() | 1;
            if (error == 0)
                _shared.Tokens[token] = user;
            Reply(Opcodes.GatewayLoginResponse, p =>
            {
                p.WriteByte((byte)(error == 0 ? 1 : 2));
                if (error != 0)
                {
                    p.WriteByte(error);
                    return;
                }
                p.WriteUInt(token);
                p.WriteString("127.0.0.1");
                p.WriteUShort(_agentPort);
            });
        }

        private void SelectCharacter(string name)
        {
            var prefix = _user + "_";
            var ok = name.StartsWith(prefix, StringComparison.Ordinal) && byte.TryParse(name.Substring(prefix.Length), out var level) && level is 1 or 2;
            Reply(Opcodes.CharacterSelectResponse, p => p.WriteByte((byte)(ok ? 1 : 2)));
            if (!ok)
                return;

            level = byte.Parse(name.Substring(prefix.Length));
            _uniqueId = (uint)name.GetHashCode() & 0x7FFFFFFF | 1;
            _character = name;
            _shared.Characters[name] = this;
            Reply(Opcodes.CharacterData, p =>
            {
                p.WriteUInt(_uniqueId);
                p.WriteString(name);
                p.WriteByte(level);
                p.WriteUInt(level * 100u);
                p.WriteUInt(level * 100u);
                p.WriteUInt(level * 50u);
                p.WriteUInt(level * 50u);
                // On the sample navigation map (region 168, 97 of data/SampleClient), by the name's length.
                _position = new vBot.Core.Objects.Position(6336f + 170f + name.Length, 1070f, new vBot.Core.Objects.Region(168, 97));
                p.WriteUShort(_position.Region.Id);
                p.WriteSingle(_position.X);
                p.WriteSingle(_position.Y);
                p.WriteSingle(0f);
                WriteDetails(p, level);
            });
        }

        private static string Reverse(string value) => new(value.Reverse().ToArray());
    }
}
