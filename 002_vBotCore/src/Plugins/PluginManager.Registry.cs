namespace vBot.Core.Plugins;

/// <summary>
/// The registry the main window reads: plug-ins by InternalName. The program adds the plug-ins it
/// ships; LoadAssemblies keeps the allow-listed outside ones in Extensions.
/// </summary>
public partial class PluginManager
{
    public static PluginManager Instance { get; } = new PluginManager();

    public Dictionary<string, IPlugin> Plugins { get; } = new(StringComparer.OrdinalIgnoreCase);

    public Dictionary<string, IPlugin> PluginsByName => Plugins;

    /// <summary>The botbases the program ships, by Name.</summary>
    public Dictionary<string, IBotbase> Botbases { get; } = new(StringComparer.OrdinalIgnoreCase);

    public static Control GetPluginInterface(IPlugin plugin) => plugin?.View;
}

/// <summary>Another name of the plug-in registry.</summary>
public sealed class PluginsManager
{
    public static PluginsManager Instance { get; } = new PluginsManager();

    public Dictionary<string, IPlugin> Collection => PluginManager.Instance.Plugins;
}
