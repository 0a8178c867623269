using System;
using vBot;
using vBot.Core;
using vBot.NavMeshApi;
namespace vBot.Default.Bundle.Loot
{
    partial class LootController : IWorker
    {
        private LootSettings settings;
        /// <summary>
        /// Only this class can replace the settings; outside code can read them but never assign a
        /// new object.
        /// </summary>
        public LootSettings Settings
        {
            get
            {
                return settings;
            }
            private set
            {
                settings = value;
            }
        }
        /// <summary>
        /// Reads the four saved looting preferences into one settings object.
        /// </summary>
        public void Refresh()
        {
            LootController controller = this;
            LootSettings loaded = Holder292.gfg();
            Holder293.gfi(loaded, vBot.Core.PlayerConfig.Get<bool>(LocalizedStrings.cwo(26919), IntDecoder.cwu(0) != 0));
            Holder294.gfk(loaded, vBot.Core.PlayerConfig.Get<bool>(LocalizedStrings.cwo(26794), IntDecoder.cwu(0) != 0));
            Holder295.gfm(loaded, vBot.Core.PlayerConfig.Get<bool>(LocalizedStrings.cwo(26749), IntDecoder.cwu(0) != 0));
            Holder296.gfo(loaded, vBot.Core.PlayerConfig.Get<bool>(LocalizedStrings.cwo(26715), IntDecoder.cwu(0) != 0));
            // Keep this last: it receives the controller and the settings only after all four
            // preferences have been written into them.
            Holder297.gfq(controller, loaded);
        }
        public void Stop()
        {
            Holder298.gfs();
        } private System.DateTime timestamp = System.DateTime.MinValue;
    }
    /// <summary>
    /// Four independent flags; a new instance starts with all of them false until filled in.
    /// </summary>
    class LootSettings
    {
        private bool autoLoot;
        private bool lootGold;
        private bool lootItems;
        private bool lootCorpses;
        public bool AutoLoot
        {
            get
            {
                return autoLoot;
            }
            set
            {
                autoLoot = value;
            }
        }
        public bool LootGold
        {
            get
            {
                return lootGold;
            }
            set
            {
                lootGold = value;
            }
        }
        public bool LootItems
        {
            get
            {
                return lootItems;
            }
            set
            {
                lootItems = value;
            }
        }
        public bool LootCorpses
        {
            get
            {
                return lootCorpses;
            }
            set
            {
                lootCorpses = value;
            }
        }
    }
}
