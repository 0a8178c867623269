using System.Text;
using vBot.Alchemy.Bundle.Enhance;
using vBot.Alchemy.Components;
using vBot.Alchemy.Views;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Components;
using vBot.Core.Objects;
using vBot.Core.Objects.Item;

// The helpers under made-up names of the runs (AlchemyEnhancer, AlchemyAutomation) and of
// AlchemySubscriber: each forwards to what it stands for in one line, or has the plainest body
// its callers need.

namespace vBot.Alchemy
{
    // Events.
    internal static class SingletonHolder174 { internal static void grr(string name, Delegate handler) => EventManager.SubscribeEvent(name, handler); }
    internal static class SingletonHolder182 { internal static void gsh(string name, Delegate handler) => EventManager.UnsubscribeEvent(name, handler); }
    internal static class SingletonHolder362 { internal static void hgd(string name, Action handler) => EventManager.UnsubscribeEvent(name, handler); }
    internal static class SingletonHolder180 { internal static void gsd(string name, object[] args) => EventManager.FireEvent(name, args); }

    // Text.
    internal static class rv { internal static string exz(string a, string b) => a + b; }
    internal static class ru { internal static string exx(Exception ex) => ExceptionText.Describe(ex); }
    internal static class AlertTextBuilder { internal static string exz(string a, string b) => a + b; }
    internal static class ConfirmationTextBuilder { internal static string eyx(string a, string b, string c) => a + b + c; }
    internal static class NameComparer { internal static bool ewt(string a, string b) => !string.Equals(a, b); }
    internal static class SingletonHolder037 { internal static string ghd(ref byte value) => value.ToString(); }
    internal static class SingletonHolder112 { internal static string gmx(ref uint value) => value.ToString(); }
    internal static class SingletonHolder119 { internal static string gnl(ref int? value) => value?.ToString(); }
    internal static class SingletonHolder511 { internal static string hrp(ref ItemAttributesInfo info) => info?.Value.ToString(); }
    internal static class sr { internal static double ezr(ref TimeSpan span) => span.TotalSeconds; }
    /// <summary>The reference data's text of a key (the translation table is not here: the key).</summary>
    internal static class SingletonHolder177 { internal static string grx(ReferenceManager manager, string key) => Language.GetString(key); }
    internal static class abu { internal static void fry(string text) => vBot.Core.Log.Warn(LogCategory.Alchemy, text); }
    internal static class Notifications { internal static void Show(string text) => ToastMessage.Show(text); }

    // Collections and time.
    internal static class SingletonHolder383 { internal static void hht<T>(List<T> list) => list.Clear(); }
    internal static class SingletonHolder387 { internal static void hib<T>(List<T> list, T value) => list.Add(value); }
    internal static class SingletonHolder392 { internal static int hil<T>(List<T> list, Predicate<T> match) => list.RemoveAll(match); }
    internal static class SingletonHolder395 { internal static int hir<T>(List<T> list) => list.Count; }
    internal static class SingletonHolder399 { internal static bool hiz(HashSet<byte> set, byte value) => set.Add(value); }
    internal static class SingletonHolder402 { internal static bool hjf<T>(List<T> list, T value) => list.Remove(value); }
    internal static class SingletonHolder509 { internal static int hrl<T>(List<T> list) => list.Count; }
    internal static class ade { internal static bool fuq(HashSet<byte> set, byte value) => set.Contains(value); }
    internal static class ListChecker { internal static int fcz(List<byte> list) => list.Count; }
    internal static class lz { internal static List<InventoryItem> eml() => new(); }
    internal static class SingletonHolder276 { internal static Task gzn(int milliseconds) => Task.Delay(milliseconds); }
    internal static class SingletonHolder406 { internal static Task hjn(Func<Task> run) => Task.Run(run); }
    internal static class SingletonHolder424 { internal static DateTime hkx() => DateTime.Now; }
    internal static class SingletonHolder425 { internal static TimeSpan hkz(DateTime a, DateTime b) => a - b; }

    // Items and the inventory.
    internal static class ObjectCaster { internal static RefObjItem fob(InventoryItem item) => item?.Record; }
    internal static class ItemQuantityReader { internal static ushort ftu(InventoryItem item) => item.Amount; }
    internal static class acs { internal static int ftu(InventoryItem item) => item.Amount; }
    /// <summary>The item's plus.</summary>
    internal static class AttributeValueProvider { internal static byte ftm(InventoryItem item) => item.OptLevel; }
    internal static class SingletonHolder503 { internal static uint hqz(InventoryItem item) => item.Durability; }
    internal static class SingletonHolder510 { internal static uint hrn(InventoryItem item) => item.Durability; }
    internal static class SingletonHolder519 { internal static string hsf(InventoryItem item) => item.Record?.GetName(false); }
    internal static class zv { internal static InventoryItem fnz(CharacterInventory inventory, byte slot) => inventory?.GetItemBySlot(slot); }
    internal static class SingletonHolder245 { internal static InventoryItem gxd(CharacterInventory inventory, byte slot) => inventory.GetItemBySlot(slot); }
    internal static class SingletonHolder285 { internal static InventoryItem haf(CharacterInventory inventory, uint itemId) => inventory?.GetItem(itemId); }
    internal static class SingletonHolder145 { internal static List<InventoryItem> gpl(CharacterInventory inventory) => inventory.GetAllGridInventoryItems(); }
    internal static class SingletonHolder411 { internal static bool hjx(RefObjItem item) => item.IsDismantleable(); }
    internal static class SingletonHolder412 { internal static bool hjz(RefObjItem item) => item.IsDismantleable(); }
    internal static class SingletonHolder422 { internal static int hkt(CharacterInventory inventory) => inventory?.FreeSlots ?? 0; }
    internal static class SingletonHolder408 { internal static bool hjr(CharacterInventory inventory) => SingletonHolder422.hkt(inventory) > 0; }
    /// <summary>The free bag slots.</summary>
    internal static class SingletonHolder407 { internal static List<byte> hjp() => Enumerable.Range(CharacterInventory.FirstBagSlot, Math.Max(0, (Game.Player?.Inventory.Capacity ?? 0) - CharacterInventory.FirstBagSlot)).Select(s => (byte)s).Where(s => Game.Player.Inventory.GetItemBySlot(s) == null).ToList(); }

    // Alchemy requests.
    internal static class SingletonHolder288 { internal static bool hal(byte targetSlot, byte elixirSlot, byte powderSlot) => AlchemyManager.TryFuseElixir(targetSlot, elixirSlot, powderSlot); }
    internal static class SingletonHolder426 { internal static bool hlb(byte slot) => AlchemyManager.TryDismantle(slot); }
    internal static class SingletonHolder261 { internal static void gyj() => AlchemyManager.Stop(); }
    internal static class gr { internal static bool ecb() => AlchemyManager.IsFusing; }

    // The elixir run's pick (EnhanceOptions) and its state.
    internal static class SingletonHolder514 { internal static InventoryItem hrv(EnhanceOptions pick) => pick.Item; }
    internal static class SingletonHolder520 { internal static InventoryItem hsh(EnhanceOptions pick) => pick.Item; }
    internal static class SingletonHolder055 { internal static void gin(EnhanceOptions pick, InventoryItem item) => pick.Item = item; }
    internal static class SingletonHolder515 { internal static IEnumerable<InventoryItem> hrx(EnhanceOptions pick) => pick.Elixirs; }
    internal static class SingletonHolder034 { internal static IEnumerable<InventoryItem> ggx(EnhanceOptions pick) => pick.Elixirs; }
    internal static class MaterialModeChecker { internal static bool fkj(EnhanceOptions pick) => pick.UsePowder; }
    internal static class TargetLevelReader { internal static byte fkl(EnhanceOptions pick) => pick.PowderThreshold; }
    internal static class SingletonHolder507 { internal static int hrh(Bot.AlchemyBotState state) => state.Phase; }
    internal static class SingletonHolder513 { internal static void hrt(AlchemyEnhancer enhancer) => enhancer.Subscribe(); }
    internal static class SingletonHolder517 { internal static void hsb(AlchemyEnhancer enhancer) => enhancer.Capture(); }
    internal static class SingletonHolder502 { internal static void hqx(Main view, string first, string second) => view.LogBotStatus(first, second); }
    internal static class SingletonHolder179 { internal static void gsb(vBot.Core.Bot bot) => BotStopper.Stop(bot); }

    // The dismantle run (AlchemyAutomation): its settings, state and steps.
    internal static class rg { internal static bool ewv() => AlchemyAutomation.AutoAlchemy; }
    internal static class rh { internal static bool ewx() => AlchemyAutomation.AutoDismantle; }
    internal static class ri { internal static bool ewz() => AlchemyAutomation.StopOnLevel; }
    internal static class rj { internal static bool exb() => AlchemyAutomation.ConfirmUse; }
    internal static class rk { internal static int exd() => AlchemyAutomation.MinLevel; }
    internal static class ro { internal static int exl() => AlchemyAutomation.DelayMs; }
    /// <summary>Answers the run counted.</summary>
    internal static class zk { internal static int Count; internal static int fnd() => Count; }
    internal static class zl { internal static int Count; internal static int fnf() => Count; }
    internal static class SingletonHolder380 { internal static void hhn(int value) => zk.Count = value; }
    internal static class SingletonHolder381 { internal static void hhp(int value) => zl.Count = value; }
    internal static class SingletonHolder382 { internal static void hhr(bool value) => AlchemyAutomation.IsActive = value; }
    internal static class SingletonHolder378 { internal static void hhj() => AlchemyAutomation.RefreshSnapshot(); }
    internal static class SingletonHolder379 { internal static void hhl() => AlchemyAutomation.ReservedHook(); }
    internal static class SingletonHolder393 { internal static void hin() => AlchemyAutomation.SyncCachedItems(); }
    internal static class SingletonHolder404 { internal static bool hjj() => AlchemyAutomation.HasAlchemyItems(); }
    internal static class SingletonHolder405 { internal static int hjl() => AlchemyAutomation.GetFreeSlots(); }
    internal static class SingletonHolder413 { internal static bool hkb(byte slot) => AlchemyAutomation.ContainsCode(slot); }
    internal static class SingletonHolder414 { internal static bool hkd(InventoryItem item) => AlchemyAutomation.MeetsLevelRequirement(item); }
    internal static class SingletonHolder418 { internal static Task hkl() => AlchemyAutomation.RunLoopAsync(); }
    internal static class SingletonHolder423 { internal static InventoryItem hkv() => AlchemyAutomation.FindNextCandidate(); }
    internal static class yx { internal static void fmd() => AlchemyAutomation.StopAutomation(); }

    // AlchemySubscriber.
    /// <summary>The Alchemy botbase's run ("1.Main", which the view's Start loads; none ships).</summary>
    internal static class AlchemyBundle { internal static bool IsRunning => Kernel.Bot is { Running: true, Botbase.Name: "1.Main" }; }
    internal static class AlchemyTools { internal static void Reload() => ViewLocator.GetView()?.ReloadItems(); }
    internal static class ViewProvider { internal static Main GetMainView() => Main.Instance; }
    internal static class BotExtensions { internal static void ContinueBotIfPaused(this vBot.Core.Bot bot) => bot.Paused = false; }

    /// <summary>net48 has no DefaultInterpolatedStringHandler: the calls AlchemyEnhancer makes, on a StringBuilder.</summary>
    internal sealed class DefaultInterpolatedStringHandler(int literalLength, int formattedCount)
    {
        private readonly StringBuilder text = new(literalLength + 8 * formattedCount);

        public void AppendLiteral(string value) => text.Append(value);

        public void AppendFormatted<T>(T value) => text.Append(value);

        public string ToStringAndClear()
        {
            var result = text.ToString();
            text.Clear();
            return result;
        }
    }
}
