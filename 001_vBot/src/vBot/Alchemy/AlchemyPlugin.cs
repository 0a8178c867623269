using vBot.Alchemy.Views;
using vBot.Core.Plugins;

namespace vBot.Alchemy;

/// <summary>
/// The Alchemy plug-in: its view opens in its own window named "Alchemy" (from the main window's
/// plug-in menu), beside which 022's quest panel docks.
/// </summary>
public class AlchemyPlugin : IPlugin
{
    private Main view;

    /// <summary>The alchemy answers (and the manufacture run's events) are handled from the start, whether or not the window is open.</summary>
    public AlchemyPlugin()
    {
        AlchemyAnswers.Register();
        Components.AlchemyManufacturer.ResetState();
    }

    /// <summary>The run's notices (AlchemySubscriber) are subscribed once, when the plug-in is first made.</summary>
    static AlchemyPlugin() => Subscriber.AlchemySubscriber.Subscribe();

    public string InternalName => "Alchemy";

    public string DisplayName => "Alchemy";

    public bool DisplayAsTab => false;

    public int Index => 0;

    public bool RequireIngame => false;

    /// <summary>Called when the user picks the plug-in: shows its window (the view opens it when first made).</summary>
    public void Initialize() => WindowOpener.Open(View);

    public Control View => view is { IsDisposed: false } ? view : view = new Main();

    public void Translate()
    {
    }
}
