namespace vBot.Core.Components.Scripting;

/// <summary>
/// Single scripting command contract.
/// </summary>
public interface IScriptCommand
{
    string Name { get; }
    bool IsBusy { get; }
    Dictionary<string, string> Arguments { get; }

    /// <summary>
    /// Arguments default to null, so implementations must handle a call without any.
    /// </summary>
    bool Execute(string[] arguments = null);

    void Stop();
}
