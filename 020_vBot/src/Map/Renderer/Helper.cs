using System.Drawing;
using System.Linq;
using System.Numerics;
using vBot.Core;
using vBot.Core.Objects;
using vBot.NavMeshApi;
using vBot.NavMeshApi.Cells;
using vBot.NavMeshApi.Dungeon;
using vBot.NavMeshApi.Edges;
using vBot.NavMeshApi.Mathematics;
using vBot.NavMeshApi.Object;
using vBot.NavMeshApi.Terrain;
using RectangleF = vBot.NavMeshApi.Mathematics.RectangleF;

namespace Map.Renderer;

/// <summary>What the navmesh view draws with: pens and colours, cell outlines, positions between region frames.</summary>
internal static class Helper
{
    public static Pen GetEdgeColor(NavMeshEdgeFlag flag) => flag.GetEdgePen();

    public static Color GetObjectColor(int id) => id.ToColor();

    /// <summary>The offset, given in region other, as an offset in region focus.</summary>
    public static Vector3 PositionFromTransform(Vector3 offset, RID? focus, RID? other)
        => focus == null || other == null ? offset : offset + other.Origin - focus.Origin;

    /// <summary>The dungeon block nearest the transform's offset, or null outside a loaded dungeon.</summary>
    public static object? BlockFromTransform(NavMeshTransform transform)
        => transform.Region != null && NavMeshManager.TryGet(transform.Region.Id, out var mesh) && mesh is NavMeshDungeon dungeon
            ? dungeon.Blocks.OrderBy(b => Vector3.DistanceSquared(b.Position, transform.Offset)).FirstOrDefault()
            : null;

    /// <summary>The corners of a rectangular cell (X and Z); no corners for other cells.</summary>
    public static PointF[] GetBoundsFromCell(NavMeshCell cell)
    {
        if (cell is not NavMeshCellQuad quad)
            return [];

        var r = quad.RectangleF;
        return [r.TopLeft.ToPoint(), r.TopRight.ToPoint(), r.BottomRight.ToPoint(), r.BottomLeft.ToPoint()];
    }
}

/// <summary>Screen points and midpoints of the navmesh shapes (world X and Z become screen x and y).</summary>
internal static class RenderPointExtensions
{
    public static PointF ToPoint(this Vector3 value) => new(value.X, value.Z);

    public static PointF ToPoint(this Vector2 value) => new(value.X, value.Y);

    public static PointF ToPoint(this PointF value) => value;

    public static Vector3 BetweenPoints(this LineF line) => (line.Start + line.End) / 2f;

    public static Vector2 BetweenPoints(this RectangleF rect) => (rect.TopLeft + rect.BottomRight) / 2f;

    public static PointF BetweenPoints(this PointF[] points)
        => points.Length == 0 ? PointF.Empty : new PointF(points.Average(p => p.X), points.Average(p => p.Y));
}

internal static class Holder417 { internal static bool fqw(RID? region, out NavMeshDungeon dungeon) => (dungeon = region != null && NavMeshManager.TryGet(region.Id, out var mesh) ? mesh as NavMeshDungeon : null) != null; }
internal static class Holder419 { internal static bool fra(RID region, out NavMeshTerrain terrain) => (terrain = NavMeshManager.TryGet(region.Id, out var mesh) ? mesh as NavMeshTerrain : null) != null; }
internal static class Holder444 { internal static IEnumerable<(Vector3 Start, Vector3 End)> fsy(NavMeshInstBlock block) => block.Extension == null ? [] : block.Extension.BinaryEdges.Concat(block.Extension.UnaryEdges).Where(e => e.Collide).Select(block.GetLine); }
internal static class Log { internal static void Error(string message) => vBot.Core.Log.Error(message); }
