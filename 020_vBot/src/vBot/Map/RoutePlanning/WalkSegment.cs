/*
 * Immutable walked leg: an ordered position list, its distance and a direct flag.
 */
using System.Collections.Generic;

using vBot.Core.Objects;

namespace vBot.Map.RoutePlanning;

internal sealed class WalkSegment : RouteSegment
{
    private readonly IReadOnlyList<Position> positions;

    private readonly double distance;

    private readonly bool isDirect;

    public WalkSegment(IReadOnlyList<Position> positions, double distance, bool isDirect)
    {
        this.positions = positions;
        this.distance = distance;
        this.isDirect = isDirect;
    }

    public IReadOnlyList<Position> Positions => this.positions;

    public double Distance => this.distance;

    /// <summary>
    /// When a route is not partial, Route.HasWalkSegments needs at least one segment with this flag
    /// set.
    /// </summary>
    public bool IsDirect => this.isDirect;
}
