namespace vBot.Map.RoutePlanning;

/// <summary>How RoutePlanner plans: the shortest route, or (1) an alternative to it.</summary>
public enum RouteKind
{
    Shortest,
    Alternative,
}
