using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Cavebot.Tools;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Controls;
using vBot.Core.Helpers;
using vBot.Core.Objects;
using vBot.Core.Objects.Skill;
using vBot.Core.Theming;
using vBot.Core.Utils;

namespace vBot.Skills.Views;

public partial class Main : DoubleBufferedControl
{
    private void LoadSkillList()
    {
        int itemIndex = default;
        uint playerId = default;

        // The picker is rebuilt under SyncRoot, the same lock CaptureSettings uses.
        lock (SyncRoot)
        {
            TimeoutCombo.Items.Clear();
            // Index 0 is a placeholder, so real skills start at index 1.
            TimeoutCombo.Items.Add("LogicCombobox");

            List<SkillInfo> skills = GameClient.LocalPlayer!.Skills.KnownSkills.ToList();
            foreach (SkillInfo skill in skills.Where(IsEligibleSkill))
            {
                itemIndex = TimeoutCombo.Items.Add(skill);

                playerId = PlayerConfig.Get<uint>("skill-wheel-selected-skill", 0);

                if (skill.Id == playerId)
                {
                    TimeoutCombo.SelectedIndex = itemIndex;
                }
            }

            // With no saved match, the placeholder stays selected.
            if (TimeoutCombo.SelectedIndex <= 0)
            {
                TimeoutCombo.SelectedIndex = 0;
            }
        }
    }

    /// <summary>
    /// Eligible either by a case-insensitive match of both substrings in Basic_Code, or by the
    /// parameter and targeting checks below.
    /// </summary>
    private static bool IsEligibleSkill(SkillInfo? entry)
    {
        RefSkill? reference = entry is not null ? entry.Skill : null;

        if (reference is null)
        {
            return false;
        }

        string code = reference.Basic_Code ?? string.Empty;

        if (code.IndexOf("addcjkhoch", StringComparison.OrdinalIgnoreCase) >= 0 &&
            code.IndexOf("spd1", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return true;
        }

        // Params holds a SkillType marker followed by its values; entries 1, 2 and 4 after the
        // marker are read. For example, a marker at position 3 needs a Count of at least 8.
        List<int> parameters = reference.GetParams();
        int index = parameters.IndexOf((int)SkillParameterName.SkillType);

        // Rejects a missing marker, and any list too short to reach index + 4, before the indexer
        // is used.
        if (index < 0 || index + 4 >= parameters.Count)
        {
            return false;
        }

        // True only when none of the five target groups is set.
        bool targeting = reference is
        {
            TargetGroup_Self: false, TargetGroup_Ally: false, TargetGroup_Party: false,
            TargetGroup_Enemy_M : false, TargetGroup_Enemy_P: false
        };
        // Also requires that no target is needed and that no dead body is selected.
        bool usableBySkillWheel = reference is
        {
            Target_Required: false, TargetEtc_SelectDeadBody: false
        } && targeting;

        if (usableBySkillWheel && parameters[index + 1] == 1 && parameters[index + 2] == 1)
        {
            return parameters[index + 4] >= 2;
        }

        return false;
    }

    /// <summary>
    /// Does nothing when there is no local player, so nothing is saved.
    /// </summary>
    private void CaptureSettings()
    {
        SkillListBuilder sender = new() { Owner = this };

        lock (SyncRoot)
        {
            Player? player = GameClient.LocalPlayer;

            if (player is null)
            {
                return;
            }

            SaveColumnLayout();
            SaveBottomScale();
            SaveFilters();
            SaveListState();
            SaveHeightIndex(HeightComboBox.SelectedIndex);
            SaveSortOrder();
            SaveSearchIndex(SearchCombo.SelectedIndex);

            sender.HasIdFilter = SortAscCheck.Checked;
            sender.ShowBasicAttack = ShowHiddenCheck.Checked;
            sender.IncludeUnavailable = ShowIconsCheck.Checked;
            // These lists are copied with ToList, so the background task works on snapshots and
            // not on the live collections.
            sender.MasteryItems = player.Skills.Masteries.ToList();
            sender.SkillItems = player.Skills.KnownSkills
                                      .Where(sm => sm.Enabled && sm.Skill is not null).OrderBy(sm => sm.Skill!.Params.GetParam(7442))
                                      .ThenBy(sm => sm.Skill!.GetGroupTypeAsString()).ThenBy(sm => sm.Skill!.GetKey())
                                      .ThenBy(sm => sm.Skill!.GetClientId()).ThenBy(sm => sm.Skill!.Basic_Name).ToList();
            sender.AllowedIds = GameClient.SkillFilter.GetAllowedIds().ToList();

            // Fire-and-forget: the list is built off the UI thread, and the lock is released
            // without waiting for it.
            Task.Run(sender.LoadSkillsList);
        }
    }

    private ListViewItem CreateSkillItem(string? text)
    {
        ListViewItem listViewItem = new(text ?? string.Empty)
        {
            UseItemStyleForSubItems = true,
            ForeColor = RenlaTraThemeManager.IsDarkMode ? RenlaTraThemeManager.Dark.Text : GetUseableColor(),
        };
        // Adds an empty second column so the row has the same shape as the others.
        listViewItem.SubItems.Add(string.Empty);

        return listViewItem;
    }

    private void SaveSkillOrder()
    {
        // Each item's Tag must be a uint, or the cast throws.
        uint[] data = QueueList.Items.Cast<ListViewItem>().Select(item => (uint)item.Tag!).ToArray();

        PlayerConfig.SetArray(string.Format("skill-wheel-available-skills-{0}", SearchCombo.SelectedIndex), data, ",");

        string header = $"SkillWheel [No {SearchCombo.SelectedIndex}]";
        Log.Debug(string.Concat(header,
                                string.Join(", ", QueueList.Items.Cast<ListViewItem>().Select((item, index) => $"{index}:{item.Text}")),
                                "."));

        CaptureSettings();
    }

    private void SaveFavorites()
    {
        uint[] value = HistoryList.Items.Cast<ListViewItem>().Select(item => (uint)item.Tag!).ToArray();
        // Uses profile 0 when nothing is selected.
        int index = HeightComboBox.SelectedIndex < 0 ? 0 : HeightComboBox.SelectedIndex;

        PlayerConfig.SetArray(string.Format("skill-wheel-battle-skills-{0}", index), value, ",");

        // Saving the favorites also saves the order and captures the settings.
        SaveSkillOrder();
    }

    private void RemoveSkill(SkillInfo? skill)
    {
        // Runs on the UI thread; Invoke blocks the caller until it is done.
        if (InvokeRequired)
        {
            Invoke((MethodInvoker)(() => RemoveSkill(skill)));

            return;
        }

        if (skill?.Skill is null)
        {
            return;
        }

        try
        {
            // Removes every existing row for this id, so after the add there is one row per id,
            // placed last.
            for (int i = LogList.Items.Count - 1; i >= 0; i--)
            {
                SkillInfo? si = LogList.Items[i].Tag as SkillInfo;

                uint? id = si?.Id;

                if (id == skill.Id)
                {
                    LogList.Items.RemoveAt(i);
                }
            }

            ListViewItem item = new();
            item.Text = skill.Skill.ToString();
            item.Tag = skill;
            ListViewItem viewItem = item;

            viewItem.SubItems.Add(string.Format("Lv. {0}", skill.Skill.Basic_Level.ToString()));

            LogList.Items.Add(viewItem);
            viewItem.EnsureVisible();
        }
        catch { }
    }

    /// <summary>
    /// A row matches only on both Id and Cooldown, and only the first match is removed.
    /// </summary>
    private void RemoveMatchingItem(SkillInfo skill)
    {
        if (InvokeRequired)
        {
            Invoke((MethodInvoker)(() => RemoveMatchingItem(skill)));

            return;
        }

        try
        {
            for (int i = 0; i < LogList.Items.Count; i++)
            {
                ListViewItem? item = LogList.Items[i];

                if (item is null)
                {
                    continue;
                }

                if (item.Tag is not SkillInfo entry)
                {
                    continue;
                }

                if (entry.Id != skill.Id)
                {
                    continue;
                }

                if (entry.Cooldown != skill.Cooldown)
                {
                    continue;
                }

                item.Remove();

                // Returns at once because removing a row shifts the indexes that follow.
                return;
            }
        }
        catch { }
    }

    /// <summary>
    /// When the ids are equal, the old id is dropped; otherwise it is rewritten to newSkill.Id. The
    /// first loop runs over one list per SearchCombo entry, and the second over one list per
    /// HeightComboBox entry.
    /// </summary>
    private void ReplaceSkillReference(SkillInfo? oldSkill, SkillInfo newSkill)
    {
        for (int key = 0; key < SearchCombo.Items.Count; key++)
        {
            string key1 = $"skill-wheel-available-skills-{key}";

            List<uint> skillIds = PlayerConfig.GetArray<uint>(key1, ',').ToList();

            bool updated = false;

            // Walks backwards so that RemoveAt does not shift entries not yet visited. Every
            // occurrence in the list is handled.
            for (int i = skillIds.Count - 1; i >= 0; i--)
            {
                if (skillIds[i] != oldSkill!.Id)
                {
                    continue;
                }

                if (oldSkill.Id == newSkill.Id)
                {
                    skillIds.RemoveAt(i);
                }
                else
                {
                    skillIds[i] = newSkill.Id;
                }

                updated = true;
            }

            // Writes a list back only when it held the old id.
            if (updated)
            {
                PlayerConfig.SetArray(key1, skillIds, ",");
            }
        }

        for (int i = 0; i < HeightComboBox.Items.Count; i++)
        {
            List<uint> skillIds = PlayerConfig.GetArray<uint>(string.Format("skill-wheel-battle-skills-{0}", i), ',').ToList();

            // Only the first occurrence in each battle list is replaced or removed.
            int index = skillIds.IndexOf(oldSkill!.Id);

            if (index == -1)
            {
                continue;
            }

            if (oldSkill.Id == newSkill.Id)
            {
                skillIds.RemoveAt(index);
            }
            else
            {
                skillIds[index] = newSkill.Id;
            }

            PlayerConfig.SetArray(string.Format("skill-wheel-battle-skills-{0}", i), skillIds, ",");
        }

        uint potion = PlayerConfig.Get<uint>("skill-wheel-skill-attack-potions", 0);

        if (potion == oldSkill!.Id)
        {
            if (oldSkill.Id == newSkill.Id)
            {
                SkillWheel.AttackPotion = null;
                potion = 0;
            }
            else
            {
                potion = newSkill.Id;
            }

            PlayerConfig.Set("skill-wheel-skill-attack-potions", potion);
        }

        uint stack = PlayerConfig.Get<uint>("skill-wheel-skill-stackable", 0);
        if (stack == oldSkill.Id)
        {
            if (oldSkill.Id == newSkill.Id)
            {
                SkillWheel.StackablePotion = null;
                stack = 0;
            }
            else
            {
                stack = newSkill.Id;
            }

            PlayerConfig.Set("skill-wheel-skill-stackable", stack);
        }

        uint party = PlayerConfig.Get<uint>("skill-wheel-skill-only-party-alive", 0);

        if (party == oldSkill.Id)
        {
            if (oldSkill.Id == newSkill.Id)
            {
                SkillWheel.PartyAliveSkill = null;
                party = 0;
            }
            else
            {
                party = newSkill.Id;
            }

            PlayerConfig.Set("skill-wheel-skill-only-party-alive", party);
        }

        uint loot = PlayerConfig.Get<uint>("skill-wheel-skill-only-with-loot", 0);

        if (loot == oldSkill.Id)
        {
            if (oldSkill.Id == newSkill.Id)
            {
                SkillWheel.CanLootSkill = null;
                loot = 0;
            }
            else
            {
                loot = newSkill.Id;
            }

            PlayerConfig.Set("skill-wheel-skill-only-with-loot", loot);
        }

        uint partyAllySpellIcon = PlayerConfig.Get<uint>("skill-wheel-skillpartyAllySpellIcon", 0);

        if (partyAllySpellIcon == oldSkill.Id)
        {
            if (oldSkill.Id == newSkill.Id)
            {
                SkillWheel.PartyAllyBuffSkill = null;
                partyAllySpellIcon = 0;
            }
            else
            {
                partyAllySpellIcon = newSkill.Id;
            }

            PlayerConfig.Set("skill-wheel-skillpartyAllySpellIcon", partyAllySpellIcon);
        }

        // The picker is reloaded from the updated config before the settings are captured and the
        // order is saved. SaveSkillOrder captures the settings again.
        LoadSkillList();
        CaptureSettings();
        SaveSkillOrder();
        RenlaTraEvents.RaiseAliasSkillWheelUpdated();
    }

    private void UpdateSkillStatus(SkillInfo? skill)
    {
        if (InvokeRequired)
        {
            string format = "Skill status update queued: {0}";
            string pending = skill is not null && skill.Skill is not null ? skill.Skill.GetSkillDescription() : null;
            Log.Trace(string.Format(format, pending ?? "No selected skill"));

            // BeginInvoke does not block the caller, unlike the Invoke used in RemoveSkill.
            BeginInvoke((MethodInvoker)(() => UpdateSkillStatus(skill)));

            return;
        }

        string text = skill is not null && skill.Skill is not null ? skill.Skill.GetSkillDescription() : null;
        text ??= "No selected skill";

        bool debugMode = Log.DebugMode;
        Log.Trace(string.Concat("Skill status: ", text, ", debug mode: ", debugMode.ToString()));

        if (Log.DebugMode)
        {
            Log.Write(LogCategory.Skills, "Skill status updated for {0}", skill?.Skill?.ToString());
        }
        else
        {
            Log.Debug(string.Format("Skill status updated for {0}", skill?.Skill?.ToString()));
        }

        // In debug mode the picker is not reloaded.
        if (Log.DebugMode)
        {
            return;
        }

        LoadSkillList();
    }
}
