/*
 * Event handlers and helpers on the party view keep the in-memory buffingMembers list, a set of
 * records keyed by member name and group, in step with three list views and the player
 * configuration. Members are added or merged from buff entries or the selected group, removed by
 * name or by group, and every change is followed by BuildLVPartyMembers. When the buffing tab is
 * shown, BuildpartyBuffing and SetAutobuff are also called. Settings handlers write to
 * PlayerConfig, then call ApplyListenerSettings and SaveSettings in that order, and most of them
 * skip persisting until isReady is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using vBot.Core.Theming;
using vBot.Core.Objects.Party;
using vBot.Core.Controls;
using vBot.Core;

namespace vBot.Party.Views
{
    public partial class Main : DoubleBufferedControl
    {
        /// <summary>
        /// Adds a buffing record for the member under the group returned by NormalizeGroupName, or
        /// merges the entry's buff ids into the record already held for that name and group. It
        /// then refreshes the views, shows a summary box and logs. Any exception is logged and
        /// shown as a warning rather than rethrown.
        /// </summary>
        private void UpsertBuffMember(PartyMember member, BuffEntry entry)
        {
            try
            {
                if (member == null || entry == null)
                {
                    return;
                }

                string group = NormalizeGroupName();
                var existing = buffingMembers.FirstOrDefault(m => m.Name == member.Name && m.Group == group);

                if (existing == null)
                {
                    // The buff list is built as a new List from entry.BuffIds, so later merges
                    // into this record do not add to the entry's own collection.
                    var newMember = new BuffingPartyMember
                    {
                        Name = member.Name,
                        Group = group,
                        Buffs = new List<uint>(entry.BuffIds)
                    };
                    buffingMembers.Add(newMember);
                }
                else
                {
                    // Merging skips ids already present. For example, existing buffs {1, 2} merged
                    // with entry ids {2, 3} give {1, 2, 3}.
                    foreach (uint id in entry.BuffIds)
                    {
                        if (!existing.Buffs.Contains(id))
                        {
                            existing.Buffs.Add(id);
                        }
                    }
                }

                BuildLVPartyMembers();

                // The buffing panel is rebuilt only when the buffing tab is visible and the
                // selected group matches the one just changed, using ordinal, case-sensitive
                // equality. Otherwise only the member list is redrawn.
                if (mainTabs.SelectedTab == partyTab2)
                {
                    string normalizedNewGroup = group;
                    string normalizedCurrentGroup = selectedItem?.Text;

                    if (string.Equals(normalizedNewGroup, normalizedCurrentGroup))
                    {
                        BuildpartyBuffing();
                        SetAutobuff();
                    }
                }

                // The count is the number of ids in the entry, not the merged total, so after the
                // merge above it reports 2 while the record holds 3.
                int count = entry.BuffIds.Count;

                string message = $"{StringLookup.bum(34942)}{entry.DisplayName}{StringLookup.bum(34951)}{member.Name}{StringLookup.bum(34881)}{StringLookup.bum(35010)}{entry.Source}{StringLookup.bum(34909)}{StringLookup.bum(35026)}{count}{StringLookup.bum(34909)}{StringLookup.bum(34892)}{group}{StringLookup.bum(35304)}";
                MessageBox.Show(message + StringLookup.bum(34911), StringLookup.bum(34818), MessageBoxButtons.OK, MessageBoxIcon.Information);

                Log.Write(LogCategory.Party, $"{StringLookup.bum(35002)}{entry.DisplayName}{StringLookup.bum(34951)}{member.Name}{StringLookup.bum(34966)}{group}{StringLookup.bum(34922)}{count}{StringLookup.bum(34918)}");
            }
            catch (Exception exception)
            {
                Log.Error($"{StringLookup.bum(35307)}{(entry != null ? entry.Name : null)}{StringLookup.bum(35264)}{member?.Name}{StringLookup.bum(35294)}{exception.Message}");
                MessageBox.Show(StringLookup.bum(35289) + exception.Message, StringLookup.bum(35257), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Styles one row of the member list from the buff count of the matching record. It
        /// marshals itself onto the UI thread first, because list view items may only be touched
        /// there.
        /// </summary>
        private void RefreshListItem(ListViewItem item, PartyMember member)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<ListViewItem, PartyMember>(RefreshListItem), item, member);
                return;
            }

            try
            {
                if (member == null || item == null)
                {
                    return;
                }

                // The record is looked up by member name alone, so the group does not affect the
                // count. A member with no record is treated as having zero buffs.
                BuffingPartyMember memberwithBuff = GetBuffingMember(member.Name);
                int memberBuffCount = memberwithBuff == null ? 0 : memberwithBuff.Buffs.Count;

                item.Text = member.Name;

                if (memberBuffCount > 0)
                {
                    item.ForeColor = Color.Green;
                    // The font is assigned only when it differs, which avoids redundant property
                    // writes on rows that already have it.
                    if (item.Font != highlightFont)
                    {
                        item.Font = highlightFont;
                    }
                    item.ToolTipText = $"{StringLookup.bum(35208)}{memberBuffCount}";
                }
                else
                {
                    // Rows without buffs use the theme's foreground in dark mode and the system
                    // grey text colour otherwise. The background below follows the same dark or
                    // light choice for every row.
                    item.ForeColor = RenlaTraThemeManager.IsDarkMode ? RenlaTraThemeManager.Dark.ForeColor : SystemColors.GrayText;
                    if (item.Font != memberListView.Font)
                    {
                        item.Font = memberListView.Font;
                    }
                    item.ToolTipText = StringLookup.bum(35230);
                }

                item.BackColor = RenlaTraThemeManager.IsDarkMode ? RenlaTraThemeManager.Dark.BackColor : SystemColors.Window;
            }
            catch (Exception ex)
            {
                string memberName = member?.Name ?? StringLookup.bum(35173);
                string itemText = item?.Text ?? StringLookup.bum(35173);
                Log.Info($"{StringLookup.bum(35196)}{memberName}{StringLookup.bum(35110)}{itemText}{StringLookup.bum(35119)}{ex}");
            }
        }

        /// <summary>
        /// Restyles every row whose Tag holds a PartyMember. Rows with any other tag, or no tag,
        /// are left unchanged.
        /// </summary>
        private void RefreshMemberList2()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(RefreshMemberList2));
                return;
            }

            try
            {
                foreach (ListViewItem item in memberListView.Items)
                {
                    if (item?.Tag is PartyMember mgClass)
                    {
                        RefreshListItem(item, mgClass);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{StringLookup.bum(35127)}{ex}");
            }
        }

        private void OnRefreshClick(object sender, EventArgs e)
        {
            SetAutobuff();
        }

        /// <summary>
        /// Asks for a group name and adds it to the assigned list unless a row with that text
        /// already exists, compared case-insensitively.
        /// </summary>
        private void HandleAddGroupClick(object sender, EventArgs e)
        {
            using (var input = new InputDialog("Please enter a name for the group that will use this buff list", "Add Group", "", InputDialog.InputType.Text))
            {
                if (input.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                string targetGroup = input.Value;
                ListViewItem existingGroupItem = assignedListView.Items.Cast<ListViewItem>().FirstOrDefault(item => string.Equals(item.Text, targetGroup, StringComparison.OrdinalIgnoreCase));

                // For an existing group, the row is only checked and selected, and SaveGroupList
                // is not called.
                if (existingGroupItem != null)
                {
                    existingGroupItem.Checked = true;
                    existingGroupItem.Selected = true;
                    return;
                }

                // The name is used as both the item key and the text, with image index 0. One
                // subitem is added before the list is saved.
                var newItem = assignedListView.Items.Add(targetGroup, targetGroup, 0);
                newItem.SubItems.Add(StringLookup.bum(35545));
                newItem.Checked = true;
                SaveGroupList();
            }
        }

        /// <summary>
        /// Removes the first selected group from the assigned list. If no buffing records use the
        /// group, it is removed and saved at once without asking.
        /// </summary>
        private void HandleRemoveMemberClick(object sender, EventArgs e)
        {
            if (assignedListView.SelectedItems.Count == 0)
            {
                return;
            }

            ListViewItem removeGroup = assignedListView.SelectedItems[0];
            string groupName = removeGroup.Text;
            // Group matching here is exact and case-sensitive, unlike the case-insensitive check
            // in HandleAddGroupClick.
            int memberCount = buffingMembers.Count(m => m.Group == groupName);

            if (memberCount == 0)
            {
                removeGroup.Remove();
                SaveGroupList();
                return;
            }

            if (MessageBox.Show(this, string.Format(StringLookup.bum(35547), memberCount), StringLookup.bum(35499), MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // A group whose name equals this lookup string keeps its row, but its member
                // records are still deleted below.
                if (groupName != StringLookup.bum(35491))
                {
                    removeGroup.Remove();
                }

                bool removed = buffingMembers.RemoveAll(m => m.Group == groupName) > 0;
                SaveGroupList();
                BuildLVPartyMembers();

                if (removed)
                {
                    SetAutobuff();
                }
            }
        }

        /// <summary>
        /// Removes every buffing record whose name matches the selected row, across all groups. The
        /// views are rebuilt only if at least one record was removed.
        /// </summary>
        private void HandleRemoveFromListClick(object sender, EventArgs e)
        {
            if (availableListView.SelectedItems.Count == 0)
            {
                return;
            }

            if (MessageBox.Show(this, StringLookup.bum(35515), StringLookup.bum(35424), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                ListViewItem item = availableListView.SelectedItems[0];
                string name = item.Text;

                if (buffingMembers.RemoveAll(member => member.Name == name) > 0)
                {
                    // The active skill list is cleared before BuildpartyBuffing repopulates the
                    // buffing panel.
                    activeSkillList.Items.Clear();
                    BuildpartyBuffing();
                    BuildLVPartyMembers();
                    SetAutobuff();
                }
            }
        }

        private void HandleDebugCheckChanged(object sender, EventArgs e)
        {
            // The dependent text box is enabled before the isReady check, so its state follows the
            // checkbox during loading too. Values are persisted only once loading has finished.
            groupTextBox.Enabled = enableLoggingCheckBox.Checked;

            if (!isReady)
            {
                return;
            }

            PlayerConfig.Set(StringLookup.bum(35448), enableLoggingCheckBox.Checked);
            ApplyListenerSettings();
            SaveSettings();
        }

        private void HandleAutoBuffCheckChanged(object sender, EventArgs e)
        {
            // Same pattern as the logging checkbox: the control named arg is enabled to match, and
            // the value is persisted only when isReady is set.
            arg.Enabled = prefixCheckBox.Checked;

            if (!isReady)
            {
                return;
            }

            PlayerConfig.Set(StringLookup.bum(35395), prefixCheckBox.Checked);
            ApplyListenerSettings();
            SaveSettings();
        }

        private void SaveGroupSetting(object sender, EventArgs e)
        {
            if (!isReady)
            {
                return;
            }

            string text = StringLookup.bum(35367);
            // The text is trimmed, and a null value is stored as an empty string, so the setting
            // is never written as null.
            string text2 = groupTextBox.Text?.Trim();
            PlayerConfig.Set(text, text2 ?? string.Empty);
            ApplyListenerSettings();
            SaveSettings();
        }

        private void SaveNameSetting(object sender, EventArgs e)
        {
            if (!isReady)
            {
                return;
            }

            string text = StringLookup.bum(35336);
            string text2 = arg.Text?.Trim();
            PlayerConfig.Set(text, text2 ?? string.Empty);
            ApplyListenerSettings();
            SaveSettings();
        }

        /// <summary>
        /// This handler has no isReady guard, so it writes and saves whenever the checkbox changes,
        /// including changes made during setup. It also does not call ApplyListenerSettings.
        /// </summary>
        private void HandleAutoSaveCheckChanged(object sender, EventArgs e)
        {
            PlayerConfig.Set(StringLookup.bum(33800), autoSaveCheckBox.Checked);
            SaveSettings();
        }

        private void HandleSettingsClick(object sender, EventArgs e)
        {
            ShowSettings();
        }

        /// <summary>
        /// Returns early when there are no records, so no confirmation box appears for an empty
        /// list. The actual clearing is left to ClearBuffingMembers.
        /// </summary>
        private void HandleClearMembersClick(object sender, EventArgs e)
        {
            if (buffingMembers.Count == 0)
            {
                return;
            }

            if (MessageBox.Show(this, StringLookup.bum(35789), StringLookup.bum(35689), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }

            ClearBuffingMembers();
        }

        /// <summary>
        /// Adds the member, with no buffs set, to the group currently selected in the group list.
        /// Calls from other threads are marshalled with Invoke, and any failure of that call is
        /// logged and swallowed instead of propagating to the caller.
        /// </summary>
        private void AddMemberToGroup(PartyMember member)
        {
            if (InvokeRequired)
            {
                try
                {
                    Invoke(new Action<PartyMember>(AddMemberToGroup), member);
                }
                catch (Exception ex)
                {
                    Log.Info(StringLookup.bum(35681) + ex.Message);
                }
                return;
            }

            try
            {
                // Without a selected group the member is only logged and nothing is added.
                if (selectedItem == null)
                {
                    Log.Info(StringLookup.bum(35652) + member.Name);
                    return;
                }

                string group = selectedItem.Text;

                // A record is unique per name and group pair, so the same member may belong to
                // several groups but not twice to one group.
                if (buffingMembers.Any(m => m.Name == member.Name && m.Group == group))
                {
                    Log.Info(StringLookup.bum(35636) + member.Name + StringLookup.bum(35592));
                    return;
                }

                var memberSettings = new BuffingPartyMember
                {
                    Name = member.Name,
                    Group = group
                };
                buffingMembers.Add(memberSettings);

                BuildLVPartyMembers();

                if (group == selectedItem.Text)
                {
                    BuildpartyBuffing();
                }

                Log.Info($"{StringLookup.bum(35636)}{member.Name}{StringLookup.bum(46318)}{group}{StringLookup.bum(46316)}");
            }
            catch (Exception ex)
            {
                Log.Error(StringLookup.bum(46278) + member.Name + StringLookup.bum(46248) + ex.Message);
            }
        }

        /// <summary>
        /// Despite its name, this removes the member's records from every group, matched by name.
        /// It does nothing further when no record matched.
        /// </summary>
        private void DeleteMemberFromGroup(PartyMember member)
        {
            try
            {
                int removedCount = buffingMembers.RemoveAll(m => m.Name == member.Name);

                if (removedCount <= 0)
                {
                    return;
                }

                BuildLVPartyMembers();

                // Unlike UpsertBuffMember, the buffing panel is rebuilt here whenever the buffing
                // tab is visible, whatever group is selected.
                if (mainTabs.SelectedTab == partyTab2)
                {
                    BuildpartyBuffing();
                    SetAutobuff();
                }

                Log.Info($"{StringLookup.bum(46270)}{member.Name}{StringLookup.bum(46222)}{removedCount}{StringLookup.bum(46227)}");
            }
            catch (Exception ex)
            {
                Log.Error(StringLookup.bum(46205) + member.Name + StringLookup.bum(46174) + ex.Message);
            }
        }
    }
}
