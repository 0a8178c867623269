using System.ComponentModel;
using System.Reflection;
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
    // The auto-form dialog's own members.
    internal static class ej { internal static void cdc(Form form) => Call(form, "InitializeComponent"); internal static object Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args); }
    internal static class ev { internal static string cea(AutoFormParty form, object value) => (string)ej.Call(form, "LootSharingToString", value); }
    internal static class gd { internal static bool cgq(AutoFormParty form, string text) => (bool)ej.Call(form, "SetLootMembersEnabled", text); }

    // The party-matching entry's settings (purpose, level range, title) as the dialog edits them.
    internal static class fh { internal static readonly fh.Settings Current = new Settings(); internal static Settings cey() => Current; internal class Settings { public MatchConfig beg; } }
    internal static class fi { internal static PartyPurpose cfa(ref MatchConfig c) => c.Purpose; }
    internal static class fo { internal static byte cfm(ref MatchConfig c) => c.MaxLevel; }
    internal static class fr { internal static byte cfs(ref MatchConfig c) => c.MinLevel; }
    internal static class fs { internal static string cfu(ref MatchConfig c) => c.DefaultName; }
    internal static class fu { internal static void cfy(ref MatchConfig c, PartyPurpose v) => c.Purpose = v; }
    internal static class fw { internal static void cgc(ref MatchConfig c, string v) => c.DefaultName = v; }
    internal static class fz { internal static void cgi(ref MatchConfig c, byte v) => c.MaxLevel = v; }
    internal static class ga { internal static void cgk(ref MatchConfig c, byte v) => c.MinLevel = v; }

    // The character: its item in a slot and its job.
    internal static class fa { internal static Player cek() => Game.Player; }
    internal static class fb { internal static CharacterInventory cem(Player p) => p?.Inventory; }
    internal static class fc { internal static InventoryItem ceo(CharacterInventory i, byte slot) => i?.GetItemAt(slot); }
    internal static class fd { internal static JobType ceq(Player p) => p?.JobType ?? JobType.None; }
    internal static class fe { internal static JobType ces(JobType t) => t; }
    internal static class fj { internal static Player cfc() => Game.Player; }
    internal static class fk { internal static string cfe(Player p) => p?.Name; }
    internal static class fl { internal static string cfg() => Environment.NewLine; }

    // Language and text.
    internal static class el { internal static bool cdg() => Language.IsLoaded; }
    internal static class em { internal static Translation cdi() => Language.Current; }
    internal static class en { internal static string cdk(object o) => o?.ToString(); }
    internal static class eo { internal static string cdm(string a, string b) => a + b; }
    internal static class ep { internal static string cdo(Translation t, string key) => t.Translate(key); }
    internal static class eq { internal static bool cdq(string s) => string.IsNullOrEmpty(s); }
    internal static class ew { internal static bool cec(string a, string b, StringComparison c) => string.Equals(a, b, c); }
    internal static class ii { internal static bool cky(string a, string b) => a == b; }
    internal static class fm { internal static string[] cfi(string s, string[] separators, StringSplitOptions o) => (s ?? "").Split(separators, o); }
    internal static class ft { internal static int cfw(object o) => Convert.ToInt32(o); }
    internal static class fp { internal static decimal cfo(byte b) => b; }
    internal static class fy { internal static byte cgg(decimal d) => (byte)d; }
    internal static class aas { internal static string dvk(RefSkill s) => s.GetRealName(); }

    // Controls: reading and setting their properties, as a designer does.
    internal static class ChildControlsProvider { internal static Control.ControlCollection cds(Control c) => c.Controls; }
    internal static class ControlAttacher { internal static void cde(Control c) => Attach(c); internal static void Attach(Control c) => vBot.Core.Theming.VBotThemeManager.ApplyIfDark(c); }
    internal static class ControlEnabler { internal static void ceu(Control c, bool v) => c.Enabled = v; }
    internal static class DisposableReleaser { internal static void ceg(IDisposable d) => d.Dispose(); }
    internal static class eu { internal static object cdy(Control c) => c.Tag; }
    internal static class gc { internal static object cgo(Control c) => c.Tag; }
    internal static class ih { internal static string ckw(Control c) => c.Name; }
    internal static class ez { internal static void cei(RadioButton r, bool v) => r.Checked = v; }
    internal static class fg { internal static bool cew(RadioButton r) => r.Checked; }
    internal static class gb { internal static bool cgm(RadioButton r) => r.Checked; }
    internal static class ij { internal static bool cla(RadioButton r) => r.Checked; }
    internal static class fn { internal static void cfk(Control c, string v) => c.Text = v; }
    internal static class fv { internal static string cga(Control c) => c.Text; }
    internal static class fq { internal static void cfq(NumericUpDown n, decimal v) => n.Value = v; }
    internal static class fx { internal static decimal cge(NumericUpDown n) => n.Value; }
    internal static class gf { internal static Button cgu() => new Button(); }
    internal static class gg { internal static GroupBox cgw() => new GroupBox(); }
    internal static class gh { internal static RadioButton cgy() => new RadioButton(); }
    internal static class gi { internal static Label cha() => new Label(); }
    internal static class gj { internal static NumericUpDown chc() => new NumericUpDown(); }
    internal static class gk { internal static TextBox che() => new TextBox(); }
    internal static class gl { internal static void chg(Control c) => c.SuspendLayout(); }
    internal static class gm { internal static void chi(Control c) => c.SuspendLayout(); }
    internal static class gn { internal static void chk(Button b, DialogResult r) => b.DialogResult = r; }
    internal static class go { internal static void chm(Control c, Point p) => c.Location = p; }
    internal static class gp { internal static void cho(Control c, string v) => c.Name = v; }
    internal static class gq { internal static void chq(Control c, Size v) => c.Size = v; }
    internal static class gr { internal static void chs(Control c, int v) => c.TabIndex = v; }
    internal static class gs { internal static void chu(ButtonBase b, bool v) => b.UseVisualStyleBackColor = v; }
    internal static class gt { internal static void chw(Control c, EventHandler h) => c.Click += h; }
    internal static class gu { internal static Color chy() => Color.Transparent; }
    internal static class gv { internal static void cia(Control c, Color v) => c.BackColor = v; }
    internal static class gw { internal static void cic(Control.ControlCollection c, Control v) => c.Add(v); }
    internal static class gx { internal static void cie(Control c, Padding v) => c.Padding = v; }
    internal static class gy { internal static void cig(Control c, bool v) => c.TabStop = v; }
    internal static class gz { internal static void cii(Control c, Padding v) => c.Margin = v; }
    internal static class ha { internal static void cik(Control c, bool v) => c.TabStop = v; }
    internal static class hb { internal static void cim(Control c, object v) => c.Tag = v; }
    internal static class hc { internal static void cio(RadioButton r, EventHandler h) => r.CheckedChanged += h; }
    internal static class hd { internal static void ciq(Control c, bool v) => c.AutoSize = v; }
    internal static class he { internal static Color cis(int r, int g, int b) => Color.FromArgb(r, g, b); }
    internal static class hf { internal static void ciu(Control c, Color v) => c.ForeColor = v; }
    internal static class hg { internal static Font ciw(string family, float size, FontStyle style, GraphicsUnit unit) => new Font(family, size, style, unit); }
    internal static class hh { internal static void ciy(Control c, Font v) => c.Font = v; }
    internal static class hi { internal static void cja(NumericUpDown n, decimal v) => n.Maximum = v; }
    internal static class hj { internal static void cjc(NumericUpDown n, decimal v) => n.Minimum = v; }
    internal static class hk { internal static void cje(Control c, Size v) => c.MinimumSize = v; }
    internal static class hl { internal static void cjg(TextBox t, int v) => t.MaxLength = v; }
    internal static class hm { internal static void cji(TextBox t, bool v) => t.Multiline = v; }
    internal static class hn { internal static void cjk(TextBox t, HorizontalAlignment v) => t.TextAlign = v; }
    internal static class ho { internal static void cjm(TextBox t, bool v) => t.WordWrap = v; }
    internal static class hp { internal static void cjo(Form f, IButtonControl v) => f.AcceptButton = v; }
    internal static class hq { internal static void cjq(Form f, SizeF v) => f.AutoScaleDimensions = v; }
    internal static class hr { internal static void cjs(Form f, AutoScaleMode v) => f.AutoScaleMode = v; }
    internal static class hs { internal static void cju(Form f, IButtonControl v) => f.CancelButton = v; }
    internal static class ht { internal static void cjw(Form f, Size v) => f.ClientSize = v; }
    internal static class hu { internal static Control.ControlCollection cjy(Control c) => c.Controls; }
    internal static class hv { internal static void cka(Form f, FormBorderStyle v) => f.FormBorderStyle = v; }
    internal static class hw { internal static void ckc(Form f, bool v) => f.MaximizeBox = v; }
    internal static class hx { internal static void cke(Form f, bool v) => f.MinimizeBox = v; }
    internal static class hy { internal static void ckg(Control c, string v) => c.Name = v; }
    internal static class hz { internal static void cki(Form f, bool v) => f.ShowInTaskbar = v; }
    internal static class ia { internal static void ckk(Form f, FormStartPosition v) => f.StartPosition = v; }
    internal static class ib { internal static void ckm(Form f, EventHandler h) => f.Shown += h; }
    internal static class ic { internal static void cko(Control c, bool v) => c.ResumeLayout(v); }
    internal static class id { internal static void ckq(Control c) => c.PerformLayout(); }
    internal static class ie { internal static void cks(Control c, bool v) => c.ResumeLayout(v); }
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
