/*
 * Checks a navigation graph against the loaded NavMesh and reports what it finds. ValidateAll runs
 * three passes in order: a breadth-first connectivity search, a geometry pass that resolves each
 * node onto the mesh and raycasts each undirected arc through RaycastWithClearance, and a
 * per-region spacing scan for isolated nodes. ValidateQuick reuses the same raycast test on a
 * seeded random sample of arcs and returns a failure fraction instead of a full report. Progress
 * and summary text go out through an optional callback. ValidateAll checks the cancellation token
 * in each pass as it moves between nodes or regions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using System.Threading;
using vBot.NavMeshApi.Mathematics;

namespace vBot.NavMeshApi.NavGraph;

/// <summary>
/// Validator for NavGraph against the loaded NavMesh.
/// Checks connectivity, that nodes lie on the surface, that arcs can be walked
/// with some side clearance, and that nodes are not isolated from their neighbours.
/// </summary>
public static class NavGraphValidator
{
    private const float NodeHeightTolerance = 50f;
    private const float ArcHeightTolerance = 5f;

    /// <summary>Runs all validation checks.</summary>
    public static ValidationReport ValidateAll(
        INavGraph graph,
        Action<string>? progressCallback = null,
        CancellationToken ct = default)
    {
        // The report is filled pass by pass, and IsValid is decided only at the end from the
        // connectivity, off-mesh and arc results, so coverage gaps never make a graph invalid.
        var results = new ValidationReport();
        var sw = Stopwatch.StartNew();

        progressCallback?.Invoke($"Starting validation: {graph.NodeCount} nodes, {graph.EdgeCount} arcs");

        // === 1. Connectivity ===
        progressCallback?.Invoke("Checking connectivity...");
        var components = FindConnectedComponents(graph, ct);
        results.ConnectedComponents = components.Count;
        // These defaults assume a single component and are overwritten below only when more than
        // one component exists; LargestComponentPercent is a 0 to 1 fraction, not a percentage.
        results.LargestComponentSize = graph.NodeCount;
        results.LargestComponentPercent = graph.NodeCount > 0 ? 1f : 0;

        if (components.Count > 1)
        {
            // Sorting by size puts the main body first; with components of 900 and 100 nodes out
            // of 1000, the largest covers 0.9 and the message prints 90.0%.
            var sorted = components.OrderByDescending(c => c.Count).ToList();
            var biggest = sorted[0];
            results.LargestComponentSize = biggest.Count;
            results.LargestComponentPercent = graph.NodeCount > 0
                ? (float)biggest.Count / graph.NodeCount
                : 0;

            progressCallback?.Invoke($"WARNING: {components.Count} disconnected components");
            progressCallback?.Invoke($"Largest component has {biggest.Count} nodes ({100.0 * biggest.Count / graph.NodeCount:F1}%)");

            // Only components ranked second to fifth are added to OrphanedNodes; with eight
            // components, the nodes of the sixth to eighth are counted in ConnectedComponents but
            // not added to that list.
            for (int i = 1; i < Math.Min(5, sorted.Count); i++)
            {
                var comp = sorted[i];
                results.OrphanedNodes.AddRange(comp);
                progressCallback?.Invoke($"  Component {i + 1}: {comp.Count} nodes");
            }
        }

        // === 2. Geometry ===
        progressCallback?.Invoke("Checking NavMesh geometry...");
        int missingArcs = 0;
        int arcsChecked = 0;
        long totalArcsToCheck = graph.EdgeCount;
        int lastLoggedPercent = -1;
        // Arcs are keyed by their ordered endpoint pair, so an arc stored on both of its nodes is
        // raycast once; the key is added before any check, so a failed arc is not tried again from
        // the other end.
        var seenArcs = new HashSet<(int, int)>();

        for (int g = 0; g < graph.NodeCount; g++)
        {
            ct.ThrowIfCancellationRequested();
            ushort area = graph.GetNodeRegion(g);
            var rid = new RID(area);
            Vector3 pos = graph.GetNodePosition(g);
            // A node is stored as a region id plus a world position; subtracting the region origin
            // gives the local offset the transform is built from, and Resolve is called before
            // Region is read, a null Region meaning the point is not on the mesh.
            var nodeTransform = new NavMeshTransform(rid, pos - rid.Origin);
            nodeTransform.Resolve();

            if (nodeTransform.Region == null)
            {
                results.OffMeshNodes.Add(g);
                // An off-mesh source skips all its outgoing arcs here; such an arc is still
                // checked later from its other end, where it fails as a target not on the surface.
                continue;
            }

            int firstArc = graph.GetNodeFirstEdge(g);
            int arcEnd = graph.GetNodeLastEdge(g);
            for (int i = firstArc; i < arcEnd; i++)
            {
                int target = graph.GetEdge(i);
                var key = g < target ? (g, target) : (target, g);
                if (!seenArcs.Add(key))
                    continue;

                Vector3 targetPos = graph.GetNodePosition(target);
                ushort targetArea = graph.GetNodeRegion(target);
                var targetRid = new RID(targetArea);
                var targetTransform = new NavMeshTransform(targetRid, targetPos - targetRid.Origin);
                targetTransform.Resolve();

                if (targetTransform.Region == null)
                {
                    // This failure is counted as missing but continues before arcsChecked is
                    // incremented below.
                    missingArcs++;
                    results.FailedArcs.Add((g, target, "Target node not on surface"));
                    continue;
                }

                bool clear;
                NavMeshRaycastHit? hit;
                try
                {
                    // Half a unit of clearance is tested on each side of the arc; an
                    // OutOfMemoryException from the raycast becomes a failed arc with no hit
                    // position instead of ending the run.
                    clear = RaycastWithClearance(nodeTransform, targetTransform, 0.5f, out hit);
                }
                catch (OutOfMemoryException)
                {
                    clear = false;
                    hit = null;
                }

                if (!clear)
                {
                    missingArcs++;
                    // A null hit, as after an OutOfMemoryException, gives the generic reason;
                    // otherwise only the X and Z of the hit position are shown.
                    string reason = hit == null
                        ? "Linear line-of-sight blocked"
                        : $"Linear blocked at ({hit.Position.X:F1}, {hit.Position.Z:F1})";
                    results.FailedArcs.Add((g, target, reason));
                }

                arcsChecked++;

                // Progress reporting
                int pct = (int)(arcsChecked * 100L / totalArcsToCheck);
                if (pct != lastLoggedPercent && pct % 10 == 0)
                {
                    progressCallback?.Invoke($"Arc check progress: {pct}% ({arcsChecked}/{totalArcsToCheck}) - Missing: {missingArcs}");
                    lastLoggedPercent = pct;
                }
            }
        }
        results.ArcsChecked = arcsChecked;
        results.MissingSurfaceArcs = missingArcs;

        // === 3. Coverage ===
        progressCallback?.Invoke("Checking geometric coverage...");
        var coverageGaps = FindCoverageGaps(graph, ct);
        results.CoverageGaps = coverageGaps;

        sw.Stop();
        results.ValidationTime = sw.Elapsed;

        progressCallback?.Invoke($"Validation completed in {sw.Elapsed.TotalSeconds:F1}s");
        progressCallback?.Invoke("");
        progressCallback?.Invoke($"\u2022 Disconnected components: {results.ConnectedComponents}");
        progressCallback?.Invoke($"\u2022 Nodes off NavMesh: {results.OffMeshNodes.Count}");
        progressCallback?.Invoke($"\u2022 Missing surface arcs: {results.MissingSurfaceArcs}/{arcsChecked}");
        progressCallback?.Invoke($"\u2022 Coverage gaps: {results.CoverageGaps.Count}");

        results.IsValid = results.ConnectedComponents == 1
            && results.OffMeshNodes.Count == 0
            && results.MissingSurfaceArcs == 0;

        if (results.IsValid)
        {
            progressCallback?.Invoke("File validation done!");
        }
        else
        {
            progressCallback?.Invoke("File validation FAILED!");
        }

        return results;
    }

    // ==================== Private Helpers ====================

    private static List<List<int>> FindConnectedComponents(INavGraph graph, CancellationToken ct)
    {
        // Breadth-first search from each unvisited node over the half-open edge range of each
        // node; nodes are marked visited when enqueued, so each node lands in exactly one
        // component.
        var components = new List<List<int>>();
        var visited = new HashSet<int>();

        for (int g = 0; g < graph.NodeCount; g++)
        {
            ct.ThrowIfCancellationRequested();
            if (visited.Contains(g)) continue;

            var component = new List<int>();
            var queue = new Queue<int>();
            visited.Add(g);
            queue.Enqueue(g);

            while (queue.Count > 0)
            {
                int current = queue.Dequeue();
                component.Add(current);

                int firstArc = graph.GetNodeFirstEdge(current);
                int arcEnd = graph.GetNodeLastEdge(current);
                for (int i = firstArc; i < arcEnd; i++)
                {
                    int neighbor = graph.GetEdge(i);
                    // HashSet.Add returns false for a node already seen, so this tests and marks
                    // in one step and no node is enqueued twice.
                    if (visited.Add(neighbor))
                        queue.Enqueue(neighbor);
                }
            }
            components.Add(component);
        }

        return components;
    }

    private static List<CoverageGap> FindCoverageGaps(INavGraph graph, CancellationToken ct)
    {
        var gaps = new List<CoverageGap>();

        // Positions are grouped by region id and nearest-neighbour distances are measured only
        // within a region, so a node near a region border can be reported even if a close node
        // lies in another region.
        var areaToNodes = new Dictionary<ushort, List<Vector3>>();
        for (int g = 0; g < graph.NodeCount; g++)
        {
            ushort area = graph.GetNodeRegion(g);
            Vector3 position = graph.GetNodePosition(g);
            if (!areaToNodes.TryGetValue(area, out var list))
            {
                list = new List<Vector3>();
                areaToNodes[area] = list;
            }
            list.Add(position);
        }

        foreach (var (area, nodes) in areaToNodes)
        {
            ct.ThrowIfCancellationRequested();
            // A region with a single node has nothing to compare against, so it is never reported.
            if (nodes.Count < 2) continue;

            for (int i = 0; i < nodes.Count; i++)
            {
                // Every node is compared with every other node of its region. minDist starts at
                // 1000, so a node whose neighbours are all farther reports 1000 instead of the
                // true distance; a node is a gap when its nearest same-region neighbour is over 20
                // units away, for example 25.
                float minDist = 1000f;
                for (int j = 0; j < nodes.Count; j++)
                {
                    if (i == j) continue;
                    float dist = Vector3.Distance(nodes[i], nodes[j]);
                    if (dist < minDist) minDist = dist;
                }

                if (minDist > 20f)
                {
                    gaps.Add(new CoverageGap
                    {
                        Area = area,
                        Position = nodes[i],
                        DistanceToNearestNeighbor = minDist
                    });
                }
            }
        }

        return gaps;
    }

    /// <summary>
    /// Quick check: tests a random sample of arcs against the NavMesh.
    /// </summary>
    public static QuickValidationResult ValidateQuick(
        INavGraph graph,
        int sampleSize = 1000,
        Action<string>? progressCallback = null)
    {
        var result = new QuickValidationResult();
        // A fixed seed makes the sample repeat for the same graph and sampleSize, so results of
        // separate runs can be compared.
        var rnd = new Random(42);
        var timer = Stopwatch.StartNew();

        // Attempts are capped at three times sampleSize but never below 30,000: sampleSize 1000
        // gives 30,000, and 20,000 gives 60,000. Nodes without edges and repeated arcs use up
        // attempts without adding to the sample, so it can come out smaller than requested.
        int actualArcSample = Math.Max(sampleSize * 3, 30000);
        int arcAttempts = 0;
        var arcSample = new List<(int From, int To)>(Math.Max(0, sampleSize));
        var arcSeen = new HashSet<(int, int)>();

        while (arcSample.Count < sampleSize && arcAttempts < actualArcSample)
        {
            arcAttempts++;
            // A source node is picked uniformly and then one of its edges, so an arc from a node
            // with few edges is more likely to be picked than one from a node with many.
            int label = rnd.Next(0, graph.NodeCount);
            int first = graph.GetNodeFirstEdge(label);
            int outCount = graph.GetNodeLastEdge(label) - first;
            if (outCount <= 0) continue;

            int pick = first + rnd.Next(0, outCount);
            int node = graph.GetEdge(pick);
            var tuple = label < node ? (label, node) : (node, label);
            if (arcSeen.Add(tuple))
                arcSample.Add((tuple.Item1, tuple.Item2));
        }
        progressCallback?.Invoke($"Arc sample sampled: {arcSample.Count}/{sampleSize} (attempts: {arcAttempts})");

        int missing = 0;
        int progressStep = 0;

        foreach (var (from, to) in arcSample)
        {
            Vector3 fromPos = graph.GetNodePosition(from);
            ushort fromArea = graph.GetNodeRegion(from);
            RID fromRid = new RID(fromArea);
            var fromTransform = new NavMeshTransform(fromRid, fromPos - fromRid.Origin);
            fromTransform.Resolve();

            var toPos = graph.GetNodePosition(to);
            var toArea = graph.GetNodeRegion(to);
            RID toRid = new RID(toArea);
            var toTransform = new NavMeshTransform(toRid, toPos - toRid.Origin);
            toTransform.Resolve();

            // An endpoint that does not resolve onto the mesh counts as a missing arc, the same as
            // a blocked raycast.
            if (fromTransform.Region == null || toTransform.Region == null)
            {
                missing++;
            }
            else
            {
                bool clear;
                try
                {
                    clear = RaycastWithClearance(fromTransform, toTransform, 0.5f, out _);
                }
                catch (OutOfMemoryException)
                {
                    clear = false;
                }

                if (!clear)
                {
                    missing++;
                }
            }

            progressStep++;
            if (progressStep % 100 == 0)
            {
                progressCallback?.Invoke($"Quick check: {progressStep}/{arcSample.Count} done, {missing} missing...");
            }
        }

        timer.Stop();
        result.SampleSize = arcSample.Count;
        result.MissingArcs = missing;
        result.Elapsed = timer.Elapsed;
        // HealthScore is the fraction of sampled arcs that failed, so 0 is best: 12 failures in
        // 1000 give 0.012, printed as 99% health. An empty sample scores 0.
        result.HealthScore = arcSample.Count > 0 ? (float)missing / arcSample.Count : 0f;

        progressCallback?.Invoke($"Quick: {missing}/{arcSample.Count} arc breaks → {(1f - result.HealthScore) * 100f:F0}% health");
        return result;
    }

    /// <summary>
    /// Casts along the arc and along two lines offset to either side by <paramref name="clearance"/>.
    /// </summary>
    private static bool RaycastWithClearance(
        NavMeshTransform from,
        NavMeshTransform to,
        float clearance,
        out NavMeshRaycastHit? hit)
    {
        // A blocked centre line returns false with the hit from that raycast, which ValidateAll
        // uses for its reason text.
        if (!NavMeshManager.Raycast(from.Clone(), to.Clone(), NavMeshRaycastType.Default, out hit))
            return false;

        // A zero or negative clearance reduces the test to the single centre cast.
        if (clearance <= 0f)
        {
            hit = null;
            return true;
        }

        Vector3 start = from.WorldPosition;
        Vector3 end = to.WorldPosition;
        float dx = end.X - start.X;
        float dz = end.Z - start.Z;
        // Only X and Z are used, so side offsets lie in the horizontal plane and keep each
        // endpoint's height; endpoints less than 0.001 apart horizontally pass on the centre cast
        // alone.
        float length = MathF.Sqrt(dx * dx + dz * dz);
        if (length < 0.001f)
        {
            hit = null;
            return true;
        }

        // Turning the horizontal direction by 90 degrees gives a unit perpendicular: for an arc
        // from (0,0) to (10,0) in X and Z it is (0,1), so with clearance 0.5 the left line runs
        // from (0,0.5) to (10,0.5) and the right from (0,-0.5) to (10,-0.5).
        float perpX = -dz / length;
        float perpZ = dx / length;

        var leftStart = new NavMeshTransform(new Vector3(start.X + perpX * clearance, start.Y, start.Z + perpZ * clearance));
        leftStart.Resolve();
        var leftEnd = new NavMeshTransform(new Vector3(end.X + perpX * clearance, end.Y, end.Z + perpZ * clearance));
        leftEnd.Resolve();
        // An offset endpoint that does not resolve onto the mesh fails the arc without casting
        // that side line.
        if (leftStart.Region == null || leftEnd.Region == null)
            return false;
        if (!NavMeshManager.Raycast(leftStart, leftEnd, NavMeshRaycastType.Default, out hit))
            return false;

        var rightStart = new NavMeshTransform(new Vector3(start.X - perpX * clearance, start.Y, start.Z - perpZ * clearance));
        rightStart.Resolve();
        var rightEnd = new NavMeshTransform(new Vector3(end.X - perpX * clearance, end.Y, end.Z - perpZ * clearance));
        rightEnd.Resolve();
        if (rightStart.Region == null || rightEnd.Region == null)
            return false;
        if (!NavMeshManager.Raycast(rightStart, rightEnd, NavMeshRaycastType.Default, out hit))
            return false;

        // All three lines passed, so hit is cleared to show callers there is no blocking point.
        hit = null;
        return true;
    }
}
