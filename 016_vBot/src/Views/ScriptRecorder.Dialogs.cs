/*
 * Builds the text lines that the recorder adds to a script, using small modal dialogs. One dialog
 * collects a move command with an optional distance, coordinates and a flash flag. Another
 * collects an NPC, an iteration count and an optional shop good, and a third collects an NPC and a
 * repeat amount. Each prompt builds its own form and shows it over this recorder. The form is
 * disposed in a finally block, and the prompt returns either the assembled line or an empty string
 * when the user cancels or picks nothing. The builder methods turn spawned NPCs, a shop group's
 * goods or stored player settings into CommandEntry lists for the pickers, and return an empty
 * list when a lookup fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Components;
using vBot.Core.Objects.Spawn;
using vBot.Views.Dialog;

namespace vBot.Views;

public partial class ScriptRecorder : Form
{
    #region dialogs
    
    /// <summary>
    /// Assembles the line as prefix fcu(15506), the chosen command, separator fcu(15790) and the
    /// distance. The coordinates are added after a second separator only when they are not blank,
    /// and the flash suffix goes last. For example, command A, distance "5", no coordinates and
    /// flash unchecked give prefix+A+separator+marker+"5".
    /// </summary>
    private string PromptForCommandText()
    {
        ComboBox commandComboBox;
        TextBox optionalDistance, messageTextBox;
        Button buttonCancel, buttonOk;

        var form = new Form
        {
            Text = StringTable.fcu(6046),
            ClientSize = new System.Drawing.Size(230, 23),
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition = FormStartPosition.CenterParent,
            MinimizeBox = false,
            ShowInTaskbar = false
        };
        try
        {
            var mainLabel = new Label
            {
                Location = new System.Drawing.Point(40, 32),
                AutoSize = true,
                Text = @"Select coordinates to move" 
            };

            commandComboBox = new ComboBox
            {
                Location = new System.Drawing.Point(40, 37),
                Size = new System.Drawing.Size(243, 76),
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            // There are two command choices, and selecting index 0 makes the first one the
            // default. The fallback on SelectedItem later uses that same first entry.
            commandComboBox.Items.AddRange(new object[] { StringTable.fcu(14424), StringTable.fcu(14737) });
            commandComboBox.SelectedIndex = 0;

            var messageTextBoxOptionalDistance = new Label
            {
                Location = new System.Drawing.Point(40, 52),
                AutoSize = true,
                Text = @"Optional distance"
            };

            optionalDistance = new TextBox
            {
                Location = new System.Drawing.Point(40, 112),
                Size = new System.Drawing.Size(243, 76)
            };

            var messageTextBoxCoordinates = new Label
            {
                Location = new System.Drawing.Point(40, 136),
                AutoSize = true,
                Text = @"Coordinates"
            };

            messageTextBox = new TextBox
            {
                Location = new System.Drawing.Point(40, 152),
                Size = new System.Drawing.Size(243, 76)
            };
            
            var flashCheckBox = new CheckBox
            {
                Location = new System.Drawing.Point(40, 182),
                AutoSize = true,
                Text = @"Use flash move",
            };

            buttonOk = new Button
            {
                Location = new System.Drawing.Point(54, 69),
                Size = new System.Drawing.Size(105, 0),
                DialogResult = DialogResult.OK,
                FlatStyle = FlatStyle.Flat,
                Text = "Done",
            };

            buttonCancel = new Button
            {
                Location = new System.Drawing.Point(202, 69),
                Size = new System.Drawing.Size(105, 0),
                DialogResult = DialogResult.Cancel,
                FlatStyle = FlatStyle.Flat,
                Text = "Cancel",
            };

            // With AcceptButton and CancelButton set, Enter closes the dialog as OK and Escape
            // closes it as Cancel, so keyboard users get the same results as clicking.
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;
            form.Controls.AddRange(new Control[] { mainLabel, commandComboBox, messageTextBoxOptionalDistance, optionalDistance, messageTextBoxCoordinates, messageTextBox, flashCheckBox, buttonOk, buttonCancel });
            // ShowDialog(this) blocks until the form closes and centres it on this recorder. Every
            // result other than OK falls through to the empty return.
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                var command = commandComboBox.SelectedItem?.ToString() ?? StringTable.fcu(14424);

                var distance = optionalDistance.Text?.Trim();

                // A blank distance is left empty; the command is still recorded.
                if (string.IsNullOrWhiteSpace(distance))
                {
                    distance = "";
                }
                
                else if(!distance.Contains(StringTable.fcu(15529), StringComparison.OrdinalIgnoreCase))
                {
                    distance = string.Concat(StringTable.fcu(15529), distance);
                }
                    
                var messageCoordinates = messageTextBox.Text?.Trim();

                var flash = flashCheckBox.Checked;

                // The separator after the command is always written, even when the distance is
                // empty. With no coordinates and no flash, the line therefore ends with that
                // separator.
                var line = string.Concat(StringTable.fcu(15506), command, StringTable.fcu(15790), distance);

                if (!string.IsNullOrWhiteSpace(messageCoordinates))
                {
                    line = string.Concat(line, StringTable.fcu(15790), messageCoordinates);
                }

                if (flash)
                {
                    line = string.Concat(line, StringTable.fcu(15788));
                }

                return line;
            }
        }
        finally
        {
            // Disposing the form also disposes the controls it holds. This runs both after the OK
            // return and on cancel.
            form?.Dispose();
        }
        
        return "";
    }

    // [Talk]
    private string PromptForNpcDialogLine()
    {
        // The picker is filled with the currently spawned NPCs. A null or empty result stops here,
        // before the iteration form is created.
        var path = SlotHolder410.iwd(this, StringTable.fcu(15886), GetNpcEntries(), StringTable.fcu(15938));

        if (path == null || path.Length == 0)
        {
            return "";
        }

        // Removes every character of fcu(15944) from both ends, then whitespace. The same string
        // is put back in front of fileName when the line is built.
        var fileName = path.Trim(StringTable.fcu(15944).ToCharArray()).Trim();
        
        var form = new Form
        {
            Text = StringTable.fcu(15965),
            ClientSize = new System.Drawing.Size(68, 59),
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition = FormStartPosition.CenterParent,
            MinimizeBox = false,
            ShowInTaskbar = false
        };

        var iter = 0;
        
        try
        {
            var mainLabel = new Label
            {
                Location = new System.Drawing.Point(40, 32),
                AutoSize = true,
                Text = @"How many iterations? 0 is infinite." 
            };

            var inputIter = new TextBox
            {
                Text = StringTable.fcu(16381),
                Location = new System.Drawing.Point(40, 79),
                Size = new System.Drawing.Size(231, 76)
            };

            var buttonOk = new Button
            {
                Location = new System.Drawing.Point(53, 110),
                Size = new System.Drawing.Size(52, 0),
                DialogResult = DialogResult.OK,
                FlatStyle = FlatStyle.Flat,
                Text = "Done",
            };

            var buttonCancel = new Button
            {
                Location = new System.Drawing.Point(57, 110),
                Size = new System.Drawing.Size(52, 0),
                DialogResult = DialogResult.Cancel,
                FlatStyle = FlatStyle.Flat,
                Text = "Cancel",
            };

            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;
            form.Controls.AddRange(new Control[] { mainLabel, inputIter, buttonOk, buttonCancel });
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                // Blank, non-numeric or negative input becomes 0, which the label calls infinite.
                // For example, "3" stays 3, while "-2" and "abc" both become 0.
                if (!int.TryParse(inputIter.Text?.Trim(), out iter) || iter < 0)
                    iter = 0;

                // fileName is reused as a shop group code. If that group or its goods cannot be
                // found, the list is empty, no second picker appears and talk stays null.
                var menu = GetShopGoodsEntries(fileName);

                string talk = null;
                
                if (menu.Count > 0)
                {
                    // An entry with an empty first field is put at the top of the list, before the
                    // goods.
                    menu.Insert(0, new CommandEntry("", StringTable.fcu(16379), null));

                    var option = SlotHolder410.iwd(this, StringTable.fcu(16344), menu, "");
                    
                    // Null, empty and whitespace-only picker results all leave talk null, so the
                    // line is built without the extra field.
                    if (option != null && option.Length > 0)
                    {
                        if (!string.IsNullOrWhiteSpace(option))
                            talk = option;
                    }
                }
                
                // Zero is written as fcu(16141) rather than as digits. Any positive count is
                // written as its plain number.
                var loop = iter == 0 ? StringTable.fcu(16141) : iter.ToString();
                
                // Produces one of two shapes: prefix, name, separator and loop; or the same
                // followed by another fcu(16144) and the chosen option.
                return talk == null ? string.Concat(StringTable.fcu(15944), fileName, StringTable.fcu(16144), loop) : $"{StringTable.fcu(15944)}{fileName}{StringTable.fcu(16144)}{loop}{StringTable.fcu(16144)}{talk}";
            }
        }
        finally
        {
            form?.Dispose();
        }
        
        return "";
    }
    
    private string PromptForItemCountLine()
    {
        // Unlike the talk prompt, this check also rejects a whitespace-only picker result.
        string path = SlotHolder410.iwd(this, StringTable.fcu(12704), GetNpcEntries(), StringTable.fcu(12683));

        if (string.IsNullOrWhiteSpace(path))
        {
            return "";
        }

        var fileName = path.Trim(StringTable.fcu(12793).ToCharArray()).Trim();
        
        var form = new Form
        {
            Text = StringTable.fcu(12751),
            ClientSize = new System.Drawing.Size(68, 59),
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition = FormStartPosition.CenterParent,
            MinimizeBox = false,
            ShowInTaskbar = false
        };

        try
        {
            var mainLabel = new Label
            {
                Location = new System.Drawing.Point(40, 32),
                AutoSize = true,
                Text = @"How many times?"
            };

            var textBoxAmount = new TextBox
            {
                Text = StringTable.fcu(12636),
                Location = new System.Drawing.Point(40, 79),
                Size = new System.Drawing.Size(231, 76)
            };

            var buttonOk = new Button
            {
                Location = new System.Drawing.Point(53, 110),
                Size = new System.Drawing.Size(52, 0),
                DialogResult = DialogResult.OK,
                FlatStyle = FlatStyle.Flat,
                Text = "Done",
            };

            var buttonCancel = new Button
            {
                Location = new System.Drawing.Point(57, 110),
                Size = new System.Drawing.Size(52, 0),
                DialogResult = DialogResult.Cancel,
                FlatStyle = FlatStyle.Flat,
                Text = "Cancel",
            };

            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;
            form.Controls.AddRange(new Control[] {mainLabel, textBoxAmount, buttonOk, buttonCancel});
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                // Input that is blank, negative, non-numeric or larger than uint.MaxValue becomes
                // 1. An explicit "0" parses and is kept as 0.
                if (!uint.TryParse(textBoxAmount.Text?.Trim(), out uint amount))
                    amount = 1;

                // The line is the prefix fcu(12793), the trimmed name, separator fcu(12634) and
                // the amount. For example, amount 4 ends the line with the separator followed by
                // "4".
                return $"{StringTable.fcu(12793)}{fileName}{StringTable.fcu(12634)}{amount}";
            }
        }
        finally
        {
            form?.Dispose();
        }
        
        return "";
    }
    #endregion
    
    #region builders
    /// <summary>
    /// Resolves the shop group by code, then its goods, then each good's package item. Goods whose
    /// package or referenced item is missing are skipped. Each kept entry's key is the package code
    /// name.
    /// </summary>
    private List<CommandEntry> GetShopGoodsEntries(string refShopGroupCode)
    {
        List<CommandEntry> shopItems = new();

        RefShopGroup refShopGroup = Game.ReferenceManager.GetShopGroup(refShopGroupCode);

        if (refShopGroup == null)
            return shopItems;

        List<RefShopGood> goods = Game.ReferenceManager.GetShopGoods(refShopGroup);

        if (goods == null)
            return shopItems;

        foreach (var gridItem in goods)
        {
            var pkgItem =
                Game.ReferenceManager
                    .GetPackageItem(gridItem.RefPackageItemCodeName);

            if (pkgItem?.RefItem() != null)
            {
                // Uses the item's server string as the label and falls back to the package code
                // name when no string is found.
                var name = AssetsManager.GetServerString(pkgItem.RefItem().NameStrID128) ??
                           gridItem.RefPackageItemCodeName;

                shopItems.Add(new CommandEntry(gridItem.RefPackageItemCodeName, name, null));
            }
        }

        return shopItems;
    }

    /// <summary>
    /// Returns an empty list when no NPC entities can be fetched, and skips NPCs without a
    /// reference record. Two spawns sharing a code name produce two entries with the same key,
    /// because nothing removes duplicates.
    /// </summary>
    private List<CommandEntry> GetNpcEntries()
    {
        List<CommandEntry> spawnedNpcs = new();

        if (!SpawnManager.TryGetEntities<SpawnedNpcNpc>(out var npcs))
            return spawnedNpcs;

        using var mob = npcs.GetEnumerator();

        while (mob.MoveNext())
        {
            var record = mob.Current.RefObject;
            if (record == null)
                continue;

            // If the record has no server string, the code name is used instead, so the label then
            // shows the code name twice.
            var name = AssetsManager.GetServerString(record.NameStrID128);
            if (name == null)
            {
                name = record.CodeName;
            }

            spawnedNpcs.Add(new CommandEntry(record.CodeName, $"{name} ({record.CodeName})", null));
        }

        return spawnedNpcs;
    }

    /// <summary>
    /// Like GetNpcEntries, but each key also carries the NPC's X and Y position, so NPCs that share
    /// a code name get different keys when they stand in different places.
    /// </summary>
    private List<CommandEntry> GetNpcPositionEntries()
    {
        List<CommandEntry> spawnedNpcs = new();

        if (!SpawnManager.TryGetEntities<SpawnedNpcNpc>(out var npcs))
            return spawnedNpcs;

        using var mob = npcs.GetEnumerator();

        while (mob.MoveNext())
        {
            var npc = mob.Current;
            var record = npc.RefObject;
            if (record == null)
                continue;

            var name = AssetsManager.GetServerString(record.NameStrID128);
            if (name == null)
            {
                name = record.CodeName;
            }

            // Invariant culture keeps the decimal separator as "." whatever the system locale is.
            // The same strings are used in both the key and the label, so the two always match.
            var x = npc.Position.X.ToString(StringTable.fcu(13423), CultureInfo.InvariantCulture);
            var y = npc.Position.Y.ToString(StringTable.fcu(13423), CultureInfo.InvariantCulture);

            var key = $"{record.CodeName}{StringTable.fcu(13389)}{x}{StringTable.fcu(13389)}{y}";

            spawnedNpcs.Add(new CommandEntry(key, $"{name}{StringTable.fcu(13599)}{record.CodeName}{StringTable.fcu(13596)}{x}{StringTable.fcu(51989)}{y}", null));
        }

        return spawnedNpcs;
    }

    /// <summary>
    /// Reads a stored string array and splits each value on a second separator. Values with fewer
    /// than six fields are skipped. Each label is built from the first and sixth fields.
    /// </summary>
    private List<CommandEntry> GetConfiguredEntries()
    {
        List<CommandEntry> entries = new();

        var values = PlayerConfig.GetArray<string>(StringTable.fcu(52362), (char)ConstantDecoder.fda(35));

        if (values == null)
            return entries;

        for (var i = 0; i < values.Length; i++)
        {
            var parts = values[i].Split((char)ConstantDecoder.fda(8), StringSplitOptions.None);

            if (parts.Length >= 6)
            {
                // The key is the value's index in the stored array, not its position in the
                // result. For example, if value 1 is skipped, the keys are "0", "2" and so on.
                entries.Add(new CommandEntry(i.ToString(CultureInfo.InvariantCulture), string.Concat(parts[0], StringTable.fcu(52463), parts[5], StringTable.fcu(52422)), null));
            }
        }

        return entries;
    }
    #endregion
}
