// Namespaces the world model's files import and helper classes they call that no file declares;
// each helper forwards to what its callers show it stands for.

namespace vBot.Core.Interfaces.Entities { }
namespace vBot.Core.Objects.Trade { }
namespace vBot.Core.Objects.Partying { }
namespace vBot.Core.Network.Core { }
namespace vBot.Core.Network.Handler.Agent.Action { }
namespace vBot.Client { }
namespace vBot.Shared.Objects.World.Player.Classes { }

namespace vBot.Core
{
    public static partial class BotCore
    {
        public static void WriteLog(string message) => Log.Debug(message);
    }
}

namespace vBot.Core.Objects
{
    using vBot.Core.Client;

    /// <summary>The reference data, as the experience table is asked of it.</summary>
    internal static class Clover
    {
        public static ReferenceManager I => Game.ReferenceManager;
    }

    internal static class CloverExtensions
    {
        /// <summary>The level's row of the level table (leveldata.txt); null for a level it lacks.</summary>
        public static LevelRecord GetRefLevel(this ReferenceManager references, byte level) => references.Levels.TryGetValue(level, out var record) ? record : null;
    }

    /// <summary>A row of the level table: Lvl|Exp_C, the experience that passes the level.</summary>
    internal sealed class LevelRecord : ILoadable
    {
        public byte Lvl;
        public long Exp_C;

        public bool Load(ReferenceParser parser) => parser.Read(ReferenceObjectFields.Level.Lvl, out Lvl) && parser.Read(ReferenceObjectFields.Level.Exp_C, out Exp_C);
    }
}
