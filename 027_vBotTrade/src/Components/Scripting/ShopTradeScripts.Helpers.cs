using System.Linq;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Components;
using vBot.Core.Objects;
using vBot.Core.Objects.Cos;
using vBot.Core.Objects.Spawn;

namespace vBot.Trade.Components.Scripting;

/// <summary>The script helpers the shop script calls: the character, its transport, the NPC talked to, the script's output.</summary>
internal static partial class ShopTradeScripts
{
    private static Player SelfPlayer() => Components.SelfPlayer.Get();

    /// <summary>The summoned job transport the goods are bought into and sold from, or null.</summary>
    private static JobTransport FindTarget(Player player) => player?.JobTransport;

    /// <summary>The NPC of the open talk, or null.</summary>
    private static SpawnedBionic FindBionic() => Bot.Dialog.Npc;

    private static Player GetCore(Player player) => player;

    private static void ChatOutput(string message) => vBot.Core.Log.Notify(LogCategory.Scripting, message);

    private static void LogDebug(string message) => vBot.Core.Log.Debug(message);

    private static void Log(LogCategory category, string message) => vBot.Core.Log.Notify(category, message);

    private static string Describe(RefObjCommon record, bool codeName) => codeName ? record?.CodeName : record?.GetRealName();

    private static class Core
    {
        internal static class Utils
        {
            public static void Wait(int milliseconds) => System.Threading.Thread.Sleep(milliseconds);

            /// <summary>Sells every stack of the transport the NPC of the open talk deals in, when the talk is on that option.</summary>
            public static void SellAllItems(TalkOption option)
            {
                if (Bot.Dialog.GetState(SelfPlayer()) is { IsActive: true } state && state.Action == option)
                    SellInventoryItems();
            }
        }
    }
}

/// <summary>Whether the trade run is at a vendor's shop (set while its shop talk is open).</summary>
internal static class SalesManager
{
    public static bool IsSelling { get; private set; }

    public static void Sell(bool selling) => IsSelling = selling;
}

internal static class TradeInventoryExtensions
{
    /// <summary>The pieces of the item (by code name) in the inventory.</summary>
    public static int ItemCountTotal(this CharacterInventory inventory, string codeName) =>
        inventory.Where(i => string.Equals(i.Record?.CodeName, codeName, System.StringComparison.OrdinalIgnoreCase)).Sum(i => i.Amount);

    /// <summary>The payment kinds the shop takes for the inventory's goods: gold only.</summary>
    public static byte GetCostType(this CharacterInventory inventory) => 1;
}
