using System;
using System.Linq;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Event;
using vBot.Trade.Components;

namespace vBot.Trade.Views;

/// <summary>
/// The trade tab: the character's waypoint route (map|destination|label), the stored items
/// (name:flag:quantity) and the transport, read from PlayerSettings on entering the world and saved back.
/// </summary>
internal class Main : UserControl
{
    private readonly TextBox txt_route = new() { Multiline = true, ScrollBars = ScrollBars.Vertical, Left = 8, Top = 24, Width = 300, Height = 150 };
    private readonly TextBox txt_items = new() { Multiline = true, ScrollBars = ScrollBars.Vertical, Left = 320, Top = 24, Width = 220, Height = 150 };
    private readonly Label lbl_transport = new() { Left = 8, Top = 184, Width = 300 };
    private readonly Button btn_transport = new() { Text = "Use transport", Left = 320, Top = 180, Width = 105 };
    private readonly Button btn_save = new() { Text = "Save", Left = 435, Top = 180, Width = 105 };

    public Main()
    {
        Dock = DockStyle.Fill;
        Controls.Add(new Label { Text = "Route (map|destination|label)", Left = 8, Top = 4, Width = 300 });
        Controls.Add(new Label { Text = "Stored items (name:1|0:quantity)", Left = 320, Top = 4, Width = 220 });
        Controls.AddRange(new Control[] { txt_route, txt_items, lbl_transport, btn_transport, btn_save });
        btn_save.Click += (_, _) => SaveSettings();
        btn_transport.Click += (_, _) =>
        {
            if (InventoryHelper.FindTransportItem() is { } item)
                PlayerSettings.SerialNumber = item.ItemId;
            LoadSettings();
        };
        // On entering the world the character's settings are loaded; a tab first shown later reads them then.
        EventManager.SubscribeEvent("OnEnterGame", () => BeginInvokeSafe(LoadSettings));
        HandleCreated += (_, _) => LoadSettings();
    }

    private void BeginInvokeSafe(Action action)
    {
        if (IsHandleCreated)
            BeginInvoke(action);
    }

    internal void LoadSettings()
    {
        txt_route.Lines = PlayerSettings.Waypoints.Select(w => $"{w.Map}|{w.Destination}|{w.Label}").ToArray();
        txt_items.Lines = PlayerSettings.StoredItems.Select(i => $"{i.Name}:{(i.IsActive ? "1" : "0")}:{i.Quantity}").ToArray();
        lbl_transport.Text = $"Transport: {PlayerSettings.SerialNumber}";
    }

    internal void SaveSettings()
    {
        PlayerSettings.Waypoints = txt_route.Lines.Where(l => l.Length > 0).Select(l => l.Split('|'))
            .Select(p => new Waypoint { Map = p[0], Destination = p.ElementAtOrDefault(1) ?? "", Label = string.IsNullOrEmpty(p.ElementAtOrDefault(2)) ? null : p[2] }).ToList();
        PlayerSettings.StoredItems = txt_items.Lines.Where(l => l.Length > 0).Select(l => l.Split(':'))
            .Select(p => new StoredItem { Name = p[0], IsActive = p.ElementAtOrDefault(1) == "1", Quantity = int.TryParse(p.ElementAtOrDefault(2), out var q) ? q : 0 }).ToList();
    }
}
