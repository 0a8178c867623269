/*
 * Exposes the party feature as a plugin. Its names and flags come from lookup calls, and its view
 * is the shared instance from PartyViewLocator. Translate applies the current language to both the
 * plugin and that view.
 */
using System.Windows.Forms;
using vBot.Core.Plugins;
using vBot.Party.Views;

namespace vBot.Party;

public class PartyPlugin : IPlugin
{
    public string InternalName
    {
        get { return StringLookup.bum(38114); }
    }

    public string DisplayName
    {
        get { return StringLookup.bum(37960); }
    }

    public bool DisplayAsTab
    {
        // Uses the same expression as RequireIngame, so the two flags always agree.
        get { return ValueLookup.bus(0) != 0; }
    }

    public int Index
    {
        get { return ValueLookup.bus(1); }
    }

    public bool RequireIngame
    {
        get { return ValueLookup.bus(0) != 0; }
    }

    public void Initialize()
    {
        ed.ccq();
    }

    public Control View
    {
        get { return PartyViewLocator.Instance; }
    }

    public void Translate()
    {
        eh.ccy(this, Language.Current);
        eh.ccy(PartyViewLocator.Instance, Language.Current);
    }
}
