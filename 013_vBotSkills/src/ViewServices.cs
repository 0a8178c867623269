using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;
using vBot.Core.Event;
using vBot.Core.Objects.Skill;
using vBot.Core.Theming;

// The services the Skills view calls, under the names it calls them: each reads the character's
// skills (Game.Player.Skills) and the reference data (Game.ReferenceManager).

namespace vBot.Skills
{
    /// <summary>The character's skills as the view lists them, and the choices the view makes.</summary>
    internal static class SkillsService
    {
        private static SkillInfo generic;

        /// <summary>The generic entry (the basic attack), saved as uint.MaxValue.</summary>
        internal static SkillInfo GenericSpellInfo => generic ??= new SkillInfo(uint.MaxValue, true) { IsBasicAttack = true };

        /// <summary>The first skill picked in the view (none: null).</summary>
        internal static SkillInfo FirstSkill { get; set; }

        /// <summary>The attack spell picked in the view.</summary>
        internal static SkillInfo AttackSpell { get; set; }

        /// <summary>The character's skill of this id, else one made from the reference data; null when neither knows it.</summary>
        internal static SkillInfo SpellInfo(Game.ClientVersion version, uint id) =>
            Game.Player?.Skills.GetSkillById(id) ?? (Game.ReferenceManager?.GetRefSkill(id) != null ? new SkillInfo(id, true) : null);

        internal static void FillMonsterList(vBot.Core.Client.ClientService client, ref List<SkillInfo> spells, bool enabledOnly) =>
            spells = AttackTargetList(client.ClientVersion).Where(s => !enabledOnly || s.Enabled).ToList();

        /// <summary>The character's known skills.</summary>
        internal static IEnumerable<SkillInfo> AttackTargetList(Game.ClientVersion version) =>
            Game.Player?.Skills.KnownSkills.ToList() ?? new List<SkillInfo>();
    }

    /// <summary>The filters and keys the view's lists and combos use.</summary>
    internal sealed class Comparers
    {
        internal static readonly Comparers Instance = new();

        /// <summary>An attack spell: a skill cast on monsters or players.</summary>
        internal bool IsCastableSkill(SkillInfo skill) => skill.Record is { } r && (r.TargetGroup_Enemy_M || r.TargetGroup_Enemy_P);

        internal bool IsEnabledSkill(SkillInfo skill) => skill.Enabled && skill.Record != null;

        internal bool TargetsDeadBodyNotEnemy(SkillInfo skill) => skill.Record is { TargetEtc_SelectDeadBody: true, TargetGroup_Enemy_M: false };

        internal string BuildSkillKey(SkillInfo skill) => $"{skill.Id}:{skill.Record?.Basic_Code}";

        internal uint GetSkillIdOfItem(ListViewItem item) => item.Tag is SkillInfo skill ? skill.Id : 0;

        internal uint GetSkillIdFromItem(ListViewItem item) => GetSkillIdOfItem(item);
    }

    internal static class SkillInfoBaseFactory
    {
        internal static RefSkill Create(SkillInfo skill) => skill.Record;
    }

    /// <summary>An entry of the attack-spell combo.</summary>
    internal sealed class PresetItem
    {
        public byte Level { get; set; }

        public RefSkill Skill { get; set; }

        public override string ToString() => $"{Skill} (Lv. {Level})";
    }

    internal static class GlobalMethods
    {
        internal static void Write(string message) => Log.Notify(message);

        internal static void Debug(string message) => Log.Debug(message);
    }

    /// <summary>The perk's type is its group.</summary>
    internal static class ItemReader
    {
        internal static uint GetType(ItemPerk perk) => perk.Group;
    }

    internal static class Manager
    {
        internal static ItemPerkManager ItemPerk { get; } = new();
    }

    internal sealed class ItemPerkManager
    {
        internal ItemPerkConfig GetConfig(ObjectCountry race) => new();
    }

    /// <summary>A perk the character received, by the id of its reference item.</summary>
    internal sealed class ItemPerkConfig
    {
        internal ItemPerk GetPerk(uint id)
        {
            var perk = new ItemPerk();
            perk.SetId(id);
            return perk;
        }
    }

    /// <summary>The local character (Game.Player) and the ids of its skills it can use (not passive).</summary>
    internal static class GameClient
    {
        internal static Player LocalPlayer => Game.Player;

        internal static class SkillFilter
        {
            internal static IEnumerable<uint> GetAllowedIds() =>
                Game.Player?.Skills.KnownSkills.Where(s => !s.IsPassive).Select(s => s.Id) ?? Enumerable.Empty<uint>();
        }
    }

    /// <summary>The theme (VBotThemeManager) under the name the view calls.</summary>
    internal static class RenlaTraThemeManager
    {
        internal static bool IsDarkMode => VBotThemeManager.IsDarkMode;

        internal static (Color Text, Color Background) Dark => (VBotThemeManager.Dark.Foreground, VBotThemeManager.Dark.Background);
    }

    /// <summary>A properties window takes the program's theme.</summary>
    internal static class FormHandlerRegistrar
    {
        internal static void Register(Form form) => VBotThemeManager.ApplyIfDark(form);
    }

    internal static class RenlaTraEvents
    {
        internal static void RaiseAliasSkillWheelUpdated() => EventManager.FireEvent("OnSkillWheelUpdated");
    }

    /// <summary>The single skills the skill wheel uses; emptied when their skill goes.</summary>
    internal static class SkillWheel
    {
        internal static SkillInfo StackablePotion { get; set; }

        internal static SkillInfo AttackPotion { get; set; }

        internal static SkillInfo PartyAliveSkill { get; set; }

        internal static SkillInfo CanLootSkill { get; set; }

        internal static SkillInfo PartyAllyBuffSkill { get; set; }
    }

    internal enum SkillParameterName
    {
        SkillType = 1,
    }

    /// <summary>The reference skill's texts and keys the view sorts and shows by.</summary>
    internal static class RefSkillExtensions
    {
        internal static string GetSkillDescription(this RefSkill skill) => $"{skill} [{skill.ID}] Lv. {skill.Basic_Level}";

        internal static string GetGroupTypeAsString(this RefSkill skill) => skill.Basic_Group ?? string.Empty;

        internal static string GetKey(this RefSkill skill) => skill.Basic_Code ?? string.Empty;

        internal static uint GetClientId(this RefSkill skill) => skill.ID;

        /// <summary>The numbers of Params in order (its other words are skipped).</summary>
        internal static List<int> GetParams(this RefSkill skill) =>
            (skill.Params ?? string.Empty).Split(new[] { '|', ',', ':', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => int.TryParse(p, out int value) ? (int?)value : null).Where(p => p.HasValue).Select(p => p.Value).ToList();

        /// <summary>The number after a parameter's id in Params, else 0.</summary>
        internal static int GetParam(this string parameters, int id)
        {
            var values = new RefSkill { Params = parameters }.GetParams();
            int index = values.IndexOf(id);
            return index >= 0 && index + 1 < values.Count ? values[index + 1] : 0;
        }
    }
}

namespace vBot.Core.Client
{
    /// <summary>The client the program works with (Game.ClientType).</summary>
    internal static class ModulesService
    {
        internal static ClientService ClientService { get; } = new();
    }

    internal sealed class ClientService
    {
        internal Game.ClientVersion ClientVersion => Game.ClientType;
    }
}

namespace vBot.Core.Client.ReferenceObjects
{
    internal static class RefSkills
    {
        /// <summary>The reference skill of an id the server sent.</summary>
        internal static RefSkill GetSpellFromServerOpcode(uint id) => Game.ReferenceManager?.GetRefSkill(id);
    }
}
