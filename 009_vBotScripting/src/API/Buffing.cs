using System;
using System.Collections.Generic;
using System.Linq;
using vBot.Core;
using vBot.Core.Event;
using vBot.Core.Objects.Party;
using vBot.Core.Objects.Skill;

namespace vBot.Scripting.API
{
    /// <summary>
    /// Party buffing configuration exposed to vBot.Scripting scripts. Changes are stored in the
    /// player config and announced through the OnPartyBuffSettingsChanged event.
    /// </summary>
    public static class Buffing
    {
        /// <summary>
        /// Serialises each Load-modify-Save sequence on the member list, so two concurrent edits
        /// cannot overwrite each other's change. The simple setting properties are not locked.
        /// </summary>
        private static readonly object _lock = new object();

        private const string CfgMembers = "vBot.Party.BuffingMembers";
        private const string CfgRadius = "vBot.Party.Buffing.Radius";
        private const string CfgSelectedGroup = "vBot.Party.Buffing.SelectedGroup";
        private const string CfgHideLowerLevel = "vBot.Party.Buffing.HideLowerLevelSkills";
        private const string CfgMasterEnabled = "vBot.Party.Buffing.Enabled";
        private const string DefaultGroup = "Default";
        private const int DefaultRadius = 25;
        private const int MaxRadius = 150;

        public static bool Enabled
        {
            get { return PlayerConfig.Get<bool>(CfgMasterEnabled, true); }
            set
            {
                PlayerConfig.Set(CfgMasterEnabled, value);
                Apply();
            }
        }

        public static int Radius
        {
            // Clamped on read as well, so a stored 0 or 500 reads back as 1 or 150.
            get { return Math.Clamp(PlayerConfig.Get<int>(CfgRadius, DefaultRadius), 1, MaxRadius); }
            set
            {
                PlayerConfig.Set(CfgRadius, Math.Clamp(value, 1, MaxRadius));
                Apply();
            }
        }

        public static bool HideLowerLevelSkills
        {
            get { return PlayerConfig.Get<bool>(CfgHideLowerLevel, false); }
            set
            {
                PlayerConfig.Set(CfgHideLowerLevel, value);
                Apply();
            }
        }

        /// <summary>
        /// The group the member and buff methods below operate on. Defaults to "Default";
        /// blank values are ignored.
        /// </summary>
        public static string Group
        {
            // Read unlocked. Find and NewEntry read it again, so a change of group between calls
            // can move later edits to another group.
            get { return PlayerConfig.Get<string>(CfgSelectedGroup, DefaultGroup); }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;
                PlayerConfig.Set(CfgSelectedGroup, value);
                Apply();
            }
        }

        /// <summary>
        /// Names of the current party members.
        /// </summary>
        public static IEnumerable<string> GetMembers()
        {
            var members = Game.Party?.Members;
            if (members == null)
                return Array.Empty<string>();

            // Members with no name are skipped. The result is a list materialised at call time.
            return members
                .Where(m => m != null && !string.IsNullOrEmpty(m.Name))
                .Select(m => m.Name)
                .ToList();
        }

        /// <summary>
        /// Announces the buff settings as changed without modifying them.
        /// </summary>
        public static void Refresh()
        {
            Apply();
        }

        /// <summary>
        /// Buff skills available to the player.
        /// </summary>
        public static List<SkillInfoData> GetAvailableBuffs()
        {
            // The player's skills that are neither passive nor attacks.
            return (Game.Player?.Skills?.KnownSkills ?? new List<SkillInfo>())
                .Where(s => !s.IsPassive && !s.IsAttack).Select(s => new SkillInfoData(s)).ToList();
        }

        /// <summary>
        /// Skill IDs currently configured for a member. Returns an empty enumerable when the member
        /// has no entry or no buffs configured.
        /// </summary>
        public static IEnumerable<uint> GetMemberBuffs(string member)
        {
            if (string.IsNullOrEmpty(member))
                return Array.Empty<uint>();

            lock (_lock)
            {
                var entry = Find(Load(), member);
                // Returns a copy taken inside the lock.
                return entry?.Buffs == null ? Array.Empty<uint>() : entry.Buffs.ToList();
            }
        }

        /// <summary>
        /// Adds a skill to the member's configured list, creating the entry if it doesn't exist.
        /// Deduplicates. Returns false when the skill id or member name is invalid or the skill is
        /// already configured.
        /// </summary>
        public static bool AddBuff(string member, uint skillId)
        {
            // A skill id of 0 is rejected, matching SetMemberBuffs, which drops zeros.
            if (string.IsNullOrEmpty(member) || skillId == 0)
                return false;

            lock (_lock)
            {
                var list = Load();
                var entry = Find(list, member);
                if (entry == null)
                {
                    // A new entry is tagged with the current Group.
                    entry = NewEntry(member);
                    list.Add(entry);
                }

                if (entry.Buffs.Contains(skillId))
                    return false;

                entry.Buffs.Add(skillId);
                Save(list);
                return true;
            }
        }

        /// <summary>
        /// Convenience overload: resolves the skill name to its ID via the current player's
        /// skills before delegating to <see cref="AddBuff(string, uint)"/>.
        /// </summary>
        public static bool AddBuff(string member, string skillName)
        {
            // Name lookup needs a loaded player. Without one, this logs a warning and returns
            // false.
            var skill = Game.Player?.Skills?.GetSkillByName(skillName);
            if (skill == null)
            {
                Log.Warn($"Buffing.AddBuff: skill '{skillName}' not found");
                return false;
            }
            return AddBuff(member, skill.Id);
        }

        /// <summary>
        /// Removes a single skill from the member's configured list. Returns false if the member has
        /// no entry or the skill wasn't configured. The member entry itself stays even when its
        /// buff list is empty; drop one with <see cref="ClearMember(string)"/> to forget the name
        /// entirely.
        /// </summary>
        public static bool RemoveBuff(string member, uint skillId)
        {
            if (string.IsNullOrEmpty(member))
                return false;

            lock (_lock)
            {
                var list = Load();
                var entry = Find(list, member);
                if (entry == null || !entry.Buffs.Remove(skillId))
                    return false;

                Save(list);
                return true;
            }
        }

        /// <summary>
        /// Forgets a member entirely under the current <see cref="Group"/>, dropping both the name
        /// and any configured buffs. Returns false if the member has no entry in that group.
        /// </summary>
        public static bool ClearMember(string member)
        {
            if (string.IsNullOrEmpty(member))
                return false;

            var group = Group;
            lock (_lock)
            {
                var list = Load();
                // Matching is case-insensitive on both name and group. Every matching duplicate
                // within the group is removed.
                if (list.RemoveAll(m => string.Equals(m.Name, member, StringComparison.OrdinalIgnoreCase) &&
                                        string.Equals(m.Group, group, StringComparison.OrdinalIgnoreCase)) == 0)
                    return false;

                Save(list);
                return true;
            }
        }

        /// <summary>
        /// Removes every stored buff entry of the current <see cref="Group"/>. Returns false if that
        /// group had no entries.
        /// </summary>
        public static bool ClearAll()
        {
            var group = Group;
            lock (_lock)
            {
                var list = Load();
                if (list.RemoveAll(m => string.Equals(m.Group, group, StringComparison.OrdinalIgnoreCase)) == 0)
                    return false;

                Save(list);
                return true;
            }
        }

        /// <summary>
        /// Replaces a member's configured buff list wholesale in one shot (single save / Apply
        /// instead of N). Zero IDs are dropped and duplicates collapsed; the remaining order is
        /// preserved as-is.
        /// </summary>
        public static bool SetMemberBuffs(string member, IEnumerable<uint> skillIds)
        {
            if (string.IsNullOrEmpty(member))
                return false;

            // A null sequence counts as empty, which clears the buffs but keeps the entry.
            // Example: {5, 0, 7, 5} becomes {5, 7}.
            var cleaned = (skillIds ?? Array.Empty<uint>())
                .Where(id => id != 0)
                .Distinct()
                .ToList();

            lock (_lock)
            {
                var list = Load();
                var entry = Find(list, member);
                if (entry == null)
                {
                    entry = NewEntry(member);
                    list.Add(entry);
                }
                // Always saves, even when the list is unchanged, so this always fires the event
                // and returns true.
                entry.Buffs = cleaned;
                Save(list);
                return true;
            }
        }

        #region Internals

        /// <summary>
        /// Splits on ';' and drops empty pieces. Save adds no separator of its own, so the two
        /// round-trip only if each Serialize() output is already delimited by ';'. An unset config
        /// yields an empty list.
        /// </summary>
        private static List<BuffingPartyMember> Load()
        {
            var result = new List<BuffingPartyMember>();
            var raw = PlayerConfig.Get(CfgMembers, string.Empty);

            foreach (var chunk in raw.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    result.Add(new BuffingPartyMember(chunk));
                }
                catch
                {
                    // Malformed entry - skip rather than propagate; the next Save cleans it up
                }
            }

            return result;
        }

        /// <summary>
        /// Every save fires Apply, so each successful change is announced once.
        /// </summary>
        private static void Save(List<BuffingPartyMember> list)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var member in list)
                sb.Append(member.Serialize());

            PlayerConfig.Set(CfgMembers, sb.ToString());
            Apply();
        }

        private static BuffingPartyMember Find(List<BuffingPartyMember> list, string member)
        {
            var group = Group;
            // Matches case-insensitively on name and on the group that is current at call time.
            // Returns only the first match.
            return list.Find(m =>
                string.Equals(m.Name, member, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(m.Group, group, StringComparison.OrdinalIgnoreCase));
        }

        private static BuffingPartyMember NewEntry(string member)
        {
            return new BuffingPartyMember
            {
                Name = member,
                Group = Group,
                Buffs = new List<uint>()
            };
        }

        /// <summary>
        /// Announces changed buff settings through the OnPartyBuffSettingsChanged event.
        /// </summary>
        private static void Apply()
        {
            EventManager.FireEvent("OnPartyBuffSettingsChanged");
        }

        #endregion

        /// <summary>
        /// Emergency healing configuration.
        /// </summary>
        public static class EmergencyHealing
        {
            /// <summary>
            /// The Apply calls below resolve to Buffing.Apply, so healing changes fire the same
            /// OnPartyBuffSettingsChanged event.
            /// </summary>
            private const string CfgHealEnabled = "vBot.Party.Healing.Enabled";
            private const string CfgHealThreshold = "vBot.Party.Healing.HpThreshold";
            private const string CfgHealPrimary = "vBot.Party.Healing.PrimarySkillId";
            private const string CfgHealSecondary = "vBot.Party.Healing.SecondarySkillId";

            public static bool Enabled
            {
                get { return PlayerConfig.Get<bool>(CfgHealEnabled, false); }
                set { PlayerConfig.Set(CfgHealEnabled, value); Apply(); }
            }

            public static int HpThreshold
            {
                // Clamped only on write: setting 0 stores 1, and setting 250 stores 100. A value
                // stored by other means is read back unclamped. The default is 40.
                get { return PlayerConfig.Get<int>(CfgHealThreshold, 40); }
                set { PlayerConfig.Set(CfgHealThreshold, Math.Clamp(value, 1, 100)); Apply(); }
            }

            public static uint PrimarySkill
            {
                get { return PlayerConfig.Get<uint>(CfgHealPrimary, 0u); }
                set { PlayerConfig.Set(CfgHealPrimary, value); Apply(); }
            }

            public static uint SecondarySkill
            {
                get { return PlayerConfig.Get<uint>(CfgHealSecondary, 0u); }
                set { PlayerConfig.Set(CfgHealSecondary, value); Apply(); }
            }
        }
    }
}
