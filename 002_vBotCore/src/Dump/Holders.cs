// Small classes the Dump files call and no file declares; each forwards to what its callers
// show it stands for.

namespace vBot.Core.Dump
{
    /// <summary>The app-wide switches the diagnostics read (app settings keys "App.*").</summary>
    internal static class App
    {
        public static bool DiagnosticLog => GlobalConfig.Get("App.DiagnosticLog", false);
    }

    /// <summary>Where the program and its dump files live.</summary>
    internal static class FileSystem
    {
        public const string VbotExecutableBaseName = "vBot";
        public static string AppDirectory => AppDomain.CurrentDomain.BaseDirectory;
        public const string DumpsDirectory = "Logs";
    }
}

namespace vBot.Core.Dump
{
    internal static class EnvironmentReader
    {
        /// <summary>The switch the diagnostics' session header names ("SpawnParseDiagnostics=true").</summary>
        public static bool IsSpawnParseDiagnosticsEnabled() => GlobalConfig.Get("SpawnParseDiagnostics", false);
    }

    internal static class Session
    {
        public static Objects.Player GetSelfPlayer() => Game.Player;
        public static string GetGameClientType() => Kernel.ServerConfig?.ClientType;
    }

    /// <summary>The notice to the user goes to the log's warning feed.</summary>
    internal static class ClientView
    {
        public static void TriggerWarning(string message) => Log.Warn(message);
    }

    internal static class SpawnDiagnosticsExtensions
    {
        public static byte[] GetDataToProcess(this Network.Packet packet) => packet.GetBytes();
        public static Objects.Position GetSpawnWorldPosition(this Objects.Player player) => player.Position;
    }
}

namespace vBot.Core.CrossCutting.Logging
{
    public static class ErrorManager
    {
        public static void Log(LogLevel level, string message) => vBot.Core.Log.Write(level, message);
    }
}
