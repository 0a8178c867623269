/*
 * Short bridging helpers that the main window, its panels and the start-up code call in place of
 * the program's services. Most forward straight to a service (PluginManager, EventManager, Kernel,
 * Game, ProfileManager, PlayerConfig), while the translation helpers return their fallback or
 * input unchanged. CurrentCharacter and DispatcherManager rename the player's values and events
 * into the names the HUD panels use. The helpers keep no state of their own beyond
 * DispatcherManager's fixed name map and single instance, so each call's result depends only on
 * the service it reads at that moment.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Plugins;
using vBot.Views;

// One-line helpers that the main window and the start call under short made-up names. Each
// forwards to the class it stands for, or has the plainest body its callers need.
namespace vBot
{
    internal static class ErrorDialog
    {
        /// <summary>
        /// The box shows the message, a line break, then the exception's own Message, under the
        /// title "Error", modal to owner.
        /// </summary>
        internal static void Show(IWin32Window owner, Exception exception, string message) =>
            MessageBox.Show(owner, message + Environment.NewLine + exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    internal static class MessageBoxService
    {
        /// <summary>
        /// No owner is passed, so the box is shown without a parent window.
        /// </summary>
        internal static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) =>
            MessageBox.Show(text, caption, buttons, icon);
    }

    internal static class WindowsCheck
    {
        /// <summary>
        /// True for every NT-family Windows platform; any other platform value gives false.
        /// </summary>
        internal static bool IsWindows() => Environment.OSVersion.Platform == PlatformID.Win32NT;
    }

    internal static class VersionProvider
    {
        internal static string Get() => Launcher.FileVersion;
    }

    internal static class DesignModeQuery
    {
        /// <summary>
        /// LicenseManager reports Designtime while a designer hosts the code, so this lets controls
        /// skip runtime work in the designer.
        /// </summary>
        internal static bool IsActive() => System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime;
    }

    internal static class Translator
    {
        /// <summary>
        /// Translation is off: IsActive is always false and both GetString overloads ignore section
        /// and key and return the fallback.
        /// </summary>
        internal static bool IsActive => false;

        internal static string GetString(string key, string fallback) => fallback;

        internal static string GetString(string section, string key, string fallback) => fallback;

        /// <summary>
        /// A null DisplayName falls back to InternalName; an empty DisplayName is kept as it is.
        /// </summary>
        internal static string GetPluginTitle(IPlugin plugin, string language) => plugin.DisplayName ?? plugin.InternalName;

        /// <summary>
        /// Leaves the control's texts unchanged.
        /// </summary>
        internal static void Translate(Control control)
        {
        }
    }

    internal static class LabelText
    {
        /// <summary>
        /// The key is ignored; the fallback is returned.
        /// </summary>
        internal static string Get(string key, string fallback) => fallback;
    }

    internal static class EasyTranslation
    {
        /// <summary>
        /// Returns the fallback; SetNewLanguage below changes nothing.
        /// </summary>
        internal static string GetText(string key, string section, string fallback) => fallback;

        internal static void SetNewLanguage(Control control, string key, string text)
        {
        }
    }

    internal static class SlotHolder160
    {
        /// <summary>
        /// Returns the text unchanged.
        /// </summary>
        internal static string Translate(string text) => text;
    }

    internal static class SlotHolder254
    {
        /// <summary>
        /// Ordinal, case-insensitive search: ("Hello", "ELL") is true, and an empty value is always
        /// found, since IndexOf returns 0 for it.
        /// </summary>
        internal static bool ContainsText(string text, string value) => text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    internal static class PluginNameProvider
    {
        /// <summary>
        /// Uses the namespace of the plugin's runtime type, so two plugins in one namespace get the
        /// same name, and a type outside any namespace gives null.
        /// </summary>
        internal static string GetName(IPlugin plugin) => plugin.GetType().Namespace;
    }

    internal static class BotNameProvider
    {
        /// <summary>
        /// Get and GetName both return the botbase's Name.
        /// </summary>
        internal static string Get(IBotbase botbase) => botbase.Name;

        internal static string GetName(IBotbase botbase) => botbase.Name;
    }

    internal static class PluginDescriptionProvider
    {
        internal static string Get(IBotbase botbase) => botbase.DisplayName;
    }

    internal static class PluginControlProvider
    {
        /// <summary>
        /// Returns the botbase's own view control.
        /// </summary>
        internal static Control Get(IBotbase botbase) => botbase.View;
    }

    internal static class ControlHider
    {
        internal static void Hide(Control control) => control.Hide();
    }

    internal static class ControlRefresher
    {
        internal static void Refresh(Control control) => control.Refresh();
    }

    internal static class PluginNameSetter
    {
        internal static void Apply(Control view, string name) => view.Name = name;
    }

    internal static class TabPageInitializer
    {
        /// <summary>
        /// Only makes the control visible; nothing else is set up.
        /// </summary>
        internal static void Initialize(Control control) => control.Visible = true;
    }

    internal static class ControlTextSetter
    {
        /// <summary>
        /// Builds the new font from the family and size alone, so style such as bold or italic
        /// becomes regular and the unit is points.
        /// </summary>
        internal static void Apply(Control control, float size) => control.Font = new Font(control.Font.FontFamily, size);
    }

    internal static class ControlLayoutSetter
    {
        /// <summary>
        /// The owner is not used; only a layout pass is forced on the control.
        /// </summary>
        internal static void Apply(Main owner, Control control) => control.PerformLayout();
    }

    internal static class ImageProvider
    {
        internal static Color GetDefaultColor() => SystemColors.ControlText;
    }

    internal static class Templates
    {
        internal static Color BackgroundHintColor() => SystemColors.Control;
    }

}

namespace vBot.Types
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Null stays null through ?.; otherwise "  Foo " becomes "foo", with lower-casing that
        /// does not depend on the culture.
        /// </summary>
        internal static string ToKey(this string text) => text?.Trim().ToLowerInvariant();
    }
}

namespace vBot.Misc
{
    internal static class FloatExtensions
    {
        /// <summary>
        /// Absolute tolerance of 0.001: 1.0005 equals 1.0, 1.002 does not, and NaN never equals
        /// anything.
        /// </summary>
        internal static bool EqualsEpsilon(this float value, float other) => Math.Abs(value - other) < 0.001f;
    }
}

namespace vBot.Controls
{
    /// <summary>A flat button for the themed side menus.</summary>
    public class FlatButton : Button
    {
        public FlatButton()
        {
            FlatStyle = FlatStyle.Flat;
            // A zero border width removes the outline that the flat style draws by default.
            FlatAppearance.BorderSize = 0;
        }
    }
}

namespace vBot.Theme
{
    internal static class ThemedUiTheme
    {
        /// <summary>
        /// Forwards the form to VBotThemeManager.ApplyIfDark, which decides whether to apply the
        /// theme.
        /// </summary>
        internal static void ApplyMainForm(Form form) => vBot.Core.Theming.VBotThemeManager.ApplyIfDark(form);
    }
}

namespace vBot
{
    /// <summary>The route the main window's panels take to the character in the game.</summary>
    internal static class CharacterProvider
    {
        /// <summary>
        /// Get, GetCharacter and Player all read Game.Player at call time, so each may be null
        /// before a character is loaded.
        /// </summary>
        internal static vBot.Core.Objects.Player Get() => vBot.Core.Game.Player;

        internal static vBot.Core.Objects.Player GetCharacter() => vBot.Core.Game.Player;

        internal static bool IsInGame() => vBot.Core.Game.Ready;

        internal static vBot.Core.Objects.Player Player => vBot.Core.Game.Player;

        /// <summary>The character as the HUD panels read it; null before a character is in the game.</summary>
        internal static CurrentCharacter Current => vBot.Core.Game.Player == null ? null : new CurrentCharacter(vBot.Core.Game.Player);
    }
}

namespace vBot
{
    internal static class LanguageManager
    {
        /// <summary>
        /// Returns the key itself; GetLang returns its fallback.
        /// </summary>
        internal static string Get(string key) => key;

        internal static string GetLang(string section, string key, string fallback) => fallback;

        /// <summary>
        /// Event name that can be passed to EventDispatcher.Fire or subscribed through
        /// EventManager.
        /// </summary>
        internal const string STRINGS_CHANGED = "OnLanguageChanged";
    }

    internal static class EventDispatcher
    {
        internal static void Fire(string name, object[] args) => EventManager.FireEvent(name, args);
    }

    internal static class DivisionListProvider
    {
        /// <summary>
        /// Returns the division's own list, not a copy made here.
        /// </summary>
        internal static List<vBot.Core.Client.ReferenceObjects.Division> Get(vBot.Core.Client.DivisionInfo division) => division.Divisions;
    }

    internal static class PluginNamesProvider
    {
        internal static IEnumerable<string> Get() => ProfileManager.GetProfiles();
    }

    internal static class ConfigResetter
    {
        /// <summary>
        /// Calls FlushAndSuspendSave on PlayerConfig.
        /// </summary>
        internal static void Reset() => PlayerConfig.FlushAndSuspendSave();
    }

    internal static class SlotHolder272
    {
        /// <summary>
        /// Uses the Logs folder under the program's base directory. CreateDirectory does nothing if
        /// the folder already exists, and UseShellExecute is needed so the shell opens a folder
        /// path rather than trying to run it. The owner is not used.
        /// </summary>
        internal static void OpenLogs(Main owner)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Logs");
            Directory.CreateDirectory(folder);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(folder) { UseShellExecute = true });
        }
    }
}

namespace vBot.Core.Utils
{
    internal static class ProfileExtensions
    {
        internal static bool ApplyProfile(this string name) => ProfileManager.ApplyProfile(name);
    }
}

namespace vBot
{
    /// <summary>The botbases the program ships, keyed by name, as the main window lists them.</summary>
    internal static class BotContext
    {
        /// <summary>
        /// Both this and ConfigSourceProvider hand out the single PluginManager.Instance.
        /// </summary>
        internal static PluginManager Get() => PluginManager.Instance;
    }

    internal static class PluginRegistry
    {
        internal static Dictionary<string, IBotbase> Get(PluginManager manager) => manager.Botbases;
    }

    internal static class ConfigSourceProvider
    {
        internal static PluginManager Get() => PluginManager.Instance;
    }

    internal static class PluginInitializer
    {
        /// <summary>
        /// The scope is ignored: every loaded plugin is asked to translate itself, in the order of
        /// the dictionary's values.
        /// </summary>
        internal static void Initialize(PluginManager manager, string scope)
        {
            foreach (IPlugin plugin in manager.Plugins.Values)
                plugin.Translate();
        }
    }

    internal static class BotProvider
    {
        /// <summary>
        /// Both accessors return Kernel.Bot as it stands at the call.
        /// </summary>
        internal static Bot Get() => Kernel.Bot;

        internal static Bot GetBot() => Kernel.Bot;
    }

    internal static class BotbaseProvider
    {
        internal static IBotbase Get(Bot bot) => bot.Botbase;
    }

    /// <summary>A licence entitlement, as the licence service grants it.</summary>
    internal static class SlotHolder255
    {
        /// <summary>
        /// Passes the feature name straight to AuthService.HasEntitlement.
        /// </summary>
        internal static bool IsFeatureEnabled(string feature) => vBot.Core.Auth.AuthService.HasEntitlement(feature);
    }

    /// <summary>The tabs of the quest and botbase panels.</summary>
    internal static class CustomQuestCore
    {
        /// <summary>
        /// Finds a page by exact, case-sensitive Name, creates and appends one if none exists, and
        /// always resets its Text, so calling twice with one name returns the same page retitled.
        /// </summary>
        internal static TabPage BuildTabPage(TabControl tabs, string name, string title)
        {
            TabPage page = tabs.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Name == name);
            if (page == null)
            {
                page = new TabPage(title) { Name = name, UseVisualStyleBackColor = true };
                tabs.TabPages.Add(page);
            }

            page.Text = title;
            return page;
        }

        internal static void AttachPluginToCustomQuest(Main owner, TabPage page, Control view)
        {
            // A null view, or one already on this page, is left alone, so repeat calls add nothing
            // twice.
            if (view == null || page.Controls.Contains(view))
                return;
            view.Dock = DockStyle.Fill;
            // Adding a control to a new parent takes it off its previous parent, so a view already
            // hosted elsewhere moves here.
            page.Controls.Add(view);
        }

        /// <summary>
        /// Returns the same TabPage as BuildTabPage, typed as Control.
        /// </summary>
        internal static Control BuildBotbaseTab(TabControl tabs, string name, string title) => BuildTabPage(tabs, name, title);
    }
}

namespace vBot.Misc
{
    /// <summary>Hosts a plug-in's view inside another plug-in's tab strip.</summary>
    internal static class FormsHolder
    {
        /// <summary>
        /// Comparisons made with this ignore case; IsDynamicMenu is always false.
        /// </summary>
        internal static StringComparison Compare => StringComparison.OrdinalIgnoreCase;

        internal static bool IsDynamicMenu => false;

        /// <summary>
        /// A null plugin gives a null view instead of throwing.
        /// </summary>
        internal static Control FormsOwner(IPlugin iPlugin) => iPlugin?.View;

        internal static Control GetFormObject(Main owner, IPlugin plugin) => plugin?.View;

        /// <summary>
        /// Same rules as AttachPluginToCustomQuest: skip null or already-hosted views, fill the
        /// page otherwise.
        /// </summary>
        internal static void TabRounds(Main owner, TabPage page, Control view)
        {
            if (view == null || page.Controls.Contains(view))
                return;
            view.Dock = DockStyle.Fill;
            page.Controls.Add(view);
        }

        /// <summary>
        /// Does nothing with the owner or the name.
        /// </summary>
        internal static void ShiftFormController(Main owner, string name)
        {
        }
    }
}

namespace vBot
{
    /// <summary>A pet's character record in the reference data.</summary>
    internal static class SlotHolder368
    {
        /// <summary>
        /// A null pet or a missing ReferenceManager both give null; otherwise the record is looked
        /// up by the pet's Id.
        /// </summary>
        internal static vBot.Core.Client.ReferenceObjects.RefObjChar GetRefObj(vBot.Core.Objects.Cos.Cos cos) => cos == null ? null : vBot.Core.Game.ReferenceManager?.GetCharObj(cos.Id);
    }
}

namespace vBot.Utils
{
    /// <summary>The game client's icons are not here: each object gets a blank placeholder icon.</summary>
    internal static class SpriteUtils
    {
        /// <summary>
        /// The record is ignored; each call returns a new 32×32 bitmap whose pixels are all zero,
        /// which is fully transparent.
        /// </summary>
        internal static Image GetImage(vBot.Core.Client.ReferenceObjects.RefObjCommon record) => new Bitmap(32, 32);
    }
}

namespace vBot.Core
{
    /// <summary>The program's folders.</summary>
    internal static class Options
    {
        /// <summary>
        /// Joins Kernel.BasePath and "Scripts"; the folder is not created here.
        /// </summary>
        internal static string GetScriptDirectory() => Path.Combine(Kernel.BasePath, "Scripts");
    }
}

namespace vBot
{
    /// <summary>
    /// The character as the HUD panels name its values: the level, skill points, gold, speed and
    /// stat points stand where the panels say magic level, soul, capacity, speed and stamina.
    /// </summary>
    internal sealed class CurrentCharacter
    {
        private readonly vBot.Core.Objects.Player player;

        /// <summary>
        /// Holds the player it was built with, so later reads show that player's current values.
        /// </summary>
        internal CurrentCharacter(vBot.Core.Objects.Player player) => this.player = player;

        public string Name => player.Name;

        public byte MagicLevel => player.Level;

        public uint Soul => player.SkillPoints;

        public ulong Cap => player.Gold;

        public float Speed => player.RawSpeed;

        public ushort Stamina => player.StatPoints;

        public int HP => player.Health;

        public int MaxHP => player.MaximumHealth;

        public int Mana => player.Mana;

        public int MaxMana => player.MaximumMana;

        /// <summary>
        /// Passes both references to the player's GetExperience, which fills them.
        /// </summary>
        public void GetExperienceProgress(ref int current, ref int maximum) => player.GetExperience(ref current, ref maximum);

        /// <summary>The world model keeps no NPC dialog: no dialog is ever open.</summary>
        public NpcTalk NpcTalk { get; } = new NpcTalk();
    }

    internal sealed class NpcTalk
    {
        /// <summary>
        /// Always null, so callers must treat a null state as no dialog open.
        /// </summary>
        public DialogState CurrentDialogState => null;
    }

    internal sealed class DialogState
    {
        public bool IsClosed { get; set; }
    }

    /// <summary>Another name of EventManager; the HUD's character events under this program's names.</summary>
    internal sealed class DispatcherManager
    {
        /// <summary>
        /// The single instance, shared by every subscriber.
        /// </summary>
        internal static DispatcherManager Manager { get; } = new DispatcherManager();

        /// <summary>
        /// Two HUD events, health and mana, map to the one "OnUpdateHPMP" event, so handlers for
        /// either run on every health or mana update.
        /// </summary>
        private static readonly Dictionary<string, string> Names = new()
        {
            ["Character.LoggingIn"] = "OnCharacterSelection",
            ["Character.LoggedOut"] = "OnDisconnected",
            ["Character.HealthChanged"] = "OnUpdateHPMP",
            ["Character.ManaChanged"] = "OnUpdateHPMP",
            ["Character.CapacityChanged"] = "OnUpdateGold",
            ["Character.ExperienceChanged"] = "OnUpdateExperience",
            ["Character.MagicLevelChanged"] = "OnLevelUp",
            ["Character.SoulChanged"] = "OnUpdateSkillPoints",
        };

        /// <summary>
        /// Names missing from the map are passed through unchanged, so the program's own event
        /// names work here as well.
        /// </summary>
        private static string Name(string name) => Names.TryGetValue(name, out string own) ? own : name;

        internal void Subscribe(string name, Action handler) => EventManager.SubscribeEvent(Name(name), handler);

        internal void Subscribe<T>(string name, Action<T> handler) => EventManager.SubscribeEvent(Name(name), handler);

        /// <summary>
        /// Maps the name the same way Subscribe does, so a matching Unsubscribe reaches the same
        /// event.
        /// </summary>
        internal void Unsubscribe(string name, Action handler) => EventManager.UnsubscribeEvent(Name(name), handler);

        internal void Unsubscribe<T>(string name, Action<T> handler) => EventManager.UnsubscribeEvent(Name(name), handler);
    }

    /// <summary>Another name of EventManager, for the target panel.</summary>
    internal static class EventHub
    {
        /// <summary>
        /// Forwards the name without renaming, unlike DispatcherManager.
        /// </summary>
        internal static void Subscribe(string name, Delegate handler) => EventManager.SubscribeEvent(name, handler);

        internal static void Unsubscribe(string name, Delegate handler) => EventManager.UnsubscribeEvent(name, handler);
    }

    /// <summary>The target panel's names of spawned entities.</summary>
    internal static class Bionic
    {
        internal static class NameHelper
        {
            internal static string FormatPlayerName(vBot.Core.Objects.Spawn.SpawnedPlayer player) => player.Name;
        }

        internal static class BattleList
        {
            /// <summary>
            /// Null when no character is loaded; otherwise the spawn whose id is the player's
            /// TargetId, as a SpawnedBionic, or whatever GetEntity gives when no such spawn exists.
            /// </summary>
            internal static vBot.Core.Objects.Spawn.SpawnedBionic Target =>
                vBot.Core.Game.Player == null ? null : vBot.Core.Objects.Spawn.SpawnManager.GetEntity<vBot.Core.Objects.Spawn.SpawnedBionic>(vBot.Core.Game.Player.TargetId);
        }
    }

    internal sealed class ColorOTFormatter
    {
        internal static ColorOTFormatter Default { get; } = new ColorOTFormatter();

        /// <summary>
        /// The plain flag is ignored and the name comes back as it is.
        /// </summary>
        internal string Format(string name, bool plain) => name;
    }

    /// <summary>The target panel's second line for a monster: its rarity.</summary>
    internal static class Monster
    {
        /// <summary>
        /// The rarity value is turned into text by its ToString.
        /// </summary>
        internal static string GetDialog(vBot.Core.Objects.Spawn.SpawnedMonster monster) => monster.Rarity.ToString();
    }
}
