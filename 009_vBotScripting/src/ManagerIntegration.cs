namespace vBot.Core.Components.Manager;

/// <summary>
/// Commands from the multi-client manager program, which is not part of this checkout: nothing
/// connects to one, so no command arrives. ScriptHost forwards each command to the scripts'
/// OnManagerCommand event.
/// </summary>
internal static class ManagerIntegration
{
    public static event EventHandler<string> CommandReceived;
}
