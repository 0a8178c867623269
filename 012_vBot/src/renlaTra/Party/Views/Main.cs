/*
 * Fills and refreshes the party and buffing list views, and saves presets, buffing members, the
 * delay and the loot order through PlayerConfig. Buffing members are parsed one by one from a
 * stored string, then merged and sorted by RefreshMembers. SaveMembers writes them back, saves the
 * config, recounts presets and refreshes the party list. LoadPresets rebuilds the preset list and
 * stores the chosen item in selectedItem, which FindMemberByName uses as its group filter.
 * RefreshPartyList moves itself onto the UI thread and keeps the previous selection before showing
 * that member's buffs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Controls;
using vBot.Core.Extensions;
using vBot.Core.Objects.Party;
using vBot.Core.Objects.Skills;
using vBot.Party.Extensions;
using vBot.Party.Models;


namespace vBot.Party.Views
{
    public partial class Main : DoubleBufferedControl
    {
        #region Methods

        public void AddMember(PartyMember member)
        {
            // The member's name is both the item key and its text, so a member whose name is
            // already listed is not added a second time.
            if (memberListView.Items.ContainsKey(member?.Name))
                return;

            ListViewItem item = memberListView.Items.Add(member.Name, member.Name, 0);
            // Turned off so that the gray colour set on the guild sub-item below applies to that
            // cell only, not to the whole row.
            item.UseItemStyleForSubItems = false;
            // The item's Tag keeps the member object so it can be read back from the list item
            // later.
            item.Tag = member;
            item.SubItems.Add(member.Level.ToString());

            if (string.IsNullOrEmpty(member.Guild))
                item.SubItems.Add(GetNoGuildText()).ForeColor = Color.Gray;
            else
                item.SubItems.Add(member.Guild);

            // Example: with no first mastery and a second one, the text stays as the no-mastery
            // text, then the separator and the second mastery's name are appended.
            RefSkillMastery firstMastery = Game.ReferenceManager.GetRefSkillMastery(member.MasteryId1);
            RefSkillMastery secondMastery = Game.ReferenceManager.GetRefSkillMastery(member.MasteryId2);
            string region = Game.ReferenceManager.GetTranslation(member.Position.Region.ToString());
            string masteries = GetNoMasteryText();

            if (firstMastery != null)
                masteries = firstMastery.Name;

            if (secondMastery != null)
                masteries = masteries + StringLookup.bum(39330) + secondMastery.Name;

            item.SubItems.Add(masteries);
            item.SubItems.Add(region);
            UpdateMemberItem(item, member);
        }

        /// <summary>
        /// A null name becomes an empty string and any other name is trimmed, so " Ann " gives
        /// "Ann".
        /// </summary>
        private static string NormalizeName(string name)
        {
            string result = name?.Trim();
            if (result == null)
                result = string.Empty;

            return result;
        }

        /// <summary>
        /// Null or empty input gives the lookup fallback text. A name of only spaces is not empty,
        /// so it trims down to an empty string, which LoadPresets then skips.
        /// </summary>
        private static string DescribeBuffName(string name)
        {
            if (!string.IsNullOrEmpty(name))
                return name.Trim();

            return StringLookup.bum(39301);
        }

        /// <summary>
        /// Takes the text of the selected preset item. If there is no selection it falls back to
        /// the stored setting or its default, and the result goes through DescribeBuffName.
        /// </summary>
        private string GetSelectedPresetName()
        {
            string name = selectedItem?.Text;
            if (name == null)
                name = PlayerConfig.Get<string>(StringLookup.bum(39314), StringLookup.bum(39283));

            return DescribeBuffName(name);
        }

        private BuffingPartyMember FindMemberByName(string name)
        {
            NameGroupFilter filter = new NameGroupFilter();
            filter.nameFilter = NormalizeName(name);
            // A blank name returns null before any member is checked.
            if (string.IsNullOrEmpty(filter.nameFilter))
                return null;

            filter.groupFilter = GetSelectedPresetName();
            // Returns the first buffing member that MatchesFilter accepts for both the normalized
            // name and the current preset name.
            return buffingMembers.FirstOrDefault(new Func<BuffingPartyMember, bool>(filter.MatchesFilter));
        }

        private List<PartyMember> GetEligibleMembers()
        {
            // Returns an empty list, not null, when there is no player or no party member
            // collection.
            if (Game.Player == null || Game.Party?.Members == null)
                return new List<PartyMember>();

            return Game.Party.Members
                .Where(new Func<PartyMember, bool>(DelegateCache.Instance.IsEligibleMember))
                .ToList();
        }

        /// <summary>
        /// Drops hidden entries, then groups members by key ignoring case so that keys differing
        /// only in case merge into one member. The result is sorted by group, then by name, both
        /// ignoring case.
        /// </summary>
        private void RefreshMembers()
        {
            buffingMembers = buffingMembers
                .Where(new Func<BuffingPartyMember, bool>(DelegateCache.Instance.IsNotHidden))
                .GroupBy(new Func<BuffingPartyMember, string>(DelegateCache.Instance.GetMemberKey), StringComparer.OrdinalIgnoreCase)
                .Select(new Func<IGrouping<string, BuffingPartyMember>, BuffingPartyMember>(DelegateCache.Instance.MergeMembers))
                .OrderBy(new Func<BuffingPartyMember, string>(DelegateCache.Instance.GetGroup), StringComparer.OrdinalIgnoreCase)
                .ThenBy(new Func<BuffingPartyMember, string>(DelegateCache.Instance.GetName), StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        private void ShowMemberBuffs()
        {
            // The list is cleared first, so old buffs disappear even when the method returns
            // early.
            activeSkillList.Items.Clear();
            if (availableListView.SelectedItems.Count == 0)
                return;

            string name = availableListView.SelectedItems[0].Name;
            BuffingPartyMember member = FindMemberByName(name);
            if (member == null)
                return;

            foreach (uint skillId in member.Buffs)
            {
                BuffSearchState search = new BuffSearchState();
                search.SkillId = skillId;

                // Each buff id is looked up in the api list, and ids with no matching item are
                // skipped.
                ListViewItem source = api.Items.Cast<ListViewItem>()
                    .FirstOrDefault(new Func<ListViewItem, bool>(search.MatchesSkillId));
                if (source == null)
                    continue;

                // The item is cloned so the source list keeps its own item. The clone loses its
                // second column before it is shown.
                ListViewItem item = (ListViewItem)source.Clone();
                item.SubItems.RemoveAt(1);
                activeSkillList.Items.Add(item);
            }
        }

        private string[] LoadPresetNames()
        {
            // The separator character comes from ValueLookup, and SavePresetNames writes the same
            // character.
            return PlayerConfig.GetArray<string>(StringLookup.bum(39243), (char)ValueLookup.bus(33));
        }

        private void SavePresetNames()
        {
            string key = StringLookup.bum(39243);
            IEnumerable<ListViewItem> items = assignedListView.Items.Cast<ListViewItem>();
            PlayerConfig.SetArray<string>(key, items.Select(new Func<ListViewItem, string>(DelegateCache.Instance.GetItemName)), ((char)ValueLookup.bus(33)).ToString());
        }

        private void LoadPresets()
        {
            string selectedName = PlayerConfig.Get<string>(StringLookup.bum(39217), StringLookup.bum(39186));

            // The set ignores case, so preset and group names that differ only in case show up
            // once. The default group is always added.
            HashSet<string> groups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            groups.Add(StringLookup.bum(39186));

            string[] presets = LoadPresetNames();
            for (int i = 0; i < presets.Length; i++)
            {
                string preset = DescribeBuffName(presets[i]);
                if (!string.IsNullOrEmpty(preset))
                    groups.Add(preset);
            }

            foreach (string group in buffingMembers.Select(new Func<BuffingPartyMember, string>(DelegateCache.Instance.GetGroupLabel)))
            {
                if (!string.IsNullOrEmpty(group))
                    groups.Add(group);
            }

            // The handler is detached while items are cleared and reselected so those changes
            // don't fire OnPresetSelectionChanged. It is attached again after the rebuild.
            assignedListView.SelectedIndexChanged -= OnPresetSelectionChanged;
            assignedListView.Items.Clear();

            ListViewItem selectedPreset = null;
            // Sorted by the integer key from IsNotDefaultGroup, then by name ignoring case.
            IOrderedEnumerable<string> orderedGroups = groups
                .OrderBy(new Func<string, int>(DelegateCache.Instance.IsNotDefaultGroup))
                .ThenBy(new Func<string, string>(DelegateCache.Instance.Identity), StringComparer.OrdinalIgnoreCase);

            foreach (string groupName in orderedGroups)
            {
                GroupFilter filter = new GroupFilter();
                filter.groupName = groupName;

                ListViewItem item = assignedListView.Items.Add(filter.groupName, filter.groupName, 0);
                // The second column shows how many buffing members belong to this group.
                int count = buffingMembers.Count(new Func<BuffingPartyMember, bool>(filter.MatchesGroup));
                item.SubItems.Add(count.ToString());

                if (string.Equals(filter.groupName, selectedName, StringComparison.OrdinalIgnoreCase))
                    selectedPreset = item;
            }

            // If the stored selection no longer exists, the first item is selected instead.
            if (selectedPreset == null)
                selectedPreset = assignedListView.Items.Cast<ListViewItem>().FirstOrDefault();

            if (selectedPreset != null)
            {
                selectedPreset.Selected = true;
                selectedPreset.Focused = true;
                selectedItem = selectedPreset;
                // The chosen preset is saved so the next load selects it again.
                PlayerConfig.Set<string>(StringLookup.bum(39217), selectedPreset.Name);
            }
            else
            {
                selectedItem = new ListViewItem(StringLookup.bum(39186));
            }

            assignedListView.SelectedIndexChanged += OnPresetSelectionChanged;
            RefreshSelectedPreset();
        }

        /// <summary>
        /// Recomputes each preset's member count. It adds the second column first for items that
        /// don't have one, because that column is written by index.
        /// </summary>
        private void UpdateBuffCounts()
        {
            foreach (ListViewItem listItem in assignedListView.Items)
            {
                ItemGroupFilter filter = new ItemGroupFilter();
                filter.Item = listItem;

                if (filter.Item.SubItems.Count < 2)
                    filter.Item.SubItems.Add(StringLookup.bum(39539));

                int count = buffingMembers.Count(new Func<BuffingPartyMember, bool>(filter.MatchesItemGroup));
                filter.Item.SubItems[1].Text = count.ToString();
            }
        }

        private void LoadBuffingMembers()
        {
            List<BuffingPartyMember> members = new List<BuffingPartyMember>();

            // An empty stored value gives no entries, and RemoveEmptyEntries skips blank segments
            // between separators.
            string data = PlayerConfig.Get<string>(StringLookup.bum(39514), string.Empty);
            string[] entries = data.Split(new char[] { (char)ValueLookup.bus(34) }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < entries.Length; i++)
            {
                string entry = entries[i];
                // An entry that fails to parse is logged and skipped, and the remaining entries
                // still load.
                try
                {
                    members.Add(BuffingPartyMember.Parse(entry));
                }
                catch (Exception ex)
                {
                    Log.Debug(StringLookup.bum(39478) + entry + StringLookup.bum(39935) + ex.Message);
                }
            }

            // The parsed list replaces the old one and is then merged and sorted like any other
            // update.
            buffingMembers = members;
            RefreshMembers();
        }

        private void LoadIntervalSetting()
        {
            // The stored delay, which defaults to 25, is clamped to a range starting at 1. An
            // out-of-range value is written back, so a stored 0 becomes 1.
            int delay = Math.Clamp(PlayerConfig.Get<int>(StringLookup.bum(39889), 25), 1, ValueLookup.bus(36));
            if (PlayerConfig.Get<int>(StringLookup.bum(39889), 25) != delay)
                PlayerConfig.Set<int>(StringLookup.bum(39889), delay);

            // The handler is detached while the control is set so the change isn't saved again as
            // if the user had made it.
            delayUpDown.ValueChanged -= SaveDelaySetting;
            delayUpDown.Value = delay;
            delayUpDown.ValueChanged += SaveDelaySetting;
        }

        private void SaveMembers()
        {
            // Merging and sorting first means the saved text holds one line per unique member, in
            // display order.
            RefreshMembers();

            StringBuilder builder = new StringBuilder();
            foreach (BuffingPartyMember member in buffingMembers)
                builder.AppendLine(member.ToString());

            PlayerConfig.Set<string>(StringLookup.bum(39514), builder.ToString());

            PlayerConfig.Save();
            // Counts are updated only after the members are saved, so they match the stored data.
            UpdateBuffCounts();
            Log.Notify(StringLookup.bum(39782));
            RefreshPartyList();
        }

        private void SaveOrder()
        {
            string key = StringLookup.bum(39720);
            IEnumerable<ListViewItem> items = lootList.Items.OfType<ListViewItem>();
            // The loot list is saved in its current on-screen order, one label per item, and the
            // config is saved right away.
            PlayerConfig.SetArray<string>(key, items.Select(new Func<ListViewItem, string>(DelegateCache.Instance.GetItemLabel)).ToArray(), StringLookup.bum(33962));
            PlayerConfig.Save();
        }

        private void RefreshPartyList()
        {
            // A call from another thread runs itself again through Invoke on the UI thread. If
            // that fails, the error is logged and the method returns.
            if (InvokeRequired)
            {
                try
                {
                    Invoke(new Action(RefreshPartyList));
                }
                catch (Exception ex)
                {
                    Log.Debug(StringLookup.bum(33956) + ex.Message);
                }

                return;
            }

            Log.Debug($"{StringLookup.bum(33922)}{(buffingMembers == null ? 0 : buffingMembers.Count)}");

            // The selected name is recorded before the list is cleared, then matched again
            // ignoring case when the items are re-added.
            string selectedName = availableListView.SelectedItems.Count > 0
                ? availableListView.SelectedItems[0].Name
                : null;

            availableListView.Items.Clear();
            activeSkillList.Items.Clear();

            foreach (PartyMember member in GetEligibleMembers())
            {
                ListViewItem item = availableListView.Items.Add(member.Name, member.Name, 0);
                item.Tag = member;
                item.SubItems.Add(member.Level.ToString());

                if (!string.IsNullOrEmpty(selectedName) && string.Equals(selectedName, member.Name, StringComparison.OrdinalIgnoreCase))
                {
                    item.Selected = true;
                    item.Focused = true;
                }
            }

            // If the previous selection is gone, the first member is selected so there is always a
            // current member when the list is not empty.
            if (availableListView.Items.Count > 0 && availableListView.SelectedItems.Count == 0)
                availableListView.Items[0].Selected = true;

            // ShowMemberBuffs reads the current selection, so it must run after the selection is
            // restored.
            ShowMemberBuffs();
            UpdateButtonStates();
        }

        private void ScheduleUpdate(byte partyIndex = 0)
        {
            // The party index and this control are packed into the DeferredAction, and its
            // LoadPartyList runs on the thread pool. The task is not awaited, so the method
            // returns at once.
            DeferredAction action = new DeferredAction();
            action.PartyIndex = partyIndex;
            action.Owner = this;
            Task.Run(new Action(action.LoadPartyList));
        }

        #endregion
    }
}
