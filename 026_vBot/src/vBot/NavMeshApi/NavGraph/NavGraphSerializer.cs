/*
 * Reads and writes navigation graphs in a little-endian binary format, either as one file or as a
 * directory of per-region files plus an index file. Every node record holds an id, three float
 * coordinates, a 16-bit region id, a junction region id, a neighbor count and then (neighbor id,
 * cost) pairs, and the three writers emit that same record layout. The directory writers build
 * each file in a MemoryStream and hand the bytes to NavGraphEncryption, and the loaders open files
 * through it as well. The index lists region ids and a node count, and the loaders use it to
 * choose region files and their order. Without an index, the loaders fall back to a sorted
 * directory listing; LoadFromDirectoryCompact reads every region file twice to build flat CSR
 * arrays for NavGraphCompact.
 */
using System.Numerics;

namespace vBot.NavMeshApi.NavGraph;

/// <summary>
/// Binary serializer/deserializer for <see cref="NavGraph"/>.
/// Magic 0x4752564E, version 4 (node JunctionRegionId is stored from version 4 on).
/// </summary>
public static class NavGraphSerializer
{
    /// <summary>
    /// Written as the first four bytes of every file; each reader compares against it and rejects a
    /// mismatch before reading anything else.
    /// </summary>
    private const uint Magic = 0x4752564E;
    /// <summary>
    /// Written second in every file. Load accepts only this value, while the directory loaders also
    /// accept 1, whose records have no junction field and are therefore four bytes shorter.
    /// </summary>
    private const int Version = 4;
    /// <summary>
    /// The loaders and SaveToDirectoryCompact repeat this literal instead of using the constant, so
    /// renaming the index means editing those places too.
    /// </summary>
    private const string GlobalNeighborsIndexFileName = "__navgraph.idx";
    /// <summary>
    /// Region file names are this prefix, the region id as four uppercase hex digits and the
    /// extension; for example, region 26 becomes region_001A.nvgr.
    /// </summary>
    private const string RegionPrefix = "region_";
    private const string RegionExtension = ".nvgr";

    // ==================== Save ====================

    /// <summary>
    /// Serializes a NavGraph to a binary file.
    /// </summary>
    public static void Save(NavGraph graph, string filePath)
    {
        // File.Create truncates any existing file, and this method writes in place with no
        // temporary file.
        using var fs = File.Create(filePath);
        using var writer = new BinaryWriter(fs);

        // Header is magic, version and node count (12 bytes), followed by the node records.
        writer.Write(Magic);
        writer.Write(Version);

        // Sort nodes by Id for deterministic output
        var sortedNodes = graph.Nodes.Values.OrderBy(n => n.Id).ToList();
        writer.Write(sortedNodes.Count);

        foreach (var node in sortedNodes)
        {
            // Record order here must match the read order in Load and the directory loaders
            // exactly: id, X, Y, Z, region id, junction id, neighbor count, then the pairs.
            writer.Write(node.Id);
            writer.Write(node.Position.X);
            writer.Write(node.Position.Y);
            writer.Write(node.Position.Z);
            writer.Write(node.RegionId);
            writer.Write(node.JunctionRegionId);
            writer.Write(node.Neighbors.Count);
            // Neighbors and NeighborCosts are parallel lists indexed together, so NeighborCosts
            // must have at least as many entries as Neighbors.
            for (int i = 0; i < node.Neighbors.Count; i++)
            {
                writer.Write(node.Neighbors[i]);
                writer.Write(node.NeighborCosts[i]);
            }
        }
    }

    /// <summary>
    /// Saves a NavGraph to a directory using per-region file splitting:
    /// - __navgraph.idx: sorted region ids and the node count
    /// - region_XXXX.nvgr: the nodes owned by each region
    /// Region files that no longer belong to the graph are deleted afterwards.
    /// </summary>
    public static void SaveToDirectory(NavGraph graph, string directoryPath)
    {
        // CreateDirectory does nothing if the directory already exists.
        Directory.CreateDirectory(directoryPath);

        // Group owned nodes by their region id
        var nodesByRegion = graph.Nodes.Values
            .GroupBy(n => n.RegionId)
            .OrderBy(g => g.Key)
            .ToList();

        // The node count covers both owned ids and neighbor targets, so an edge to a node outside
        // this graph still fits the range. For example, owned ids 0..9 plus a neighbor 14 give 15;
        // an empty graph gives -1 and -1, so 0.
        int maxOwnedNodeId = graph.Nodes.Count > 0
            ? graph.Nodes.Values.Max(n => n.Id)
            : -1;
        // DefaultIfEmpty(-1) keeps Max from throwing when no node has any neighbor.
        int maxNeighborId = graph.Nodes.Values
            .SelectMany(n => n.Neighbors)
            .DefaultIfEmpty(-1)
            .Max();
        int nodeCount = Math.Max(maxOwnedNodeId, maxNeighborId) + 1;

        foreach (var regionGroup in nodesByRegion)
        {
            ushort regionId = regionGroup.Key;

            // Region ids are ushort, so X4 always yields exactly four hex digits and the names
            // sort in numeric order.
            string fileName = $"{RegionPrefix}{regionId:X4}{RegionExtension}";
            string filePath = Path.Combine(directoryPath, fileName);
            // The region file is written to a .tmp path and then moved over the final name, so the
            // real file is replaced in one step.
            string tempPath = filePath + ".tmp";

            using (var ms = new MemoryStream())
            {
                // leaveOpen is true so the MemoryStream survives the writer's disposal, which
                // flushes it before ToArray below.
                using (var writer = new BinaryWriter(ms, System.Text.Encoding.UTF8, true))
                {
                    writer.Write(Magic);
                    writer.Write(Version);
                    writer.Write(regionId);
                    // Region header is magic, version, 2-byte region id and record count: 14 bytes
                    // before the first record.
                    writer.Write(regionGroup.Count());

                    foreach (var node in regionGroup.OrderBy(n => n.Id))
                    {
                        writer.Write(node.Id);
                        writer.Write(node.Position.X);
                        writer.Write(node.Position.Y);
                        writer.Write(node.Position.Z);
                        writer.Write(node.RegionId);
                        writer.Write(node.JunctionRegionId);
                        writer.Write(node.Neighbors.Count);
                        for (int i = 0; i < node.Neighbors.Count; i++)
                        {
                            writer.Write(node.Neighbors[i]);
                            writer.Write(node.NeighborCosts[i]);
                        }
                    }
                }

                // The temporary file is written by NavGraphEncryption rather than directly, so its
                // on-disk form follows that class.
                NavGraphEncryption.WriteConditionally(tempPath, ms.ToArray());
            }

            File.Move(tempPath, filePath, true);
        }

        // The index is written only after every region file has been moved into place, so it lists
        // regions whose files already exist.
        string indexPath = Path.Combine(directoryPath, GlobalNeighborsIndexFileName);
        string tempIndexPath = indexPath + ".tmp";
        byte[] indexData;
        using (var ms = new MemoryStream())
        {
            using (var writer = new BinaryWriter(ms, System.Text.Encoding.UTF8, true))
            {
                writer.Write(Magic);
                writer.Write(Version);
                // Index layout is magic, version, region count and node count, then one ushort per
                // region in ascending id order.
                writer.Write(nodesByRegion.Count);
                writer.Write(nodeCount);

                foreach (var regionGroup in nodesByRegion)
                    writer.Write(regionGroup.Key);
            }

            indexData = ms.ToArray();
        }

        // The serialized bytes are re-read and checked before anything is written. A mismatch
        // throws and leaves the old index file untouched, although region files have already been
        // replaced by then.
        ValidateIndexBytes(indexData, nodesByRegion.Count, nodeCount);
        NavGraphEncryption.WriteConditionally(tempIndexPath, indexData);
        File.Move(tempIndexPath, indexPath, true);

        // Cleanup runs last, so stale files are removed only after the new index no longer lists
        // them.
        var regionIds = new HashSet<ushort>(nodesByRegion.Select(g => g.Key));
        CleanupStaleRegionFiles(directoryPath, regionIds);
    }

    /// <summary>
    /// Deletes region files whose region id is not in <paramref name="keepRegionIds"/>.
    /// </summary>
    private static void CleanupStaleRegionFiles(string directoryPath, HashSet<ushort> keepRegionIds)
    {
        // Any failure during cleanup is logged and swallowed, so the save itself still succeeds. A
        // failure partway leaves the remaining stale files in place.
        try
        {
            // The pattern matches every .nvgr file; the length check and hex parse below decide
            // which ones are treated as region files.
            string[] fileArray = Directory.GetFiles(directoryPath, "*.nvgr");
            int removedCount = 0;
            foreach (string filePath in fileArray)
            {
                string name = Path.GetFileNameWithoutExtension(filePath);
                // The first seven characters are skipped without comparing them to the prefix. A
                // name no longer than the prefix has no id part and is ignored.
                if (name.Length <= RegionPrefix.Length)
                    continue;

                // The remainder must parse as hex within ushort range. For example, "001A" gives
                // 26, while "XYZ" or "10000" fail and the file is left alone.
                if (!ushort.TryParse(
                        name.Substring(RegionPrefix.Length),
                        System.Globalization.NumberStyles.HexNumber,
                        System.Globalization.CultureInfo.InvariantCulture,
                        out ushort regionId))
                    continue;

                // Only region ids absent from the just-saved set are deleted.
                if (!keepRegionIds.Contains(regionId))
                {
                    File.Delete(filePath);
                    removedCount++;
                    Logger.Log("[NavGraph] Removed stale region file: " + name);
                }
            }

            if (removedCount > 0)
            {
                Logger.Log($"[NavGraph] Removed {removedCount} stale region files");
            }
        }
        catch (Exception ex)
        {
            Logger.Log("[NavGraph] Region file cleanup failed: " + ex.ToString());
        }
    }

    /// <summary>
    /// Checks that serialized index bytes hold the expected header, region count and node count.
    /// </summary>
    private static void ValidateIndexBytes(byte[] data, int expectedRegionCount, int expectedNodeCount)
    {
        // The stream is read-only over the in-memory bytes that are about to be written.
        using var ms = new MemoryStream(data, false);
        using var reader = new BinaryReader(ms, System.Text.Encoding.UTF8);

        uint magic = reader.ReadUInt32();
        if (magic != Magic)
            throw new InvalidDataException($"Index verification failed: bad magic 0x{magic:X8}");

        int version = reader.ReadInt32();
        if (version != Version)
            throw new InvalidDataException($"Index verification failed: unsupported version {version}");

        int regionCount = reader.ReadInt32();
        if (regionCount != expectedRegionCount)
            throw new InvalidDataException($"Index verification failed: region count {regionCount} (expected {expectedRegionCount})");

        int nodeCount = reader.ReadInt32();
        if (nodeCount != expectedNodeCount)
            throw new InvalidDataException($"Index verification failed: node count {nodeCount} (expected {expectedNodeCount})");

        // Region ids are read only to advance the reader; their values are not checked.
        for (int i = 0; i < regionCount; i++)
            reader.ReadUInt16();

        // Sixteen bytes for the four header ints plus two per region id; for example, three
        // regions give 22 bytes. This also catches trailing bytes.
        int expectedLength = 16 + regionCount * 2;
        if (data.Length != expectedLength)
            throw new InvalidDataException($"Index verification failed: length {data.Length} (expected {expectedLength})");
    }

    // ==================== Load ====================

    /// <summary>
    /// Deserializes a NavGraph from a binary file.
    /// </summary>
    public static NavGraph Load(string filePath)
    {
        // The stream comes from NavGraphEncryption and is disposed together with the reader.
        using var ms = NavGraphEncryption.OpenConditionally(filePath);
        using var reader = new BinaryReader(ms);

        uint magic = reader.ReadUInt32();
        if (magic != Magic)
            throw new InvalidDataException($"Invalid file format: unexpected magic 0x{magic:X8}");

        int version = reader.ReadInt32();
        // Only the exact current version passes, so the junction field below is always read here.
        if (version != Version)
            throw new InvalidDataException($"Unsupported version: {version}");

        int nodeCount = reader.ReadInt32();
        // The graph's Version is set from the file header.
        var graph = new NavGraph { Version = version };

        // A truncated file makes BinaryReader throw EndOfStreamException partway, and no graph is
        // returned.
        for (int i = 0; i < nodeCount; i++)
        {
            var node = new NavGraphNode();
            node.Id = reader.ReadInt32();
            node.Position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            node.RegionId = reader.ReadUInt16();
            node.JunctionRegionId = version >= Version ? reader.ReadInt32() : 0;

            int neighborCount = reader.ReadInt32();
            // The count is used directly as list capacity; the two lists are filled in lockstep so
            // index i of each describes one edge.
            node.Neighbors = new List<int>(neighborCount);
            node.NeighborCosts = new List<float>(neighborCount);

            for (int n = 0; n < neighborCount; n++)
            {
                node.Neighbors.Add(reader.ReadInt32());
                node.NeighborCosts.Add(reader.ReadSingle());
            }

            graph.AddNode(node);
        }

        return graph;
    }

    /// <summary>
    /// Deserializes a NavGraph from a split-file directory.
    /// </summary>
    public static NavGraph LoadFromDirectory(string directoryPath)
    {
        if (!Directory.Exists(directoryPath))
            throw new DirectoryNotFoundException($"Directory not found: {directoryPath}");

        // When the index exists, it alone decides which region files are read and in what order.
        string indexPath = Path.Combine(directoryPath, "__navgraph.idx");
        List<string> regionFiles;
        if (File.Exists(indexPath))
        {
            using var indexMs = NavGraphEncryption.OpenConditionally(indexPath);
            using var indexReader = new BinaryReader(indexMs);

            uint magic = indexReader.ReadUInt32();
            if (magic != Magic)
                throw new InvalidDataException($"Invalid index file: bad magic 0x{magic:X8}");

            int version = indexReader.ReadInt32();
            // Index versions 1 and 4 are both accepted.
            if (version != Version && version != 1)
                throw new InvalidDataException($"Invalid index file: unsupported version {version}");

            int regionCount = indexReader.ReadInt32();
            // The node count is skipped because this loader sizes nothing from it.
            indexReader.ReadInt32(); // nodeCount
            regionFiles = new List<string>(regionCount);

            for (var i = 0; i < regionCount; i++)
            {
                ushort regionId = indexReader.ReadUInt16();
                // Paths are built from the ids without checking that the files exist, so a missing
                // file only shows up when it is opened below.
                var regionFile = $"{RegionPrefix}{regionId:X4}{RegionExtension}";
                regionFiles.Add(Path.Combine(directoryPath, regionFile));
            }
        }
        else
        {
            // Without an index, every matching file is read. Ordinal case-insensitive order equals
            // ascending region id because the names use fixed-width hex.
            regionFiles = Directory.GetFiles(directoryPath, $"{RegionPrefix}*{RegionExtension}")
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        // An empty index or an empty directory both end here.
        if (regionFiles.Count == 0)
            throw new InvalidDataException("No navgraph region files found in " + directoryPath);

        // The resulting graph always carries the current Version, whatever version the region
        // files had.
        NavGraph graph = new NavGraph { Version = Version };
        foreach (var fileName in regionFiles)
        {
            using var regionStream = NavGraphEncryption.OpenConditionally(fileName);
            using var reader = new BinaryReader(regionStream);

            uint magic = reader.ReadUInt32();
            if (magic != Magic)
                throw new InvalidDataException($"Invalid magic 0x{magic:X8} in region file '{fileName}'");

            int version = reader.ReadInt32();
            // Backward compatibility: older directory outputs may still be version 1.
            if (version != Version && version != 1)
                throw new InvalidDataException($"Unsupported version {version} in region file '{fileName}'");

            // The header's region id is discarded; each node's RegionId comes from its own record.
            reader.ReadUInt16(); // regionId
            int recordCount = reader.ReadInt32();
            for (int i = 0; i < recordCount; i++)
            {
                var node = new NavGraphNode();
                node.Id = reader.ReadInt32();
                node.Position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                node.RegionId = reader.ReadUInt16();
                node.JunctionRegionId = version >= Version ? reader.ReadInt32() : 0; // v4+ has junction
                int neighborCount = reader.ReadInt32();
                node.Neighbors = new List<int>(neighborCount);
                node.NeighborCosts = new List<float>(neighborCount);
                for (int n = 0; n < neighborCount; n++)
                {
                    node.Neighbors.Add(reader.ReadInt32());
                    node.NeighborCosts.Add(reader.ReadSingle());
                }

                // Ids must be unique across all region files; the first repeat aborts the whole
                // load.
                if (graph.Nodes.ContainsKey(node.Id))
                {
                    throw new InvalidDataException($"Duplicate node {node.Id} in region file '{fileName}'");
                }

                graph.AddNode(node);
            }
        }

        return graph;
    }

    // ==================== Compact Serialization ====================

    /// <summary>
    /// Saves a NavGraphCompact to a split per-region directory.
    /// When <paramref name="mergeWithExisting"/> is true, region files on disk that are not
    /// in the graph are kept and stay listed in the index; otherwise existing region files
    /// and the index are deleted before writing.
    /// </summary>
    public static void SaveToDirectoryCompact(NavGraphCompact graph, string directoryPath, bool mergeWithExisting = false)
    {
        Directory.CreateDirectory(directoryPath);

        // This path is the shared index file, not a per-node file.
        var nodeRegionIdPath = Path.Combine(directoryPath, "__navgraph.idx");

        // In merge mode, the region ids listed in the old index are collected so that the new
        // index keeps listing them.
        var preloadRegionIds = new HashSet<ushort>();
        if (mergeWithExisting)
        {
            if (File.Exists(nodeRegionIdPath))
            {
                try
                {
                    using var ms = NavGraphEncryption.OpenConditionally(nodeRegionIdPath);
                    using var reader = new BinaryReader(ms);
                    // Only an index with the exact current version contributes ids. A version-1
                    // index, or any read error, leaves the set empty or only partly filled.
                    if (reader.ReadUInt32() == Magic && reader.ReadInt32() == Version)
                    {
                        var regionCount = reader.ReadInt32();
                        reader.ReadInt32(); // nodeCount
                        for (int eSrcIdx = 0; eSrcIdx < regionCount; eSrcIdx++)
                            preloadRegionIds.Add(reader.ReadUInt16());
                    }
                }
                catch
                {
                    // ignore
                }
            }
        }

        // Without merging, all region files and the index are deleted first. Deletion failures are
        // ignored, so an undeletable file can survive.
        if (!mergeWithExisting)
        {
            foreach (string existingFile in Directory.EnumerateFiles(directoryPath, $"{RegionPrefix}*{RegionExtension}"))
            {
                try
                {
                    File.Delete(existingFile);
                }
                catch
                {
                }
            }

            try
            {
                if (File.Exists(nodeRegionIdPath))
                    File.Delete(nodeRegionIdPath);
            }
            catch
            {
            }
        }

        var graphRegionIds = graph.RegionNodes.Keys.OrderBy(id => id).ToArray();
        // In merge mode, the index lists the sorted union of old and new ids; otherwise it lists
        // only the graph's regions.
        ushort[] saveRegionIds = mergeWithExisting
            ? preloadRegionIds.Union(graphRegionIds).OrderBy(id => id).ToArray()
            : graphRegionIds;

        // Only the graph's regions are written; files of regions kept from the old index are not
        // touched.
        foreach (var regionId in graphRegionIds)
        {
            // A missing or null node list produces a region file with a record count of zero.
            if (!graph.RegionNodes.TryGetValue(regionId, out var nodeIds) || nodeIds == null)
            {
                nodeIds = [];
            }

            string fileName = $"{RegionPrefix}{regionId:X4}{RegionExtension}";
            string filePath = Path.Combine(directoryPath, fileName);

            // These using declarations dispose the stream and writer at the end of each iteration.
            using var regionMs = new MemoryStream();
            using var w = new BinaryWriter(regionMs, System.Text.Encoding.UTF8, true);
            w.Write(Magic);
            w.Write(Version);
            w.Write(regionId);
            w.Write(nodeIds.Length);

            // Sort by node ID for compact deterministic output.
            Array.Sort(nodeIds);
            // Array.Sort above reorders the array stored in graph.RegionNodes itself, because
            // TryGetValue returns that same array reference.
            for (int i = 0; i < nodeIds.Length; i++)
            {
                int srcNode = nodeIds[i];
                Vector3 position = graph.GetNodePosition(srcNode);
                w.Write(srcNode);
                w.Write(position.X);
                w.Write(position.Y);
                w.Write(position.Z);
                // The record's region comes from GetNodeRegion, while the file header holds the
                // dictionary key.
                w.Write(graph.GetNodeRegion(srcNode));
                // GetNodeFloor is written into the slot that loaders read back as the junction
                // region id.
                w.Write(graph.GetNodeFloor(srcNode));

                // A node's edges are the half-open range [first, last); for example, 12 and 15
                // give a neighbor count of 3.
                int start = graph.GetNodeFirstEdge(srcNode);
                int end = graph.GetNodeLastEdge(srcNode);
                w.Write(end - start);
                for (int ni = start; ni < end; ni++)
                {
                    w.Write(graph.GetEdge(ni));
                    w.Write(graph.GetEdgeCost(ni));
                }
            }

            // Flush runs before ToArray because the writer is disposed only at the end of the
            // iteration.
            w.Flush();
            // Region files here are written straight to their final names, with no temporary file.
            NavGraphEncryption.WriteConditionally(filePath, regionMs.ToArray());
        }

        // Compute node range.
        int maxRegionNodeId = graph.NodeCount <= 0
            ? -1
            : graph.RegionNodes.Values.SelectMany(ids => ids).Max();
        // The node count is one past the larger of the highest listed node id and the highest edge
        // target. For example, ids up to 29 and an edge to 31 give 32.
        int maxNeighborId = graph.GetMaxEdgeTarget();
        int nodeCount = Math.Max(maxRegionNodeId, maxNeighborId) + 1;

        // Region files kept from an earlier save may hold nodes beyond the in-memory range.
        if (mergeWithExisting)
        {
            // Each kept region file is scanned so that node ids stored only on disk still fit
            // inside the index's node count.
            foreach (var keptRegionId in preloadRegionIds.Except(graphRegionIds))
            {
                string keptFilePath = Path.Combine(directoryPath, $"{RegionPrefix}{keptRegionId:X4}{RegionExtension}");
                if (!File.Exists(keptFilePath))
                    continue;

                // Read errors are swallowed, so a damaged kept file contributes only the ids read
                // before the failure.
                try
                {
                    using var ms = NavGraphEncryption.OpenConditionally(keptFilePath);
                    using var reader = new BinaryReader(ms);
                    if (reader.ReadUInt32() == Magic)
                    {
                        // The version is ignored and every record is skipped assuming the current
                        // layout, which includes the junction field.
                        reader.ReadInt32(); // version
                        reader.ReadUInt16(); // regionId
                        int recordCount = reader.ReadInt32();
                        for (int i = 0; i < recordCount; i++)
                        {
                            int id = reader.ReadInt32();
                            // For example, a kept record with id 40 while the count is 30 raises
                            // the count to 41.
                            if (id + 1 > nodeCount)
                                nodeCount = id + 1;

                            reader.ReadSingle(); // X
                            reader.ReadSingle(); // Y
                            reader.ReadSingle(); // Z
                            reader.ReadUInt16(); // regionId
                            reader.ReadInt32(); // junctionRegionId

                            int neighborCount = reader.ReadInt32();
                            for (int n = 0; n < neighborCount; n++)
                            {
                                reader.ReadInt32(); // neighborId
                                reader.ReadSingle(); // cost
                            }
                        }
                    }
                }
                catch
                {
                    // best-effort
                }
            }
        }

        // The index goes to a .tmp file and is then moved over the old one; it is not re-validated
        // the way SaveToDirectory does.
        string tempIndexPath = nodeRegionIdPath + ".tmp";
        byte[] data;
        using (var nodeMs = new MemoryStream())
        {
            using (var nodeWriter = new BinaryWriter(nodeMs, System.Text.Encoding.UTF8, true))
            {
                nodeWriter.Write(Magic);
                nodeWriter.Write(Version);
                // A kept region id stays listed whether or not its file still exists.
                nodeWriter.Write(saveRegionIds.Length);
                nodeWriter.Write(nodeCount);
                foreach (ushort regionId in saveRegionIds)
                    nodeWriter.Write(regionId);
            }

            data = nodeMs.ToArray();
        }

        NavGraphEncryption.WriteConditionally(tempIndexPath, data);
        File.Move(tempIndexPath, nodeRegionIdPath, true);
    }

    // ==================== Load Compact ====================

    /// <summary>
    /// Loads a NavGraphCompact from a split-file directory (single-threaded).
    /// </summary>
    public static NavGraphCompact LoadFromDirectoryCompact(string directoryPath)
    {
        if (!Directory.Exists(directoryPath))
            throw new DirectoryNotFoundException($"Directory not found: {directoryPath}");

        // A value of -1 means no index was read, which triggers the header-sum path below.
        int nodeCount = -1;
        // With an index, its version is passed to NavGraphCompact; without one, the current
        // Version is used.
        int graphVersion = Version;

        List<string> regionFiles;
        {
            var indexPath = Path.Combine(directoryPath, "__navgraph.idx");
            if (File.Exists(indexPath))
            {
                using var indexMs = NavGraphEncryption.OpenConditionally(indexPath);
                using var indexReader = new BinaryReader(indexMs);

                uint magic = indexReader.ReadUInt32();
                if (magic != Magic)
                    throw new InvalidDataException($"Invalid index file: bad magic 0x{magic:X8}");

                graphVersion = indexReader.ReadInt32();
                if (graphVersion != Version && graphVersion != 1)
                    throw new InvalidDataException($"Invalid index file: unsupported version {graphVersion}");

                int regionCount = indexReader.ReadInt32();
                // The node count from the index sizes every per-node array; an index storing 0
                // also falls through to the header sum.
                nodeCount = indexReader.ReadInt32();
                regionFiles = new List<string>(regionCount);
                for (var i = 0; i < regionCount; i++)
                {
                    ushort nodeRegionId = indexReader.ReadUInt16();
                    string nodeFileName = $"{RegionPrefix}{nodeRegionId:X4}{RegionExtension}";
                    regionFiles.Add(Path.Combine(directoryPath, nodeFileName));
                }
            }
            else
            {
                regionFiles = Directory.GetFiles(directoryPath, $"{RegionPrefix}*{RegionExtension}")
                    .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
        }

        if (regionFiles.Count == 0)
            throw new InvalidDataException("No navgraph region files found in " + directoryPath);

        // If we don't have a node count yet (no index), sum the record counts of the region file headers
        if (nodeCount <= 0)
        {
            // The header sum counts records, not the id range, so it fits only dense ids from 0.
            // For example, ids 0, 1 and 5 give 3, and id 5 then fails the range check.
            long totalRecords = 0;
            foreach (var fp in regionFiles)
            {
                using var fs = NavGraphEncryption.OpenConditionally(fp);
                using var r = new BinaryReader(fs);
                uint magic = r.ReadUInt32();
                if (magic != Magic)
                    throw new InvalidDataException($"Invalid magic 0x{magic:X8} in region file '{fp}'");
                int version = r.ReadInt32();
                if (version != Version && version != 1)
                    throw new InvalidDataException($"Unsupported version {version} in region file '{fp}'");
                r.ReadUInt16(); // regionId
                int count = r.ReadInt32();
                totalRecords += count;
            }
            // Summing in a long detects totals that would overflow int.
            if (totalRecords > int.MaxValue)
                throw new InvalidDataException($"Total node count exceeds int32 max: {totalRecords}");
            nodeCount = (int)totalRecords;
        }

        // For example, this throws when no index exists and every region header reports zero
        // records.
        if (nodeCount <= 0 || nodeCount > int.MaxValue)
            throw new InvalidDataException($"Invalid node count: {nodeCount}");

        // These arrays are indexed by node id. An id that no file mentions keeps a zero position,
        // region 0, junction 0 and no neighbors.
        var positions = new Vector3[nodeCount];
        var regionIds = new ushort[nodeCount];
        var junctionIds = new int[nodeCount];
        var neighborCounts = new int[nodeCount];
        // Nodes are grouped by each record's own region id, not by the file header's region id.
        var regionNodeLists = new Dictionary<ushort, List<int>>();

        // Pass 1: read node data and count neighbor slots
        long totalNeighbors = 0;
        // Every file is read twice because CSR offsets need all neighbor counts before any
        // neighbor can be placed.
        foreach (var regionFile in regionFiles)
        {
            using var fs = NavGraphEncryption.OpenConditionally(regionFile);
            using var r = new BinaryReader(fs, System.Text.Encoding.UTF8, true);
            uint magic = r.ReadUInt32();
            if (magic != Magic)
                throw new InvalidDataException($"Invalid magic 0x{magic:X8} in region file '{regionFile}'");
            int version = r.ReadInt32();
            if (version != Version && version != 1)
                throw new InvalidDataException($"Unsupported version {version} in region file '{regionFile}'");
            r.ReadUInt16(); // regionId
            int recordCount = r.ReadInt32();
            for (int i = 0; i < recordCount; i++)
            {
                int id = r.ReadInt32();
                if (id < 0 || id >= nodeCount)
                    throw new InvalidDataException($"Node id {id} out of range [0, {nodeCount}) in region file '{regionFile}'");

                float x = r.ReadSingle();
                float y = r.ReadSingle();
                float z = r.ReadSingle();
                ushort regionId = r.ReadUInt16();
                // Version-1 records have no junction field, so their junction id becomes 0.
                int junctionId = version >= Version ? r.ReadInt32() : 0;
                int nc = r.ReadInt32();
                // Only this loader limits a node to 0..255 neighbors.
                if (nc is < 0 or > 255)
                    throw new InvalidDataException($"Invalid neighbor count {nc} for node {id} in region file '{regionFile}'");

                positions[id] = new Vector3(x, y, z);
                regionIds[id] = regionId;
                junctionIds[id] = junctionId;
                neighborCounts[id] = nc;
                totalNeighbors += nc;

                if (!regionNodeLists.TryGetValue(regionId, out var regionNodeList))
                {
                    // Capacity is capped at 1024 so one large region does not preallocate its full
                    // record count.
                    regionNodeList = new List<int>(Math.Min(1024, recordCount));
                    regionNodeLists[regionId] = regionNodeList;
                }
                regionNodeList.Add(id);

                // Neighbor pairs are skipped in this pass; only their count is kept.
                for (int n = 0; n < nc; n++)
                {
                    r.ReadInt32();
                    r.ReadSingle();
                }
            }
        }
        // The total is summed as a long so an overflow is caught before the slot arrays are
        // allocated.
        if (totalNeighbors > int.MaxValue)
            throw new InvalidDataException($"Total neighbor count exceeds int32 max: {totalNeighbors}");

        // Build CSR offsets
        var offsets = new int[nodeCount + 1];
        // The offsets are a prefix sum. For example, counts [2, 0, 3] give offsets [0, 2, 2, 5],
        // so node i's edges sit in [offsets[i], offsets[i+1]).
        int totalSlots = 0;
        for (int i = 0; i < nodeCount; i++)
        {
            offsets[i] = totalSlots;
            totalSlots += neighborCounts[i];
        }
        offsets[nodeCount] = totalSlots;

        var neighborIds = new int[totalSlots];
        var neighborCosts = new float[totalSlots];
        // Each cursor starts at its node's offset and advances as that node's edges are written.
        var cursors = new int[nodeCount];
        Array.Copy(offsets, cursors, nodeCount);

        // Pass 2: fill neighbor ids and costs
        foreach (var regionFile in regionFiles)
        {
            // Files are re-read in the same order, so each record must match what pass 1 counted.
            using var fs = NavGraphEncryption.OpenConditionally(regionFile);
            using var r = new BinaryReader(fs, System.Text.Encoding.UTF8, true);
            uint magic = r.ReadUInt32();
            if (magic != Magic)
                throw new InvalidDataException($"Invalid magic 0x{magic:X8} in region file '{regionFile}'");
            int version = r.ReadInt32();
            if (version != Version && version != 1)
                throw new InvalidDataException($"Unsupported version {version} in region file '{regionFile}'");
            r.ReadUInt16(); // regionId
            int recordCount = r.ReadInt32();

            for (int i = 0; i < recordCount; i++)
            {
                int id = r.ReadInt32();
                r.ReadSingle(); // X
                r.ReadSingle(); // Y
                r.ReadSingle(); // Z
                r.ReadUInt16(); // regionId
                // Skipped exactly as in pass 1 to stay aligned with the record layout.
                if (version >= Version)
                    r.ReadInt32(); // junctionRegionId

                int nc = r.ReadInt32();
                if (nc is < 0 or > 255)
                    throw new InvalidDataException($"Invalid neighbor count {nc} for node {id} in region file '{regionFile}'");

                // The node's nc pairs fill the slots starting at its cursor, which stays within
                // its offset range when nc matches pass 1.
                int slot = cursors[id];
                for (int n = 0; n < nc; n++)
                {
                    int neighborId = r.ReadInt32();
                    // Neighbor ids are range-checked only in this pass, against the same node
                    // count as the node ids.
                    if (neighborId < 0 || neighborId >= nodeCount)
                        throw new InvalidDataException($"Neighbor id {neighborId} for node {id} out of range [0, {nodeCount}) in region file '{regionFile}'");

                    float cost = r.ReadSingle();
                    // Costs must be finite and non-negative; NaN, infinity or a negative value
                    // aborts the load.
                    if (float.IsNaN(cost) || float.IsInfinity(cost) || cost < 0f)
                        throw new InvalidDataException($"Invalid cost {cost} for edge {id} -> {neighborId} in region file '{regionFile}'");

                    neighborIds[slot] = neighborId;
                    neighborCosts[slot] = cost;
                    slot++;
                }
                // Saving the advanced cursor means a later record with the same id would continue
                // after these slots.
                cursors[id] = slot;
            }
        }

        // The per-region lists are frozen into arrays in the order their nodes were read.
        var regionNodes = new Dictionary<ushort, int[]>(regionNodeLists.Count);
        foreach (var kvp in regionNodeLists)
            regionNodes.Add(kvp.Key, kvp.Value.ToArray());

        // The offsets array has nodeCount + 1 entries, so the last node's range ends at the total
        // number of slots.
        return new NavGraphCompact(graphVersion, positions, regionIds, junctionIds, offsets, neighborIds, neighborCosts, regionNodes);
    }
}
