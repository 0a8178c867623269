using System.Windows.Forms;
using vBot.Core.Controls;
using vBot.Core.Objects;
using vBot.Core.Objects.Skill;

namespace vBot.Skills.Views;

/// <summary>
/// The part of the Skills view its other partials call: state, constructor, the designer's
/// handlers and helpers. The left list (QueueList) holds the attack skills of the monster type
/// picked in SearchCombo, the right one (HistoryList) the buffs of the type picked in
/// HeightComboBox; MainList lists the character's skills, LogList the active buffs and perks.
/// </summary>
public partial class Main : DoubleBufferedControl
{
    private readonly object SyncRoot = new();

    /// <summary>True once the character's settings are loaded: changes after that (the user's) are saved.</summary>
    private bool IsBusy;

    /// <summary>True while the first-skill combo is refilled.</summary>
    private bool IsLoaded;

    private readonly Dictionary<MonsterRarity, List<SkillInfo>> monstersData = new[]
    {
        MonsterRarity.Regular, MonsterRarity.Potion, MonsterRarity.Frosty, MonsterRarity.Supreme, MonsterRarity.Draconian,
        MonsterRarity.Spellcaller, MonsterRarity.Swarming, MonsterRarity.Powerful, MonsterRarity.Beasty, MonsterRarity.Drainer
    }.ToDictionary(r => r, _ => new List<SkillInfo>());

    private readonly List<SkillInfo> selectedSkills = new();

    public Main()
    {
        InitializeView();
        // The designer builds the right-hand tabs but places them nowhere: their first page holds the masteries tree.
        GeneralTab.Controls.Add(Masteries);
        MainTabs.TabPages.Add(GeneralTab);
        Controls.Add(MainTabs);
    }

    internal MasteriesTab Masteries { get; } = new() { Dock = DockStyle.Fill };

    /// <summary>The character entered the game: its settings, skills and masteries are shown.</summary>
    internal void OnEnterGame()
    {
        IsBusy = false;
        LoadSettings();
        LoadSkills();
        Masteries.OnLoadCharacter();
        IsBusy = true;
    }

    private void OnViewLoad(object sender, EventArgs e)
    {
        LayoutControls();
        SubscribeEvents();
        if (Game.Player != null && !IsBusy)
            OnEnterGame();
    }

    /// <summary>Every list and combo from the character's skills and its saved choices.</summary>
    private void LoadSkills()
    {
        if (Game.Player == null)
            return;

        ApplySearchIndex(SearchCombo.SelectedIndex < 0 ? 0 : SearchCombo.SelectedIndex);
        ApplyHeightIndex(HeightComboBox.SelectedIndex < 0 ? 0 : HeightComboBox.SelectedIndex);
        CaptureSettings();
        RebuildSkillGroups();
        RefreshSkillSelection();
        RefreshComboBoxes();
        PopulateSkillCombo();
        LoadSkillList();
    }

    private void FillSearchCombo()
    {
        if (SearchCombo.Items.Count == 0)
            SearchCombo.Items.AddRange(HeightComboBox.Items.Cast<object>().ToArray());
    }

    private void FillHeightCombo()
    {
        if (HeightComboBox.Items.Count == 0)
            HeightComboBox.Items.AddRange(SearchCombo.Items.Cast<object>().ToArray());
    }

    private void ApplySearchIndex(int index)
    {
        if (SearchCombo.SelectedIndex == index)
            LoadSkillListView(index);
        else
            SearchCombo.SelectedIndex = index;
    }

    private void ApplyHeightIndex(int index)
    {
        if (HeightComboBox.SelectedIndex == index)
            OnSecondLevelChanged(HeightComboBox, EventArgs.Empty);
        else
            HeightComboBox.SelectedIndex = index;
    }

    private void OnLevelChanged(object sender, EventArgs e)
    {
        if (SearchCombo.SelectedIndex >= 0)
            LoadSkillListView(SearchCombo.SelectedIndex);
    }

    private void OnSecondLevelChanged(object sender, EventArgs e)
    {
        if (HeightComboBox.SelectedIndex < 0)
            return;
        LoadSkillsToListView(HeightComboBox.SelectedIndex);
        LoadSelectedSkills();
    }

    /// <summary>Usable skills in black, the others grey.</summary>
    private void SetListColor(ListViewItem item) =>
        item.ForeColor = item.Tag is SkillInfo skill && Game.Player?.Skills.GetSkillById(skill.Id) is { Enabled: true } ? GetUseableColor() : Color.Gray;

    private Color GetUseableColor() => Color.FromArgb(0, 0, 0);

    // The attack list: saved per SearchCombo index under the key LoadSkillListView reads.
    private void SaveAttackList() =>
        PlayerConfig.SetArray(StringResources.GetString(28244) + SearchCombo.SelectedIndex, QueueList.Items.Cast<ListViewItem>().Select(Comparers.Instance.GetSkillIdOfItem), ";");

    // The buff list: saved per HeightComboBox index under the key LoadSkillsToListView reads.
    private void SaveBuffList()
    {
        PlayerConfig.SetArray(StringResources.GetString(28355) + HeightComboBox.SelectedIndex, HistoryList.Items.Cast<ListViewItem>().Select(Comparers.Instance.GetSkillIdFromItem), ";");
        LoadSelectedSkills();
    }

    private static void MoveSelected(ListView list, int step)
    {
        if (list.SelectedItems.Count != 1)
            return;
        ListViewItem item = list.SelectedItems[0];
        int index = item.Index + step;
        if (index < 0 || index >= list.Items.Count)
            return;
        list.Items.Remove(item);
        list.Items.Insert(index, item);
        item.Selected = true;
    }

    private void MoveLeftListUp(object sender, EventArgs e)
    {
        MoveSelected(QueueList, -1);
        SaveAttackList();
    }

    private void MoveLeftListDown(object sender, EventArgs e)
    {
        MoveSelected(QueueList, 1);
        SaveAttackList();
    }

    /// <summary>Removes the selected skills from the attack list.</summary>
    private void ResetLeftList(object sender, EventArgs e)
    {
        foreach (ListViewItem item in QueueList.SelectedItems.Cast<ListViewItem>().ToList())
            item.Remove();
        SaveAttackList();
    }

    private void MoveRightListUp(object sender, EventArgs e)
    {
        MoveSelected(HistoryList, -1);
        SaveBuffList();
    }

    private void MoveRightListDown(object sender, EventArgs e)
    {
        MoveSelected(HistoryList, 1);
        SaveBuffList();
    }

    private void ResetRightList(object sender, EventArgs e)
    {
        foreach (ListViewItem item in HistoryList.SelectedItems.Cast<ListViewItem>().ToList())
            item.Remove();
        SaveBuffList();
    }

    /// <summary>Adds the skills selected in MainList to a list, once each.</summary>
    private static void AddSelected(ListView from, ListView to)
    {
        foreach (ListViewItem selected in from.SelectedItems)
        {
            if (selected.Tag is not SkillInfo skill || to.Items.Cast<ListViewItem>().Any(i => (i.Tag as SkillInfo)?.Id == skill.Id))
                continue;
            to.Items.Add(new ListViewItem(new[] { selected.Text, selected.SubItems.Count > 1 ? selected.SubItems[1].Text : "" }) { Tag = skill });
        }
    }

    private void OnAvailableSkillsActivated(object sender, EventArgs e)
    {
        AddSelected(MainList, QueueList);
        SaveAttackList();
    }

    private void OnEquippedSkillsActivated(object sender, EventArgs e)
    {
        AddSelected(MainList, HistoryList);
        SaveBuffList();
    }

    private void OnPartyMenuOpening(object sender, System.ComponentModel.CancelEventArgs e) => e.Cancel = MainList.SelectedItems.Count == 0;

    private void RefreshAsync(object sender, EventArgs e) => LoadSkills();

    private void OnCompactViewToggled(object sender, EventArgs e)
    {
        if (!IsBusy)
            return;
        SaveSettings();
        CaptureSettings();
    }

    /// <summary>A double click opens the properties of the skill under the mouse.</summary>
    private void OnAvailableSkillsMouseDown(object sender, MouseEventArgs e)
    {
        if (e.Clicks == 2 && MainList.GetItemAt(e.X, e.Y)?.Tag is SkillInfo { Record: { } skill })
            new SkillProperties(skill).Show(this);
    }

    /// <summary>A double click opens the properties of the buff or perk under the mouse.</summary>
    private void OnSkillMouseDown(object sender, MouseEventArgs e)
    {
        object tag = e.Clicks == 2 ? LogList.GetItemAt(e.X, e.Y)?.Tag : null;
        if (tag is SkillInfo skill)
            new BuffProperties(skill).Show(this);
        else if (tag is ItemPerk perk)
            new BuffProperties(perk).Show(this);
    }

    private static int SelectedId(ComboBox combo) => combo.SelectedItem is SkillInfo skill ? (int)skill.Id : 0;

    private void OnFirstSkillChanged(object sender, EventArgs e)
    {
        if (!IsBusy || IsLoaded || ModeCombo.SelectedIndex < 0)
            return;
        PlayerConfig.Set(StringResources.GetString(27926), SelectedId(ModeCombo));
        UpdateAttackCombo(ModeCombo.SelectedItem as SkillInfo);
    }

    private void UpdateAttackCombo(SkillInfo selected) => SkillsService.FirstSkill = selected;

    private void OnQuickSlot1Changed(object sender, EventArgs e)
    {
        if (IsBusy && SortCombo.SelectedIndex >= 0)
            PlayerConfig.Set(StringResources.GetString(27954), SelectedId(SortCombo));
    }

    private void OnQuickSlot2Changed(object sender, EventArgs e)
    {
        if (IsBusy && RepeatCombo.SelectedIndex >= 0)
            PlayerConfig.Set(StringResources.GetString(27948), SelectedId(RepeatCombo));
    }

    private void OnQuickSlot3Changed(object sender, EventArgs e)
    {
        if (IsBusy && TimeoutCombo.SelectedIndex >= 0)
            PlayerConfig.Set("skill-wheel-selected-skill", (uint)SelectedId(TimeoutCombo));
    }

    private void OnPresetSelected(object sender, EventArgs e)
    {
        if (!IsBusy || LimitCombo.SelectedItem is not PresetItem { Skill: { } skill })
            return;
        PlayerConfig.Set("vBot.Skills.attack_spell", skill.ID);
        SelectAttackSpell(Game.Player?.Skills.GetSkillById(skill.ID));
    }

    private void SelectAttackSpell(SkillInfo spell) => SkillsService.AttackSpell = spell;

    private void RefreshSkillLists() => ReloadSkills();

    private void SetMastery(MasteryInfo mastery) => ReloadSkills();

    private void AcceptPendingRequest() => ReloadSkills();

    /// <summary>A skill replaced by another (its next level): the saved lists follow.</summary>
    private void SwapSkills(SkillInfo oldSkill, SkillInfo newSkill) => OnUi(() => ReplaceSkillReference(oldSkill, newSkill));

    private void SetSkillPair(SkillInfo oldSkill, SkillInfo newSkill) => SwapSkills(oldSkill, newSkill);

    private void OnUi(Action action)
    {
        if (IsHandleCreated && InvokeRequired)
            BeginInvoke(action);
        else
            action();
    }

    private void SaveColumnLayout() => PlayerConfig.Set("skill-wheel-column-width", MainNameColumn.Width);

    private void SaveBottomScale() => PlayerConfig.Set("skill-wheel-list-height", MainList.Height);

    private void SaveFilters()
    {
        if (IsBusy)
            SaveSettings();
    }

    private void SaveListState() => PlayerConfig.Set("skill-wheel-selected-tab", DetailTabs.SelectedIndex);

    private void SaveHeightIndex(int index) => PlayerConfig.Set("skill-wheel-battle-index", index);

    private void SaveSortOrder() => PlayerConfig.Set("skill-wheel-sort-ascending", SortAscCheck.Checked);

    private void SaveSearchIndex(int index) => PlayerConfig.Set("skill-wheel-available-index", index);

    /// <summary>Builds the rows of the character's skills off the UI thread and shows them in MainList.</summary>
    private sealed class SkillListBuilder
    {
        internal Main Owner;
        internal bool HasIdFilter, ShowBasicAttack, IncludeUnavailable;
        internal List<MasteryInfo> MasteryItems;
        internal List<SkillInfo> SkillItems;
        internal List<uint> AllowedIds;

        internal void LoadSkillsList()
        {
            var rows = new List<ListViewItem>();
            if (ShowBasicAttack)
                rows.Add(new ListViewItem(new[] { StringResources.GetString(28233), "" }) { Tag = SkillsService.GenericSpellInfo });
            foreach (SkillInfo skill in SkillItems.Where(s => IncludeUnavailable || AllowedIds.Contains(s.Id)))
            {
                ListViewItem item = Owner.CreateSkillItem(HasIdFilter ? $"{skill.Skill} [{skill.Id}]" : skill.Skill.ToString());
                item.Tag = skill;
                item.SubItems[1].Text = $"Lv. {skill.Skill.Basic_Level}";
                rows.Add(item);
            }

            Owner.OnUi(() =>
            {
                Owner.MainList.BeginUpdate();
                Owner.MainList.Items.Clear();
                Owner.MainList.Items.AddRange(rows.ToArray());
                Owner.MainList.EndUpdate();
            });
        }
    }
}
