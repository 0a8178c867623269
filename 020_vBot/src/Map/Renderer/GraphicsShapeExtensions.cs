/*
 * Extension methods that draw navmesh shapes onto a GDI+ Graphics surface by turning each shape's
 * coordinates into 2D points.
 */
using System.Drawing;
using vBot.NavMeshApi.Mathematics;
using RectangleF = vBot.NavMeshApi.Mathematics.RectangleF;

namespace Map.Renderer;

public static class GraphicsShapeExtensions
{
    public static void DrawLine(this Graphics val, Pen pen, LineF line)
    {
        // The X and Z components become the horizontal and vertical drawing coordinates.
        val.DrawLine(pen, line.Start.X, line.Start.Z, line.End.X, line.End.Z);
    }

    public static void DrawCircle(this Graphics val, Pen pen, CircleF circle)
    {
        // DrawEllipse takes a bounding box, so center (10,10) with radius 3 gives a 6-by-6 box at
        // (7,7).
        val.DrawEllipse(pen, circle.Center.X - circle.Radius, circle.Center.Y - circle.Radius,
            circle.Radius * 2, circle.Radius * 2);
    }

    public static void FillTriangle(this Graphics val, Brush brush, TriangleF triangle)
    {
        val.FillPolygon(brush, new System.Drawing.PointF[]
        {
            new(triangle.A.X, triangle.A.Z), new(triangle.B.X, triangle.B.Z), new(triangle.C.X, triangle.C.Z),
        });
    }

    public static void FillRectangle(this Graphics val, Brush brush, RectangleF rect)
    {
        val.FillPolygon(brush, new System.Drawing.PointF[]
        {
            new(rect.TopLeft.X, 775 - rect.TopLeft.Y),
            new(rect.TopRight.X, 775 - rect.TopRight.Y),
            new(rect.BottomRight.X, 775 - rect.BottomRight.Y),
            new(rect.BottomLeft.X, 775 - rect.BottomLeft.Y),
        });
    }
}
