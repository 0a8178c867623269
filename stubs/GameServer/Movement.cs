// Stand-in movement, part of the game server stand-in (Program.cs): the agent walks the character
// toward a requested destination (0x7021: byte 1, then region, x, y, z as the core's packets write
// a position) at WalkSpeed world units a second. Where the sample navmesh (data/SampleClient/navmesh,
// looked for above the program's folder) covers the way, the walk stops short of a wall or of a
// cell that can't be walked. It answers 0xB021 (the character's id, 1, the destination, the start)
// when the walk starts and 0xB021 (the id, 0, the position) when the character stops.
// A teleport request (CustomOpcodes.Teleport: the NPC's id, 2, the target teleport id) puts the
// character on the target's landing point from the sample teleportdata.txt: 1 and a 0xB021 stop
// there, or 2 for an unknown teleport.
using System.Numerics;
using vBot.Core.Network;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;
using vBot.NavMeshApi;
using Region = vBot.Core.Objects.Region;

namespace vBot.Stubs.GameServer;

public static partial class Program
{
    private const ushort MoveRequest = Opcodes.Movement;
    private const ushort MoveAnswer = Opcodes.EntityMovement;
    private const float WalkSpeed = 40f;

    private static readonly Lazy<bool> NavMeshLoaded = new(() =>
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var path = Path.Combine(dir.FullName, "data", "SampleClient", "navmesh");
            if (Directory.Exists(path))
                return NavMeshManager.LoadDirectory(path) > 0;
        }
        return false;
    });

    /// <summary>The landing point of a teleport, from the sample client's teleportdata.txt.</summary>
    private static Position? Landing(uint teleportId)
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var path = Path.Combine(dir.FullName, "data", "SampleClient", "server_dep", "silkroad", "textdata", "teleportdata.txt");
            if (!File.Exists(path))
                continue;
            // Service|ID|CodeName|AssocRefObjCodeName|AssocRefObjId|ZoneName|GenRegionID|GenPos_X|GenPos_Y|GenPos_Z
            foreach (var f in File.ReadAllLines(path).Where(l => !l.StartsWith("//")).Select(l => l.Split('|')))
            {
                if (f.Length >= 10 && f[1] == teleportId.ToString())
                    return new Position(new Region(ushort.Parse(f[6])), float.Parse(f[7]), float.Parse(f[9]), float.Parse(f[8]));
            }
            return null;
        }
        return null;
    }

    private sealed partial class Session
    {
        private readonly object _walkLock = new();
        private Position _position;
        private Position _walkTo;
        private DateTime _walkStart;
        private double _walkSeconds;
        private int _walkId;

        private Position Current()
        {
            lock (_walkLock)
            {
                var seconds = (DateTime.UtcNow - _walkStart).TotalSeconds;
                if (_walkSeconds <= 0 || seconds >= _walkSeconds)
                    return _walkSeconds > 0 ? _walkTo : _position;
                var t = (float)(seconds / _walkSeconds);
                return new Position(_position.X + (_walkTo.X - _position.X) * t, _position.Y + (_walkTo.Y - _position.Y) * t, _position.Region) { Z = _position.Z };
            }
        }

        private void Move(Packet packet)
        {
            if (packet.ReadByte() != 1)
                return;

            var start = Current();
            var destination = WalkableEnd(start, packet.ReadPosition());
            int walk;
            lock (_walkLock)
            {
                _position = start;
                _walkTo = destination;
                _walkStart = DateTime.UtcNow;
                _walkSeconds = Math.Max(0.001, start.DistanceTo(destination) / WalkSpeed);
                walk = ++_walkId;
            }

            Reply(MoveAnswer, p => { p.WriteUInt(_uniqueId); p.WriteByte(1); Write(p, destination); Write(p, start); });
            Task.Delay(TimeSpan.FromSeconds(_walkSeconds)).ContinueWith(_ =>
            {
                lock (_walkLock)
                {
                    if (walk != _walkId)
                        return;
                    _position = destination;
                    _walkSeconds = 0;
                }
                Reply(MoveAnswer, p => { p.WriteUInt(_uniqueId); p.WriteByte(0); Write(p, destination); });
            });
        }

        private void Teleport(Packet packet)
        {
            packet.ReadUInt32();
            var landing = packet.ReadByte() == 2 ? Landing(packet.ReadUInt32()) : null;
            Reply((ushort)(CustomOpcodes.Teleport + 0x4000), p => p.WriteByte((byte)(landing != null ? 1 : 2)));
            if (landing is not { } position)
                return;

            lock (_walkLock)
            {
                _position = position;
                _walkSeconds = 0;
                _walkId++;
            }
            Reply(MoveAnswer, p => { p.WriteUInt(_uniqueId); p.WriteByte(0); Write(p, position); });
        }

        private static void Write(Packet packet, Position position)
        {
            packet.WriteUShort(position.Region.Id);
            packet.WriteSingle(position.X);
            packet.WriteSingle(position.Y);
            packet.WriteSingle(position.Z);
        }

        /// <summary>The destination, or where the navmesh stops the straight walk to it (half a unit before).</summary>
        private static Position WalkableEnd(Position start, Position destination)
        {
            if (!NavMeshLoaded.Value || (!NavMeshManager.TryGet(start.Region.Id, out _) && !NavMeshManager.TryGet(destination.Region.Id, out _)))
                return destination;

            var from = new NavMeshTransform(new RID(start.Region.Id), new Vector3(start.XOffset, start.ZOffset, start.YOffset));
            var to = new NavMeshTransform(new RID(destination.Region.Id), new Vector3(destination.XOffset, destination.ZOffset, destination.YOffset));
            if (NavMeshManager.Raycast(from, to, NavMeshRaycastType.Default, out var hit) || hit == null)
                return destination;

            var stop = hit.Position - Vector3.Normalize(to.WorldPosition - from.WorldPosition) * 5f;
            var along = Vector3.Distance(from.WorldPosition, stop) / Math.Max(0.001f, Vector3.Distance(from.WorldPosition, to.WorldPosition));
            return new Position(start.X + (destination.X - start.X) * along, start.Y + (destination.Y - start.Y) * along, start.Region) { Z = start.Z };
        }
    }
}
