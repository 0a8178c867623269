/*
 * Builds the skill lists and combo boxes of the skills view from player configuration. Stored
 * skill ids are read as ';'-separated uint arrays and resolved against the client version through
 * SkillsService. When that lookup fails, an id is mapped through the server-opcode reference table
 * to a group id, and the lookup is tried again. Ids that still don't resolve are skipped, and the
 * two list-view loaders write the resolved ids back to the config when any id needed the opcode
 * mapping. The methods that rebuild controls under SyncRoot hold the lock while clearing and
 * refilling, so those rebuilds can't interleave.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Controls;
using vBot.Core.Objects;
using vBot.Core.Objects.Skill;

namespace vBot.Skills.Views;

public partial class Main : DoubleBufferedControl
{
    /// <summary>
    /// Regroups the stored priority spells into monstersData by rarity index. Every list is emptied
    /// first, so repeated calls don't accumulate entries.
    /// </summary>
    private void RebuildSkillGroups()
    {
        // The values are copied with ToList before clearing, so the loop walks a snapshot rather
        // than the live collection.
        foreach (List<SkillInfo> value in Enumerable.ToList(monstersData.Values))
            value.Clear();

        // The number of SearchCombo items sets how many rarity slots are read. Slot n comes from
        // the config key with suffix n.
        for (var rarity = 0; rarity < SearchCombo.Items.Count; rarity++)
        {
            var spells = PlayerConfig.GetArray<uint>(string.Concat("vBot.Skills.spells_priority_",
                rarity), ';');
            foreach (var spell in spells)
            {
                SkillInfo spellInfo;
                // uint.MaxValue is a marker for the generic spell entry, not a real id.
                if (spell == uint.MaxValue)
                {
                    spellInfo = SkillsService.GenericSpellInfo;
                }
                else
                {
                    spellInfo = SkillsService.SpellInfo(Core.Client.ModulesService.ClientService.ClientVersion, spell);
                    if (spellInfo == null)
                    {
                        // Fallback for ids that don't resolve directly: the id is treated as a
                        // server opcode, and its non-zero group id is looked up instead.
                        var spellFromOpcode =
                            Core.Client.ReferenceObjects.RefSkills.GetSpellFromServerOpcode(spell);
                        if (spellFromOpcode is { GroupID: not 0 })
                        {
                            spellInfo = SkillsService.SpellInfo(Core.Client.ModulesService.ClientService.ClientVersion,
                                spellFromOpcode.GroupID);
                        }
                    }
                }

                // Ids that resolve neither way are dropped silently.
                if (spellInfo == null)
                    continue;

                // The switch is offset by one, so rarity 0 falls to default (Regular). For
                // example, rarity 1 maps to Potion, rarity 3 to case 2 (Supreme), and rarity 9 to
                // Drainer. Any index of 10 or more also lands in Regular.
                switch (rarity - 1)
                {
                    case 0:
                        // Relies on monstersData already holding a list for every rarity indexed
                        // here.
                        monstersData[MonsterRarity.Potion].Add(spellInfo);
                        break;
                    case 1:
                        monstersData[MonsterRarity.Frosty].Add(spellInfo);
                        break;
                    case 2:
                        monstersData[MonsterRarity.Supreme].Add(spellInfo);
                        break;
                    case 3:
                        monstersData[MonsterRarity.Draconian].Add(spellInfo);
                        break;
                    case 4:
                        monstersData[MonsterRarity.Spellcaller].Add(spellInfo);
                        break;
                    case 5:
                        monstersData[MonsterRarity.Swarming].Add(spellInfo);
                        break;
                    case 6:
                        monstersData[MonsterRarity.Powerful].Add(spellInfo);
                        break;
                    case 7:
                        monstersData[MonsterRarity.Beasty].Add(spellInfo);
                        break;
                    case 8:
                        monstersData[MonsterRarity.Drainer].Add(spellInfo);
                        break;
                    default:
                        monstersData[MonsterRarity.Regular].Add(spellInfo);
                        break;
                }
            }
        }

        // Logs the keys of the Regular group, joined by a resource separator, as a debug trace
        // after regrouping.
        Log.Debug(string.Concat(StringResources.GetString(27313),
            string.Join(StringResources.GetString(26991),
                Enumerable.Select<SkillInfo, string>(monstersData[MonsterRarity.Regular],
                    Comparers.Instance.BuildSkillKey)),
            StringResources.GetString(26899)));
    }

    /// <summary>
    /// Fills selectedSkills from the saved spell list for the current HeightComboBox slot. Entries
    /// are kept in stored order, and duplicates are kept.
    /// </summary>
    private void LoadSelectedSkills()
    {
        List<SkillInfo>? spells = null;
        SkillInfo? spellInfo = null;
        selectedSkills.Clear();
        // The filled list is the second lookup source when SkillsService.SpellInfo has no entry
        // for an id.
        SkillsService.FillMonsterList(Core.Client.ModulesService.ClientService, ref spells, false);

        var heightIndex = 0;
        try
        {
            // A selected index of -1 (nothing selected) is treated as slot 0. Any exception from
            // reading the combo is swallowed, leaving slot 0.
            heightIndex = HeightComboBox.SelectedIndex < 0 ? 0 : HeightComboBox.SelectedIndex;
        }
        catch
        {
        }

        var defaultSpells = PlayerConfig.GetArray<uint>(
            string.Concat(StringResources.GetString(26921), heightIndex), ';');
        // Only slot 0 falls back to the older single-list key when its own key is empty. Other
        // empty slots load nothing.
        if (defaultSpells is null or { Length: 0 })
        {
            if (heightIndex == 0)
                defaultSpells = PlayerConfig.GetArray<uint>("vBot.Skills.priority_monsters_spells", ';');
        }

        if (defaultSpells != null)
        {
            foreach (var spellId in defaultSpells)
            {
                // The anonymous wrapper only carries the id into the lookup lambdas.
                var spell = new
                {
                    SpellId = spellId
                };

                // spellInfo is reassigned at the start of each iteration, so a result from the
                // previous id never carries over.
                spellInfo = SkillsService.SpellInfo(Core.Client.ModulesService.ClientService.ClientVersion,
                    spell.SpellId);
                if (spellInfo == null)
                {
                    spellInfo = Enumerable.FirstOrDefault(spells, spellData =>
                        spellData.Id == spell.SpellId);
                }

                if (spellInfo == null)
                {
                    var spellFromOpcode =
                        Core.Client.ReferenceObjects.RefSkills.GetSpellFromServerOpcode(spell.SpellId);
                    // The group-id fallback tries both sources again: the service lookup first,
                    // then the filled list.
                    if (spellFromOpcode is { GroupID: not 0 })
                    {
                        spellInfo = SkillsService.SpellInfo(Core.Client.ModulesService.ClientService.ClientVersion,
                            spellFromOpcode.GroupID);
                        spellInfo ??= Enumerable.FirstOrDefault(spells, spellData =>
                            spellData.Id == spellFromOpcode.GroupID);
                    }
                }

                if (spellInfo != null)
                {
                    selectedSkills.Add(spellInfo);
                }
            }
        }
    }

    /// <summary>
    /// Only runs the designer-generated control setup.
    /// </summary>
    private void InitializeView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Fills LimitCombo with castable attack skills and reselects the saved attack spell.
    /// BeginUpdate and EndUpdate bracket the refill to avoid a redraw for each item.
    /// </summary>
    private void PopulateSkillCombo()
    {
        LimitCombo.BeginUpdate();
        LimitCombo.Items.Clear();

        // A saved value of 0 only matches a skill whose ID is 0.
        var selectedSpell = PlayerConfig.Get<uint>("vBot.Skills.attack_spell", 0);
        List<SkillInfo> spells =
            Enumerable.ToList(SkillsService.AttackTargetList(Core.Client.ModulesService
                .ClientService.ClientVersion));

        foreach (var spell in Enumerable.Where(spells, Comparers.Instance.IsCastableSkill))
        {
            // Each item pairs the skill with its basic level, both taken from a wrapper built by
            // SkillInfoBaseFactory.
            var index = LimitCombo.Items.Add(new PresetItem
            {
                Level = SkillInfoBaseFactory.Create(spell).Basic_Level,
                Skill = SkillInfoBaseFactory.Create(spell)
            });

            if (selectedSpell != SkillInfoBaseFactory.Create(spell).ID)
                continue;

            // If several skills share the saved ID, each match reselects and calls
            // SelectAttackSpell, so the last one wins.
            LimitCombo.SelectedIndex = index;
            SelectAttackSpell(spell);
        }

        LimitCombo.EndUpdate();
    }

    /// <summary>
    /// Rebuilds QueueList for one rarity slot from its stored spell ids, keeping stored order.
    /// </summary>
    private void LoadSkillListView(int rarity = 0)
    {
        lock (SyncRoot)
        {
            QueueList.BeginUpdate();
            QueueList.Items.Clear();
            var changed = false;

            var monsterSpells = PlayerConfig.GetArray<uint>(
                string.Concat(StringResources.GetString(28244), rarity), ';');

            foreach (var spellId in monsterSpells)
            {
                ListViewItem item;
                // The generic marker gets a fixed resource label and an empty level cell, so its
                // columns line up with real entries.
                if (spellId == uint.MaxValue)
                {
                    var genericSpell = SkillsService.GenericSpellInfo;
                    item = new ListViewItem(StringResources.GetString(28233));
                    item.Tag = genericSpell;
                    item.SubItems.Add("");
                }
                else
                {
                    var spellInfo = SkillsService.SpellInfo(Core.Client.ModulesService.ClientService.ClientVersion,
                        spellId);
                    if (spellInfo == null)
                    {
                        var spellFromOpcode =
                            Core.Client.ReferenceObjects.RefSkills.GetSpellFromServerOpcode(spellId);
                        // Ids that only resolve through the opcode group mapping set changed, so
                        // the stored list is rewritten with the resolved ids.
                        if (spellFromOpcode != null && spellFromOpcode.GroupID != 0)
                        {
                            spellInfo = SkillsService.SpellInfo(Core.Client.ModulesService.ClientService.ClientVersion,
                                spellFromOpcode.GroupID);
                            if (spellInfo != null)
                            {
                                changed = true;
                            }
                        }
                    }

                    // Unresolved ids get no row, so a rewrite triggered by changed also drops them
                    // from the config.
                    if (spellInfo == null)
                        continue;

                    item = new ListViewItem(SkillInfoBaseFactory.Create(spellInfo).ToString());
                    item.Tag = spellInfo;
                    item.SubItems.Add($"Lv. {SkillInfoBaseFactory.Create(spellInfo).Basic_Level}");
                    SetListColor(item);
                }

                QueueList.Items.Add(item);
            }

            QueueList.EndUpdate();
            // The rewrite happens only when some id was remapped. Ids are read back from the rows
            // in display order through GetSkillIdOfItem, including any generic entry.
            if (changed)
            {
                var spells = Enumerable.Cast<ListViewItem>(QueueList.Items);
                var monsterData = Enumerable.ToArray(Enumerable.Select<ListViewItem, uint>(spells,
                    Comparers.Instance.GetSkillIdOfItem));

                PlayerConfig.SetArray<uint>(
                    string.Concat(StringResources.GetString(28244), rarity),
                    monsterData, StringResources.GetString(28259));
            }
        }
    }

    /// <summary>
    /// Rebuilds HistoryList for one rarity slot from its stored id list. It uses the same
    /// three-step resolution as LoadSelectedSkills.
    /// </summary>
    private void LoadSkillsToListView(int rarity = 0)
    {
        lock (SyncRoot)
        {
            HistoryList.BeginUpdate();
            HistoryList.Items.Clear();

            List<SkillInfo>? spells = null;
            SkillsService.FillMonsterList(Core.Client.ModulesService.ClientService, ref spells, false);
            var key = string.Concat(StringResources.GetString(28355), rarity);
            var monsterBlackList = PlayerConfig.GetArray<uint>(key, ';');

            if (monsterBlackList is null or { Length: 0 })
            {
                // For slot 0 only, an empty per-slot list is seeded from an older key. A non-empty
                // result is copied into the per-slot key, so later loads read it directly.
                if (rarity == 0)
                {
                    monsterBlackList = PlayerConfig.GetArray<uint>(StringResources.GetString(28408), ';');
                    if (monsterBlackList is { Length: > 0 })
                    {
                        PlayerConfig.SetArray<uint>(key, monsterBlackList, StringResources.GetString(28398));
                    }
                }
            }

            var changed = false;
            if (monsterBlackList != null)
            {
                foreach (var spellId in monsterBlackList)
                {
                    var spell = new
                    {
                        SpellId = spellId
                    };

                    var spellInfo = SkillsService.SpellInfo(
                        Core.Client.ModulesService.ClientService.ClientVersion, spell.SpellId);
                    if (spellInfo == null)
                    {
                        spellInfo = Enumerable.FirstOrDefault(spells, spellData =>
                            spellData.Id == spell.SpellId);
                    }

                    if (spellInfo == null)
                    {
                        var spellFromOpcode =
                            Core.Client.ReferenceObjects.RefSkills.GetSpellFromServerOpcode(spell.SpellId);
                        if (spellFromOpcode is { GroupID: not 0 })
                        {
                            spellInfo = SkillsService.SpellInfo(
                                Core.Client.ModulesService.ClientService.ClientVersion,
                                spellFromOpcode.GroupID);
                            spellInfo ??= Enumerable.FirstOrDefault(spells, spellData =>
                                spellData.Id == spellFromOpcode.GroupID);
                            // Only a successful group-id remap marks the list as changed. Direct
                            // hits and the filled-list match leave it false.
                            if (spellInfo != null)
                            {
                                changed = true;
                            }
                        }
                    }

                    if (spellInfo == null)
                        continue;

                    var item = new ListViewItem(SkillInfoBaseFactory.Create(spellInfo).ToString());
                    item.Tag = spellInfo;
                    item.SubItems.Add($"Lv. {SkillInfoBaseFactory.Create(spellInfo).Basic_Level}");
                    HistoryList.Items.Add(item);
                    // The row is colored after it has been added to HistoryList, unlike QueueList,
                    // where coloring happens before the add.
                    SetListColor(item);
                }
            }

            HistoryList.EndUpdate();
            // Writes the ids of the shown rows back under the same per-slot key, which removes
            // unresolved ids and replaces remapped ones.
            if (changed)
            {
                var items = Enumerable.Cast<ListViewItem>(HistoryList.Items);
                var blackListData = Enumerable.ToArray(Enumerable.Select<ListViewItem, uint>(items,
                    Comparers.Instance.GetSkillIdFromItem));

                PlayerConfig.SetArray<uint>(key, blackListData, StringResources.GetString(28398));
            }
        }
    }

    /// <summary>
    /// Rebuilds ModeCombo with a placeholder at index 0 followed by the enabled attack skills. It
    /// then passes the chosen skill to UpdateAttackCombo.
    /// </summary>
    private void RefreshSkillSelection()
    {
        lock (SyncRoot)
        {
            // IsLoaded is true only while ModeCombo is refilled, and the finally block resets it
            // even if filling throws.
            IsLoaded = true;
            try
            {
                ModeCombo.Items.Clear();
                // A saved id of 0 means no skill was chosen, so the placeholder stays selected.
                var selectedId = PlayerConfig.Get<int>(StringResources.GetString(27926), 0);
                ModeCombo.SelectedIndex = ModeCombo.Items.Add(StringResources.GetString(27908));

                List<SkillInfo> spells =
                    Enumerable.ToList(SkillsService.AttackTargetList(Core.Client.ModulesService
                        .ClientService.ClientVersion));
                foreach (var spell in Enumerable.Where(spells, Comparers.Instance.IsEnabledSkill))
                {
                    var index = ModeCombo.Items.Add(spell);
                    if (selectedId != 0 && selectedId == spell.Id)
                    {
                        ModeCombo.SelectedIndex = index;
                    }
                }
            }
            finally
            {
                IsLoaded = false;
            }

            SkillInfo? selected = null;
            // Index 0 is the placeholder. For example, a saved id of 0 leaves index 0 selected, so
            // UpdateAttackCombo receives null.
            if (ModeCombo.SelectedIndex > 0)
            {
                selected = ModeCombo.SelectedItem as SkillInfo;
            }

            UpdateAttackCombo(selected);
        }
    }

    /// <summary>
    /// Refills SortCombo and RepeatCombo with the same placeholder at index 0 and the same filtered
    /// skills. Each combo reselects its own saved id.
    /// </summary>
    private void RefreshComboBoxes()
    {
        lock (SyncRoot)
        {
            SortCombo.Items.Clear();
            SortCombo.Items.Add(StringResources.GetString(27913));
            RepeatCombo.Items.Clear();
            RepeatCombo.Items.Add(StringResources.GetString(27913));

            List<SkillInfo> spells =
                Enumerable.ToList(SkillsService.AttackTargetList(Core.Client.ModulesService
                    .ClientService.ClientVersion));
            foreach (var spell in Enumerable.Where(spells, Comparers.Instance.TargetsDeadBodyNotEnemy))
            {
                var sortIndex = SortCombo.Items.Add(spell);
                // The saved ids are reread on every iteration, but each read returns the same
                // value within one refill.
                var sortSpellId = PlayerConfig.Get<int>(StringResources.GetString(27954), 0);
                if (spell.Id == sortSpellId)
                {
                    SortCombo.SelectedIndex = sortIndex;
                }

                var repeatIndex = RepeatCombo.Items.Add(spell);
                var repeatSpellId = PlayerConfig.Get<int>(StringResources.GetString(27948), 0);
                if (spell.Id == repeatSpellId)
                {
                    RepeatCombo.SelectedIndex = repeatIndex;
                }
            }

            // Clearing the items resets SelectedIndex to -1. When no saved id matches (for
            // example, a saved id absent from the filtered list), this falls back to the
            // placeholder.
            if (SortCombo.SelectedIndex <= 0)
            {
                SortCombo.SelectedIndex = 0;
            }

            if (RepeatCombo.SelectedIndex <= 0)
            {
                RepeatCombo.SelectedIndex = 0;
            }
        }
    }
}
