/*
 * Keeps the latest town graph and its build statistics as shared static state, rebuilt on demand
 * from the current town index and teleport graph.
 */
using System;

namespace vBot.Core.Navigation.DynamicWorld
{
    public static class TownGraphManager
    {
        public static TownGraph Current { get; private set; }

        public static TownGraphBuilder.BuildStats LastStats { get; private set; }

        public static void Rebuild()
        {
            var townIndex = TownIndexManager.Current;
            var teleportGraph = TeleportGraphManager.Current;
            if (townIndex == null)
            {
                throw new InvalidOperationException("Town index is not built.");
            }

            if (teleportGraph == null)
            {
                throw new InvalidOperationException("Teleport graph is not built.");
            }

            // Both inputs must already exist or Rebuild throws, leaving Current and LastStats
            // unchanged.
            var (graph, stats) = TownGraphBuilder.Build(townIndex, teleportGraph);
            Current = graph;
            LastStats = stats;
        }
    }
}
