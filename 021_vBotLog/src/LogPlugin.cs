/*
 * Hands the plugin host one shared log view, shown outside the tab list and usable outside the
 * game, and sets that view's caption when translation is requested.
 */
using System;
using System.Windows.Forms;
using vBot.Core.Plugins;

namespace vBot.Log
{
    public class LogPlugin : IPlugin
    {
        public string InternalName => "VBOT_LOGGER";
        public string DisplayName => "Log";

        public bool DisplayAsTab => false;
        public int Index => 0;

        public bool RequireIngame => false;

        public void Initialize()
        {
        }

        public Control View => Views.InstanceHolder.Instance;

        public void Translate()
        {
            View.Text = Localization.LogTab;
        }
    }
}
