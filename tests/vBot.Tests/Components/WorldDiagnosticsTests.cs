/*
 * Checks DynamicWorldDiagnostics.MaybeDumpOnLoad. After loading the reference data and rebuilding
 * the town index, teleport graph and town graph, it must write nothing while the DumpOnLoad
 * setting is off. Once the setting is on, it writes one folder of files under the files directory
 * and the server's name. BasePath and ServerConfig are saved and restored because other tests
 * share them.
 */
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Navigation.DynamicWorld;
using vBot.Tests.Navigation;
using Xunit;

namespace vBot.Tests.Components;

/// <summary>The world graphs' dump on load, on the sample reference data (two towns joined by a gate).</summary>
[Collection("Core statics")]
public class WorldDiagnosticsTests
{
    [Fact]
    public void DumpOnLoad_WritesTheLoadedGraphs_UnderTheServersFolder_OnlyWhenSwitchedOn()
    {
        var (basePath, server) = (Kernel.BasePath, Kernel.ServerConfig);
        // A fresh temp BasePath means the output folder doesn't exist before the first call.
        Kernel.BasePath = Path.Combine(Path.GetTempPath(), "wd-" + Guid.NewGuid().ToString("N"));
        Kernel.ServerConfig = new ServerConfig { ServerName = "Shard" };
        try
        {
            ReferenceManager.Load(NavGraphTests.Sample);
            GlobalConfig.Load(Path.Combine(Kernel.BasePath, "settings.json"));
            // The rebuilds run in this order: town index, then teleport graph from the references,
            // then town graph.
            TownIndexManager.RebuildFromRefRegion();
            TeleportGraphManager.RebuildFromReference(Game.ReferenceManager);
            TownGraphManager.Rebuild();
            // The folder names are used as written, with the server name "Shard" as the last part.
            var root = Path.Combine(GlobalConfig.GetFilesDirectory(), "DynamicWorldDiagOutputDir", "DynamicWorldDiagOutputSubDir", "Shard");

            DynamicWorldDiagnostics.MaybeDumpOnLoad();
            // With the setting off in a new settings file, not even the root folder is created.
            Assert.False(Directory.Exists(root));

            GlobalConfig.Set("vBot.DynamicWorld.Diagnostics.DumpOnLoad", true);
            DynamicWorldDiagnostics.MaybeDumpOnLoad();
            // Exactly one dump folder is written per call.
            var dump = Assert.Single(Directory.GetDirectories(root));
            Assert.Contains("\"TownCount\": 2", File.ReadAllText(Path.Combine(dump, "DynamicWorldDiagSnapshotFile")));
            Assert.Contains("\"AreaName\": \"Town_Jangan outskirts\"", File.ReadAllText(Path.Combine(dump, "DynamicWorldDiagTownAreasFile")));
        }
        finally
        {
            // The setting is switched off again so later tests don't dump.
            GlobalConfig.Set("vBot.DynamicWorld.Diagnostics.DumpOnLoad", false);
            (Kernel.BasePath, Kernel.ServerConfig) = (basePath, server);
        }
    }
}
