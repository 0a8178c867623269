/*
 * Mutable planner settings: a heuristic kind and whether diagonal moves are allowed.
 */
namespace vBot.Map.RoutePlanning;

internal sealed class RouteOptions
{
    private RouteKind heuristic;

    private bool allowDiagonal;

    public RouteKind Heuristic
    {
        get
        {
            return this.heuristic;
        }

        set
        {
            this.heuristic = value;
        }
    }

    public bool AllowDiagonal
    {
        get
        {
            return this.allowDiagonal;
        }

        set
        {
            this.allowDiagonal = value;
        }
    }

    /// <summary>
    /// Diagonal movement defaults to on, while Heuristic keeps its default value, which
    /// Route.Describe labels "empty".
    /// </summary>
    public RouteOptions()
    {
        bool allowDiagonal = true;
        this.allowDiagonal = allowDiagonal;
    }
}
