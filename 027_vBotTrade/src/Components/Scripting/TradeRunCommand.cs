using System.Collections.Generic;
using vBot.Core;
using vBot.Core.Components;
using vBot.Core.Components.Scripting;
using vBot.Core.Objects;

namespace vBot.Trade.Components.Scripting;

/// <summary>
/// The trade run as a script command, "trade &lt;buy npc&gt; &lt;sell npc&gt;": with the job transport out
/// (the transport item is used when none is), buys from the first NPC (ShopTradeScripts), walks the
/// character's route (PlayerSettings.Waypoints) and sells the transport's goods to the second NPC.
/// </summary>
internal class TradeRunCommand : IScriptCommand
{
    private volatile bool stopped;

    public string Name => "trade";
    public bool IsBusy { get; private set; }
    public Dictionary<string, string> Arguments => new() { { "buy", "NPC to buy from" }, { "sell", "NPC to sell to" } };

    public bool Execute(string[] arguments = null)
    {
        if (arguments is not { Length: >= 2 } || !InventoryHelper.HasActiveTransport())
            return false;
        (stopped, IsBusy) = (false, true);
        try
        {
            if (SelfPlayer.Get().JobTransport == null && InventoryHelper.FindTransportItem().Use())
                System.Threading.SpinWait.SpinUntil(() => SelfPlayer.Get()?.JobTransport != null, 5000);
            if (!ShopTradeScripts.BuyFromNpc(arguments[0]))
                return false;
            Log.Notify(LogCategory.Scripting, ShopTradeScripts.BuildResultMessage(ShopTradeScripts.PurchaseItems(0)));
            foreach (var waypoint in PlayerSettings.Waypoints)
            {
                var walk = TryGetPosition(waypoint.Destination, out var position) ? ScriptWalkEngine.WalkTo(position, () => stopped, false) : (ScriptWalkEngine.WalkResult?)null;
                if (walk?.Outcome != ScriptWalkEngine.WalkOutcome.Arrived)
                {
                    Log.Notify(LogCategory.Scripting, $"[trade] {waypoint.Destination}: {walk?.Outcome.ToString() ?? "no such place"} {walk?.FailureReason}");
                    return false;
                }
            }
            if (!Bot.Dialog.TrySelectTalkOption(arguments[1], TalkOption.BionicSellingNormalItems, true))
                return false;
            ShopTradeScripts.ResetTradeState();
            Log.Notify(LogCategory.Scripting, $"[trade] Sold at {arguments[1]}: {SelfPlayer.Get().JobTransport?.Inventory.Count} stacks left, gold {SelfPlayer.Get().Gold}");
            return true;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>A place of the town tables (by its name, or by a town code through its name), else world "x y [z]".</summary>
    private static bool TryGetPosition(string destination, out Position position) =>
        Waypoint.Positions.TryGetValue(destination, out position)
        || Waypoint.NamesById.TryGetValue(destination, out var name) && Waypoint.Positions.TryGetValue(name, out position)
        || ScriptPathPlanner.TryParseArguments(destination.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries), out position);

    public void Stop() => stopped = true;
}
