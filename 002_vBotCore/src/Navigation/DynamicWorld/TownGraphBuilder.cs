using System.Linq;

namespace vBot.Core.Navigation.DynamicWorld;

/// <summary>
/// Builds the town graph from the teleport graph: a teleport link becomes an edge from the town
/// area where the owner teleport stands (its building, else its landing region) to the town area
/// its target lands in. Ferries and flyships weigh more than a walk to a teleporter.
/// </summary>
public static class TownGraphBuilder
{
    public sealed class BuildStats
    {
        public int TownCount { get; set; }

        public int EdgeCount { get; set; }

        public int EntranceIssues { get; set; }

        public int RampIssues { get; set; }

        /// <summary>Links whose ends are missing or lie in no town area.</summary>
        public int TeleportIssues { get; set; }
    }

    public static (TownGraph Graph, BuildStats Stats) Build(TownIndex townIndex, TeleportGraph teleportGraph)
    {
        var stats = new BuildStats();
        var adjacency = townIndex.TownAreas.ToDictionary(t => t.Id, _ => new List<TownGraph.TownEdge>());
        foreach (var edge in teleportGraph.Edges)
        {
            if (!teleportGraph.Nodes.TryGetValue((uint)edge.OwnerTeleportId, out var owner) ||
                !teleportGraph.Nodes.TryGetValue((uint)edge.TargetTeleportId, out var target))
            {
                stats.TeleportIssues++;
                continue;
            }

            var ownerRegion = teleportGraph.GetBuildingsForTeleport(owner.TeleportId).FirstOrDefault()?.RegionId ?? owner.LandingRegionId;
            if (!townIndex.TryResolveTownAreaForRegion(ownerRegion, out var from) ||
                !townIndex.TryResolveTownAreaForRegion(target.LandingRegionId, out var to))
            {
                stats.TeleportIssues++;
                continue;
            }

            if (from == to)
                continue;

            var code = owner.CodeName.ToUpperInvariant();
            var ferry = code.Contains("FERRY") || code.Contains("FLYPLANE") || code.Contains("FLYSHIP");
            adjacency[from].Add(new TownGraph.TownEdge(from, to, owner.TeleportId, target.TeleportId,
                ferry ? 1000 + TownGraph.FerryFlyshipExtraPenalty : 1000, edge.MinLevel, edge.MaxLevel, ferry));
            stats.EdgeCount++;
        }

        stats.TownCount = adjacency.Count;
        return (new TownGraph(adjacency), stats);
    }
}
