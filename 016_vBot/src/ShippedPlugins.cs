extern alias LogPart;

using vBot.Core.Plugins;

namespace vBot
{
    /// <summary>
    /// The plug-ins and botbases that ship with the program (the parts' IPlugin and IBotbase
    /// classes), created at start and handed to the main window through PluginManager.
    /// Plug-in DLLs from outside still go through PluginManager's allow-list.
    /// </summary>
    internal static class ShippedPlugins
    {
        internal static void Create()
        {
            Add(new LogPart::vBot.Log.LogPlugin());
            Add(new vBot.xPacketTool.PacketToolPlugin());
            Add(new vBot.Helper.HelperPlugin());
            Add(new vBot.ActionsHub.NetworkHubPlugin());
            Add(new vBot.Players.PlayerPlugin());
            Add(new vBot.LeaderCommands.LeaderCommandsPlugin());
            Add(new vBot.Statistics.StatisticsPlugin());
            Add(new vBot.Protection.ProtectionPlugin());
            Add(new vBot.Notifications.NotificationPlugin());
            Add(new vBot.Conditions.ConditionsPlugin());
            Add(new Items.Views.ItemsPlugin());
            Add(new vBot.Inventory.InventoryPlugin());
            Add(new vBot.Quest.QuestPlugin());
            Add(new vBot.Default.BotPlugin());
            Add(new vBot.Map.MapPlugin());
            Add(new vBot.Party.PartyPlugin());
            Add(new vBot.Trade.TradePlugin());
            Add(new vBot.Stall.StallPlugin());
            Add(new vBot.Skills.SkillPlugin());
            Add(new vBot.Alchemy.AlchemyPlugin());
        }

        private static void Add(IPlugin plugin) => PluginManager.Instance.Plugins[plugin.InternalName] = plugin;

        private static void Add(IBotbase botbase) => PluginManager.Instance.Botbases[botbase.Name] = botbase;
    }
}
