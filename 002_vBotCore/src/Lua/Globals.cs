using vBot.Core.Event;

namespace vBot.Core.Lua;

/// <summary>
/// The script hooks the host calls by name ("Container.OnStart" ...). The scripting engine is
/// another part; here each call is fired as the core event of that name.
/// </summary>
public static class Globals
{
    public static void Invoke(string name, params object[] args) => EventManager.FireEvent(name, args);
}
