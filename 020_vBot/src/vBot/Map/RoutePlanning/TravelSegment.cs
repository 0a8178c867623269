/*
 * Immutable hop between two positions with a label, cost, step count and teleport flag.
 */
using vBot.Core.Objects;

namespace vBot.Map.RoutePlanning;

/// <summary>
/// Each instance adds one to Route.TravelCount.
/// </summary>
internal sealed class TravelSegment : RouteSegment
{
    private readonly Position source;

    private readonly Position destination;

    private readonly string label;

    private readonly uint cost;

    private readonly uint steps;

    private readonly bool isTeleport;

    public TravelSegment(Position source, Position destination, string label, uint cost, uint steps, bool isTeleport)
    {
        this.source = source;
        this.destination = destination;
        this.label = label;
        this.cost = cost;
        this.steps = steps;
        this.isTeleport = isTeleport;
    }

    public Position Source => this.source;

    public Position Destination => this.destination;

    public string Label => this.label;

    /// <summary>
    /// Cost is what Route.BuildReport prints for the hop.
    /// </summary>
    public uint Cost => this.cost;

    /// <summary>
    /// Route.TotalSteps ignores this value and counts only walk segment positions.
    /// </summary>
    public uint Steps => this.steps;

    public bool IsTeleport => this.isTeleport;
}
