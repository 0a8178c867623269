/*
 * Wires the Party view to game events and to configuration, and gives the view's other parts the
 * small handlers they call. ShowSettings registers handlers and event subscriptions once, then
 * loads everything when a character exists. The character-load event loads everything again on the
 * UI thread. The option, loot and general handlers write to PartyConfig or PlayerConfig and save
 * at once. They return early while isReady is false, so checkboxes set during loading are not
 * written back. Party-matching pages arrive through PartyMatcher.Instance's Updated event and are
 * drawn on the UI thread. The nested classes hold the values that filters and deferred calls
 * capture.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using vBot.Core;
using vBot.Core.Controls;
using vBot.Core.Event;
using vBot.Core.Objects.Party;
using vBot.Core.Objects.Skill;
using vBot.FileSystem;
using vBot.Party.Bundle;
using vBot.Party.Bundle.PartyMatching;

namespace vBot.Party.Views;

/// <summary>
/// The members of the Party view that its other parts call and no part holds: the designer's
/// handlers, the loading on show and on character load, and the party-matching list.
/// </summary>
public partial class Main
{
    /// <summary>
    /// Set on the first ShowSettings, so showing the view again does not subscribe the handlers a
    /// second time.
    /// </summary>
    private bool handlersRegistered;

    /// <summary>The skill list the buff rows are copied from, and the prefix box, under the names the buffing half uses.</summary>
    private ListView api => skillListView;

    private TextBox arg => nameSettingTextBox;

    private IFileSystem MainImages => FileSystemRegistry.Base;

    /// <summary>
    /// InitializeComponent2 runs first because the lines after it add controls into partyTab2,
    /// which must already exist.
    /// </summary>
    private void InitializeComponent()
    {
        InitializeComponent2();
        // The buff profiles' list, which the designer does not create, and the buff groups, which it places nowhere.
        listView1 = new ListView { Dock = DockStyle.Bottom, Height = 80, View = View.List };
        partyTab2.Controls.AddRange(new Control[] { listView1, assignedSpacer, assignedGroup });
    }

    // --- Loading: on show (the designer's Load) and when a character has loaded ---

    private void ShowSettings()
    {
        if (!handlersRegistered)
        {
            handlersRegistered = true;
            RegisterHandlers();
            EventManager.SubscribeEvent("OnLoadCharacter", new Func<Task>(InitializeAsync));
            // The Updated handler is attached only if a matcher exists at the first show; it is
            // not attached later.
            if (PartyMatcher.Instance != null)
                PartyMatcher.Instance.Updated += ShowMatchingPage;
        }

        // Without a player the load waits for the character-load event instead.
        if (Game.Player != null)
            LoadAll();
    }

    private async Task InitializeAsync()
    {
        // The event may arrive on another thread, so LoadAll runs on the UI thread through Invoke
        // and finishes before PlayerConfigUpdate is awaited.
        Invoke(new Action(LoadAll));
        await PlayerConfigUpdate();
    }

    private void LoadAll()
    {
        LoadPlayerConfig();
        LoadSavedPartySettings();
        LoadSettings();
        LoadBuffingMembers();
        LoadPresets();
        LoadIntervalSetting();
        // Reads false when the setting has never been saved.
        enabledCheckBox.Checked = PlayerConfig.Get<bool>(StringLookup.bum(41448), false);
        RefreshMemberList();
        RefreshPartyList();
        RebuildSkillList2();
    }

    private void ApplyListenerSettings() => PartyBootstrap.Initialize();

    private void SaveSettings() => PlayerConfig.Save();

    // --- Party options (general and settings tabs) ---

    private void OnOptionCheckedChanged(object sender, EventArgs e)
    {
        // The name box follows the low-mana checkbox even during loading, before the isReady
        // check.
        nameTextBox.Enabled = !lowManaCheckBox.Checked;
        if (!isReady)
            return;

        var options = PartyConfig.Current.Options;
        options.AutoFollow = autoFollowCheckBox.Checked;
        options.Cure = cureCheckBox.Checked;
        options.HealThreshold = healThresholdCheckBox.Checked;
        options.GroupAlerts = groupAlertsCheck.Checked;
        options.Revive = reviveCheckBox.Checked;
        options.LowMana = lowManaCheckBox.Checked;
        options.TargetName = nameTextBox.Text;
        options.FollowLeader = autoFollowCheck.Checked;
        // The assist flag is stored in PlayerConfig rather than in the party options.
        PlayerConfig.Set(StringLookup.Get(33871), assistCheckBox.Checked);
        PartyConfig.Current.Save();
    }

    private void SaveGeneralSettings(object sender, EventArgs e)
    {
        if (!isReady)
            return;

        PlayerConfig.Set(StringLookup.Get(34283), buffAllCheckBox.Checked);
        PlayerConfig.Set(StringLookup.Get(34263), acceptInvitesCheck.Checked);
        PlayerConfig.Set(StringLookup.Get(34291), buffSelfCheckBox.Checked);
        PlayerConfig.Save();
    }

    /// <summary>Experience share, item share and anyone-can-invite, as the party's settings.</summary>
    private void SaveLootSettings(object sender, EventArgs e)
    {
        if (!isReady)
            return;

        // Each checked box adds one flag; for example, with the first and third boxes checked the
        // result is ExpShared with AnyoneCanInvite, stored as one byte.
        var settings = (hideDeadCheckBox.Checked ? PartySettings.ExpShared : 0) | (sharedLootCheck.Checked ? PartySettings.ItemShared : 0)
            | (autoJoinCheck.Checked ? PartySettings.AnyoneCanInvite : 0);
        PlayerConfig.Set("Party.Settings", (byte)settings);
        PlayerConfig.Save();
    }

    /// <summary>The party's settings while in a party, else the ones saved for the next party.</summary>
    private void LoadSavedPartySettings()
    {
        // While in a party, the live party's settings are shown instead of the saved ones.
        if (PartyManager.Current?.IsInParty == true)
        {
            LoadPartySettings();
            return;
        }

        var settings = (PartySettings)PlayerConfig.Get<byte>("Party.Settings", 0);
        // isReady stays false while the boxes are set, so their change handlers write nothing
        // back.
        isReady = false;
        hideDeadCheckBox.Checked = settings.HasFlag(PartySettings.ExpShared);
        sharedLootCheck.Checked = settings.HasFlag(PartySettings.ItemShared);
        autoJoinCheck.Checked = settings.HasFlag(PartySettings.AnyoneCanInvite);
        isReady = true;
    }

    private void AddLootItem(object sender, EventArgs e)
    {
        // The name is trimmed; a cancelled or empty input, or a name already in the list (by key),
        // adds nothing.
        var name = InputDialog.Show(StringLookup.Get(33831), LocalizedTitle)?.Trim();
        if (string.IsNullOrEmpty(name) || lootList.Items.ContainsKey(name))
            return;
        // The name is both the item's key and its text, which is what the duplicate check above
        // relies on.
        lootList.Items.Add(name, name, 0);
        SaveLootList();
    }

    private void RemoveLootItem(object sender, EventArgs e)
    {
        foreach (ListViewItem item in lootList.SelectedItems)
            item.Remove();
        // Saves even when nothing was selected.
        SaveLootList();
    }

    private void SaveLootList()
    {
        // Stores all names joined by the separator character from ValueLookup.Get(33), under the
        // same key whose text the input dialog shows as its prompt.
        PlayerConfig.SetArray(StringLookup.Get(33831), lootList.Items.Cast<ListViewItem>().Select(i => i.Text), ((char)ValueLookup.Get(33)).ToString());
        PlayerConfig.Save();
    }

    // --- The party (general tab) ---

    private void UpdateMemberItem(ListViewItem item, PartyMember member) => RefreshListItem(item, member);

    private void UpdateMemberItem(PartyMember member) => RefreshMemberList();

    private void ProcessMember(PartyMember member) => RefreshMemberList();

    private void ShowMemberDetails(PartyMember member) => RefreshMemberList();

    private void OnMemberRemoved(PartyMember member) => RefreshMemberList();

    private void AddMemberItem(PartyMember member) => AddMember(member);

    /// <summary>
    /// Finds the row by the member's name, which is the row's key.
    /// </summary>
    private void UpdateMemberState(PartyMember member) => memberListView.Items[member.Name].Tag = member;

    private void ClearMemberList()
    {
        memberListView.Items.Clear();
        leaderNameLabel.Text = string.Empty;
    }

    private List<PartyMember> GetPartyMembers() => PartyManager.Current?.Members ?? new List<PartyMember>();

    private string GetNoGuildText() => StringLookup.bum(39301);

    private string GetNoMasteryText() => StringLookup.bum(39301);

    /// <summary>
    /// Null when no row is selected or the row's Tag is not a PartyMember.
    /// </summary>
    private PartyMember SelectedMember => memberListView.SelectedItems.Count > 0 ? memberListView.SelectedItems[0].Tag as PartyMember : null;

    private void LogMemberInfo(object sender, EventArgs e)
    {
        if (SelectedMember is { } member)
            Log.Write(LogCategory.Party, $"{member.Name} {member.Level} {member.Guild}");
    }

    private void OnPartyChanged(object sender, EventArgs e) => RefreshMemberList();

    private void OnMemberSelected(object sender, EventArgs e)
    {
        if (SelectedMember is { } member)
            AddMemberToGroup(member);
    }

    /// <summary>
    /// Cancelling the opening keeps the context menu closed while no member row is selected.
    /// </summary>
    private void OnContextMenuOpening(object sender, CancelEventArgs e) => e.Cancel = memberListView.SelectedItems.Count == 0;

    private void CheckNameList(object sender, EventArgs e) => RefreshMemberList2();

    private void PruneSkillList(object sender, EventArgs e)
    {
        RefreshMembers();
        SaveMembers();
    }

    private void UpdateButtons() => UpdateButtonStates();

    /// <summary>
    /// Only the party leader gets this menu item enabled.
    /// </summary>
    private void UpdateContextMenu() => contextMenuItemOne.Enabled = PartyManager.Current?.IsLeader == true;

    private void RefreshBuffControls() => buffGroupBox.Refresh();

    private void EnableControls() => SetChildrenEnabled(this, true);

    private void DisableControls() => SetChildrenEnabled(this, false);

    private void UpdateHeader() => leaderNameLabel.Text = PartyManager.Current?.Leader?.Name ?? string.Empty;

    private void UpdatePartyInfo() => RefreshMemberList();

    private void UpdateMatchingOptions() => LoadSettings();

    private void UpdateBuffOptions() => RefreshPartyList();

    private void UpdateSkillOptions() => RebuildSkillList2();

    private void UpdateLootOptions() => LoadPlayerConfig();

    /// <summary>
    /// Shows the party number only while our entry is listed.
    /// </summary>
    private void UpdateStatus() => statusLabel.Text = PartyMatcher.Instance?.isListed == true ? PartyMatcher.Instance.partyId.ToString() : string.Empty;

    private void UpdateLayoutState() => PerformLayout();

    private void OnTabSelected(object sender, EventArgs e)
    {
        // The first matching page is requested only once the game is ready.
        if (mainTabs.SelectedTab == partyTab && Game.Ready)
            SelectPage(0);
        else if (mainTabs.SelectedTab == partyTab2)
        {
            RefreshPartyList();
            RebuildSkillList();
        }
        else if (mainTabs.SelectedTab == masteryTab)
            RebuildSkillList2();
    }

    // --- Party matching (party tab) ---

    private void SelectPage(byte page) => PartyMatcher.Instance?.RequestPage(page);

    private void ShowMatchingPage()
    {
        // Without a window (not shown yet, or being moved to another tab) the page waits for the tab's next request.
        if (!IsHandleCreated)
            return;
        // Updated may fire on another thread; BeginInvoke posts the redraw to the UI thread and
        // returns at once.
        if (InvokeRequired)
        {
            BeginInvoke(new Action(ShowMatchingPage));
            return;
        }

        var matcher = PartyMatcher.Instance;
        availableMembersListView.Items.Clear();
        // With no page loaded the list is left empty.
        foreach (var entry in matcher.Page?.Members ?? new List<Bundle.PartyMatching.Objects.PartyMemberInfo>())
        {
            // Each row's key and text are the entry's Id, which OnMemberListSelect reads back
            // through Name.
            var item = availableMembersListView.Items.Add(entry.Id.ToString(), entry.Id.ToString(), 0);
            item.SubItems.Add(entry.Name);
            item.SubItems.Add(entry.Level.ToString());
            item.SubItems.Add(entry.Purpose.ToString());
            item.SubItems.Add(entry.Settings.ToString());
            item.SubItems.Add(entry.Rank.ToString());
            item.SubItems.Add(entry.Title);
        }
        // PageIndex counts from zero, so page 0 shows as 1.
        statusLabel.Text = $"{matcher.PageIndex + 1}";
        if (matcher.isListed) ApplyViewState(); else ApplyMemberSettings();
    }

    private void OnToggleButtonClicked(object sender, EventArgs e)
    {
        var page = PartyMatcher.Instance?.PageIndex ?? 0;
        // The add button goes back one page but not below 0; any other sender goes forward one
        // page, so page 3 becomes 4.
        SelectPage((byte)(sender == addButton ? Math.Max(0, page - 1) : page + 1));
    }

    /// <summary>Form (and edit) our entry through the auto-form dialog; delete unlists it.</summary>
    private void OnButtonClicked(object sender, EventArgs e)
    {
        // The remove button resets our matching entry instead of opening the form.
        if (sender == removeBuffButton)
        {
            PartyMatcher.Instance.Reset();
            return;
        }

        // The entry is created only when the form closes with OK.
        if (PartyViewLocator.PartyForm.ShowDialog(this) == DialogResult.OK)
            PartyMatcher.Instance.CreateEntry();
    }

    /// <summary>
    /// Behaves as OnButtonClicked: any sender other than removeBuffButton opens the form.
    /// </summary>
    private void OnAutoBuffToggled(object sender, EventArgs e) => OnButtonClicked(sender, e);

    private void OnMemberListSelect(object sender, EventArgs e)
    {
        if (availableMembersListView.SelectedItems.Count == 0)
            return;
        // The selected row's key, the entry Id, goes into the id box and is handled as if it had
        // been typed.
        idTextBox.Text = availableMembersListView.SelectedItems[0].Name;
        OnIdEntered(sender, e);
    }

    private void ApplyBuffFilters(object sender, EventArgs e) => SelectPage(0);

    private void OnCopyStatusClicked(object sender, EventArgs e)
    {
        if (availableMembersListView.SelectedItems.Count > 0)
            Clipboard.SetText(string.Join(" ", availableMembersListView.SelectedItems[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)));
    }

    private void SaveMatchingState() => PlayerConfig.Save();

    // --- Party buffing (buffing tab) ---

    private string NormalizeGroupName() => DescribeBuffName(selectedItem?.Text);

    private string GetGroupName() => NormalizeGroupName();

    /// <summary>
    /// Names match exactly and case-sensitively, and the first match wins.
    /// </summary>
    private BuffingPartyMember GetBuffingMember(string name) => buffingMembers.FirstOrDefault(m => m.Name == name);

    private void BuildLVPartyMembers()
    {
        SaveMembers();
        RefreshMemberList2();
    }

    private void BuildpartyBuffing() => ShowMemberBuffs();

    private void SetAutobuff() => UpdateBuffCounts();

    private void SaveGroupList()
    {
        SavePresetNames();
        PlayerConfig.Save();
    }

    private void PopulatePartyProfiles()
    {
        listView1.Items.Clear();
        // Flattens every profile list in the dictionary's order; each row's Tag keeps its entry.
        foreach (var entry in profilesByName.Values.SelectMany(list => list))
            listView1.Items.Add(entry.Label).Tag = entry;
    }

    private void ClearBuffingMembers()
    {
        // Both the members and the shown skill list are cleared before the member list is rebuilt
        // and saved.
        buffingMembers.Clear();
        activeSkillList.Items.Clear();
        BuildLVPartyMembers();
    }

    private void OnPresetSelectionChanged(object sender, EventArgs e)
    {
        if (assignedListView.SelectedItems.Count == 0)
            return;
        selectedItem = assignedListView.SelectedItems[0];
        // Remembers the chosen preset by its row key, so the selection is stored in PlayerConfig.
        PlayerConfig.Set(StringLookup.bum(39217), selectedItem.Name);
        RefreshSelectedPreset();
    }

    private void RefreshSelectedPreset() => ShowMemberBuffs();

    private void RefreshGroupList(object sender, EventArgs e) => ShowMemberBuffs();

    private void OnRefreshClicked(object sender, EventArgs e) => RefreshPartyList();

    /// <summary>The checked (or selected) skills go to the selected member's buffs in the selected group.</summary>
    private void AddSelectedSkillsToGroup(object sender, EventArgs e)
    {
        if (availableListView.SelectedItems.Count == 0)
            return;
        var name = availableListView.SelectedItems[0].Name;
        var group = NormalizeGroupName();
        var member = FindMemberByName(name);
        // A member not yet known is created in the currently selected group.
        if (member == null)
            buffingMembers.Add(member = new BuffingPartyMember { Name = name, Group = group });
        // Checked rows take precedence over selected rows: with two rows checked and another
        // selected, only the two checked rows are used.
        var rows = skillListView.CheckedItems.Count > 0 ? skillListView.CheckedItems.Cast<ListViewItem>() : skillListView.SelectedItems.Cast<ListViewItem>();
        // Rows whose Tag is not a SkillInfo are skipped, and a skill already in the member's buffs
        // is not added twice.
        foreach (var skill in rows.Select(r => r.Tag).OfType<SkillInfo>())
            if (!member.Buffs.Contains(skill.Id))
                member.Buffs.Add(skill.Id);
        BuildLVPartyMembers();
        ShowMemberBuffs();
    }

    private void RemoveBuffedSkill(object sender, EventArgs e)
    {
        var member = availableListView.SelectedItems.Count > 0 ? FindMemberByName(availableListView.SelectedItems[0].Name) : null;
        // Nothing is removed unless the selected row names a known buffing member.
        if (member == null)
            return;
        foreach (var skill in activeSkillList.SelectedItems.Cast<ListViewItem>().Select(r => r.Tag).OfType<SkillInfo>())
            member.Buffs.Remove(skill.Id);
        BuildLVPartyMembers();
        ShowMemberBuffs();
    }

    private void SaveDelaySetting(object sender, EventArgs e)
    {
        PlayerConfig.Set(StringLookup.bum(39889), (int)delayUpDown.Value);
        PlayerConfig.Save();
    }

    private void SaveEnabledState(object sender, EventArgs e)
    {
        PlayerConfig.Set(StringLookup.bum(41448), enabledCheckBox.Checked);
        PlayerConfig.Save();
        // After the enabled flag is saved, the skill list is rebuilt.
        RebuildSkillList();
    }

    // --- What the view's queries capture ---

    private sealed class ListBuildContext
    {
        public string[] groupNames;
        public HashSet<string> groups;
        public string groupName;

        /// <summary>
        /// The skill's Basic_Group must equal one of groupNames exactly.
        /// </summary>
        public bool IsBasicSkillInGroup(SkillInfo skill) => groupNames.Contains(skill.Record?.Basic_Group);
    }

    private sealed class SkillBuffMatcher
    {
        public ListBuildContext Filter;
        public SkillInfo Skill;

        /// <summary>
        /// The group must match exactly (case-sensitively) and the member's buffs must hold the
        /// skill's id.
        /// </summary>
        public bool HasBuffForSkill(BuffingPartyMember member) => member.Group == Filter.groupName && member.Buffs.Contains(Skill.Id);

        /// <summary>
        /// Only groups whose Tag is a uint match; the skill fits if either of its two required
        /// masteries equals that id.
        /// </summary>
        public bool MatchesMastery(ListViewGroup group) => group.Tag is uint id && (Skill.Record?.ReqCommon_Mastery1 == id || Skill.Record?.ReqCommon_Mastery2 == id);
    }

    private sealed class MemberFilterState
    {
        public ListViewItem Item;

        /// <summary>
        /// Member name and row key compare exactly, case-sensitively.
        /// </summary>
        public bool MatchesMemberItem(PartyMember member) => member.Name == Item.Name;
    }

    private sealed class ItemMemberMatcher
    {
        public ListViewItem Item;

        public bool IsItemMember(PartyMember member) => member.Name == Item.Name;
    }

    private sealed class NameGroupFilter
    {
        public string nameFilter;
        public string groupFilter;

        /// <summary>
        /// Both name and group compare ignoring case.
        /// </summary>
        public bool MatchesFilter(BuffingPartyMember member) => string.Equals(member.Name, nameFilter, StringComparison.OrdinalIgnoreCase)
            && string.Equals(member.Group, groupFilter, StringComparison.OrdinalIgnoreCase);
    }

    private sealed class BuffSearchState
    {
        public uint SkillId;

        /// <summary>
        /// A row whose Tag is not a SkillInfo never matches.
        /// </summary>
        public bool MatchesSkillId(ListViewItem item) => (item.Tag as SkillInfo)?.Id == SkillId;
    }

    private sealed class GroupFilter
    {
        public string groupName;

        public bool MatchesGroup(BuffingPartyMember member) => string.Equals(member.Group, groupName, StringComparison.OrdinalIgnoreCase);
    }

    private sealed class ItemGroupFilter
    {
        public ListViewItem Item;

        public bool MatchesItemGroup(BuffingPartyMember member) => string.Equals(member.Group, Item.Name, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Joins the party-matching entry with this number.</summary>
    private sealed class JoinRequest
    {
        public Main Owner;
        public uint PartyId;

        public void JoinParty()
        {
            // The number is passed as int; when Join returns false, the miss is logged and nothing
            // else happens.
            if (!PartyMatcher.Instance.Join((int)PartyId))
                Log.Write(LogCategory.Party, $"[Party] No party number {PartyId} on this page.");
        }
    }

    private sealed class DeferredAction
    {
        public byte PartyIndex;
        public Main Owner;

        public void LoadPartyList() => Owner.RefreshPartyList();
    }
}
