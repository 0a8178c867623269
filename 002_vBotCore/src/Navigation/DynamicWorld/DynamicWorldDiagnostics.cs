/*
 * Checks that the town index, teleport graph and town graph from their managers are all loaded. It
 * reports their validation counts, and any town areas that have no component in the town graph,
 * through agent_log_handler.pre_pool. Two global config flags control the optional parts. The
 * verbose flag adds a breadth-first connectivity check over the town areas. The dump flag writes
 * JSON snapshots of all three structures into a new folder that is named by UTC timestamp. Both
 * public methods read the managers' Current values themselves, so they can be called in either
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Newtonsoft.Json;
using vBot.Core.Network.Handler.Agent.Action;
using vBot.Core.Network.Session;
using vBot.Core.Network.Session.Agent;

using vBot.Core.Security;

namespace vBot.Core.Navigation.DynamicWorld;

/// <summary>
/// Validation log for the loaded world graphs, plus an optional JSON dump of them on load.
/// </summary>
public static class DynamicWorldDiagnostics
{
    private const string DumpOnLoadKey = "vBot.DynamicWorld.Diagnostics.DumpOnLoad";
    private const string DumpVerboseKey = "vBot.DynamicWorld.Diagnostics.DumpVerbose";

    /// <summary>
    /// Stops at the first of the three structures that is null and reports a skip message for it,
    /// so later checks can assume all three are present.
    /// </summary>
    public static void ValidateAndLog()
    {
        TownIndex townIndex = TownIndexManager.Current;
        TeleportGraph teleportGraph = TeleportGraphManager.Current;
        TownGraph townGraph = TownGraphManager.Current;
        if (townIndex is null)
        {
            agent_log_handler.pre_pool(DynamicWorldSupportText.DynamicWorldValidateSkipTownIndex);
            return;
        }

        if (teleportGraph is null)
        {
            agent_log_handler.pre_pool(DynamicWorldSupportText.DynamicWorldValidateSkipTele);
            return;
        }

        if (townGraph is null)
        {
            agent_log_handler.pre_pool(DynamicWorldSupportText.DynamicWorldValidateSkipTown);
            return;
        }

        // Validate is called again on each run and is not cached here; a line is reported only
        // when there is at least one issue or one missing entry.
        TeleportGraph.ValidationResult tv = teleportGraph.Validate();
        if (tv != null && (tv.Issues.Count > 0 || tv.Missing.Count > 0))
            agent_log_handler.pre_pool(
                $"{DynamicWorldSupportText.DynamicWorldValidateTelePrefix}{tv.Issues.Count}{DynamicWorldSupportText.DynamicWorldValidateTeleInfix}{tv.Missing.Count}");

        // LastStats is null until the town graph builder has produced statistics, and in that case
        // the build check is skipped.
        TownGraphBuilder.BuildStats b = TownGraphManager.LastStats;
        if (b != null && (b.EntranceIssues > 0 || b.RampIssues > 0 || b.TeleportIssues > 0))
            agent_log_handler.pre_pool(
                $"{DynamicWorldSupportText.DynamicWorldValidateTownPrefix}{b.EntranceIssues}{DynamicWorldSupportText.DynamicWorldValidateTownInfix1}{b.RampIssues}{DynamicWorldSupportText.DynamicWorldValidateTownInfix2}{b.TeleportIssues}");

        var areas = townIndex.TownAreas.ToList();
        var townWithoutComp = new List<int>();
        foreach (TownIndex.TownArea t in areas)
        {
            // A town counts as lacking a component when the lookup fails or when it yields 0, so 0
            // is never treated as a real component id.
            if (!townGraph.HasComponentOf(t.Id, out int c1) || c1 == 0)
                townWithoutComp.Add(t.Id);
        }

        if (townWithoutComp.Count > 0)
        {
            agent_log_handler.pre_pool(
                $"{DynamicWorldSupportText.DynamicWorldValidateTownCompSumPrefix}{townWithoutComp.Count}{DynamicWorldSupportText.DynamicWorldValidateTownCompSumSuffix}{townIndex.TownCount}");
        }

        // The full component scan only runs when the verbose flag is set; with no flag, the method
        // ends after the per-town check.
        if (GlobalConfig.Get(DumpVerboseKey, false))
        {
            // With more than one component, some town areas cannot reach others through town graph
            // edges. For example, areas 1, 2 and 3 with a single edge from 1 to 2 give a count of
            // 2.
            List<List<int>> c = ComputeComponents(areas.Select(t => t.Id).ToArray(), townGraph);
            if (c.Count > 1)
            {
                agent_log_handler.pre_pool(
                    $"{DynamicWorldSupportText.DynamicWorldValidateTownCompPrefix}{c.Count}{DynamicWorldSupportText.DynamicWorldValidateTownCompSuffix}");
                return;
            }

            agent_log_handler.pre_pool(DynamicWorldSupportText.DynamicWorldValidateTownCompOk);
        }
    }

    /// <summary>
    /// Does nothing unless the dump-on-load flag is set; any exception during the dump is caught
    /// and reported, so loading is never aborted by it.
    /// </summary>
    public static void MaybeDumpOnLoad()
    {
        if (!GlobalConfig.Get(DumpOnLoadKey, false))
            return;

        TownIndex townIndex = TownIndexManager.Current;
        TeleportGraph teleportGraph = TeleportGraphManager.Current;
        TownGraph townGraph = TownGraphManager.Current;

        if (townIndex is null || teleportGraph is null || townGraph is null)
        {
            agent_log_handler.pre_pool(DynamicWorldSupportText.DynamicWorldDiagSkip);
            return;
        }

        try
        {
            ServerConfig sc = Kernel.ServerConfig;
            // Falls back to the unknown-world text when there is no server config or GetWorlds
            // returns null, so Path.Combine never gets a null segment.
            string world = sc is null ? null : ServerConfigExtensions.GetWorlds(sc);
            world ??= DynamicWorldSupportText.DynamicWorldDiagWorldUnknown;

            string dir = Path.Combine(GlobalConfig.GetFilesDirectory(),
                DynamicWorldSupportText.DynamicWorldDiagOutputDir, DynamicWorldSupportText.DynamicWorldDiagOutputSubDir,
                world, DateTime.UtcNow.ToString("yyyyMMdd_HHmmss"));

            Directory.CreateDirectory(dir);

            // Anonymous object serialized with Newtonsoft; the summary counts and fresh validation
            // result sit beside the file lists written below.
            var bundle = new
            {
                CapturedUtc = DateTime.UtcNow,
                TownCount = townIndex.TownCount,
                NodeCount = teleportGraph.Nodes.Values.Count(),
                EdgeCount = teleportGraph.Edges.Count,
                Validation = teleportGraph.Validate(),
                BuildStats = TownGraphManager.LastStats
            };

            File.WriteAllText(Path.Combine(dir,
                DynamicWorldSupportText.DynamicWorldDiagSnapshotFile), JsonConvert.SerializeObject(bundle, Formatting.Indented));

            File.WriteAllText(Path.Combine(dir,
                    DynamicWorldSupportText.DynamicWorldDiagTownAreasFile), JsonConvert.SerializeObject(townIndex.TownAreas.Select(t => new
            {
                Graph = t.Id,
                t.ContinentName,
                t.AreaName,
                Regions = t.Regions.ToArray()
            }).ToArray(), Formatting.Indented));

            File.WriteAllText(Path.Combine(dir,
                DynamicWorldSupportText.DynamicWorldDiagTeleNodesFile), JsonConvert.SerializeObject(teleportGraph.Nodes.Values.Select(n => new
                {
                    n.Id, n.CodeName, Region = n.LandingRegionId, X = n.LandingX, Y = n.LandingY, Z = n.LandingZ
                }).ToArray(), Formatting.Indented));

            File.WriteAllText(Path.Combine(dir,
                DynamicWorldSupportText.DynamicWorldDiagTeleEdgesFile), JsonConvert.SerializeObject(teleportGraph.Edges.Select(e => new
                {
                    From = e.OwnerTeleportId, To = e.TargetTeleportId
                }).ToArray(), Formatting.Indented));

            File.WriteAllText(Path.Combine(dir,
                DynamicWorldSupportText.DynamicWorldDiagTownEdgesFile), JsonConvert.SerializeObject(townGraph.Edges.Select(e => new
                {
                    From = e.FromTownAreaId, To = e.ToTownAreaId, DynId = e.OwnerTeleportId, e.IsFerryOrFlyship
                }).ToArray(), Formatting.Indented));

            Log.Notify(LogCategory.Information, DynamicWorldSupportText.DynamicWorldDiagTownEdgesSuffix + dir);
        }
        catch (Exception ex)
        {
            agent_log_handler.pre_pool(DynamicWorldSupportText.DynamicWorldDiagFail + ex);
        }
    }

    /// <summary>
    /// Groups the given town ids into connected components by breadth-first search over
    /// GetAdjacentTownIds. Each id is removed from notVisited when it is enqueued, so it is placed
    /// exactly once. Neighbours outside the given ids are ignored because Remove returns false for
    /// them. If adjacency is one-way, the grouping depends on which id HashSet.First happens to
    /// pick as the start.
    /// </summary>
    private static List<List<int>> ComputeComponents(int[] nodes, TownGraph graph)
    {
        var notVisited = new HashSet<int>(nodes);
        var comps = new List<List<int>>();
        while (notVisited.Count > 0)
        {
            int start = notVisited.First();
            var queue = new Queue<int>();
            var comp = new List<int>();
            queue.Enqueue(start);
            notVisited.Remove(start);
            while (queue.Count > 0)
            {
                int v = queue.Dequeue();
                comp.Add(v);
                // The enumerator is walked by hand, so the finally block disposes it when it
                // implements IDisposable, much as a foreach would.
                var s = graph.GetAdjacentTownIds(v).GetEnumerator();
                try
                {
                    while (s.MoveNext())
                    {
                        int next = s.Current;
                        if (notVisited.Remove(next))
                            queue.Enqueue(next);
                    }
                }
                finally
                {
                    (s as IDisposable)?.Dispose();
                }
            }

            // A start id with no reachable neighbours still forms its own single-item component,
            // so an isolated town raises the count by one.
            comps.Add(comp);
        }

        return comps;
    }
}
