// The Map part's hidden tables and one-line helpers.
// Localizer, Constants: stand-ins for the hidden string and number tables; they are not decoded:
// a string id comes back as its text, a number id as that number (int, float or double).
using System.Globalization;
using System.Numerics;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Navigation;
using vBot.Core.Navigation.DynamicWorld;
using vBot.Core.Objects;
using vBot.Map.RoutePlanning;
using vBot.NavMeshApi;
using vBot.NavMeshApi.NavGraph;
using Region = vBot.Core.Objects.Region;

namespace vBot.Map
{
    /// <summary>Stand-in for the hidden string table: the id as text.</summary>
    internal static class Localizer
    {
        internal static string chb(int id) => id.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>Stand-in for the hidden number tables: the id as that number type.</summary>
    internal static class Constants
    {
        internal static int chh(int id) => id;
        internal static float chj(int id) => id;
        internal static double chk(int id) => id;
    }

    internal static class LogFormatting
    {
        internal static CultureInfo CreateIsoCultureInfo() => CultureInfo.InvariantCulture;
    }

    internal static class ExceptionFormatter
    {
        internal static string crv(Exception ex) => vBot.Core.ExceptionFormatter.Format(ex);
    }

    internal static class TranslationSource
    {
        internal static Control GetSource(vBot.Core.Plugins.IPlugin plugin) => plugin.View;
    }

    internal static class LanguageProvider
    {
        internal static string GetLanguage() => Thread.CurrentThread.CurrentUICulture.Name;
    }

    /// <summary>The dialogs' style: the program's theme.</summary>
    internal static class FormStyleExtensions
    {
        internal static void SetStyle(this Control control) => vBot.Core.Theming.VBotThemeManager.ApplyTheme(control);
    }

    /// <summary>The dialogs' colours: the system's.</summary>
    internal static class ThemeColors
    {
        internal static Color GridBackground() => SystemColors.Window;
    }

    /// <summary>One-line helpers the shop and storage dialogs call.</summary>
    internal static class DialogExtensions
    {
        internal static void ToggleControl(this Control control, bool enable) => control.Enabled = enable;

        internal static void ApplyTheme(this Control control) => vBot.Core.Theming.VBotThemeManager.ApplyTheme(control);

        /// <summary>The record's name, else its code name, else its id.</summary>
        internal static string GetNameOrId(this Core.Client.ReferenceObjects.RefObjCommon record, bool displayRarity) =>
            record == null ? string.Empty : record.GetRealName(displayRarity) is { Length: > 0 } name ? name : record.CodeName ?? record.ID.ToString();

        internal static Image GetIcon(this Core.Client.ReferenceObjects.RefObjCommon record) => (record as Core.Client.ReferenceObjects.RefObjItem)?.GetIcon();
    }

    /// <summary>The program loads no translation tables (Language hands keys back), so nothing is applied.</summary>
    internal static class Translator
    {
        internal static void Translate(Control view, string language)
        {
        }
    }
}

namespace vBot.Map.RoutePlanning
{
    internal static class Holder008 { internal static void elj(string message) => Log.Error(message); }
    internal static class Holder137 { internal static bool evh(RouteOptions options) => options.AllowDiagonal; }
    internal static class Holder144 { internal static uint evv(TravelSegment segment) => segment.Steps; }
    internal static class Holder151 { internal static double ewj(WalkSegment walk) => walk.Distance; }
    internal static class Holder153 { internal static bool ewn(WalkSegment walk) => walk.IsDirect; }
    internal static class Holder161 { internal static INavGraph exd() => NavGraphAStarPathfinder.DefaultGraph; }
    internal static class Holder162 { internal static RouteResult exf(string message) => RouteResult.Failure(message); }
    internal static class Holder163 { internal static TeleportGraph exh() => vBot.Core.Navigation.Autowalk.TeleportGraphService.GetOrBuild(); }

    /// <summary>The town graph, built from the town index and teleport graph on first use.</summary>
    internal static class Holder164
    {
        internal static TownGraph exj()
        {
            if (TownGraphManager.Current == null && Holder165.exl() != null && Holder163.exh() != null)
                TownGraphManager.Rebuild();
            return TownGraphManager.Current;
        }
    }

    /// <summary>The town index, built from the loaded regions on first use.</summary>
    internal static class Holder165
    {
        internal static TownIndex exl()
        {
            if (TownIndexManager.Current == null)
                TownIndexManager.RebuildFromRefRegion();
            return TownIndexManager.Current;
        }
    }

    internal static class Holder167 { internal static bool exp(ushort from, ushort to) => TravelZones.RequiresTeleport(from, to); }
    internal static class Holder171 { internal static Route exx(Position start, Position destination, RouteOptions options, IReadOnlyList<RouteSegment> segments, bool allowPartial) => new(start, destination, options, segments, allowPartial); }
    internal static class Holder172 { internal static RouteResult exz(Route route) => RouteResult.Success(route); }
    internal static class Holder177 { internal static int eyj(Player player) => player.Level; }
    internal static class Holder178 { internal static List<TownGraph.TownEdge> eyl(TownGraph graph, int from, int to, Position start, Position destination, TeleportGraph teleports, int level, HashSet<uint> excluded) => graph.FindRouteEdgesWithDistances(from, to, start, destination, teleports, level, excluded); }
    internal static class Holder184 { internal static uint eyx(TownGraph.TownEdge edge) => edge.OwnerTeleportId; }
    internal static class Holder185 { internal static uint eyz(TownGraph.TownEdge edge) => edge.TargetTeleportId; }
    internal static class Holder187 { internal static Position ezd(TeleportGraph graph, uint teleportId) => graph.GetLandingPosition(teleportId); }
    internal static class Holder189 { internal static Position ezh(TeleportGraph.Building building) => TeleportGraph.GetBuildingPosition(building); }
    internal static class Holder190 { internal static bool ezj(TownGraph.TownEdge edge) => !edge.IsFerryOrFlyship; }
    internal static class Holder191 { internal static TravelSegment ezl(Position source, Position destination, string label, uint cost, uint steps, bool isTeleport) => new(source, destination, label, cost, steps, isTeleport); }
    internal static class Holder195 { internal static int ezt(Route route) => route.Segments.Count; }
    internal static class Holder196 { internal static double ezv(Route route) => route.TotalDistance; }
    internal static class Holder206 { internal static int fap(INavGraph graph, int node) => graph.GetNodeComponent(node); }
    internal static class Holder212 { internal static WalkSegment fbb(IReadOnlyList<Position> path, double distance, bool isDirect) => new(path, distance, isDirect); }
    internal static class Holder213 { internal static bool fbd(Route route) => route.AllowPartial; }
    internal static class Holder219 { internal static NavGraphAStarPathfinder.PathResult fbp(NavGraphAStarPathfinder p, NavMeshTransform a, NavMeshTransform b, float r, HashSet<int> avoid, CancellationToken ct) => p.FindPath(a, b, r, avoid, ct); }
    internal static class Holder220 { internal static bool fbr(NavGraphAStarPathfinder.PathResult result) => result.Success; }
    internal static class Holder221 { internal static List<NavMeshTransform> fbt(NavGraphAStarPathfinder.PathResult result) => result.Path; }
    internal static class Holder225 { internal static double fcb(double value, double min, double max) => Math.Max(min, Math.Min(max, value)); }
    internal static class Holder227 { internal static Vector3 fcf(NavMeshTransform transform) => transform.WorldPosition; }
    internal static class Holder229 { internal static bool fcj(ref RID region) => region.IsDungeon; }
    internal static class Holder230 { internal static ushort fcl(RID region) => region.Id; }
    internal static class Holder232 { internal static int fcp(ref RID region) => region.X; }
    internal static class Holder233 { internal static int fcr(ref RID region) => region.Y; }
    internal static class Holder236 { internal static IReadOnlyDictionary<ushort, int[]> fcx(INavGraph graph) => graph.RegionNodes; }
    internal static class Holder237 { internal static bool fcz(IReadOnlyDictionary<ushort, int[]> nodes, ushort region, out int[] ids) => nodes.TryGetValue(region, out ids); }
    internal static class Holder238 { internal static Vector3 fdb(INavGraph graph, int node) => graph.GetNodePosition(node); }
    internal static class Holder240 { internal static ushort fdf(INavGraph graph, int node) => graph.GetNodeRegion(node); }
    internal static class Holder241 { internal static Vector3 fdh(ref RID region) => region.Origin; }
    internal static class Holder242 { internal static Vector3 fdj(Vector3 a, Vector3 b) => a - b; }
    internal static class Holder243 { internal static NavMeshTransform fdl(RID region, Vector3 offset) => new(region, offset); }
    internal static class Holder244 { internal static Position fdn(NavMeshTransform t) => new(new Region(t.RegionId), t.Offset.X, t.Offset.Z, t.Offset.Y); }
    internal static class Holder247 { internal static bool fdt(TeleportGraph graph, uint teleportId, Position near, out TeleportGraph.Building building) => graph.TryGetBestBuildingForTeleport(teleportId, near, out building); }
    internal static class Holder249 { internal static IReadOnlyList<TeleportGraph.Building> fdx(TeleportGraph graph, uint teleportId) => graph.GetBuildingsForTeleport(teleportId); }
    internal static class Holder263 { internal static double fez(double value) => Math.Ceiling(value); }
    internal static class Holder268 { internal static float ffj(Vector3 a, Vector3 b) => Vector3.Distance(a, b); }
    internal static class Holder271 { internal static bool ffp(TownIndex index, ushort region, out int town) => index.TryResolveTownAreaForRegion(region, out town); }
    internal static class Holder272 { internal static int ffr(ushort region) => TravelZones.GetZone(region); }
    internal static class Holder273 { internal static IReadOnlyDictionary<uint, TeleportGraph.Node> fft(TeleportGraph graph) => graph.Nodes; }
    internal static class Holder274 { internal static IEnumerable<TeleportGraph.Node> ffv(IReadOnlyDictionary<uint, TeleportGraph.Node> nodes) => nodes.Values; }
    internal static class Holder275 { internal static IEnumerator<TeleportGraph.Node> ffx(IEnumerable<TeleportGraph.Node> nodes) => nodes.GetEnumerator(); }
    internal static class Holder277 { internal static string fgb(TeleportGraph.Node node) => node.CodeName; }
    internal static class Holder278 { internal static string fgd(string text) => text.Trim(); }
    internal static class Holder279 { internal static bool fgf(string text, string prefix, StringComparison comparison) => text.StartsWith(prefix, comparison); }
    internal static class Holder281 { internal static uint fgj(TeleportGraph.Node node) => node.TeleportId; }
    internal static class Holder283 { internal static bool fgn(IReadOnlyDictionary<uint, TeleportGraph.Node> nodes, uint id, out TeleportGraph.Node node) => nodes.TryGetValue(id, out node); }
    internal static class Holder284 { internal static uint fgp(TeleportGraph.Node node) => node.AssocRefObjId; }
    internal static class Holder285 { internal static Core.Client.ReferenceObjects.RefObjChar fgr(ReferenceManager manager, uint id) => manager.GetCharObj(id); }
    internal static class Holder286 { internal static string fgt(TeleportGraph.Building building) => building.NpcRef; }
    internal static class Holder287 { internal static string fgv(TeleportGraph.Building building) => building.CodeName; }
    internal static class Holder291 { internal static uint fhd(TeleportGraph.Building building) => building.RefObjId; }
    internal static class Holder292 { internal static ushort fhf(TeleportGraph.Building building) => building.RegionId; }
    internal static class Holder293 { internal static short fhh(TeleportGraph.Building building) => building.X; }
    internal static class Holder294 { internal static short fhj(TeleportGraph.Building building) => building.Y; }
    internal static class Holder295 { internal static short fhl(TeleportGraph.Building building) => building.Z; }
    internal static class Holder296 { internal static NavGraphAStarPathfinder fhn() => new(); }
    internal static class Holder299 { internal static uint fht(TravelSegment segment) => segment.Cost; }
    internal static class aaa { internal static void efp(RouteOptions options, bool allowDiagonal) => options.AllowDiagonal = allowDiagonal; }
    internal static class fs { internal static Player crj() => Game.Player; }
    internal static class jg { internal static double cyf(ref Position a, Position b) => a.DistanceTo(b); }
    internal static class ka { internal static float czt(ref Position p) => p.XOffset; }
    internal static class kc { internal static float czx(ref Position p) => p.YOffset; }
    internal static class mi { internal static float dej(ref Position p) => p.ZOffset; }
    internal static class mb { internal static float ddv(ref Position p) => p.X; }
    internal static class mc { internal static float ddx(ref Position p) => p.Y; }
    internal static class km { internal static ReferenceManager dar() => Game.ReferenceManager; }
    internal static class ko { internal static bool dav(string text) => string.IsNullOrEmpty(text); }
    internal static class kv { internal static double dbj(double value) => Math.Floor(value); }
    internal static class qm { internal static string dmn(string text, int start) => text.Substring(start); }
    internal static class td { internal static IReadOnlyList<Position> drv(WalkSegment walk) => walk.Positions; }
    internal static class tn { internal static IEnumerable<WalkSegment> dsp(Route route) => route.WalkSegments; }
    internal static class ts { internal static Position dsz(Route route) => route.Destination; }
    internal static class tx { internal static RouteOptions dtj(Route route) => route.Options; }
    internal static class ty { internal static RouteKind dtl(RouteOptions options) => options.Heuristic; }
    internal static class ud { internal static IEnumerable<TravelSegment> dtv(Route route) => route.TravelSegments; }
    internal static class un { internal static Position dup(Route route) => route.Start; }
    internal static class vs { internal static IReadOnlyList<RouteSegment> dwz(Route route) => route.Segments; }
    internal static class wc { internal static bool dxt(RouteResult result) => result.Succeeded; }
    internal static class wd { internal static Route dxv(RouteResult result) => result.Path; }
    internal static class zw { internal static RouteOptions efh() => new(); }
    internal static class zy { internal static void efl(RouteOptions options, RouteKind kind) => options.Heuristic = kind; }
}

namespace Map.Renderer
{
    /// <summary>Stand-in for the hidden number table: the id as that number.</summary>
    internal static class Constants
    {
        internal static int chh(int id) => id;
        internal static float chj(int id) => id;
    }

    /// <summary>The highlight colour of the icons: the system's.</summary>
    internal static class ThemeColors
    {
        internal static Color dor() => SystemColors.Highlight;
    }
}
