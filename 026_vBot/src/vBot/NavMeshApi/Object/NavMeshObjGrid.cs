/*
 * Holds a uniform tile grid laid over a NavMeshObj, read from a stream, where each tile lists the
 * parent object's nodes that fall in it. Deserialize must run first: it sets the origin, the size
 * and the row-major tile array, which is indexed as y * Width + x. The indexers map a flat index,
 * grid coordinates or a 2D position to a tile. Coordinates outside the grid give null. Raytrace
 * converts a 3D line to tile units on the X/Z plane, and RaytraceCellsBetween walks every cell the
 * segment crosses.
 */
using System;
using System.Numerics;
using vBot.NavMeshApi.Mathematics;

namespace vBot.NavMeshApi.Object;

public class NavMeshObjGrid
{
    private readonly NavMeshObj _parent;

    private NavMeshObjGridTile[] _grid;
    private Vector2 _origin;
    private int _width;
    private int _height;
    private RectangleF _rectangle;


    public Vector2 Origin
    {
        get { return _origin; }
        set { this._origin = value; }
    }

    public int Width
    {
        get { return _width; }
        set { this._width = value; }
    }

    public int Height
    {
        get { return _height; }
        set { this._height = value; }
    }

    public RectangleF Rectangle
    {
        get { return _rectangle; }
        set { this._rectangle = value; }
    }

    public NavMeshObjGrid(NavMeshObj obj)
    {
        _parent = obj;
    }

    public NavMeshObjGridTile this[int index] => _grid[index];

    public NavMeshObjGridTile this[int x, int y]
    {
        get
        {
            // Coordinates outside Width by Height return null rather than throwing.
            if (x >= 0 && x < Width && y >= 0 && y < Height)
                return _grid[y * Width + x];
            return null;
        }
    }

    public NavMeshObjGridTile this[Vector2 vPos]
    {
        get
        {
            // The offset from Origin is divided by the tile size and truncated toward zero by the
            // int cast.
            var x = (int)((vPos.X - Origin.X) / NavMeshObjGridTile.Size);
            var y = (int)((vPos.Y - Origin.Y) / NavMeshObjGridTile.Size);
            
            return this[x, y];
        }
    }

    internal void Deserialize(NavMeshReader p)
    {
        Origin = p.ReadVector2();
        Width = p.ReadInt32();
        Height = p.ReadInt32();
        // The bounds span Width × Size by Height × Size starting at Origin.
        Rectangle = new RectangleF(Origin.X, Origin.Y, Width * NavMeshObjGridTile.Size, Height * NavMeshObjGridTile.Size);

        int len = p.ReadInt32();

        _grid = new NavMeshObjGridTile[len];

        for (int i = 0; i < len; ++i)
        {
            var tile = new NavMeshObjGridTile(this, i);

            // Each tile stores a count followed by that many short indices into the parent's
            // Nodes.
            int readInts = p.ReadInt32();
            for (int j = 0; j < readInts; ++j)
            {
                short x = p.ReadInt16();

                // Indices outside the parent's node list are skipped instead of throwing.
                if (x >= _parent.Nodes.Count || x < 0) continue;
                tile.Add(_parent.Nodes[x]);
            }

            _grid[i] = tile;
        }
    }

    public void Raytrace(LineF line, Action<NavMeshObjGridTile> callback)
    {
        // The line's Z becomes the grid's Y, so the trace runs on the horizontal X/Z plane.
        var src = (new Vector2(line.Start.X, line.Start.Z) - Origin) / NavMeshObjGridTile.Size;

        var end = (new Vector2(line.End.X, line.End.Z) - Origin) / NavMeshObjGridTile.Size;

        RaytraceCellsBetween(src, end, (x, y) =>
        {
            // Cells outside the grid come back null and are not passed to the callback.
            var ntile = this[x, y];

            if (ntile != null)
                callback(ntile);
        });
    }


    void RaytraceCellsBetween(Vector2 p0, Vector2 p1, Action<int, int> callback)
    {
        float dx = Math.Abs(p1.X - p0.X);
        float dy = Math.Abs(p1.Y - p0.Y);

        // A zero-length segment returns without visiting any cell, including the start cell.
        if (dx == 0 && dy == 0)
            return;

        var tile_x = (int)MathF.Floor(p0.X);
        var tile_y = (int)MathF.Floor(p0.Y);
        int step_x = Math.Sign(p1.X - p0.X);
        int step_y = Math.Sign(p1.Y - p0.Y);
        // n ends as 1 plus the vertical and horizontal grid lines crossed; for example, (0.5, 0.5)
        // to (2.5, 1.5) gives 1 + 2 + 1 = 4 cells.
        int n = 1;
        var error_y = 0f;

        if (p1.X > p0.X)
        {
            n += (int)MathF.Floor(p1.X) - tile_x;
            // error_y compares the distance to the next vertical line, scaled by dy, with the
            // distance to the next horizontal line, scaled by dx; a positive value means the
            // horizontal line is reached first.
            error_y = (MathF.Floor(p0.X) + 1 - p0.X) * dy;
        }
        else
        {
            n += tile_x - (int)MathF.Floor(p1.X);
            error_y = (p0.X - MathF.Floor(p0.X)) * dy;
        }

        if (p1.Y > p0.Y)
        {
            n += (int)MathF.Floor(p1.Y) - tile_y;
            error_y -= (MathF.Floor(p0.Y) + 1 - p0.Y) * dx;
        }
        else
        {
            n += tile_y - (int)MathF.Floor(p1.Y);
            error_y -= (p0.Y - MathF.Floor(p0.Y)) * dx;
        }

        while (n > 0)
        {
            callback(tile_x, tile_y);

            // A vertical segment (dx == 0) always steps in y. In the example above, error starts
            // at -0.5, and the walk visits (0,0), (1,0), (1,1) and then (2,1).
            if (error_y > 0 || dx == 0)
            {
                tile_y += step_y;
                error_y -= dx;
            }
            else
            {
                tile_x += step_x;
                error_y += dy;
            }

            n--;
        }
    }
}
