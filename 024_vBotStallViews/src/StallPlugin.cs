/*
 * Registers the stall part with the host as an in-game tab at index 0. It creates its Main panel
 * on demand and starts StallService from Initialize; Translate does nothing.
 */
using System.Windows.Forms;
using vBot.Core.Plugins;
using vBot.Stall.Services;
using vBot.Stall.Views;

namespace vBot.Stall;

/// <summary>The stall part: its view is the stall panel (vBot.Stall.Views.Main).</summary>
public class StallPlugin : IPlugin
{
    private Main _view;

    public string InternalName => "vBot.Stall";
    public string DisplayName => "Stall";
    public bool DisplayAsTab => true;
    public int Index => 0;
    public bool RequireIngame => true;
    /// <summary>
    /// A new Main is built on first access and again after the old one is disposed; otherwise the
    /// same instance is returned.
    /// </summary>
    public Control View => _view == null || _view.IsDisposed ? _view = new Main() : _view;

    public void Initialize() => StallService.Initialize();

    public void Translate()
    {
    }
}
