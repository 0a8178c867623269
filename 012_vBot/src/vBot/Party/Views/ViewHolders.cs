using System.ComponentModel;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Event;
using vBot.Core.Theming;
using vBot.FileSystem;
using vBot.Core.Objects;
using vBot.Core.Objects.Party;
using MatchConfig = vBot.Party.Bundle.PartyMatching.Objects.PartyConfig;

// The Party view's helpers under made-up or other names: each forwards to what it stands for in
// one line, or has the plainest body its callers need.

namespace vBot.Core.Helpers { }
namespace vBot.Core.Objects.Skills { }
namespace vBot.Party.Extensions { }
namespace vBot.Party.Models { }

namespace vBot.Party
{
    /// <summary>
    /// A member's buffs in one buff group, saved as "name:group:id,id,..." ended by the separator
    /// the buff list is split on.
    /// </summary>
    public class BuffingPartyMember
    {
        public string Name { get; set; }
        public string Group { get; set; }
        public List<uint> Buffs { get; set; } = new List<uint>();

        public static BuffingPartyMember Parse(string entry)
        {
            var parts = entry.Trim().Split(':');
            return new BuffingPartyMember { Name = parts[0], Group = parts[1], Buffs = parts[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).ToList() };
        }

        public override string ToString() => $"{Name}:{Group}:{string.Join(",", Buffs)}{(char)ValueLookup.bus(34)}";
    }
}

namespace vBot.Party.Views
{
    /// <summary>Sorts list rows by the text of one column, either way.</summary>
    public class ListViewColumnSorter : System.Collections.IComparer
    {
        public int SortColumn { get; set; }
        public SortOrder Order { get; set; } = SortOrder.None;

        public int Compare(object x, object y)
        {
            if (Order == SortOrder.None)
                return 0;
            var a = (ListViewItem)x;
            var b = (ListViewItem)y;
            var result = string.Compare(a.SubItems.Count > SortColumn ? a.SubItems[SortColumn].Text : "", b.SubItems.Count > SortColumn ? b.SubItems[SortColumn].Text : "", StringComparison.OrdinalIgnoreCase);
            return Order == SortOrder.Ascending ? result : -result;
        }
    }
}

namespace vBot.Party.Views
{
    // The party-matching entry's settings (purpose, level range, title) as the dialog edits them.
    internal static class fh { internal static readonly fh.Settings Current = new Settings(); internal static Settings cey() => Current; internal class Settings { public MatchConfig beg; } }

    // Controls: theming them.
    internal static class ControlAttacher { internal static void Attach(Control c) => vBot.Core.Theming.VBotThemeManager.ApplyIfDark(c); }
}

namespace vBot.Party.Views
{
    /// <summary>The party options of the view (follow, assist, cure, revive ...), kept in the character's config.</summary>
    internal class PartyConfig
    {
        internal static PartyConfig Current { get; } = new PartyConfig();

        internal PartyOptions Options { get; private set; } = new PartyOptions();

        internal static void Load() => Current.Options = new PartyOptions
        {
            AutoFollow = PlayerConfig.Get("Party.Options.AutoFollow", false),
            Cure = PlayerConfig.Get("Party.Options.Cure", false),
            HealThreshold = PlayerConfig.Get("Party.Options.HealThreshold", false),
            GroupAlerts = PlayerConfig.Get("Party.Options.GroupAlerts", false),
            Revive = PlayerConfig.Get("Party.Options.Revive", false),
            LowMana = PlayerConfig.Get("Party.Options.LowMana", false),
            TargetName = PlayerConfig.Get("Party.Options.TargetName", string.Empty),
            FollowLeader = PlayerConfig.Get("Party.Options.FollowLeader", false)
        };

        internal void Save()
        {
            PlayerConfig.Set("Party.Options.AutoFollow", Options.AutoFollow);
            PlayerConfig.Set("Party.Options.Cure", Options.Cure);
            PlayerConfig.Set("Party.Options.HealThreshold", Options.HealThreshold);
            PlayerConfig.Set("Party.Options.GroupAlerts", Options.GroupAlerts);
            PlayerConfig.Set("Party.Options.Revive", Options.Revive);
            PlayerConfig.Set("Party.Options.LowMana", Options.LowMana);
            PlayerConfig.Set("Party.Options.TargetName", Options.TargetName ?? string.Empty);
            PlayerConfig.Set("Party.Options.FollowLeader", Options.FollowLeader);
            PlayerConfig.Save();
        }
    }

    internal class PartyOptions
    {
        public bool AutoFollow, Cure, HealThreshold, GroupAlerts, Revive, LowMana, FollowLeader;
        public string TargetName;
    }

    /// <summary>The view's queries over members, buff entries and list rows.</summary>
    internal sealed class DelegateCache
    {
        internal static readonly DelegateCache Instance = new DelegateCache();

        internal bool IsPartyTargetSkill(vBot.Core.Objects.Skill.SkillInfo skill) => skill.Record?.TargetGroup_Enemy_P == false && skill.Record?.TargetGroup_Enemy_M == false && !skill.IsAttack;
        internal bool IsSpecialCode(char c) => c == (char)ValueLookup.Get(6);
        internal string GetMemberKeyName(PartyMember member) => member.Name;
        internal bool IsMemberEligibleForList(PartyMember member) => !string.IsNullOrEmpty(member?.Name);
        internal bool IsEligibleMember(PartyMember member) => !string.IsNullOrEmpty(member?.Name) && member.Name != Game.Player?.Name;
        internal bool IsNotHidden(BuffingPartyMember member) => !string.IsNullOrEmpty(member?.Name);
        internal string GetMemberKey(BuffingPartyMember member) => member.Name + ":" + member.Group;
        internal BuffingPartyMember MergeMembers(IGrouping<string, BuffingPartyMember> group) => new BuffingPartyMember { Name = group.First().Name, Group = group.First().Group, Buffs = group.SelectMany(m => m.Buffs).Distinct().ToList() };
        internal string GetGroup(BuffingPartyMember member) => member.Group;
        internal string GetName(BuffingPartyMember member) => member.Name;
        internal string GetGroupLabel(BuffingPartyMember member) => member.Group;
        internal string GetItemName(ListViewItem item) => item.Name;
        internal string GetItemLabel(ListViewItem item) => item.Text;
        internal int IsNotDefaultGroup(string group) => string.Equals(group, StringLookup.bum(39186), StringComparison.OrdinalIgnoreCase) ? 0 : 1;
        internal string Identity(string text) => text;
    }

    // The view's named events: each registers the handler under its event name.
    internal static class ActionRegistrar { internal static void Register(string name, Action handler) => EventManager.SubscribeEvent(name, handler); }
    internal static class ActionRegistrarWithArg { internal static void Register(string name, Delegate handler) => EventManager.SubscribeEvent(name, handler); }
    internal static class NotificationRegistrar { internal static void Register(string name, Action handler) => EventManager.SubscribeEvent(name, handler); }
    internal static class NotificationRegistrarWithArg { internal static void Register(string name, Delegate handler) => EventManager.SubscribeEvent(name, handler); }
    internal static class CancelEventRegistrar { internal static void Register(ContextMenuStrip menu, CancelEventHandler handler) => menu.Opening += handler; }
    internal static class CancelNotificationRegistrar { internal static void Register(ContextMenuStrip menu, CancelEventHandler handler) => menu.Opening += handler; }

    // The view's controls: theming, and enabling them.
    internal static class ToggleBinder { internal static void Set(bool value) { } }
    internal static class ListViewBinder { internal static void Bind(ListView list, bool fullRow) => list.FullRowSelect = fullRow; }
    internal static class ControlBinder { internal static void Bind(Control c) => VBotThemeManager.ApplyIfDark(c); }
    internal static class ContextBinder { internal static void Bind(Control c) { } }
    internal static class ViewStateChecker { internal static bool Check() => VBotThemeManager.IsDarkMode; }
    internal static class ControlEventDetacher { internal static void Detach(Control c, bool enable) => c.ForeColor = enable ? VBotThemeManager.ControlFore : SystemColors.GrayText; }
    internal static class ControlTypeChecker { internal static bool Check(Control c) => ViewStateChecker.Check(); }
    internal static class ResourceTextReader { internal static string Read(string key) => key; }
    internal static class ListViewExtensions { internal static ImageList StaticImageList { get; } = new ImageList(); }
    internal static class VBotAppearance { internal static bool IsDark() => VBotThemeManager.IsDarkMode; }
    internal static class VBotTheme { internal static Color GetWindowForeColour(VBotThemePalette palette) => palette.PrimaryText; }

    internal static class RenlaTraThemeManager
    {
        internal static bool IsDarkMode => VBotThemeManager.IsDarkMode;
        internal static (Color ForeColor, Color BackColor) Dark => (VBotThemeManager.Dark.PrimaryText, VBotThemeManager.Dark.WindowBackground);
    }

    /// <summary>Colour constants; each colour is in its name.</summary>
    internal static class S
    {
        internal static readonly Color C07_4D4D33 = Color.FromArgb(0x4D, 0x4D, 0x33), C07_383838 = Color.FromArgb(0x38, 0x38, 0x38), C07_A6A677 = Color.FromArgb(0xA6, 0xA6, 0x77), C07_605E5E = Color.FromArgb(0x60, 0x5E, 0x5E);
    }

    /// <summary>The masteries the buffing tab offers, and the buffs enabled among them.</summary>
    internal static class GlobalInformations
    {
        internal static List<uint> EnabledBuffs { get; } = Components.SkillMasteryHelper.GetSavedSkillIds();
        internal static List<RefSkillMastery> GetSkillMasteries(byte type) => Components.SkillMasteryHelper.GetSkillMasteries(type);
    }

    internal static class ConfigCache { internal static void UpdateEnabledSpells(List<uint> ids) => Components.SkillMasteryHelper.SaveSkillIds(ids); }

    internal static class ViewExtensions
    {
        internal static string FormatException(this Exception e) => e.ToString();
        internal static string GetIconIndex(this RefSkillMastery mastery, bool globalized) => Components.SkillMasteryHelper.BuildMasteryIconPath(mastery, globalized);
        internal static string GetName(this RefSkillMastery mastery) => mastery.Name;
        internal static bool TryGetImage(this IFileSystem files, string path, out IFile file) => files.TryGetFile(path, out file);
        internal static int FindIndex(this string text, Func<char, bool> match) => text == null ? -1 : Array.FindIndex(text.ToCharArray(), c => match(c));
    }
}
