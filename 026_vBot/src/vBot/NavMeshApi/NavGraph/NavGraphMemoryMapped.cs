/*
 * Opens a navigation graph file read-only through a memory map and answers node and edge queries
 * by reading straight from the mapped bytes, at section offsets computed once in the constructor.
 * The magic number picks the layout: one stores positions and edge costs as 32-bit floats, the
 * other as 16-bit halves. Edges use compressed adjacency form, so a node's outgoing edges are the
 * target entries between its own edge-start value and the next node's. Only the trailing region
 * index is copied into managed memory. CreateFromCompact writes the float layout in the same
 * section order the constructor expects.
 */
using System.IO.MemoryMappedFiles;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Text;

namespace vBot.NavMeshApi.NavGraph;

public sealed unsafe class NavGraphMemoryMapped : INavGraph, IDisposable
{
    private const uint MagicV1 = 0x4E47524D;
    private const uint MagicV2 = 0x4E475232;
    private const int VersionV1 = 1;
    private const int VersionV2 = 2;
    private readonly MemoryMappedFile _mmf;
    private readonly MemoryMappedViewAccessor _accessor;
    /// <summary>
    /// Raw pointer into the mapped view, pinned by AcquirePointer until Dispose releases it; every
    /// getter reads relative to it.
    /// </summary>
    private readonly byte* _basePtr;
    private readonly int _nodeCount;
    private readonly long _edgeCount;
    private readonly int _version;
    private readonly int _formatVersion;
    /// <summary>
    /// 12 bytes for three floats or 6 for three halves; _edgeEntrySize is likewise 4 or 2 bytes per
    /// cost.
    /// </summary>
    private readonly int _positionBytes;
    private readonly int _edgeEntrySize;
    private readonly long _positionOffset;
    private readonly long _regionOffset;
    private readonly long _floorOffset;
    private readonly long _edgeStartOffset;
    private readonly long _edgeTargetOffset;
    private readonly long _edgeCostOffset;
    private readonly Dictionary<ushort, int[]> _cachedRegionIndex;
    private bool _disposed;

    public int Version => _version;

    public int NodeCount => _nodeCount;

    public long EdgeCount => _edgeCount;

    public IReadOnlyDictionary<ushort, int[]> RegionNodes => _cachedRegionIndex;

    public NavGraphMemoryMapped(string filePath)
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("File path cannot be null or empty.", filePath);
        }

        var fileInfo = new FileInfo(filePath);

        if (fileInfo.Length < 16)
        {
            throw new InvalidDataException($"File is too small to contain a nav graph header: {fileInfo.Length} bytes.");
        }

        uint magic;

        _mmf = MemoryMappedFile.CreateFromFile(
            filePath,
            FileMode.Open,
            null,
            0,
            MemoryMappedFileAccess.Read);

        _accessor = _mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);

        byte* ptr = null;
        _accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
        _basePtr = ptr;

        magic = *(uint*)_basePtr;

        switch (magic)
        {
            case MagicV1:
                _formatVersion = VersionV1;
                _positionBytes = 12;
                _edgeEntrySize = 4;
                break;

            case MagicV2:
                _formatVersion = VersionV2;
                _positionBytes = 6;
                _edgeEntrySize = 2;
                break;

            default:
                throw new InvalidDataException($"Invalid magic number: 0x{magic:X8}. Expected 0x{MagicV2:X8} (V2) or 0x{MagicV1:X8} (V1).");
        }

        // The header is four 4-byte fields at offsets 0, 4, 8 and 12, and the 16-byte minimum
        // checked above keeps all of them inside the file.
        _version = *(int*)(_basePtr + 4);

        _nodeCount = *(int*)(_basePtr + 8);

        _edgeCount = *(int*)(_basePtr + 12);

        _positionOffset = 16;

        // Sections follow one another with no padding: a half-precision file with 10 nodes and 30
        // edges has positions at 16, regions at 76, edge starts at 96, targets at 140, costs at
        // 260, floors at 320 and the region index at 360.
        _regionOffset = _positionOffset + (long)_nodeCount * _positionBytes;

        _edgeStartOffset = _regionOffset + (long)_nodeCount * 2;

        // The edge-start table holds one entry more than the node count, so the last node's edge
        // range also has an end.
        _edgeTargetOffset = _edgeStartOffset + (long)(_nodeCount + 1) * 4;

        _edgeCostOffset = _edgeTargetOffset + _edgeCount * 4;

        _floorOffset = _edgeCostOffset + _edgeCount * _edgeEntrySize;

        long regionIndexOffset = _floorOffset + (long)_nodeCount * 4;

        // Negative counts, or sections running past the file end, are rejected here because the
        // getters read at these offsets without checking them again.
        if (_nodeCount < 0 || _edgeCount < 0 || regionIndexOffset > fileInfo.Length)
        {
            throw new InvalidDataException($"Header counts (nodes: {_nodeCount}, edges: {_edgeCount}) do not fit in a file of {fileInfo.Length} bytes.");
        }

        _cachedRegionIndex = CacheRegionIndex(regionIndexOffset, fileInfo.Length);
    }

    /// <summary>
    /// Reads the optional region index: a count, then for each entry a 2-byte region id, a 4-byte
    /// node count and that many 4-byte node ids. A file that ends before the count yields an empty
    /// map, reading also stops at the file end, and a region id that appears twice keeps its last
    /// list.
    /// </summary>
    private Dictionary<ushort, int[]> CacheRegionIndex(long offset, long fileLength)
    {
        var regionIndex = new Dictionary<ushort, int[]>();

        if (offset > fileLength - 4)
        {
            return regionIndex;
        }

        int indexCount = *(int*)(_basePtr + offset);
        offset += 4;

        for (int i = 0; i < indexCount && offset < fileLength; i++)
        {
            if (fileLength - offset < 6)
            {
                throw new InvalidDataException("Region index entry exceeds file length.");
            }

            var regionId = *(ushort*)(_basePtr + offset);
            offset += 2;

            int nodeCount = *(int*)(_basePtr + offset);
            offset += 4;

            // Bounding nodeCount by the remaining bytes divided by 4 keeps both the array
            // allocation and the reads inside the file.
            if (nodeCount < 0 || nodeCount > (fileLength - offset) / 4)
            {
                throw new InvalidDataException($"Invalid node count {nodeCount} for region {regionId}.");
            }

            var nodes = new int[nodeCount];
            for (int j = 0; j < nodeCount; j++)
            {
                nodes[j] = *(int*)(_basePtr + offset);
                offset += 4;
            }

            regionIndex[regionId] = nodes;
        }

        return regionIndex;
    }

    /// <summary>
    /// nodeId must lie in [0, NodeCount); a position starts at 16 + nodeId * _positionBytes, so
    /// node 3 of a half-precision file starts at byte 34.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector3 GetNodePosition(int nodeId)
    {
        var offset = _positionOffset + (long)nodeId * _positionBytes;

        if (_formatVersion == VersionV2)
        {
            var hx = *(Half*)(_basePtr + offset);
            var hy = *(Half*)(_basePtr + offset + 2);
            var hz = *(Half*)(_basePtr + offset + 4);

            return new Vector3((float)hx, (float)hy, (float)hz);
        }

        return *(Vector3*)(_basePtr + offset);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ushort GetNodeRegion(int nodeId)
    {
        var offset = _regionOffset + (long)nodeId * sizeof(ushort);

        return *(ushort*)(_basePtr + offset);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetNodeFloor(int nodeId)
    {
        var offset = _floorOffset + (long)nodeId * sizeof(int);

        return *(int*)(_basePtr + offset);
    }

    /// <summary>
    /// A node's edges are the indices from this value up to, but not including, GetNodeLastEdge; a
    /// node with no edges returns the same value from both.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetNodeFirstEdge(int nodeId)
    {
        var offset = _edgeStartOffset + (long)nodeId * sizeof(int);

        return *(int*)(_basePtr + offset);
    }

    /// <summary>
    /// Reads the next node's start entry, which is why the table ends with an entry at index
    /// NodeCount that holds the total edge count.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetNodeLastEdge(int nodeId)
    {
        var offset = _edgeStartOffset + (long)(nodeId + 1) * sizeof(int);

        return *(int*)(_basePtr + offset);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetEdge(int edgeIndex)
    {
        var offset = _edgeTargetOffset + (long)edgeIndex * sizeof(int);

        return *(int*)(_basePtr + offset);
    }

    /// <summary>
    /// Costs run parallel to the targets, so the same edgeIndex used with GetEdge selects that
    /// edge's cost.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float GetEdgeCost(int edgeIndex)
    {
        var offset = _edgeCostOffset + (long)edgeIndex * _edgeEntrySize;

        if (_formatVersion == VersionV2)
        {
            var cost16 = *(Half*)(_basePtr + offset);
            return (float)cost16;
        }

        return *(float*)(_basePtr + offset);
    }

    /// <summary>
    /// Repeat calls do nothing. The pointer is released before the accessor is disposed, balancing
    /// the AcquirePointer call made in the constructor; no getter may run afterwards.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;

        _disposed = true;

        if (_basePtr != null)
        {
            _accessor?.SafeMemoryMappedViewHandle.ReleasePointer();
        }

        _accessor?.Dispose();
        _mmf?.Dispose();
    }

    /// <summary>
    /// Writes only the float layout, little-endian through BinaryWriter, in exactly the section
    /// order the constructor derives its offsets from; FileMode.Create replaces any existing file
    /// at outputPath.
    /// </summary>
    public static void CreateFromCompact(NavGraphCompact compact, string outputPath)
    {
        using var fileStream = new FileStream(outputPath, FileMode.Create);
        using var writer = new BinaryWriter(fileStream, Encoding.UTF8);

        writer.Write(MagicV1);
        writer.Write(VersionV1);
        writer.Write(compact.NodeCount);
        writer.Write((int)compact.EdgeCount);

        for (int i = 0; i < compact.NodeCount; i++)
        {
            var pos = compact.GetNodePosition(i);
            writer.Write(pos.X);
            writer.Write(pos.Y);
            writer.Write(pos.Z);
        }

        for (int i = 0; i < compact.NodeCount; i++)
        {
            writer.Write(compact.GetNodeRegion(i));
        }

        // Loops one past NodeCount to write the closing edge-start entry, which equals the edge
        // total.
        for (int i = 0; i <= compact.NodeCount; i++)
        {
            writer.Write(i < compact.NodeCount ? compact.GetNodeFirstEdge(i) : (int)compact.EdgeCount);
        }

        for (int i = 0; i < compact.EdgeCount; i++)
        {
            writer.Write(compact.GetEdge(i));
        }

        for (int i = 0; i < compact.EdgeCount; i++)
        {
            writer.Write(compact.GetEdgeCost(i));
        }

        for (int i = 0; i < compact.NodeCount; i++)
        {
            writer.Write(compact.GetNodeFloor(i));
        }

        // The region index is written last, so CacheRegionIndex finds it directly after the floor
        // table.
        var indexCount = compact.RegionNodes.Count;
        writer.Write(indexCount);

        foreach (var kvp in compact.RegionNodes)
        {
            writer.Write(kvp.Key);
            writer.Write(kvp.Value.Length);

            var nodes = kvp.Value;
            for (var i = 0; i < nodes.Length; i++)
            {
                var nodeId = nodes[i];
                writer.Write(nodeId);
            }
        }
    }

    /// <summary>
    /// Checks only the leading magic number; a blank path or a file shorter than the 16-byte header
    /// yields false rather than an error.
    /// </summary>
    public static bool IsV1Format(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return false;
        }

        using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var br = new BinaryReader(fs);
        if (fs.Length < 16)
        {
            return false;
        }

        var magic = br.ReadUInt32();
        return magic == MagicV1;
    }
}
