// Stand-in teleport gates, part of the game server stand-in (Program.cs): with the world around the
// character the agent spawns each teleport building of the sample client's teleportbuilding.txt
// (data/SampleClient, looked for above the program's folder) as a portal (kind 5, no owner) of the
// building's object where the file puts it. Teleport requests are answered in Movement.cs.
using vBot.Core.Objects;
using Region = vBot.Core.Objects.Region;

namespace vBot.Stubs.GameServer;

public static partial class Program
{
    private sealed partial class Session
    {
        private void SpawnGates()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, "data", "SampleClient", "server_dep", "silkroad", "textdata", "teleportbuilding.txt");
                if (!File.Exists(path))
                    continue;
                // Service|ID|CodeName|NPCRef|-|-|-|GenPos_Z|GenPos_X|-|GenRegionID|-|GenPos_Y|...
                var gate = _uniqueId + 500;
                foreach (var f in File.ReadAllLines(path).Where(l => !l.StartsWith("//")).Select(l => l.Split('|')).Where(f => f.Length >= 13))
                    Spawn(5, gate++, uint.Parse(f[1]), new Position(new Region(ushort.Parse(f[10])), float.Parse(f[8]), float.Parse(f[7]), float.Parse(f[12])), p => p.WriteString(string.Empty));
                return;
            }
        }
    }
}
