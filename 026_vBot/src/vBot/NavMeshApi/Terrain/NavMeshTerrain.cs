using System.Numerics;
using vBot.NavMeshApi.Cells;
using vBot.NavMeshApi.Edges;
using vBot.NavMeshApi.Mathematics;
using vBot.NavMeshApi.Object;

namespace vBot.NavMeshApi.Terrain;

/// <summary>An object placed on the terrain.</summary>
public class NavMeshInstObj
{
    public int InstanceID { get; set; }

    public Vector3 Position { get; set; }

    /// <summary>Rotation about the height axis, in radians.</summary>
    public float Yaw { get; set; }

    public NavMeshObj Object { get; set; } = new();
}

/// <summary>
/// The mesh of one overground region: rectangular cells (blocked ones are not walkable) and the
/// edges between them; edges marked Collide are walls.
/// File (NavMeshReader, little-endian): magic "NVM1", region id (ushort), cell count, per cell
/// min X, min Z, max X, max Z (floats) and blocked (byte); edge count, per edge start X, Z, end X,
/// Z (floats), collide (byte), source and destination cell index (short, -1 for none).
/// </summary>
public sealed class NavMeshTerrain : NavMesh
{
    public const uint Magic = 0x314D564E;

    private readonly RID _region;

    public NavMeshTerrain(RID region)
    {
        _region = region;
    }

    public override NavMeshType Type => NavMeshType.Terrain;

    public override RID Region => _region;

    public List<NavMeshCellQuad> Cells { get; } = [];

    public List<NavMeshEdge> Edges { get; } = [];

    public IEnumerable<NavMeshCellQuad> Quads => Cells;

    /// <summary>Edges inside an object-free cell; the NVM1 file holds none, all its edges are in Edges.</summary>
    public List<NavMeshEdge> InternalEdges { get; } = [];

    public List<NavMeshInstObj> Objects { get; } = [];

    public override NavMeshCell GetNavMeshCell(int index) => index >= 0 && index < Cells.Count ? Cells[index] : null;

    public override NavMeshCell ResolveCellAndHeight(ref Vector3 offset)
    {
        foreach (var cell in Cells)
        {
            if (!cell.IsBlocked && cell.Contains(offset))
                return cell;
        }

        return null;
    }

    public override bool ResolveCellAndHeight(NavMeshTransform position)
    {
        var offset = position.Offset;
        position.Cell = ResolveCellAndHeight(ref offset);
        return position.Cell != null;
    }

    /// <summary>Collided at the first wall edge the segment crosses in this region.</summary>
    public override NavMeshRaycastResult Raycast(NavMeshTransform src, NavMeshTransform dst, NavMeshRaycastType type, out NavMeshRaycastHit hit)
    {
        hit = null;
        var from = src.WorldPosition - _region.Origin;
        var to = dst.WorldPosition - _region.Origin;
        var ray = new LineF(new Vector2(from.X, from.Z), new Vector2(to.X, to.Z));
        foreach (var edge in Edges)
        {
            if (edge.Collide && ray.Intersects(edge.Line, out var point))
            {
                hit = new NavMeshRaycastHit { Position = _region.Origin + new Vector3(point.X, from.Y, point.Y), Edge = edge };
                return NavMeshRaycastResult.Collided;
            }
        }

        return NavMeshRaycastResult.Reached;
    }

    internal void Deserialize(NavMeshReader reader)
    {
        var cellCount = reader.ReadInt32();
        for (var i = 0; i < cellCount; i++)
        {
            var min = reader.ReadVector2();
            var max = reader.ReadVector2();
            Cells.Add(new NavMeshCellQuad(this, i)
            {
                RectangleF = new RectangleF(min.X, min.Y, max.X - min.X, max.Y - min.Y),
                IsBlocked = reader.ReadByte() != 0
            });
        }

        var edgeCount = reader.ReadInt32();
        for (var i = 0; i < edgeCount; i++)
        {
            var edge = new NavMeshEdge { Index = i, Line = new LineF(reader.ReadVector2(), reader.ReadVector2()), Collide = reader.ReadByte() != 0 };
            edge.Source = GetNavMeshCell(reader.ReadInt16());
            edge.Destination = GetNavMeshCell(reader.ReadInt16());
            edge.Source?.AddEdge(edge, NavMeshCellSide.Source);
            edge.Destination?.AddEdge(edge, NavMeshCellSide.Destination);
            Edges.Add(edge);
        }
    }
}
