/*
 * Loads the player's loot options from per-player configuration into a new LootSettings object and
 * passes it to Apply, and on Stop empties the Pending collection. LootSettings is a plain holder
 * of four boolean switches with no validation. Refresh builds a fresh settings object on every
 * call rather than editing the current one.
 */
using System;
using vBot;
using vBot.Core;
using vBot.NavMeshApi;
namespace vBot.Default.Bundle.Loot
{
    partial class LootController : IWorker
    {
        private LootSettings settings;
        public LootSettings Settings
        {
            get
            {
                return settings;
            }
            // Only this class can swap the settings object, but LootSettings has public setters,
            // so callers that read Settings can still change its flags through that reference.
            private set
            {
                settings = value;
            }
        }
        public void Refresh()
        {
            LootController controller = this;
            LootSettings loaded = new LootSettings();
            // Each flag is read under its own key, and all four reads pass the same second
            // argument, the boolean IntDecoder.cwu(0) != 0.
            loaded.AutoLoot = vBot.Core.PlayerConfig.Get<bool>(LocalizedStrings.cwo(26919), IntDecoder.cwu(0) != 0);
            loaded.LootGold = vBot.Core.PlayerConfig.Get<bool>(LocalizedStrings.cwo(26794), IntDecoder.cwu(0) != 0);
            loaded.LootItems = vBot.Core.PlayerConfig.Get<bool>(LocalizedStrings.cwo(26749), IntDecoder.cwu(0) != 0);
            loaded.LootCorpses = vBot.Core.PlayerConfig.Get<bool>(LocalizedStrings.cwo(26715), IntDecoder.cwu(0) != 0);
            controller.Apply(loaded);
        }
        public void Stop()
        {
            // Pending is accessed through the type name, so clearing it affects the collection
            // shared by every LootController, not just this instance.
            LootController.Pending.Clear();
        } private System.DateTime timestamp = System.DateTime.MinValue;
    }
    /// <summary>
    /// Nothing here ties the switches together, so a combination such as LootGold true with
    /// AutoLoot false is stored exactly as given.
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
