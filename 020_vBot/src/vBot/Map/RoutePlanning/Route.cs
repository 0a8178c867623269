/*
 * Holds a planned route as an ordered list of walk and travel segments and derives summaries from
 * it. Totals are recomputed from Segments on every access by filtering on type: distance and
 * waypoints come from walk segments only, and transitions from travel segments only. BuildReport
 * embeds the Describe line, then lists walked positions and travel hops in segment order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using vBot.Core;
using vBot.Core.Extensions;
using vBot.Core.Objects;

namespace vBot.Map.RoutePlanning;

internal sealed class Route
{
    private readonly Position start;

    private readonly Position destination;

    private readonly RouteOptions options;

    private readonly IReadOnlyList<RouteSegment> segments;

    /// <summary>
    /// When set, HasWalkSegments reports true without inspecting the segments.
    /// </summary>
    private readonly bool allowPartial;

    public Route(Position start, Position destination, RouteOptions options, IReadOnlyList<RouteSegment> segments, bool allowPartial = false)
    {
        this.start = start;
        this.destination = destination;
        this.options = options;
        this.segments = segments;
        this.allowPartial = allowPartial;
    }

    public Position Start => this.start;

    public Position Destination => this.destination;

    public RouteOptions Options => this.options;

    public IReadOnlyList<RouteSegment> Segments => this.segments;

    public bool AllowPartial => this.allowPartial;

    public IEnumerable<WalkSegment> WalkSegments => this.Segments.OfType<WalkSegment>();

    public IEnumerable<TravelSegment> TravelSegments => this.Segments.OfType<TravelSegment>();

    /// <summary>
    /// A route made only of travel segments therefore has distance 0.
    /// </summary>
    public double TotalDistance => this.WalkSegments.Sum((WalkSegment segment) => segment.Distance);

    /// <summary>
    /// Counts moves between consecutive positions and clamps an empty list to 0 rather than -1, so
    /// segments with 5, 1 and 0 positions give 4 + 0 + 0 = 4.
    /// </summary>
    public int TotalSteps => this.WalkSegments.Sum((WalkSegment segment) => Math.Max(0, segment.Positions.Count - 1));

    public int TravelCount => this.TravelSegments.Count();

    public bool HasWalkSegments
    {
        get
        {
            // Without the partial flag at least one direct walk segment is required, so an empty
            // route, or one with only non-direct walks, gives false.
            if (!this.AllowPartial)
            {
                return this.WalkSegments.Any((WalkSegment segment) => segment.IsDirect);
            }

            return true;
        }
    }

    public string Describe()
    {
        // The label is "empty" for a default Heuristic; otherwise it is "mesh + fallback" when
        // HasWalkSegments is true and "smart mesh" when it is false.
        string arg = ((this.Options.Heuristic == default(RouteKind)) ? "empty" : ((!this.HasWalkSegments) ? "smart mesh" : "mesh + fallback"));
        CultureInfo provider = LogFormatting.CreateIsoCultureInfo();
        // Cost prints TotalDistance to two decimals, waypoints is TotalSteps and transitions is
        // TravelCount.
        string destinationFormat = "Route plan ({0}) for {1} -> {2} | cost={3:F2} waypoints={4} transitions={5}";
        object[] args = new object[] { arg, this.Start, this.Destination, this.TotalDistance, this.TotalSteps, this.TravelCount };
        return string.Format(provider, destinationFormat, args);
    }

    public string BuildReport()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine(Localizer.chb(18638));
        stringBuilder.AppendLine($"{Localizer.chb(18562)}{this.Describe()}");
        stringBuilder.AppendLine($"{Localizer.chb(18225)}{(this.Options.AllowDiagonal ? Localizer.chb(17623) : Localizer.chb(17620))}");

        foreach (RouteSegment segment in this.Segments)
        {
            if (segment is WalkSegment walkSegment)
            {
                // Index 0 of each walk segment is skipped, matching TotalSteps, so a
                // single-position segment writes no line.
                for (int i = 1; i < walkSegment.Positions.Count; i++)
                {
                    AppendPosition(stringBuilder, walkSegment.Positions[i]);
                }
            }
            else if (segment is TravelSegment travelSegment)
            {
                uint cost = travelSegment.Cost;
                // Label and cost are joined by the same separator used between coordinates, and a
                // fixed line follows.
                stringBuilder.Append(Localizer.chb(17619)).Append(travelSegment.Label).Append((char)Constants.chh(90)).Append(cost.ToString(LogFormatting.CreateIsoCultureInfo())).AppendLine();
                stringBuilder.AppendLine(Localizer.chb(17637));
            }
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Dungeon positions print the X, Y and Z offsets plus the region X and Y, while other
    /// positions print world X and Y with the Z offset.
    /// </summary>
    private static void AppendPosition(StringBuilder builder, Position position)
    {
        char separator = (char)Constants.chh(90);
        if (position.Region.IsDungeon)
        {
            builder.Append(Localizer.chb(17466))
                .Append(position.XOffset.ToString(Localizer.chb(17456), LogFormatting.CreateIsoCultureInfo())).Append(separator)
                .Append(position.YOffset.ToString(Localizer.chb(17456), LogFormatting.CreateIsoCultureInfo())).Append(separator)
                .Append(position.ZOffset.ToString(Localizer.chb(17456), LogFormatting.CreateIsoCultureInfo())).Append(separator)
                .Append(position.Region.X.ToString(LogFormatting.CreateIsoCultureInfo())).Append(separator)
                .Append(position.Region.Y.ToString(LogFormatting.CreateIsoCultureInfo()))
                .AppendLine();
            return;
        }

        builder.Append(Localizer.chb(17466))
            .Append(position.X.ToString(Localizer.chb(17456), LogFormatting.CreateIsoCultureInfo())).Append(separator)
            .Append(position.Y.ToString(Localizer.chb(17456), LogFormatting.CreateIsoCultureInfo())).Append(separator)
            .Append(position.ZOffset.ToString(Localizer.chb(17456), LogFormatting.CreateIsoCultureInfo()))
            .AppendLine();
    }
}
