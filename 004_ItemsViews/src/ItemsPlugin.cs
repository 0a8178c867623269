using System.Windows.Forms;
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

    public void Initialize()
    {
    }

    public void Translate()
    {
    }
}
