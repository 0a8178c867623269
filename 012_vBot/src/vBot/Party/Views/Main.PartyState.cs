/*
 * Keeps the party view in step with saved player options, the current party and the party matcher.
 * LoadPlayerConfig and LoadPartySettings copy stored values into controls and keep isReady false
 * while they write. RebuildSkillList groups castable skills by mastery and shows how many more
 * targets each can buff. RefreshMemberList matches the member list to the party's eligible
 * members. ApplyMemberSettings and ApplyViewState set the matching and buff controls in opposite
 * ways. ApplyControlStates and RefreshMemberList move themselves onto the UI thread with Invoke
 * before touching controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Controls;
using vBot.Core.Objects.Party;
using vBot.Core.Objects.Skill;
using vBot.Party.Bundle.PartyMatching;

namespace vBot.Party.Views;

public partial class Main : DoubleBufferedControl
{
    private void LoadPlayerConfig()
    {
        string[] lootEntries;
        // isReady is set true again only at the end, so an exception while loading leaves it
        // false.
        isReady = false;

        // Load runs first because the lines below read PartyConfig.Current.Options.
        PartyConfig.Load();
        buffAllCheckBox.Checked = PlayerConfig.Get<bool>(StringLookup.Get(34283), false);
        acceptInvitesCheck.Checked = PlayerConfig.Get<bool>(StringLookup.Get(34263), false);
        buffSelfCheckBox.Checked = PlayerConfig.Get<bool>(StringLookup.Get(34291), false);
        autoFollowCheckBox.Checked = PartyConfig.Current.Options.AutoFollow;
        cureCheckBox.Checked = PartyConfig.Current.Options.Cure;
        healThresholdCheckBox.Checked = PartyConfig.Current.Options.HealThreshold;
        groupAlertsCheck.Checked = PartyConfig.Current.Options.GroupAlerts;
        reviveCheckBox.Checked = PartyConfig.Current.Options.Revive;
        lowManaCheckBox.Checked = PartyConfig.Current.Options.LowMana;
        nameTextBox.Text = PartyConfig.Current.Options.TargetName;
        // The name box is usable only while the low-mana option is off.
        nameTextBox.Enabled = !lowManaCheckBox.Checked;
        autoSaveCheckBox.Checked = PlayerConfig.Get<bool>(StringLookup.Get(33800), false);
        assistCheckBox.Checked = PlayerConfig.Get<bool>(StringLookup.Get(33871), false);
        autoFollowCheck.Checked = PartyConfig.Current.Options.FollowLeader;

        // The stored loot value comes back as an array split on the lookup character. The list is
        // cleared first, so reloading replaces entries instead of adding duplicates.
        var entries = PlayerConfig.GetArray<string>(StringLookup.Get(33831), (char)ValueLookup.Get(33));
        lootList.Items.Clear();
        lootEntries = entries;

        for (var i = 0; i < lootEntries.Length; i++)
            lootList.Items.Add(lootEntries[i]);

        isReady = true;
    }

    private void ApplyControlStates()
    {
        // On a worker thread the method re-runs itself on the UI thread and returns, so the update
        // steps below only run on the UI thread.
        if (InvokeRequired)
        {
            Invoke(new Action(ApplyControlStates));
            return;
        }

        UpdateHeader();
        UpdatePartyInfo();
        UpdateMatchingOptions();
        UpdateBuffOptions();
        UpdateSkillOptions();
        UpdateLootOptions();
        UpdateButtons();
        UpdateContextMenu();
        UpdateStatus();
        UpdateLayoutState();
    }

    private void RebuildSkillList()
    {
        // The context carries the group names, the set of member keys and the group name that each
        // SkillBuffMatcher filters with.
        var context = new ListBuildContext();
        Log.Debug(StringLookup.Get(34224));
        // Without a player it returns before BeginUpdate, so there is no unmatched EndUpdate and
        // the list keeps its old contents.
        if (Global.Player == null)
            return;

        skillListView.BeginUpdate();
        skillListView.Items.Clear();
        skillListView.Groups.Clear();

        foreach (var mastery in Global.Player.Skills.Masteries)
        {
            var group = new ListViewGroup(Translation.Instance.GetText(mastery.Record.NameCode) + StringLookup.Get(34197) + mastery.Level.ToString() + StringLookup.Get(34156));
            // The mastery id in Tag is what MatchesMastery later uses to put each skill in its
            // group.
            group.Tag = mastery.Id;
            skillListView.Groups.Add(group);
        }

        var partySkills = Global.Player.Skills.KnownSkills.Where(DelegateCache.Instance.IsPartyTargetSkill);
        context.groupNames = [StringLookup.Get(34158), StringLookup.Get(34126), StringLookup.Get(34094), StringLookup.Get(34056)];
        var groupSkills = Global.Player.Skills.KnownSkills.Where(context.IsBasicSkillInGroup);
        // Union drops skills that are both party-target skills and basic group skills, so each
        // appears once.
        var skills = partySkills.Union(groupSkills);
        // Member keys are compared case-insensitively.
        context.groups = GetPartyMembers().Select(DelegateCache.Instance.GetMemberKeyName).ToHashSet(StringComparer.OrdinalIgnoreCase);
        context.groupName = GetGroupName();

        foreach (var skill in skills)
        {
            var matcher = new SkillBuffMatcher();
            matcher.Filter = context;
            matcher.Skill = skill;

            // Passive skills are never listed. Self-only skills are hidden while enabledCheckBox
            // is checked.
            if (skill.IsPassive)
                continue;
            if (enabledCheckBox.Checked && skill.IsSelfOnly)
                continue;

            var maxTargets = 0;
            // The target limit is the parameter a fixed offset after the special code; maxTargets
            // stays 0 when that code is absent. For example, a limit of 4 with one member already
            // buffed shows 3.
            var index = skill.Record.Params.FindIndex(DelegateCache.Instance.IsSpecialCode);
            if (index != -1)
                maxTargets = skill.Record.Params[index + ValueLookup.Get(5)];

            var buffedCount = buffingMembers.Count(matcher.HasBuffForSkill);
            var name = skill.Record.Name;
            if (name == null)
            {
                name = "";
            }

            var item = new ListViewItem(name);
            item.Tag = skill;
            // Skills with no limit show the lookup text on green; limited skills show the
            // remaining count on yellow.
            var text = maxTargets == 0 ? StringLookup.Get(34532) : $"{maxTargets - buffedCount}";
            var subItem = item.SubItems.Add(text);

            // Without this, the subitem's own colour and font would be ignored in favour of the
            // item style.
            item.UseItemStyleForSubItems = false;
            if (maxTargets == 0)
            {
                subItem.BackColor = Color.LightGreen;
            }
            else
            {
                subItem.BackColor = Color.LightYellow;
            }
            subItem.Font = highlightFont;

            // If several groups match, the item ends up in the last one.
            foreach (var skillGroup in skillListView.Groups.Cast<ListViewGroup>().Where(matcher.MatchesMastery))
            {
                item.Group = skillGroup;
            }

            skillListView.Items.Add(item);
            item.EnsureVisible();
        }

        skillListView.EndUpdate();
    }

    public void RefreshMemberList()
    {
        if (InvokeRequired)
        {
            Invoke(new Action(RefreshMemberList));
            return;
        }

        try
        {
            if (PartyManager.Current.Members == null)
            {
                ClearMemberList();
                return;
            }

            var list = PartyManager.Current.Members.Where(DelegateCache.Instance.IsMemberEligibleForList).ToList();

            // The flag marks a change in membership: different counts, or an item or member with
            // no counterpart. Only then is the redraw suspended. For example, three rows and two
            // eligible members sets it at once.
            var flag = false;
            if (memberListView.Items.Count > list.Count)
            {
                flag = true;
            }
            else
            {
                foreach (ListViewItem memberItem in memberListView.Items)
                {
                    var filter = new MemberFilterState();
                    filter.Item = memberItem;
                    if (!list.Any(filter.MatchesMemberItem))
                    {
                        flag = true;
                        break;
                    }
                }
            }

            if (!flag && memberListView.Items.Count < list.Count)
            {
                flag = true;
            }
            else if (!flag)
            {
                foreach (var member in list)
                {
                    if (!memberListView.Items.ContainsKey(member.Name))
                    {
                        flag = true;
                        break;
                    }
                }
            }

            if (flag)
                memberListView.BeginUpdate();

            // Rows are removed from the end so RemoveAt does not shift rows that have not been
            // checked yet.
            for (var i = memberListView.Items.Count - 1; i >= 0; i--)
            {
                var matcher = new ItemMemberMatcher();
                matcher.Item = memberListView.Items[i];
                if (!list.Any(matcher.IsItemMember))
                {
                    memberListView.Items.RemoveAt(i);
                }
            }

            foreach (var member in list)
            {
                // Rows are keyed by member name. Existing rows are updated in place, and only new
                // members are added.
                if (memberListView.Items.ContainsKey(member.Name))
                {
                    UpdateMemberState(member);
                    var listViewItem = memberListView.Items[member.Name];
                    UpdateMemberItem(listViewItem, member);
                    continue;
                }

                AddMemberItem(member);
            }

            if (flag)
                memberListView.EndUpdate();

            // The first context item is enabled only for the party leader.
            contextMenuItemOne.Enabled = PartyManager.Current.IsLeader;
            if (PartyManager.Current.Leader != null)
                leaderNameLabel.Text = PartyManager.Current.Leader.Name;

            // While in a party, joining and forming are disabled and the party options are shown.
            joinButton.Enabled = false;
            formButton.Enabled = false;
            RefreshBuffControls();
            primaryButton.Enabled = true;
            contextMenuItemTwo.Enabled = true;
            optionsGroup.Visible = true;
            hideDeadCheckBox.Enabled = true;
            autoJoinCheck.Enabled = true;
            sharedLootCheck.Enabled = true;
            optionsGroup.Refresh();
            UpdateButtons();
            UpdateContextMenu();
        }
        catch (Exception e)
        {
            // If the failure came after BeginUpdate, EndUpdate is tried so the list is not left
            // frozen. Any error from that call is ignored.
            Log.Error(StringLookup.Get(32853) + e.Message);
            if (!memberListView.IsDisposed)
            {
                try
                {
                    memberListView.EndUpdate();
                }
                catch { }
            }
        }
    }

    private void LoadPartySettings()
    {
        // The matcher is refreshed even when there is no party and nothing below runs.
        PartyMatcher.Instance.Refresh();
        var partySettings = PartyManager.Current?.Settings;
        if (partySettings is null)
            return;

        isReady = false;
        // Each checkbox mirrors one flag: hideDeadCheckBox shows ExpShared, sharedLootCheck shows
        // ItemShared and autoJoinCheck shows AnyoneCanInvite.
        hideDeadCheckBox.Checked = partySettings.Value.HasFlag(PartySettings.ExpShared);
        sharedLootCheck.Checked = partySettings.Value.HasFlag(PartySettings.ItemShared);
        autoJoinCheck.Checked = partySettings.Value.HasFlag(PartySettings.AnyoneCanInvite);
        isReady = true;
    }

    private void LogPartyInfo()
    {
        var category = (LogCategory)ValueLookup.Get(38);
        Log.Write(category, StringLookup.Get(33068), PartyMatcher.Instance.partyId);
        // The page is reset only when the party tab is the one showing.
        if (mainTabs.SelectedTab == partyTab)
            SelectPage(0);
    }

    private void ApplyMemberSettings()
    {
        var matcher = PartyMatcher.Instance;
        var partyId = matcher?.partyId;

        // The first available entry is dropped when its Name equals the matcher's party id as
        // text. That check runs before the id is reset to 0 below.
        if (mainTabs.SelectedTab == partyTab && availableMembersListView.Items.Count > 0)
        {
            if (partyId.HasValue)
            {
                var key = availableMembersListView.Items[0].Name;
                var id = partyId.GetValueOrDefault();
                if (key == id.ToString())
                    availableMembersListView.Items.Remove(availableMembersListView.Items[0]);
            }
        }

        if (matcher != null)
            matcher.partyId = 0;

        formButton.Enabled = true;
        removeBuffButton.Enabled = false;
        addBuffButton.Enabled = false;
        joinButton.Enabled = true;
        buffGroupBox.Visible = true;
        buffGroupBox.Refresh();

        // A new search runs only when connected and earlier search criteria exist.
        if (Global.IsConnected && matcher != null && matcher.searchCriteria.HasValue)
            matcher.Search();

        // The matching state is saved after partyId has been cleared and the buttons reset.
        SaveMatchingState();
    }

    /// <summary>
    /// Sets the controls in the opposite way to ApplyMemberSettings. Buff add and remove are
    /// enabled, form and join are disabled, and the buff group box is hidden while the party
    /// options are shown.
    /// </summary>
    private void ApplyViewState()
    {
        var category = (LogCategory)ValueLookup.Get(38);
        Log.Write(category, StringLookup.Get(33500), PartyMatcher.Instance.partyId);

        removeBuffButton.Enabled = true;
        addBuffButton.Enabled = true;
        formButton.Enabled = false;
        joinButton.Enabled = false;
        buffGroupBox.Visible = false;
        buffGroupBox.Refresh();
        RefreshBuffControls();
        optionsGroup.Visible = true;
        hideDeadCheckBox.Enabled = true;
        autoJoinCheck.Enabled = true;
        sharedLootCheck.Enabled = true;
        optionsGroup.Refresh();

        if (mainTabs.SelectedTab != partyTab)
            return;

        SelectPage(0);
    }
}
