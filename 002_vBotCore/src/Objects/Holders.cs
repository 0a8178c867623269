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
        /// <summary>The reference reader has no level table (leveldata) yet, so no level is known.</summary>
        public static LevelRecord GetRefLevel(this ReferenceManager references, byte level) => null;
    }

    internal sealed class LevelRecord
    {
        public long Exp_C;
    }
}
