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
    // Text.
    internal static class Notifications { internal static void Show(string text) => ToastMessage.Show(text); }

    // Items and the inventory.
    /// <summary>The free bag slots.</summary>
    internal static class SingletonHolder407 { internal static List<byte> hjp() => Enumerable.Range(CharacterInventory.FirstBagSlot, Math.Max(0, (Game.Player?.Inventory.Capacity ?? 0) - CharacterInventory.FirstBagSlot)).Select(s => (byte)s).Where(s => Game.Player.Inventory.GetItemBySlot(s) == null).ToList(); }

    // The dismantle run (AlchemyAutomation): its settings, state and steps.
    /// <summary>Answers the run counted.</summary>
    internal static class zk { internal static int Count; internal static int fnd() => Count; }
    internal static class zl { internal static int Count; internal static int fnf() => Count; }
    internal static class SingletonHolder380 { internal static void hhn(int value) => zk.Count = value; }
    internal static class SingletonHolder381 { internal static void hhp(int value) => zl.Count = value; }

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
