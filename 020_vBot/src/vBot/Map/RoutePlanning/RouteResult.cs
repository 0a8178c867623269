/*
 * Carries either a successful Route or an error message, and is created only through the Success
 * and Failure factories because the constructor is private.
 */
namespace vBot.Map.RoutePlanning;

internal sealed class RouteResult
{
    private bool succeeded;

    private Route path;

    private string error;

    private RouteResult()
    {
    }

    public bool Succeeded
    {
        get
        {
            return this.succeeded;
        }

        private set
        {
            this.succeeded = value;
        }
    }

    public Route Path
    {
        get
        {
            return this.path;
        }

        private set
        {
            this.path = value;
        }
    }

    public string Error
    {
        get
        {
            return this.error;
        }

        private set
        {
            this.error = value;
        }
    }

    /// <summary>
    /// Path is set to the route as passed, and Error is left null.
    /// </summary>
    public static RouteResult Success(Route route)
    {
        RouteResult routeResult = new RouteResult();
        routeResult.Succeeded = true;
        routeResult.Path = route;
        return routeResult;
    }

    /// <summary>
    /// Succeeded stays false and Path stays null, and a null message is replaced by a fixed default
    /// so Error is never null on failure.
    /// </summary>
    public static RouteResult Failure(string message)
    {
        RouteResult routeResult = new RouteResult();
        RouteResult routeResult2 = routeResult;
        string error = message;
        if (message == null)
        {
            error = "No path available.";
        }

        routeResult2.Error = error;
        return routeResult;
    }
}
