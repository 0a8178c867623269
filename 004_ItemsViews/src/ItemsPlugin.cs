using System.Windows.Forms;
using vBot.Core.Event;
using vBot.Core.Plugins;

namespace Items.Views;

/// <summary>
/// Shows the item browser (<see cref="Main"/>) as a tab of the main window.
/// </summary>
public class ItemsPlugin : IPlugin
{
    private Main _view;

    public string InternalName => "Items";

    public string DisplayName => "Items";

    public bool DisplayAsTab => true;

    public int Index => 5;

    public bool RequireIngame => false;

    public Control View => _view == null || _view.IsDisposed ? _view = new Main() : _view;

    private bool _subscribed;

    /// <summary>Once a character enters the game (its settings are loaded by then), the view reads its options again.</summary>
    public void Initialize()
    {
        if (_subscribed)
            return;
        _subscribed = true;
        EventManager.SubscribeEvent("OnEnterGame", new Action(() => { if (_view != null && !_view.IsDisposed) _view.ReloadSettings(); }));
    }

    public void Translate()
    {
    }
}
