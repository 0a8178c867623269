namespace Map.Renderer;

/// <summary>The tile kinds TileRenderer draws; the land and cave kinds (up to ZONE) come first.</summary>
public enum RenderOption
{
    NONE,
    LAND,
    CAVE,
    BEACH,
    OCEAN,
    FLAGS,
    ZONE,
    FIGHT,
    USE,
    USE_ON,
    USE_WITH,
    WAYPOINT_CAVEBOT,
}

static partial class TileRenderer
{
    /// <summary>NONE is an empty tile: the bitmap stays transparent.</summary>
    private static void DrawNone(Graphics g) => g.Clear(Color.Transparent);
}
