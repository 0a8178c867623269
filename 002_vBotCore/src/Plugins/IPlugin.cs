namespace vBot.Core.Plugins;

/// <summary>
/// A plug-in: a named part with an optional tab view. The names are the ones the plug-ins implement.
/// </summary>
public interface IPlugin
{
    string InternalName { get; }
    string DisplayName { get; }
    /// <summary>True: shown as a tab of the main window; false: offered in the menu.</summary>
    bool DisplayAsTab { get; }
    int Index { get; }
    bool RequireIngame { get; }
    Control View { get; }
    void Initialize();
    void Translate();
}
