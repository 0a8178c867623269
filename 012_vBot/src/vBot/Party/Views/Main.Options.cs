/*
 * Party options tab code that keeps the party-matching search criteria, the player config and the
 * form's controls in step. LoadSettings fills the controls from the criteria and config, and the
 * change handlers write edits back to the criteria and save the config. RebuildSkillList2 builds a
 * Buffs section and a Group Healing section of icon-plus-checkbox rows. Each checkbox's skill ID
 * is recorded in checkBoxIds, which OnSkillCheckChanged reads to update the global enabled-buff
 * list. UpdateMembers and ReplaceBuffSkill work on the shared buffingMembers list, and the isReady
 * flag stops handlers from saving while controls are filled from code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Controls;
using static vBot.Core.Globals;
using vBot.Core.Objects.Party;
using vBot.Core.Objects.Skill;
using vBot.Core.Theming;
using vBot.FileSystem;
using vBot.Party.Bundle.PartyMatching;

namespace vBot.Party.Views
{
    public partial class Main : DoubleBufferedControl
    {
        /// <summary>
        /// Reads the member count before clearing buffingMembers, so the logged count is the one
        /// before the clear. When the list was already empty it returns straight away and skips the
        /// relayout. Otherwise it empties the active skill list and repopulates profiles only when
        /// partyTab2 is the selected tab.
        /// </summary>
        private void UpdateMembers()
        {
            try
            {
                // The count must be taken here, because the Clear on the next line makes
                // buffingMembers.Count zero.
                var members = buffingMembers.Count;
                buffingMembers.Clear();
                if (members <= 0)
                {
                    return;
                }

                // Layout is suspended so that clearing and repopulating lists causes one layout
                // pass, at ResumeLayout, instead of one per change.
                SuspendLayout();
                activeSkillList.Items.Clear();
                if (mainTabs.SelectedTab == partyTab2)
                {
                    PopulatePartyProfiles();
                    Invalidate();
                }

                ResumeLayout();
                ErrorLogger.LogInfo($"Members: {members}");
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException($"Error Displaying Party Members: {ex.FormatException()}");
            }
        }

        /// <summary>
        /// May be called from a background thread: it re-invokes itself on the UI thread and
        /// returns, so the body below only ever touches controls on the UI thread.
        /// </summary>
        private void LoadSettings()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(LoadSettings));
                return;
            }

            try
            {
                // The checkboxes and cell fields are loaded from the in-memory search criteria,
                // not from PlayerConfig. These assignments run with isReady unchanged, so the cell
                // text change handlers can run and write the same value back.
                autoBuffCheckBox.Checked = PartyMatcher.Instance.searchCriteria.AutoBuff;
                autoHealCheckBox.Checked = PartyMatcher.Instance.searchCriteria.AutoHeal;
                autoStartCheckBox.Checked = PartyMatcher.Instance.searchCriteria.AutoStart;
                cellWidthTextBox.Text = PartyMatcher.Instance.searchCriteria.CellWidth.ToString();
                cellHeightTextBox.Text = PartyMatcher.Instance.searchCriteria.CellHeight.ToString();
                labelTextBox.Text = PartyMatcher.Instance.searchCriteria.Label;

                // isReady is cleared while the logging and prefix controls are set, so handlers
                // that check it ignore these programmatic changes. The finally restores the old
                // value even if a config read throws.
                var wasReady = isReady;
                isReady = false;
                try
                {
                    enableLoggingCheckBox.Checked = PlayerConfig.Get<bool>("partyEnableLogging", false);
                    groupTextBox.Text = PlayerConfig.Get<string>("partyGroupName", string.Empty);
                    // groupTextBox and arg are enabled only when their matching checkbox is on,
                    // reflecting the loaded state.
                    groupTextBox.Enabled = enableLoggingCheckBox.Checked;
                    prefixCheckBox.Checked = PlayerConfig.Get<bool>("partyUsePrefix", false);
                    arg.Text = PlayerConfig.Get<string>("partyPrefix", string.Empty);
                    arg.Enabled = prefixCheckBox.Checked;
                }
                finally
                {
                    isReady = wasReady;
                }

                Refresh();
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException($"Error Loading Party Settings: {ex.FormatException()}");
            }
        }

        private void OnAutoBuffChecked(object sender, EventArgs e)
        {
            PartyMatcher.Instance.searchCriteria.AutoBuff = autoBuffCheckBox.Checked;
            PlayerConfig.Set<bool>("partyAutoBuff", autoBuffCheckBox.Checked);
            PlayerConfig.Save();
        }

        /// <summary>
        /// Updates the criteria and saves the config, but writes no partyAutoHeal key, unlike the
        /// buff and start handlers.
        /// </summary>
        private void OnAutoHealChecked(object sender, EventArgs e)
        {
            PartyMatcher.Instance.searchCriteria.AutoHeal = autoHealCheckBox.Checked;
            PlayerConfig.Save();
        }

        private void OnAutoStartChecked(object sender, EventArgs e)
        {
            PartyMatcher.Instance.searchCriteria.AutoStart = autoStartCheckBox.Checked;
            PlayerConfig.Set<bool>("partyAutoStart", autoStartCheckBox.Checked);
            PlayerConfig.Save();
        }

        /// <summary>
        /// Runs on every visibility change, both show and hide: it resets the matcher and marks the
        /// party as not listed before repainting.
        /// </summary>
        private void OnVisibleChanged(object sender, EventArgs e)
        {
            PartyMatcher.Instance.Reset();
            PartyMatcher.Instance.isListed = false;
            Refresh();
        }

        /// <summary>
        /// Ignored while isReady is false or the box is empty, so a user can clear the field before
        /// typing a new number. Valid input is a byte from 1 to 42: "20" is stored and saved; "43"
        /// parses but fails the range check, and "300" fails byte parsing. Either way the text is
        /// put back to the current CellWidth.
        /// </summary>
        private void OnCellWidthChanged(object sender, EventArgs e)
        {
            if (!isReady || string.IsNullOrEmpty(cellWidthTextBox.Text))
                return;

            if (byte.TryParse(cellWidthTextBox.Text, out var newValue) && newValue >= 1 && newValue <= 42)
            {
                PartyMatcher.Instance.searchCriteria.CellWidth = newValue;
                PlayerConfig.Set<byte>("partyCellWidth", newValue);
                PlayerConfig.Save();
                return;
            }

            if (!string.IsNullOrEmpty(cellWidthTextBox.Text))
            {
                // Setting Text raises this handler again, but the restored value is in range, so
                // the second call saves it and stops.
                cellWidthTextBox.Text = PartyMatcher.Instance.searchCriteria.CellWidth.ToString();
            }
        }

        /// <summary>
        /// Same rules as the width handler: empty or not-ready input is ignored, values 1 to 42 are
        /// stored under partyCellHeight, and anything else reverts the text to the current
        /// CellHeight.
        /// </summary>
        private void OnCellHeightChanged(object sender, EventArgs e)
        {
            if (!isReady || string.IsNullOrEmpty(cellHeightTextBox.Text))
                return;

            if (byte.TryParse(cellHeightTextBox.Text, out var newValue) && newValue >= 1 && newValue <= 42)
            {
                PartyMatcher.Instance.searchCriteria.CellHeight = newValue;
                PlayerConfig.Set<byte>("partyCellHeight", newValue);
                PlayerConfig.Save();
                return;
            }

            if (!string.IsNullOrEmpty(cellHeightTextBox.Text))
            {
                cellHeightTextBox.Text = PartyMatcher.Instance.searchCriteria.CellHeight.ToString();
            }
        }

        /// <summary>
        /// Blocks every key that is neither a digit nor a control character, so Backspace and paste
        /// shortcuts still work. Setting Handled stops the character from reaching the text box.
        /// The two handlers below behave the same way.
        /// </summary>
        private void OnDigitsOnlyKeyPress(object sender, KeyPressEventArgs e)
        {
            if (char.IsDigit(e.KeyChar) || char.IsControl(e.KeyChar))
                return;

            e.Handled = true;
        }

        private void OnDigitsOnlyKeyPressSecond(object sender, KeyPressEventArgs e)
        {
            if (char.IsDigit(e.KeyChar) || char.IsControl(e.KeyChar))
                return;

            e.Handled = true;
        }

        private void OnDigitsOnlyKeyPressThird(object sender, KeyPressEventArgs e)
        {
            if (char.IsDigit(e.KeyChar) || char.IsControl(e.KeyChar))
                return;

            e.Handled = true;
        }

        /// <summary>
        /// Saves on every text change, so each keystroke writes the config.
        /// </summary>
        private void OnLabelChanged(object sender, EventArgs e)
        {
            PartyMatcher.Instance.searchCriteria.Label = labelTextBox.Text;
            PlayerConfig.Set<string>("partyLabel", labelTextBox.Text);
            PlayerConfig.Save();
        }

        /// <summary>
        /// The party number must parse as a uint and must not be zero. "abc", "-1" and "0" all show
        /// the message and no join starts. PartyId is passed as an out argument, so it has to be a
        /// field of JoinRequest.
        /// </summary>
        private void OnIdEntered(object sender, EventArgs e)
        {
            var request = new JoinRequest();
            request.Owner = this;
            if (!uint.TryParse(idTextBox.Text, out request.PartyId) || request.PartyId == 0u)
            {
                MessageBox.Show("Please enter a valid party number.");
                return;
            }

            // The join runs on the thread pool so the UI thread is not blocked while it works.
            Task.Run(new Action(request.JoinParty));
        }

        private void RefreshView()
        {
            Refresh();
        }

        private void RefreshLayout()
        {
            Refresh();
        }

        /// <summary>
        /// Re-invokes on the UI thread when needed, then clears the panel and checkBoxIds together
        /// so no stale checkbox-to-ID entries remain. It returns early, leaving the panel empty,
        /// when the reference manager or its mastery table is missing.
        /// </summary>
        private void RebuildSkillList2()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(RebuildSkillList2));
                return;
            }

            try
            {
                masteryPanel.Controls.Clear();
                checkBoxIds.Clear();

                var referenceManager = ReferenceManager.ReferenceManagerInstance;
                Dictionary<uint, RefSkillMastery> skillMasteryReference;
                if (referenceManager == null)
                {
                    skillMasteryReference = null;
                }
                else
                {
                    skillMasteryReference = referenceManager.GetSkillMasteryReference();
                }

                if (skillMasteryReference == null)
                {
                    ErrorLogger.LogInfo("ReferenceManager SkillMastery is not loaded.");
                    return;
                }

                // The checkboxes share this live list. OnSkillCheckChanged changes the same
                // EnabledBuffs collection, so boxes built later reflect earlier toggles.
                var enabledBuffs = GlobalInformations.EnabledBuffs;
                const int marginTop = 2;
                const int checkBoxHeight = 30;
                const int sectionSpacing = 25;
                const int sideMargin = 32;
                const int iconSize = 24;
                const int minColumnWidth = 92;
                const int checkBoxOffset = 28;
                const int checkBoxMargin = 32;
                const int minCheckBoxWidth = 40;

                var currentTop = marginTop;

                // Each section is drawn only when it has at least one mastery. currentTop moves
                // down past each section, so Group Healing sits below Buffs, or at the top when
                // there are no buffs.
                var buffMasteries = GlobalInformations.GetSkillMasteries(1);
                if (buffMasteries.Count > 0)
                {
                    var label = new Label
                    {
                        Text = "Buffs:",
                        Location = new Point(sideMargin, currentTop),
                        Size = new Size(masteryPanel.ClientSize.Width - sideMargin - sideMargin, iconSize),
                        Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Bold),
                        ForeColor = VBotAppearance.IsDark()
                            ? VBotTheme.GetWindowForeColour(VBotThemeManager.Dark)
                            : SystemColors.ControlText
                    };
                    masteryPanel.Controls.Add(label);

                    // Masteries sit in one row, one column each. The width is split evenly with a
                    // floor of 92. Example: panel width 400 gives 336 available; 3 masteries give
                    // 112 per column at lefts 32, 144 and 256. With 5 masteries, 336 / 5 = 67, so
                    // the floor of 92 is used and the row can run past the panel, which AutoScroll
                    // then allows to scroll.
                    currentTop += iconSize + 2;
                    var columns = Math.Max(1, buffMasteries.Count);
                    var availableWidth = Math.Max(0, masteryPanel.ClientSize.Width - sideMargin - sideMargin);
                    var columnWidth = Math.Max(minColumnWidth, availableWidth / columns);

                    for (var i = 0; i < buffMasteries.Count; i++)
                    {
                        var mastery = buffMasteries[i];
                        var left = sideMargin + i * columnWidth;

                        var picBoxSpell = new PictureBox
                        {
                            Location = new Point(left, currentTop),
                            Size = new Size(iconSize, iconSize),
                            SizeMode = PictureBoxSizeMode.StretchImage,
                            BackColor = Color.Transparent
                        };

                        // A failed icon lookup is only logged, and the row is still built with an
                        // empty picture box. An image with zero width or height is also left
                        // unset.
                        try
                        {
                            var imageSpell = mastery.GetIconIndex(false);
                            if (!string.IsNullOrWhiteSpace(imageSpell) && MainImages != null &&
                                MainImages.TryGetImage(imageSpell, out IFile imageObject))
                            {
                                var image = imageObject.ToImage();
                                if (image != null && image.Width > 0 && image.Height > 0)
                                {
                                    picBoxSpell.Image = image;
                                }
                            }
                        }
                        catch (Exception errorImage)
                        {
                            ErrorLogger.LogInfo(
                                $"Error getting buff spellIcon {mastery.GetName()} from Reference {mastery.ID}. ErrorMessage: {errorImage.FormatException()}");
                        }

                        // The checkbox starts 28 px right of the icon and is columnWidth - 32
                        // wide, at least 40. Example: a 112 px column gives an 80 px box at left +
                        // 28.
                        var cbSpell = new CheckBox
                        {
                            Text = mastery.GetName(),
                            Location = new Point(left + checkBoxOffset, currentTop),
                            Size = new Size(Math.Max(minCheckBoxWidth, columnWidth - checkBoxMargin), checkBoxHeight),
                            AutoSize = false,
                            Font = new Font("Microsoft Sans Serif", 8.25f),
                            Checked = enabledBuffs.Contains(mastery.ID)
                        };

                        masteryPanel.Controls.Add(picBoxSpell);
                        // The mapping is stored before the handler is attached and before the box
                        // is added. Checked was set in the initializer, before the handler was
                        // attached, so building the list never fires OnSkillCheckChanged.
                        checkBoxIds[cbSpell] = mastery.ID;
                        cbSpell.CheckedChanged += OnSkillCheckChanged;
                        masteryPanel.Controls.Add(cbSpell);
                    }

                    // Moves down past the row plus spacing, ready for the Group Healing header.
                    currentTop += checkBoxHeight + sectionSpacing + 2;
                }

                // Group Heal
                var groupHealMasteries = GlobalInformations.GetSkillMasteries(0);
                if (groupHealMasteries.Count > 0)
                {
                    var label = new Label
                    {
                        Text = "Group Healing:",
                        Location = new Point(sideMargin, currentTop),
                        Size = new Size(masteryPanel.ClientSize.Width - sideMargin - sideMargin, iconSize),
                        Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Bold),
                        ForeColor = VBotAppearance.IsDark()
                            ? VBotTheme.GetWindowForeColour(VBotThemeManager.Dark)
                            : SystemColors.ControlText
                    };
                    masteryPanel.Controls.Add(label);

                    // Unlike the buff header, only iconSize is added here, with no extra 2 px, so
                    // heal rows sit 2 px closer to their header.
                    currentTop += iconSize;
                    var columns = Math.Max(1, groupHealMasteries.Count);
                    var availableWidth = Math.Max(0, masteryPanel.ClientSize.Width - sideMargin - sideMargin);
                    var columnWidth = Math.Max(minColumnWidth, availableWidth / columns);

                    for (var i = 0; i < groupHealMasteries.Count; i++)
                    {
                        var groupHeal = groupHealMasteries[i];
                        var left = sideMargin + i * columnWidth;

                        var picBoxSpell = new PictureBox
                        {
                            Location = new Point(left, currentTop),
                            Size = new Size(iconSize, iconSize),
                            SizeMode = PictureBoxSizeMode.StretchImage,
                            BackColor = Color.Transparent
                        };

                        try
                        {
                            var imageSpell = groupHeal.GetIconIndex(false);
                            if (!string.IsNullOrWhiteSpace(imageSpell) && MainImages != null &&
                                MainImages.TryGetImage(imageSpell, out IFile imageObject))
                            {
                                var image = imageObject.ToImage();
                                if (image != null && image.Width > 0 && image.Height > 0)
                                {
                                    picBoxSpell.Image = image;
                                }
                            }
                        }
                        catch (Exception errorImage)
                        {
                            ErrorLogger.LogInfo(
                                $"Error getting buff spellIcon {groupHeal.GetName()} from Reference {groupHeal.ID}. ErrorMessage: {errorImage.FormatException()}");
                        }

                        var cbSpell = new CheckBox
                        {
                            Text = groupHeal.GetName(),
                            Location = new Point(left + checkBoxOffset, currentTop),
                            Size = new Size(Math.Max(minCheckBoxWidth, columnWidth - checkBoxMargin), checkBoxHeight),
                            AutoSize = false,
                            Font = new Font("Microsoft Sans Serif", 8.25f),
                            Checked = enabledBuffs.Contains(groupHeal.ID)
                        };

                        masteryPanel.Controls.Add(picBoxSpell);
                        checkBoxIds[cbSpell] = groupHeal.ID;
                        cbSpell.CheckedChanged += OnSkillCheckChanged;
                        masteryPanel.Controls.Add(cbSpell);
                    }

                    currentTop += checkBoxHeight + sectionSpacing;
                }

                // AutoScroll lets the panel scroll when rows built with the 92 px minimum column
                // run past its width.
                masteryPanel.AutoScroll = true;
                masteryPanel.PerformLayout();
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException($"Error Loading Party Buffing: {ex.FormatException()}");
            }
        }

        /// <summary>
        /// Only checkboxes registered in checkBoxIds are handled, and any other sender is ignored.
        /// The Contains checks keep EnabledBuffs free of duplicates and make a remove of an absent
        /// ID a no-op.
        /// </summary>
        private void OnSkillCheckChanged(object sender, EventArgs e)
        {
            try
            {
                var checkBox = sender as CheckBox;
                if (checkBox is null || !checkBoxIds.TryGetValue(checkBox, out var skillId))
                {
                    return;
                }

                var enabledBuffs = GlobalInformations.EnabledBuffs;
                if (checkBox.Checked && !enabledBuffs.Contains(skillId))
                {
                    enabledBuffs.Add(skillId);
                }
                else if (!checkBox.Checked && enabledBuffs.Contains(skillId))
                {
                    enabledBuffs.Remove(skillId);
                }

                // The whole updated list is pushed to ConfigCache and saved on every toggle.
                ConfigCache.UpdateEnabledSpells(enabledBuffs);
                PlayerConfig.Save();
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException($"Error Setting Buff Option: {ex.FormatException()}");
            }
        }

        /// <summary>
        /// Swaps one buff skill ID for another in every buffing member's Buffs list. It can be
        /// called from any thread because it re-invokes itself on the UI thread with the same
        /// arguments. A null on either side does nothing.
        /// </summary>
        private void ReplaceBuffSkill(SkillInfo oldBuff, SkillInfo newBuff)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<SkillInfo, SkillInfo>(ReplaceBuffSkill), oldBuff, newBuff);
                return;
            }

            if (oldBuff == null || newBuff == null)
            {
                return;
            }

            var found = false;

            // Every matching entry is replaced, not just the first. Example: with old ID 5 and new
            // ID 9, a member's Buffs [5, 7, 5] becomes [9, 7, 9].
            foreach (var member in buffingMembers)
            {
                for (var i = 0; i < member.Buffs.Count; i++)
                {
                    if (member.Buffs[i] != oldBuff.Id)
                    {
                        continue;
                    }

                    member.Buffs[i] = newBuff.Id;
                    found = true;
                }
            }

            // Repaints only when at least one entry changed.
            if (found)
            {
                Invalidate();
            }
        }
    }
}
