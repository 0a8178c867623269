using System.Numerics;

namespace vBot.NavMeshApi.Mathematics;

/// <summary>An axis-aligned rectangle on the ground plane: X across, Y standing for the world's Z.</summary>
public struct RectangleF
{
    public RectangleF(float x, float y, float width, float height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public float X { get; set; }

    public float Y { get; set; }

    public float Width { get; set; }

    public float Height { get; set; }

    public float Right => X + Width;

    public float Bottom => Y + Height;

    public bool Contains(Vector3 position) => position.X >= X && position.X <= Right && position.Z >= Y && position.Z <= Bottom;

    /// <summary>Pulls a point on or past the border half a unit inside (at most to the centre).</summary>
    public void MoveTowardsCenter(ref Vector3 position)
    {
        var marginX = Math.Min(0.5f, Width / 2f);
        var marginY = Math.Min(0.5f, Height / 2f);
        position.X = Math.Min(Math.Max(position.X, X + marginX), Right - marginX);
        position.Z = Math.Min(Math.Max(position.Z, Y + marginY), Bottom - marginY);
    }

    public Vector3 MoveTowardsCenter(Vector3 position)
    {
        MoveTowardsCenter(ref position);
        return position;
    }

    public Vector2 TopLeft => new(X, Y);

    public Vector2 TopRight => new(Right, Y);

    public Vector2 BottomRight => new(Right, Bottom);

    public Vector2 BottomLeft => new(X, Bottom);
}

/// <summary>A segment with world ends (X and Z across, Y the height); a ground-plane segment has Y 0.</summary>
public struct LineF
{
    public LineF(Vector3 start, Vector3 end)
    {
        Start = start;
        End = end;
    }

    public LineF(Vector2 start, Vector2 end)
        : this(new Vector3(start.X, 0f, start.Y), new Vector3(end.X, 0f, end.Y))
    {
    }

    public Vector3 Start { get; set; }

    public Vector3 End { get; set; }

    /// <summary>Where this segment crosses another, if it does.</summary>
    public bool Intersects(LineF other, out Vector2 point)
    {
        point = default;
        var start = new Vector2(Start.X, Start.Z);
        var r = new Vector2(End.X, End.Z) - start;
        var otherStart = new Vector2(other.Start.X, other.Start.Z);
        var s = new Vector2(other.End.X, other.End.Z) - otherStart;
        var denom = r.X * s.Y - r.Y * s.X;
        if (Math.Abs(denom) < 1e-6f)
            return false;

        var qp = otherStart - start;
        var t = (qp.X * s.Y - qp.Y * s.X) / denom;
        var u = (qp.X * r.Y - qp.Y * r.X) / denom;
        if (t < 0f || t > 1f || u < 0f || u > 1f)
            return false;

        point = start + r * t;
        return true;
    }
}

/// <summary>A circle on the screen plane: Center X and Y, and its radius.</summary>
public struct CircleF
{
    public CircleF(Vector2 center, float radius)
    {
        Center = center;
        Radius = radius;
    }

    public Vector2 Center { get; set; }

    public float Radius { get; set; }
}

/// <summary>A triangle with world corners (X and Z across, Y the height).</summary>
public struct TriangleF
{
    public TriangleF(Vector3 a, Vector3 b, Vector3 c)
    {
        A = a;
        B = b;
        C = c;
    }

    public Vector3 A { get; set; }

    public Vector3 B { get; set; }

    public Vector3 C { get; set; }
}
