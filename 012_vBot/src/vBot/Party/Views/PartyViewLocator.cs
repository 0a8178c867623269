/*
 * Lazily creates the Main and AutoFormParty views and creates a fresh one whenever the stored
 * instance has been disposed.
 */
namespace vBot.Party.Views
{
    internal class PartyViewLocator
    {
        static Main _main;
        static AutoFormParty _autoFormParty;
        public static Main Instance { get { return _main = _main == null || _main.IsDisposed ? new Main() : _main; } }
        public static AutoFormParty PartyForm { get { return _autoFormParty = _autoFormParty == null || _autoFormParty.IsDisposed ? new AutoFormParty() : _autoFormParty; } }
    }
}
