using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Controls;
using vBot.Core.Plugins;
using vBot.Inventory.Subscriber;
using vBot.Inventory.Views;

namespace vBot.Inventory;

/// <summary>
/// Registers the inventory subscribers (weapon swap, auto-sort and stack merge, resupply) at start
/// and shows the character's inventory with the details of the selected item.
/// </summary>
public class InventoryPlugin : IPlugin
{
    private DoubleBufferedControl _view;

    public string InternalName => "Inventory";

    public string DisplayName => "Inventory";

    public bool DisplayAsTab => true;

    public int Index => 6;

    public bool RequireIngame => false;

    public Control View => _view == null || _view.IsDisposed ? _view = CreateView() : _view;

    private static bool _registered;

    public void Initialize()
    {
        if (_registered)
            return;
        _registered = true;
        EquipmentSlots.Register();
        InventoryAutoSort.RegisterHandlers();
        ItemWatcher.RegisterWatcher();
    }

    /// <summary>The bag's items (Refresh reads them again) beside a PropertyGrid of the selected one's ItemDetails.</summary>
    private static DoubleBufferedControl CreateView()
    {
        var view = new DoubleBufferedControl();
        var list = new ListBox { Dock = DockStyle.Left, Width = 260 };
        var grid = new PropertyGrid { Dock = DockStyle.Fill, HelpVisible = false, ToolbarVisible = false };
        var refresh = new Button { Text = "Refresh", Dock = DockStyle.Top };
        refresh.Click += (_, _) =>
        {
            list.Items.Clear();
            foreach (var item in Game.Player?.Inventory.GetItems() ?? new())
                list.Items.Add(item);
        };
        list.SelectedIndexChanged += (_, _) => grid.SelectedObject = list.SelectedItem is vBot.Core.Objects.InventoryItem item && item.Record != null ? new ItemDetails(item) : null;
        view.Controls.Add(grid);
        view.Controls.Add(list);
        view.Controls.Add(refresh);
        return view;
    }

    public void Translate()
    {
    }
}
