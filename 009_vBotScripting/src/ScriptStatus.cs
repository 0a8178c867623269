namespace vBot.Scripting;

/// <summary>
/// A script's state in the engine: Loading while it is read and compiled, Loaded once its code
/// ran, CompileError or RuntimeError when that failed (ScriptInfo.ErrorMessage holds why).
/// Stopped and Unloaded are the states the Custom Plugins view colours.
/// </summary>
public enum ScriptStatus
{
    Loading,
    Loaded,
    CompileError,
    RuntimeError,
    Stopped,
    Unloaded
}
