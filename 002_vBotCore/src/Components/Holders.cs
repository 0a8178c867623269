// Small classes and members the Components files call and no file declares; each forwards to
// what its callers show it stands for.

namespace vBot.Core
{
    public static partial class Log
    {
        public static void AppendLine(string message) => Notify(message);
        public static void Write(string message) => Notify(message);
    }

    public static partial class Kernel
    {
        private static int _basicSkillUseTick;

        /// <summary>When the player's basic attack last started (Game.TickCount); 0 for none.</summary>
        public static int BasicSkillUseTick() => _basicSkillUseTick;

        public static void ClearBasicSkillWindow() => _basicSkillUseTick = 0;

        /// <summary>The caller reports work in progress, which already holds the script back.</summary>
        public static void DeferScript() { }

        /// <summary>The program's start: the exit-reason marker, the diagnostic log's clean-up (when it is on), the memory guard.</summary>
        public static void StartDiagnostics()
        {
            Dump.ExitReasonSentinel.Start();
            if (Dump.DiagnosticLog.Enabled)
                Dump.DiagnosticLog.CleanupOldLogs();
            Components.WorkingSetManager.Initialize();
        }
    }
}

namespace vBot.Core.Components
{
    internal static class Logger3
    {
        public static void Log(string message) => vBot.Core.Log.Warn(message);
        public static void Error(string message) => vBot.Core.Log.Error(message);
    }

    internal static class ErrorLogger
    {
        public static void Log(string message) => vBot.Core.Log.Error(message);
    }

    /// <summary>The hidden number table under the alchemy's name (see ConstantProvider).</summary>
    internal static class ValueSource
    {
        public static int ned(int id) => ConstantProvider.ned(id);
        public static double neg(int id) => ConstantProvider.neg(id);
    }

    internal static class ObjectManager
    {
        public static Objects.Player Self => Game.Player;
    }

    internal static class PacketHandler
    {
        public static Network.Packet CreatePacket(ushort opcode) => new Network.Packet(opcode);
    }

    internal static class NetworkManager
    {
        public static void SendPacket(Network.Packet packet) => Network.PacketManager.SendPacket(packet, Network.PacketDestination.Server);
    }

    /// <summary>The alchemy request that went out, for the log.</summary>
    internal static class SharedSlot414
    {
        public static void wch(Network.Packet packet) => vBot.Core.Log.Debug($"Alchemy request 0x{packet.Opcode:X4} sent.");
    }

    internal static class ItemNameExtensions
    {
        public static string GetDisplayName(this Client.ReferenceObjects.RefObjItem item) => item.GetRealName();
    }

    internal static class GameEvents
    {
        public static void On(string name, Action handler) => Event.EventManager.SubscribeEvent(name, handler);
    }

    /// <summary>No waypoint script runs inside the core; the scripting part runs scripts.</summary>
    internal static class WaypointScriptHelper
    {
        public static bool ScriptRunning() => false;
        public static string GetLoadedScriptFilePath() => null;
    }

    /// <summary>The bot traces (follows) a player while its trace mode is on; the core has none.</summary>
    internal static class BotState
    {
        public static bool IsTrace() => false;
    }

    internal static class ConnectionChecker
    {
        public static bool IsConnected() => Globals.IsConnected;
    }

    internal static class PlayerProvider
    {
        public static Objects.Player GetPlayer() => Game.Player;
    }

    internal static class StringEmptyExtensions
    {
        public static bool IsNullEmpty(this string text) => string.IsNullOrEmpty(text);
    }

    /// <summary>Named callbacks run once a second on a timer.</summary>
    internal static class TimerCallbackManager
    {
        private static readonly Dictionary<string, System.Threading.Timer> _timers = new();

        public static void AddTimer(string name, Action callback)
        {
            lock (_timers)
                _timers[name] = new System.Threading.Timer(_ => callback(), null, 1000, 1000);
        }
    }

    internal static class WorldState
    {
        public static Objects.Player GetLocalPlayer() => Game.Player;
    }

    /// <summary>The movement telemetry's switches (app settings keys "vBot.*").</summary>
    internal static class Settings
    {
        public static class Bot
        {
            public static bool StallDetectionReport => GlobalConfig.Get("vBot.StallDetectionReport", false);
            public static bool StallDetectionDisabled => GlobalConfig.Get("vBot.StallDetectionDisabled", false);
        }
    }

    /// <summary>The client's prediction state; the proxy does not see it, so it reports none.</summary>
    internal static class ClientStateManager
    {
        public static int PredictionCount => 0;
        public static string DominantJumpCause() => null;
    }

    /// <summary>The navigation data keeps no per-region cache to trim around the player.</summary>
    internal static class SingletonHolder1972
    {
        public static void zff(vBot.NavMeshApi.RID region, int keepRadius) { }
    }

    /// <summary>The character's settings keys of the resurrection.</summary>
    internal static class ConfigKeys
    {
        public const string ResurrectionSkill = "vBot.Party.Resurrection.Skill";
        public const string GroupResurrectionSkill = "vBot.Party.Resurrection.GroupSkill";
        public const string GroupResurrectionMinTargets = "vBot.Party.Resurrection.GroupMinTargets";
        public const string ResurrectionRange = "vBot.Party.Resurrection.Range";
    }

    internal static class MathExtension
    {
        public static double DistanceBetween(ref Objects.Position from, Objects.Position to) => from.DistanceTo(to);
    }

    /// <summary>Why a cast did not go out.</summary>
    internal static class GravityCore
    {
        public static class Reasons
        {
            public const string Recharging = "Recharging";
            public const string NotCastable = "NotCastable";
        }
    }

    /// <summary>Casts a skill when it is ready; otherwise says why not.</summary>
    internal static class SkillEvaluator
    {
        public static bool TryCast(Objects.Skill.SkillInfo skill, uint target, bool buff, bool awaitResponse, out string reason)
        {
            reason = skill.HasCooldown ? GravityCore.Reasons.Recharging : skill.CanBeCasted ? null : GravityCore.Reasons.NotCastable;
            if (reason != null)
                return false;
            skill.Cast(target, buff, awaitResponse);
            return true;
        }
    }

    /// <summary>Skill parameter codes; the area parameter's code is not known here, so none matches.</summary>
    internal enum ReferenceParameter
    {
        AreaDamage = -1,
    }

    /// <summary>The app-wide switches the components read (app settings keys "vBot.*").</summary>
    internal static class vBotConfig
    {
        public static bool DiagnosticsMemory => GlobalConfig.Get("vBot.DiagnosticsMemory", false);
    }
}

namespace vBot.Core.Managers
{
    /// <summary>The client's idle time between frames; the proxy does not see it.</summary>
    internal static class FPSManager
    {
        public static double Elapsed => 0;
    }
}

namespace vBot.Core.Components.Scripting.Commands
{
    internal static class RadiusParser
    {
        public static bool TryParse(string text, ref int value) => int.TryParse(text, out value);
    }

    internal static class Throttle
    {
        public static void Sleep(int milliseconds) => Thread.Sleep(milliseconds);
    }
}
