/*
 * Keeps one shared teleport graph built from reference data. Each rebuild validates the new graph
 * straight away, stores that result and logs its node, edge and orphan link counts.
 */
using vBot.Core.Client;

namespace vBot.Core.Navigation.DynamicWorld
{
    public static class TeleportGraphManager
    {
        public static TeleportGraph Current { get; private set; }
        public static TeleportGraph.ValidationResult LastValidation { get; private set; }

        /// <summary>
        /// Each call replaces both Current and LastValidation, and nothing from an earlier build is
        /// kept.
        /// </summary>
        public static void RebuildFromReference(ReferenceManager reference)
        {
            Current = TeleportGraph.FromReference(reference);
            var result = Current.Validate();
            LastValidation = result;
            string summary = $"TeleportGraph validation: {result.TotalTeleports} nodes, {result.TotalLinks} edges, {result.OrphanOwnerLinks} without owner, {result.OrphanTargetLinks} without target";
            Logger.Info(summary);
        }
    }
}
