using System.Windows.Forms;
using vBot.Core.Plugins;
using vBot.Trade.Views;

namespace vBot.Trade;

/// <summary>The trade part: its view is the route and stored-items tab.</summary>
public class TradePlugin : IPlugin
{
    public string InternalName => "vBot.Trade";
    public string DisplayName => "Trade";
    public bool DisplayAsTab => true;
    public int Index => 0;
    public bool RequireIngame => true;
    public Control View => MainLocator.CurrentMain;

    public void Initialize()
    {
    }

    public void Translate()
    {
    }
}
