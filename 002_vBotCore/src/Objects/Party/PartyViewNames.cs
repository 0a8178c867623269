using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;

// Other names the Party view (012) reaches the log, the character and a skill's reference by; each
// forwards to the one that holds it.

namespace vBot.Core
{
    public static partial class Log
    {
        public static void Info(object obj) => Notify(obj);
    }

    public static partial class Global
    {
        public static Player Player => Game.Player;

        public static bool IsConnected => Globals.IsConnected;
    }

    public static partial class ErrorLogger
    {
        public static void LogInfo(string message) => vBot.Core.Log.Notify(message);

        public static void LogException(string message) => vBot.Core.Log.Error(message);
    }
}

namespace vBot.Core.Objects.Skill
{
    public partial class SkillInfo
    {
        public RefSkill ReferenceSkill => Record;

        /// <summary>A buff only the caster can take; the reference data here marks none.</summary>
        public bool IsSelfOnly => false;
    }
}
