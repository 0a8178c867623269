// What DynamicWorldDiagnostics calls and no file declares: its log line, the session's world name,
// and its text table.

namespace vBot.Core.Navigation.DynamicWorld
{
    /// <summary>
    /// Stand-in for the diagnostics' text table, whose values are not in the checkout: each entry is
    /// returned as its own name (DynamicWorldDiagSkip gives "DynamicWorldDiagSkip").
    /// </summary>
    internal static class DynamicWorldSupportText
    {
        /// <summary>
        /// Each value comes from nameof, so renaming a constant also changes its text, along with
        /// any message, directory or file name built from it.
        /// </summary>
        public const string DynamicWorldValidateSkipTownIndex = nameof(DynamicWorldValidateSkipTownIndex);
        public const string DynamicWorldValidateSkipTele = nameof(DynamicWorldValidateSkipTele);
        public const string DynamicWorldValidateSkipTown = nameof(DynamicWorldValidateSkipTown);
        public const string DynamicWorldValidateTelePrefix = nameof(DynamicWorldValidateTelePrefix);
        public const string DynamicWorldValidateTeleInfix = nameof(DynamicWorldValidateTeleInfix);
        public const string DynamicWorldValidateTownPrefix = nameof(DynamicWorldValidateTownPrefix);
        public const string DynamicWorldValidateTownInfix1 = nameof(DynamicWorldValidateTownInfix1);
        public const string DynamicWorldValidateTownInfix2 = nameof(DynamicWorldValidateTownInfix2);
        public const string DynamicWorldValidateTownCompSumPrefix = nameof(DynamicWorldValidateTownCompSumPrefix);
        public const string DynamicWorldValidateTownCompSumSuffix = nameof(DynamicWorldValidateTownCompSumSuffix);
        public const string DynamicWorldValidateTownCompPrefix = nameof(DynamicWorldValidateTownCompPrefix);
        public const string DynamicWorldValidateTownCompSuffix = nameof(DynamicWorldValidateTownCompSuffix);
        public const string DynamicWorldValidateTownCompOk = nameof(DynamicWorldValidateTownCompOk);
        /// <summary>
        /// The output directory and file entries are plain words with no separators or extensions,
        /// so a path built from them takes whatever shape the caller gives it.
        /// </summary>
        public const string DynamicWorldDiagSkip = nameof(DynamicWorldDiagSkip);
        public const string DynamicWorldDiagWorldUnknown = nameof(DynamicWorldDiagWorldUnknown);
        public const string DynamicWorldDiagOutputDir = nameof(DynamicWorldDiagOutputDir);
        public const string DynamicWorldDiagOutputSubDir = nameof(DynamicWorldDiagOutputSubDir);
        public const string DynamicWorldDiagSnapshotFile = nameof(DynamicWorldDiagSnapshotFile);
        public const string DynamicWorldDiagTownAreasFile = nameof(DynamicWorldDiagTownAreasFile);
        public const string DynamicWorldDiagTeleNodesFile = nameof(DynamicWorldDiagTeleNodesFile);
        public const string DynamicWorldDiagTeleEdgesFile = nameof(DynamicWorldDiagTeleEdgesFile);
        public const string DynamicWorldDiagTownEdgesFile = nameof(DynamicWorldDiagTownEdgesFile);
        public const string DynamicWorldDiagTownEdgesSuffix = nameof(DynamicWorldDiagTownEdgesSuffix);
        public const string DynamicWorldDiagFail = nameof(DynamicWorldDiagFail);
    }
}

namespace vBot.Core.Network.Session
{
    /// <summary>
    /// GetWorlds treats a blank or whitespace-only ServerName like a missing one and returns null;
    /// otherwise it returns ServerName unchanged, so callers must handle null.
    /// </summary>
    internal static class ServerConfigExtensions
    {
        /// <summary>The world (server) the profile logs into; null when the profile names none.</summary>
        public static string GetWorlds(ServerConfig config) => string.IsNullOrWhiteSpace(config.ServerName) ? null : config.ServerName;
    }
}

namespace vBot.Core.Network.Session.Agent
{
    /// <summary>
    /// pre_pool sends its message unchanged to Log.Notify under LogCategory.Information.
    /// </summary>
    internal static class agent_log_handler
    {
        public static void pre_pool(string message) => Log.Notify(LogCategory.Information, message);
    }
}
