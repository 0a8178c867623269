using vBot.Core;
using vBot.Core.Components;
using vBot.Core.Controls;
using vBot.Core.Navigation.DynamicWorld;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using vBot.Map.RoutePlanning;
using Region = vBot.Core.Objects.Region;

namespace vBot.Map.Views;

/// <summary>
/// The minimap: the region tiles around the player from the minimap cache, the player, the
/// entities SpawnManager holds and the walk preview of the last planned route; redrawn on a timer,
/// so it follows them as they move. Below it a destination (region x y) can be planned and walked,
/// and the navmesh debug view opened.
/// </summary>
internal class Main : DoubleBufferedControl
{
    /// <summary>Screen pixels per world unit.</summary>
    private const float Scale = 1f;

    private readonly DoubleBufferedControl mapPanel = new DoubleBufferedControl { Dock = DockStyle.Fill, BackColor = Color.Black };
    private readonly TextBox textDestination = new() { Width = 160 };
    private readonly Button buttonPlan = new() { Text = "Plan route", AutoSize = true };
    private readonly Button buttonWalk = new() { Text = "Walk", AutoSize = true, Enabled = false };
    private readonly Button buttonNavMesh = new() { Text = "Navmesh", AutoSize = true };
    private readonly TextBox textReport = new() { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Bottom, Height = 80 };
    private readonly System.Windows.Forms.Timer timer = new() { Interval = 250 };

    public Main()
    {
        Name = "Map";
        var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
        bar.Controls.AddRange(new Control[] { textDestination, buttonPlan, buttonWalk, buttonNavMesh });
        Controls.Add(mapPanel);
        Controls.Add(bar);
        Controls.Add(textReport);
        mapPanel.Paint += (_, e) => DrawMap(e.Graphics, mapPanel.ClientSize);
        buttonPlan.Click += (_, _) => PlanRoute(textDestination.Text);
        buttonWalk.Click += (_, _) => WalkRoute();
        // The navmesh debug view, at the player's position.
        buttonNavMesh.Click += (_, _) => new Form { Text = "Navmesh", ClientSize = new Size(600, 600), Controls = { new global::Map.Renderer.NavMeshRenderer { Dock = DockStyle.Fill } } }.Show(this);
        mapPanel.MouseUp += (_, e) => { if (e.Button == MouseButtons.Right) ShowEntityMenu(e.Location); };
        timer.Tick += (_, _) => mapPanel.Invalidate();
        timer.Start();
        Disposed += (_, _) => timer.Dispose();
    }

    /// <summary>The last planned route, drawn as the walk preview.</summary>
    public Route Route { get; private set; }

    /// <summary>Plans from the player's position to "region x y" (offsets) and shows the report.</summary>
    public RouteResult PlanRoute(string destination)
    {
        var parts = destination.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        if (Game.Player == null || parts.Length < 3 || !ushort.TryParse(parts[0], out var region) ||
            !float.TryParse(parts[1], out var x) || !float.TryParse(parts[2], out var y))
        {
            textReport.Text = "Give the destination as: region x y";
            return null;
        }

        var result = new RoutePlanner().FindRoute(Game.Player.Position, new Position(new Region(region), x, y, 0f), new RouteOptions(), CancellationToken.None);
        Route = result.Succeeded ? result.Path : null;
        buttonWalk.Enabled = Route != null;
        textReport.Text = result.Succeeded ? result.Path.BuildReport().Replace("\n", Environment.NewLine) : result.Error;
        mapPanel.Invalidate();
        return result;
    }

    /// <summary>
    /// Walks the planned route: each step of its walk legs in turn, once the player has stopped; a
    /// teleport leg is taken at its gate by the core's DynamicTeleportService.
    /// </summary>
    public void WalkRoute()
    {
        var segments = Route?.Segments;
        if (segments == null || Game.Player == null)
            return;

        Task.Run(async () =>
        {
            foreach (var segment in segments)
            {
                if (segment is TravelSegment travel)
                {
                    var teleports = new DynamicTeleportService((x, y, _, _) => Task.FromResult(WalkTo(new Position(x, y, Game.Player.Position.Region))));
                    if ((await teleports.ExecuteTeleportHopAsync(travel.Cost, travel.Steps, CancellationToken.None)).Status != TeleportHopStatus.Success)
                        return;
                }
                else if (segment is WalkSegment walk && !walk.Positions.Skip(1).All(WalkTo))
                    return;
            }
        });
    }

    private static bool WalkTo(Position step)
    {
        var player = Game.Player;
        if (player == null || !player.MoveTo(step))
            return false;
        for (var i = 0; i < 600 && player.Position.DistanceTo(step) > 2; i++)
            Thread.Sleep(50);
        return true;
    }

    internal void DrawMap(Graphics g, Size size)
    {
        var player = Game.Player;
        if (player == null)
        {
            TextRenderer.DrawText(g, "Not in game", Font, new Point(4, 4), Color.White);
            return;
        }

        var center = player.Position;
        PointF ToScreen(Position p) => new(size.Width / 2f + (p.X - center.X) * Scale, size.Height / 2f - (p.Y - center.Y) * Scale);

        if (!center.Region.IsDungeon)
        {
            foreach (var region in center.Region.GetSurroundingRegions())
            {
                // A copy of its own: the memory guard's flush (on a timer thread) disposes the cached tile.
                using var tile = MinimapDiskCache.LoadImage($"assets\\Tibia.pak\\{region.X}_{region.Y}_0_0.png");
                if (tile == null)
                    continue;
                var corner = ToScreen(new Position(region, 0f, Position.RegionSize * 10f, 0f));
                g.DrawImage(tile, corner.X, corner.Y, Position.RegionSize * Scale, Position.RegionSize * Scale);
            }
        }

        // Each walk leg on its own: a teleport leg between two is not walked.
        foreach (var walk in Route?.WalkSegments ?? Enumerable.Empty<WalkSegment>())
        {
            var points = walk.Positions.Select(ToScreen).ToArray();
            if (points.Length > 1)
            {
                using var pen = new Pen(Color.Yellow, 2f);
                g.DrawLines(pen, points);
            }
        }

        if (SpawnManager.TryGetEntities<SpawnedEntity>(out var entities))
            foreach (var entity in entities)
                DrawDot(g, ToScreen(entity.Position), entity is SpawnedNpc ? Color.DeepSkyBlue : entity is SpawnedPlayer ? Color.Orange : Color.Red);

        DrawDot(g, ToScreen(center), Color.White);
    }

    /// <summary>The entity drawn within 8 pixels of the point, nearest first; null when none is.</summary>
    internal SpawnedEntity EntityAt(Point point, Size size)
    {
        var center = Game.Player?.Position;
        if (center == null || !SpawnManager.TryGetEntities<SpawnedEntity>(out var entities))
            return null;
        PointF ToScreen(Position p) => new(size.Width / 2f + (p.X - center.Value.X) * Scale, size.Height / 2f - (p.Y - center.Value.Y) * Scale);
        double Pixels(SpawnedEntity e) { var s = ToScreen(e.Position); return Math.Sqrt(Math.Pow(s.X - point.X, 2) + Math.Pow(s.Y - point.Y, 2)); }
        return entities.Where(e => Pixels(e) <= 8).OrderBy(Pixels).FirstOrDefault();
    }

    /// <summary>A right-click on an entity: its details, and at an NPC its shop and storage.</summary>
    private void ShowEntityMenu(Point point)
    {
        var entity = EntityAt(point, mapPanel.ClientSize);
        if (entity == null)
            return;
        var menu = new ContextMenuStrip();
        menu.Items.Add("Details", null, (_, _) => new Dialog.EntityDetailsDialog(entity).Show(this));
        if (entity is SpawnedNpc npc)
            menu.Items.Add("Shop", null, (_, _) => new ShopDialog(npc).Show(this));
        if (entity is SpawnedNpcNpc storage)
            menu.Items.Add("Storage", null, (_, _) => new StorageDialog(storage).Show(this));
        menu.Closed += (_, _) => BeginInvoke(new Action(menu.Dispose));
        menu.Show(mapPanel, point);
    }

    private static void DrawDot(Graphics g, PointF point, Color color)
    {
        using var brush = new SolidBrush(color);
        g.FillEllipse(brush, point.X - 3, point.Y - 3, 6, 6);
    }
}
