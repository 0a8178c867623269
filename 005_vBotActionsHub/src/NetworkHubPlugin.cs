using System.Windows.Forms;
using vBot.Core.Plugins;
using vBot.ActionsHub.Network;

namespace vBot.ActionsHub;

public class NetworkHubPlugin : IPlugin
{
    public string InternalName => "ActionsHub";
    public string DisplayName => "Actions Hub";

    // vBot plugin's display type settings
    public bool DisplayAsTab => true;
    public int Index => 1;
    public bool RequireIngame => false;

    /// <summary>
    /// Function will be called on vBot start up when plugins are being loaded
    /// </summary>
    public void Initialize()
    {
        // Both action names are hooked to the same handler, so it runs for either; dropping one
        // registration leaves that action unhandled by this add-on.
        vBot.Core.Event.EventManager.SubscribeEvent("NetworkPlugin.Ignore", DetectPotionHook.RegisterIdSets);
        vBot.Core.Event.EventManager.SubscribeEvent("ShoppingPlugin.ClearIgnoreItems", DetectPotionHook.RegisterIdSets);
    }

    /// <summary>
    /// Property called when plugin's window is raised
    /// </summary>
    public Control View => ViewFactory.acm();

    /// <summary>
    /// Function should contain code for handling plugin's window translations
    /// </summary>
    public void Translate()
    {
        Translator.acs(this.View, Thread.CurrentThread.CurrentUICulture.Name);
    }
}
