/*
 * Abstract base for route pieces; Route tells subclasses apart by type tests.
 */
using vBot.Core.Objects;

namespace vBot.Map.RoutePlanning;

internal abstract class RouteSegment
{
    protected RouteSegment()
    {
    }
}
