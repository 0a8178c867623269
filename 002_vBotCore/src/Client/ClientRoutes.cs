using vBot.Core.Client;
using vBot.Core.Objects;
using vBot.FileSystem;

// The other names callers reach the reference data, the client's files and the log by; each
// forwards to the one that holds it.

namespace vBot.Core
{
    internal static class vBotMain
    {
        public static ReferenceManager ReferenceManager => Client.ReferenceManager.ReferenceManagerInstance;
        public static IFileSystem PK2Reader => FileSystemRegistry.Base;
    }

    public static partial class Game
    {
        public static ReferenceManager ReferenceManager => Client.ReferenceManager.ReferenceManagerInstance;
        public static ReferenceManager Ref => Client.ReferenceManager.ReferenceManagerInstance;
    }

    public static partial class Global
    {
        /// <summary>
        /// The game client whose files are read; null until the reference data has set its file system.
        /// </summary>
        public static GameClientFiles Client => FileSystemRegistry.Base == null ? null : new GameClientFiles();
        public static GameSession Session { get; } = new GameSession();
        public static void Logger(string message) => Log.Notify(message);

        public sealed class GameClientFiles { public IFileSystem VfManager => FileSystemRegistry.Base; }

        public sealed class GameSession { public int AccessLevel => GlobalConfig.Get<byte>("SERVER_LEVEL"); }
    }

    public static partial class BotCore
    {
        public static void LogReportError(string message) => Log.Error(message);
        public static void LogReportDebug(string message) => Log.Debug(message);
    }

    public static partial class Logger
    {
        public static void Trace(LogCategory category, string message) => vBot.Core.Log.Debug(category, message);
        public static void Debug(string message, object value) => vBot.Core.Log.Debug($"{message} {value}");
    }

    public static partial class FileManager
    {
        /// <summary>
        /// A file of the game client in this folder, read as <see cref="FolderFileSystem"/> reads it.
        /// </summary>
        public static bool GetFile(string clientPath, string path, out IFile file) => new FolderFileSystem(clientPath).TryGetFile(path, out file);

        public static void Trace(string message) => Log.Debug(LogCategory.FileSystem, message);
    }

    internal static class vBotLog
    {
        public static void Info(string message) => Log.Notify(message);
        public static void DevWarn(string message) => Log.Warn(message);
    }
}

namespace vBot.Core.Client
{
    internal static class RegionNameProvider
    {
        /// <summary>
        /// The region's name from the names loaded with the reference data (keyed by the region id).
        /// </summary>
        public static string GetName(ushort regionId) => ReferenceManager.ReferenceManagerInstance?.GetTranslation(regionId.ToString());
    }
}

namespace vBot.Core.Client.ReferenceObjects
{
    /// <summary>
    /// Another name of GlobalConfig.
    /// </summary>
    internal static class Config
    {
        public static T Get<T>(string key, T defaultValue = default) => GlobalConfig.Get(key, defaultValue);

        /// <summary>The chosen server profile.</summary>
        public static ServerConfig CurrentServer => Kernel.ServerConfig;
    }
}

namespace vBot.Core.ObjectManager
{
    internal static class Manager
    {
        public static IFileSystem FileSystem => FileSystemRegistry.Base;
    }
}

namespace vBot.Core.Utilities
{
    internal static class Regions
    {
        public static class Extractor
        {
            public static Region RegionCodeX(ushort regionId) => new Region(regionId);
        }
    }
}

namespace vBot.Core.Broker.Pipeline.Elements { }
namespace vBot.Core.Scheduling { }
namespace vBot.Core.Utilities.Extensions { }
namespace vBot.Core.Network.Handler.Agent.Shared { }
namespace vBot.Core.Logging { }
namespace vBot.NavMeshApi.Mathematics { }
