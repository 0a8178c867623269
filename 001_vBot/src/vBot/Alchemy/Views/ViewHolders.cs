using vBot.Alchemy.Bot;
using vBot.Alchemy.Queue;
using vBot.Alchemy.Statistics;
using vBot.Alchemy.Views;
using vBot.Alchemy.Views.Settings;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Extensions;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;
using vBot.Core.Objects.Item;
using vBot.Core.Plugins;

// The view's helpers under made-up or other names: each forwards to what it stands for in one
// line, or has the plainest body its callers need.

namespace vBot.Alchemy
{
    internal static class ViewLocator
    {
        internal static Main GetView() => Main.Instance;
    }

    internal static class SelectedItemProvider
    {
        internal static InventoryItem GetSelectedItem(Main view) => view?.SelectedItem;
    }

    internal static class SelectionReader
    {
        internal static InventoryItem Read(Main view) => view.SelectedItem;
    }

    internal static class SelectionWriter
    {
        internal static void Write(Main view, InventoryItem item) => view.Select(item);
    }

    internal static class ItemEventSubscriber
    {
        internal static void Subscribe(Main view, Main.ItemAction handler) => view.SelectedItemChanged += handler;
    }

    internal static class ItemEventUnsubscriber
    {
        internal static void Register(Main view, Main.ItemChangedHandler handler) => view.ItemStateChanged += handler;
    }

    /// <summary>The view's hub: an action raised when the selected item changes.</summary>
    internal sealed class ComponentHub
    {
        private static readonly ComponentHub instance = new();
        internal event Action Changed;
        internal static ComponentHub GetInstance() => instance;
        internal void Raise() => Changed?.Invoke();
    }

    internal static class ActionSubscriber
    {
        internal static void Subscribe(ComponentHub hub, Action action) => hub.Changed += action;
        internal static void Unsubscribe(ComponentHub hub, Action action) => hub.Changed -= action;
    }

    internal static class ClientEventHub
    {
        internal static void Subscribe(string name, Action action) => EventManager.SubscribeEvent(name, action);
        internal static void Unsubscribe(string name, Action action) => EventManager.UnsubscribeEvent(name, action);
    }

    internal static class ControlEventBinder
    {
        internal static void Apply(Control control) => vBot.Core.Theming.VBotThemeManager.ApplyTheme(control);
    }

    internal static class ClientAccess
    {
        internal static ReferenceManager GetReferenceManager() => Game.ReferenceManager;
        internal static ReferenceManager Get() => Game.ReferenceManager;
    }

    internal static class InventoryItemSource
    {
        internal static CharacterInventory GetInventory(Player player) => player?.Inventory;
    }

    internal static class CharacterInventoryLocator
    {
        internal static CharacterInventory Find(Player player) => player?.Inventory;
    }

    internal static class InventoryExtensions
    {
        internal static IEnumerable<InventoryItem> GetInventoryItems(Player player) => player?.Inventory ?? Enumerable.Empty<InventoryItem>();
    }

    internal static class ItemDefinitionLookup
    {
        internal static RefObjItem Find(InventoryItem item) => item?.Record;
    }

    internal static class ItemExtensions
    {
        internal static RefObjItem RefObjItem(InventoryItem item) => item.Record;
    }

    internal static class ItemOptionSource
    {
        internal static List<MagicOptionInfo> Get(InventoryItem item) => item.MagicOptions;
    }

    internal static class OptionKeyReader
    {
        internal static uint Read(MagicOptionInfo option) => option.Id;
    }

    internal static class OptionIds
    {
        internal static uint Read(MagicOptionInfo option) => option.Value;
    }

    internal static class RefOptionLookup
    {
        internal static RefMagicOpt Find(ReferenceManager manager, uint id) => manager?.GetMagicOption(id);
    }

    internal static class OptionTextFormatter
    {
        internal static string Format(RefMagicOpt option, uint value) => $"{option.GetDisplayName()} {value}";
    }

    internal static class ItemAttributeReader
    {
        internal static ItemAttributesInfo Read(InventoryItem item) => item.AttributeMagicOption;
    }

    internal static class AttributeTotal
    {
        internal static ulong Read(ItemAttributesInfo info) => info?.Value ?? 0;
    }

    internal static class AttributeGroupSource
    {
        internal static IEnumerable<ItemAttributeGroup> Get(RefObjItem item) => item?.GetAttributeGroups();
    }

    internal static class AttributeSlotResolver
    {
        internal static int Resolve(ItemAttributeGroup group, RefObjItem item) => item.GetAttributeGroups().ToList().IndexOf(group);
    }

    internal static class AttributeNameReader
    {
        internal static string Read(ItemAttributeGroup group) => group.GetTranslation();
    }

    internal static class AttributeValueReader
    {
        internal static byte Read(ref ItemAttributesInfo info, int slot) => info.GetValue(slot);
    }

    internal static class StringFormatter
    {
        internal static string Join(string separator, IEnumerable<string> values) => string.Join(separator, values);
    }

    internal static class ExceptionText
    {
        internal static string Describe(Exception ex) => ex.Message;
    }

    internal static class LogWriter
    {
        internal static void Write(LogCategory category, string text) => vBot.Core.Log.Notify(category, text);
    }

    internal static class Chat
    {
        internal static void WriteLine(string text) => ChatLogger.Log(text);
    }

    internal static class ToastMessage
    {
        internal static void Show(string text) => AlertService.Show(text);
    }

    internal static class DesignModeChecker
    {
        internal static bool IsDesignMode(Control control) => control.Site?.DesignMode ?? false;
    }

    internal static class RefreshGuard
    {
        internal static bool IsBlocked(Control control) => control.IsDisposed;
    }

    internal static class ExportGuard
    {
        internal static bool IsBlocked(Control control) => control.IsDisposed;
    }

    internal static class RefreshScheduler
    {
        internal static void Run(Action action) => Task.Run(action);
    }

    internal static class ThreadAccess
    {
        internal static bool IsInvokeRequired(Control control) => control.InvokeRequired;
    }

    internal static class UiInvoker
    {
        internal static void Invoke(Control control, Action action) => control.Invoke(action);
    }

    internal static class UiDispatcher
    {
        internal static void Run(Action action) => Main.Instance?.BeginInvoke(action);
    }

    internal static class UiActionRunner
    {
        internal static void Run(Control control, Action action) => action();
    }

    internal static class VisibleHandler
    {
        internal static void Update(Control control) => control.Invalidate();
    }

    /// <summary>Opens the view in its own window named "Alchemy" (022's QuestPanel docks beside it), or brings it up.</summary>
    internal static class WindowOpener
    {
        internal static void Open(Control view)
        {
            if (view.FindForm() is Form open)
            {
                open.Show();
                open.Activate();
                return;
            }

            var form = new Form { Name = "Alchemy", Text = "Alchemy", ClientSize = view.Size };
            view.Dock = DockStyle.Fill;
            form.Controls.Add(view);
            // The view lives as long as the plug-in: closing the window only hides it.
            form.FormClosing += (s, e) =>
            {
                if (e.CloseReason != CloseReason.UserClosing)
                    return;
                e.Cancel = true;
                form.Hide();
            };
            form.Show();
        }
    }

    internal static class ViewFlagSetter
    {
        internal static void Set(Control control, bool flag) => control.TabStop = flag;
    }

    internal static class ViewRefresher2
    {
        internal static void Refresh(Main view) => view.Invalidate();
    }

    internal static class BotReloader
    {
        internal static void Reload(Main view) => view.Invalidate();
    }

    internal static class InventoryViewLoader
    {
        internal static void Load(Main view) => view.Invalidate();
    }

    internal static class StatisticsStore
    {
        internal static AlchemyStatistics Current() => AlchemyStatistics.Instance;
    }

    internal static class StatisticsResetter
    {
        internal static void Reset(AlchemyStatistics statistics) => statistics.Reset();
    }

    internal static class StatisticsView
    {
        internal static void Refresh(Main view) => view.RefreshStatistics();
    }

    internal static class ElapsedReader
    {
        internal static TimeSpan Read(AlchemyStatistics statistics) => statistics.Elapsed;
    }

    internal static class StrengthStat
    {
        internal static byte Read(AlchemyStatistics statistics) => statistics.HighestLevel;
    }

    internal static class BonusCountA
    {
        internal static int Read(AlchemyStatistics statistics) => statistics.AttemptCount;
    }

    internal static class BonusCountB
    {
        internal static int Read(AlchemyStatistics statistics) => statistics.SuccessCount;
    }

    internal static class BonusCountC
    {
        internal static int Read(AlchemyStatistics statistics) => statistics.FailureCount;
    }

    internal static class BonusCountD
    {
        internal static int Read(AlchemyStatistics statistics) => statistics.CraftCount;
    }

    internal static class BonusCountE
    {
        internal static int Read(AlchemyStatistics statistics) => statistics.BonusCount;
    }

    internal static class BonusCountF
    {
        internal static int Read(AlchemyStatistics statistics) => statistics.RefinementCount;
    }

    // The dismantle page's settings (the same keys AlchemyAutomation reads and writes).
    internal static class AutoSellSetting
    {
        internal static bool Read() => Ex.AutoSell;
    }

    internal static class AgilitySetting
    {
        internal static bool Read() => Ex.UseAgility;
    }

    internal static class AutoSetting
    {
        internal static bool Read() => Ex.AutoMode;
    }

    internal static class AutoRepeatSetting
    {
        internal static bool Read() => Ex.AutoRepeat;
    }

    internal static class MaximumValueSetting
    {
        internal static int Read() => Ex.MaximumValue;
    }

    internal static class AmountSetting
    {
        internal static int Read() => Ex.Amount;
    }

    internal static class ListItemDataReader
    {
        internal static InventoryItem Read(Main.AlchemyListItem entry) => entry.Item;
    }

    internal static class AlchemyTargetResolver
    {
        internal static InventoryItem Resolve(Main.AlchemyListItem entry) => entry.Item;
    }

    internal static class Vars
    {
        internal static AlchemyBotState Bot => BotSession.Current;
        internal static Player Player => Game.Player;
    }

    internal static class BotProvider
    {
        internal static vBot.Core.Bot GetBot() => Kernel.Bot;
    }

    internal static class PluginProvider
    {
        internal static IBotbase GetPlugin(vBot.Core.Bot bot) => bot.Botbase;
    }

    internal static class PluginNameReader
    {
        internal static string GetName(IBotbase botbase) => botbase.Name;
    }

    internal static class BotNameResolver
    {
        internal static string Resolve(IBotbase botbase) => botbase.Name;
    }

    internal static class BotStopper
    {
        internal static void Stop(vBot.Core.Bot bot) => bot.Stop();
    }

    internal static class BotScriptLoader
    {
        internal static void Load(vBot.Core.Bot bot, IBotbase botbase) => bot.SetBotbase(botbase);
    }

    internal static class MessageBoxService
    {
        internal static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(text, caption, buttons, icon);
    }

    /// <summary>
    /// A shipped botbase by name. No "1.Main" botbase ships (the Alchemy run is the view's queue
    /// run), so the bot keeps the botbase it has.
    /// </summary>
    internal static class ScriptLoader
    {
        internal static bool TryLoad(string directory, string name, ref IBotbase botbase)
        {
            botbase = PluginManager.Instance.Botbases.Values.FirstOrDefault(b => b.Name == name) ?? Kernel.Bot.Botbase ?? PluginManager.Instance.Botbases.Values.FirstOrDefault();
            return botbase != null;
        }
    }

    internal static class ScriptDirectoryProvider
    {
        internal static string Get() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts");
    }

    internal static class ScriptPathProvider
    {
        internal static string Get(string directory) => Path.Combine(directory, "Botbases");
    }

    internal static class Script
    {
        internal static vBot.Core.Bot gBot() => Kernel.Bot;
        internal static string GetScriptDirectory() => ScriptDirectoryProvider.Get();
        internal static string GetBotbaseDirectory(string directory) => ScriptPathProvider.Get(directory);
        internal static bool LoadBotbase(string directory, string name, ref IBotbase botbase) => ScriptLoader.TryLoad(directory, name, ref botbase);
    }

    internal static class ThemeColors
    {
        internal static Color Background(vBot.Core.Theming.VBotThemePalette palette) => palette.Background;
        internal static Color Text(vBot.Core.Theming.VBotThemePalette palette) => palette.Foreground;
        internal static Color SuccessText(vBot.Core.Theming.VBotThemePalette palette) => palette.Success;
        internal static Color ErrorText(vBot.Core.Theming.VBotThemePalette palette) => palette.Danger;
    }

    internal static class ThemeState
    {
        internal static bool IsDark() => vBot.Core.Theming.VBotThemeManager.IsDarkMode;
    }

    internal static class ThemeSelector
    {
        internal static Color GetBackColor(vBot.Core.Theming.VBotThemePalette palette) => palette.Background;
        internal static Color GetForeColor(vBot.Core.Theming.VBotThemePalette palette) => palette.Foreground;
        internal static Color GetDisabledForeColor(vBot.Core.Theming.VBotThemePalette palette) => palette.MutedForeground;
    }

    internal static class DarkModeCS
    {
        internal static bool ShouldSystemUseDarkMode() => vBot.Core.Theming.VBotThemeManager.IsDarkMode;
    }

}

namespace vBot.Alchemy.Views.Settings
{
    internal static class AlchemyControlPalette
    {
        internal static Color ListBackground => vBot.Core.Theming.VBotThemeManager.IsDarkMode ? vBot.Core.Theming.VBotThemeManager.Dark.Background : SystemColors.Window;
        internal static Color ListForeground => vBot.Core.Theming.VBotThemeManager.IsDarkMode ? vBot.Core.Theming.VBotThemeManager.Dark.Foreground : SystemColors.WindowText;
    }
}

namespace vBot.UI
{
    internal static class Utils
    {
        internal static void Error(string text) => MessageBox.Show(text, "Alchemy", MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }
}

namespace vBot.Core.Utils
{
    internal static class Logger
    {
        internal static void Error(string text) => vBot.Core.Log.Warn(LogCategory.Alchemy, text);
    }
}
