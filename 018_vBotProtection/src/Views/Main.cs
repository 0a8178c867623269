/*
 * Moves the protection view's settings between its form controls and PlayerConfig in both
 * directions. LoadSettings walks the CheckBox and TextBox children of each group box and reads a
 * value whose key is a shared prefix joined to the control's Tag. SaveSettings writes the same
 * controls back under the same prefixes, so the two methods must be changed together when a group
 * or Tag changes. The rarity check boxes are mapped to and from a single MonsterRarity list
 * instead of per-control keys. SaveItemList stores the string tags of ItemList's rows as one array
 * and reports through Log when done.
 */
namespace vBot.Protection.Views;

using System.Collections.Generic;
using System.Linq;
using vBot.Core;
using vBot.Core.Controls;
using vBot.Core.Objects;

public partial class Main : DoubleBufferedControl
{
    /// <summary>
    /// Each read passes the control's current value as the default, so a key missing from
    /// PlayerConfig leaves the control as the designer set it. Controls.OfType only visits direct
    /// children of each group, so a control nested inside a panel within a group is not loaded by
    /// these loops.
    /// </summary>
    private void LoadSettings()
    {
        foreach (System.Windows.Forms.CheckBox checkBox in this.GeneralGroup.Controls.OfType<System.Windows.Forms.CheckBox>())
        {
            // The key is the prefix followed by the Tag, so two controls with the same Tag in
            // groups that share this prefix read, and later write, the same entry.
            checkBox.Checked = PlayerConfig.Get<bool>($"{LocalText.bnn(48291)}{checkBox.Tag}", checkBox.Checked);
        }

        foreach (System.Windows.Forms.TextBox textBox in this.GeneralGroup.Controls.OfType<System.Windows.Forms.TextBox>())
        {
            textBox.Text = PlayerConfig.Get<string>($"{LocalText.bnn(48291)}{textBox.Tag}", textBox.Text);
        }

        foreach (System.Windows.Forms.CheckBox checkBox in this.GroupBuff.Controls.OfType<System.Windows.Forms.CheckBox>())
        {
            checkBox.Checked = PlayerConfig.Get<bool>($"{LocalText.bnn(48291)}{checkBox.Tag}", checkBox.Checked);
        }

        foreach (System.Windows.Forms.CheckBox checkBox in this.GroupGeneral.Controls.OfType<System.Windows.Forms.CheckBox>())
        {
            checkBox.Checked = PlayerConfig.Get<bool>($"{LocalText.bnn(48291)}{checkBox.Tag}", checkBox.Checked);
        }

        foreach (System.Windows.Forms.TextBox textBox in this.GroupGeneral.Controls.OfType<System.Windows.Forms.TextBox>())
        {
            textBox.Text = PlayerConfig.Get<string>($"{LocalText.bnn(48291)}{textBox.Tag}", textBox.Text);
        }

        foreach (System.Windows.Forms.CheckBox checkBox in this.ChestGroup.Controls.OfType<System.Windows.Forms.CheckBox>())
        {
            checkBox.Checked = PlayerConfig.Get<bool>($"{LocalText.bnn(48291)}{checkBox.Tag}", checkBox.Checked);
        }

        foreach (System.Windows.Forms.TextBox textBox in this.ChestGroup.Controls.OfType<System.Windows.Forms.TextBox>())
        {
            textBox.Text = PlayerConfig.Get<string>($"{LocalText.bnn(48291)}{textBox.Tag}", textBox.Text);
        }

        // ExpiryGroup and ExpiryPicker are both checked for null, so loading still works when
        // those controls do not exist on this view.
        if (this.ExpiryGroup is not null)
        {
            foreach (System.Windows.Forms.CheckBox checkBox in this.ExpiryGroup.Controls.OfType<System.Windows.Forms.CheckBox>())
            {
                checkBox.Checked = PlayerConfig.Get<bool>($"{LocalText.bnn(48291)}{checkBox.Tag}", checkBox.Checked);
            }

            foreach (System.Windows.Forms.TextBox textBox in this.ExpiryGroup.Controls.OfType<System.Windows.Forms.TextBox>())
            {
                textBox.Text = PlayerConfig.Get<string>($"{LocalText.bnn(48291)}{textBox.Tag}", textBox.Text);
            }

            // The stored text is parsed as a TimeSpan and added to the current time, so the picker
            // shows a moment that far ahead of now: a stored span of one day, loaded at noon,
            // shows noon tomorrow. If parsing fails, the picker keeps its current value.
            if (System.TimeSpan.TryParse(PlayerConfig.Get<string>(LocalText.bnn(33744), LocalText.bnn(33642)), out System.TimeSpan ts))
            {
                if (this.ExpiryPicker is not null)
                    this.ExpiryPicker.Value = System.DateTime.Now.Add(ts);
            }
        }

        foreach (System.Windows.Forms.CheckBox checkBox in this.GroupPotion.Controls.OfType<System.Windows.Forms.CheckBox>())
        {
            checkBox.Checked = PlayerConfig.Get<bool>($"{LocalText.bnn(48291)}{checkBox.Tag}", checkBox.Checked);
        }

        foreach (System.Windows.Forms.TextBox textBox in this.GroupPotion.Controls.OfType<System.Windows.Forms.TextBox>())
        {
            textBox.Text = PlayerConfig.Get<string>($"{LocalText.bnn(48291)}{textBox.Tag}", textBox.Text);
        }

        // GroupFilter's controls, and AutoLootBox below, use a different key prefix from the other
        // groups. SaveSettings keeps the same split, so moving a control into or out of
        // GroupFilter changes the key it is stored under.
        foreach (System.Windows.Forms.CheckBox checkBox in this.GroupFilter.Controls.OfType<System.Windows.Forms.CheckBox>())
        {
            checkBox.Checked = PlayerConfig.Get<bool>($"{LocalText.bnn(48363)}{checkBox.Tag}", checkBox.Checked);
        }

        foreach (System.Windows.Forms.TextBox textBox in this.GroupFilter.Controls.OfType<System.Windows.Forms.TextBox>())
        {
            textBox.Text = PlayerConfig.Get<string>($"{LocalText.bnn(48363)}{textBox.Tag}", textBox.Text);
        }

        // Only GroupFooter's check boxes are handled; text boxes in this group are neither loaded
        // nor saved.
        foreach (System.Windows.Forms.CheckBox checkBox in this.GroupFooter.Controls.OfType<System.Windows.Forms.CheckBox>())
        {
            checkBox.Checked = PlayerConfig.Get<bool>($"{LocalText.bnn(48291)}{checkBox.Tag}", checkBox.Checked);
        }

        if (this.CheckSkillOption is not null)
        {
            this.CheckSkillOption.Checked = PlayerConfig.Get<bool>($"{LocalText.bnn(48291)}{this.CheckSkillOption.Tag}", this.CheckSkillOption.Checked);
        }

        // The rarity list is read as one stored value split on a separator character. Each filter
        // box below is checked when its rarity appears anywhere in the list, so the order of
        // entries and any duplicates make no difference.
        List<MonsterRarity> monsters = PlayerConfig.GetEnums<MonsterRarity>(LocalText.bnn(48378), (char)ConstantProvider.bnu(45)).ToList();

        this.CheckFilterThree.Checked = monsters.Contains((MonsterRarity)ConstantProvider.bnu(3));
        this.CheckFilterFour.Checked = monsters.Contains((MonsterRarity)ConstantProvider.bnu(0));
        this.CheckFilterFive.Checked = monsters.Contains((MonsterRarity)ConstantProvider.bnu(13));
        this.CheckFilterSix.Checked = monsters.Contains((MonsterRarity)ConstantProvider.bnu(23));
        this.CheckFilterSeven.Checked = monsters.Contains((MonsterRarity)ConstantProvider.bnu(46));
        this.CheckFilterEight.Checked = monsters.Contains((MonsterRarity)ConstantProvider.bnu(14));
        // CheckFilterNine stands for two rarities and is checked if either one is present.
        // SaveSettings writes both when the box is checked, so a list holding only one of them is
        // widened to both on the next save.
        this.CheckFilterNine.Checked = monsters.Any(rarity => rarity == (MonsterRarity)ConstantProvider.bnu(1) || rarity == (MonsterRarity)ConstantProvider.bnu(20));
        this.BossBox.Checked = monsters.Contains((MonsterRarity)ConstantProvider.bnu(18));
        this.CheckFilterEleven.Checked = monsters.Contains((MonsterRarity)ConstantProvider.bnu(47));
        this.CheckFilterTwelve.Checked = monsters.Contains((MonsterRarity)ConstantProvider.bnu(48));
        // AutoLootBox is read with the filter prefix and its Tag, the same key form used for
        // GroupFilter's boxes.
        this.AutoLootBox.Checked = PlayerConfig.Get<bool>($"{LocalText.bnn(48363)}{this.AutoLootBox.Tag}", this.AutoLootBox.Checked);
        // AutoRepeatBox is not restored from PlayerConfig. Its state comes from a constant
        // comparison, and SaveSettings sets it the same way instead of saving it.
        this.AutoRepeatBox.Checked = ConstantProvider.bnu(0) != 0;

        // After all the controls are set, a message is sent for this view. Invalidate(true) then
        // repaints the view and its child controls so the loaded values are shown.
        MessageSender.clm(this, LocalText.bnn(33972));
        this.Invalidate(true);
    }

    /// <summary>
    /// Writes back the controls LoadSettings reads, group by group and with the same prefixes. It
    /// then stores the rarity list and, when HasSkills is true, the three skill ids.
    /// </summary>
    private void SaveSettings()
    {
        foreach (System.Windows.Forms.CheckBox checkBox in this.GeneralGroup.Controls.OfType<System.Windows.Forms.CheckBox>())
        {
            PlayerConfig.Set($"{LocalText.bnn(48291)}{checkBox.Tag}", checkBox.Checked);
        }

        foreach (System.Windows.Forms.TextBox textBox in this.GeneralGroup.Controls.OfType<System.Windows.Forms.TextBox>())
        {
            PlayerConfig.Set($"{LocalText.bnn(48291)}{textBox.Tag}", textBox.Text);
        }

        foreach (System.Windows.Forms.CheckBox checkBox in this.GroupBuff.Controls.OfType<System.Windows.Forms.CheckBox>())
        {
            PlayerConfig.Set($"{LocalText.bnn(48291)}{checkBox.Tag}", checkBox.Checked);
        }

        foreach (System.Windows.Forms.CheckBox checkBox in this.GroupGeneral.Controls.OfType<System.Windows.Forms.CheckBox>())
        {
            PlayerConfig.Set($"{LocalText.bnn(48291)}{checkBox.Tag}", checkBox.Checked);
        }

        foreach (System.Windows.Forms.TextBox textBox in this.GroupGeneral.Controls.OfType<System.Windows.Forms.TextBox>())
        {
            PlayerConfig.Set($"{LocalText.bnn(48291)}{textBox.Tag}", textBox.Text);
        }

        foreach (System.Windows.Forms.CheckBox checkBox in this.ChestGroup.Controls.OfType<System.Windows.Forms.CheckBox>())
        {
            PlayerConfig.Set($"{LocalText.bnn(48291)}{checkBox.Tag}", checkBox.Checked);
        }

        foreach (System.Windows.Forms.TextBox textBox in this.ChestGroup.Controls.OfType<System.Windows.Forms.TextBox>())
        {
            PlayerConfig.Set($"{LocalText.bnn(48291)}{textBox.Tag}", textBox.Text);
        }

        if (this.ExpiryGroup is not null)
        {
            foreach (System.Windows.Forms.CheckBox checkBox in this.ExpiryGroup.Controls.OfType<System.Windows.Forms.CheckBox>())
            {
                PlayerConfig.Set($"{LocalText.bnn(48291)}{checkBox.Tag}", checkBox.Checked);
            }

            foreach (System.Windows.Forms.TextBox textBox in this.ExpiryGroup.Controls.OfType<System.Windows.Forms.TextBox>())
            {
                PlayerConfig.Set($"{LocalText.bnn(48291)}{textBox.Tag}", textBox.Text);
            }

            // The picker's full date and time is written as formatted text, not as a span relative
            // to now.
            if (this.ExpiryPicker is not null)
                PlayerConfig.Set(LocalText.bnn(48268), this.ExpiryPicker.Value.ToString(LocalText.bnn(48365)));
        }

        foreach (System.Windows.Forms.CheckBox checkBox in this.GroupPotion.Controls.OfType<System.Windows.Forms.CheckBox>())
        {
            PlayerConfig.Set($"{LocalText.bnn(48291)}{checkBox.Tag}", checkBox.Checked);
        }

        foreach (System.Windows.Forms.TextBox textBox in this.GroupPotion.Controls.OfType<System.Windows.Forms.TextBox>())
        {
            PlayerConfig.Set($"{LocalText.bnn(48291)}{textBox.Tag}", textBox.Text);
        }

        foreach (System.Windows.Forms.CheckBox checkBox in this.GroupFilter.Controls.OfType<System.Windows.Forms.CheckBox>())
        {
            PlayerConfig.Set($"{LocalText.bnn(48363)}{checkBox.Tag}", checkBox.Checked);
        }

        foreach (System.Windows.Forms.TextBox textBox in this.GroupFilter.Controls.OfType<System.Windows.Forms.TextBox>())
        {
            PlayerConfig.Set($"{LocalText.bnn(48363)}{textBox.Tag}", textBox.Text);
        }

        // The list is rebuilt from the check boxes alone, so a stored rarity that no box
        // represents is dropped from the saved value.
        List<MonsterRarity> monsters = new();

        if (this.CheckFilterThree.Checked)
            monsters.Add((MonsterRarity)ConstantProvider.bnu(3));

        if (this.CheckFilterFour.Checked)
            monsters.Add((MonsterRarity)ConstantProvider.bnu(0));

        if (this.CheckFilterFive.Checked)
            monsters.Add((MonsterRarity)ConstantProvider.bnu(13));

        if (this.CheckFilterSix.Checked)
            monsters.Add((MonsterRarity)ConstantProvider.bnu(23));

        if (this.CheckFilterSeven.Checked)
            monsters.Add((MonsterRarity)ConstantProvider.bnu(46));

        if (this.CheckFilterEight.Checked)
            monsters.Add((MonsterRarity)ConstantProvider.bnu(14));

        if (this.CheckFilterNine.Checked)
        {
            monsters.Add((MonsterRarity)ConstantProvider.bnu(1));
            monsters.Add((MonsterRarity)ConstantProvider.bnu(20));
        }

        if (this.BossBox.Checked)
            monsters.Add((MonsterRarity)ConstantProvider.bnu(18));

        if (this.CheckFilterEleven.Checked)
            monsters.Add((MonsterRarity)ConstantProvider.bnu(47));

        if (this.CheckFilterTwelve.Checked)
            monsters.Add((MonsterRarity)ConstantProvider.bnu(48));

        // All checked rarities are stored together as one array joined with a separator string.
        PlayerConfig.SetArray(LocalText.bnn(48378), monsters, LocalText.bnn(48321));

        foreach (System.Windows.Forms.CheckBox checkBox in this.GroupFooter.Controls.OfType<System.Windows.Forms.CheckBox>())
        {
            PlayerConfig.Set($"{LocalText.bnn(48291)}{checkBox.Tag}", checkBox.Checked);
        }

        if (this.CheckSkillOption is not null)
        {
            PlayerConfig.Set($"{LocalText.bnn(48291)}{this.CheckSkillOption.Tag}", this.CheckSkillOption.Checked);
        }

        PlayerConfig.Set($"{LocalText.bnn(48363)}{this.AutoLootBox.Tag}", this.AutoLootBox.Checked);
        this.AutoRepeatBox.Checked = ConstantProvider.bnu(0) != 0;

        // Skill ids are saved only when HasSkills is true. Because of the ?. operator, an empty
        // skill slot passes null as the value, so it is still written rather than skipped.
        if (this.HasSkills)
        {
            PlayerConfig.Set(LocalText.bnn(48323), this.PrimarySkill?.Id);
            PlayerConfig.Set(LocalText.bnn(48171), this.SecondarySkill?.Id);
            PlayerConfig.Set(LocalText.bnn(48179), this.SkillThird?.Id);
        }
    }

    /// <summary>
    /// Collects the string Tag of each row in ItemList, in the list's order, and stores them as one
    /// array. The rows' visible text is not saved.
    /// </summary>
    private void SaveItemList()
    {
        List<string> players = new();

        foreach (System.Windows.Forms.ListViewItem item in this.ItemList.Items)
        {
            // A row whose Tag is not a string, including a null Tag, is skipped. The next check
            // also drops empty strings, so only non-empty names reach the list.
            if (item.Tag is not string name)
                continue;

            if (string.IsNullOrEmpty(name))
                continue;

            players.Add(name);
        }

        // SetArray is still called when ItemList is empty or every row was skipped; it then
        // receives an empty list.
        PlayerConfig.SetArray(LocalText.bnn(48146), players, LocalText.bnn(48248));

        // string.Format gets an empty argument array, so the message text is used as it is. A
        // placeholder in that text would make string.Format throw a FormatException.
        Log.Notify(string.Format(LocalText.bnn(48250), System.Array.Empty<object>()));
    }
}
