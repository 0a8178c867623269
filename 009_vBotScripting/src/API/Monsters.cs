namespace vBot.Scripting.API;

/// <summary>
/// The monster database scripts read; ScriptHost.Initialize prepares it once. The data comes from
/// the core's reference data, which the program loads itself, so there is nothing to prepare here.
/// </summary>
public static class Monsters
{
    public static void Initialize() { }
}
