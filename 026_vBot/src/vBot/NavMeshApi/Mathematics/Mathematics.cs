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
}

/// <summary>A segment on the ground plane.</summary>
public struct LineF
{
    public LineF(Vector2 start, Vector2 end)
    {
        Start = start;
        End = end;
    }

    public Vector2 Start { get; set; }

    public Vector2 End { get; set; }

    /// <summary>Where this segment crosses another, if it does.</summary>
    public bool Intersects(LineF other, out Vector2 point)
    {
        point = default;
        var r = End - Start;
        var s = other.End - other.Start;
        var denom = r.X * s.Y - r.Y * s.X;
        if (Math.Abs(denom) < 1e-6f)
            return false;

        var qp = other.Start - Start;
        var t = (qp.X * s.Y - qp.Y * s.X) / denom;
        var u = (qp.X * r.Y - qp.Y * r.X) / denom;
        if (t < 0f || t > 1f || u < 0f || u > 1f)
            return false;

        point = Start + r * t;
        return true;
    }
}
