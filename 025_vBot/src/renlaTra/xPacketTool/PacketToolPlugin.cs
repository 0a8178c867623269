/*
 * Exposes a packet tool plugin to the vBot core that is listed outside the tab strip, needs no
 * in-game session, and does nothing on Initialize.
 */
using System;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Objects;

namespace vBot.xPacketTool
{
    public class PacketToolPlugin : vBot.Core.Plugins.IPlugin
    {
        public string InternalName => "xPacketTool";
        public string DisplayName => "xPacketTool";

        public bool DisplayAsTab => false;
        public int Index => 1;
        public bool RequireIngame => false;
        /// <summary>
        /// Expression-bodied, so every read of View calls PacketToolView.GetView again.
        /// </summary>
        public Control View => PacketToolView.GetView();

        public void Initialize()
        {
        }

        public void Translate()
        {
            // Reads the current language settings on each call.
            Localizer.Apply(LocalizationTarget.From(this), LanguageSettings.Current());
        }
    }
}
