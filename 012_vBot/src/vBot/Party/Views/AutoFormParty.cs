/*
 * Dialog that edits the party settings reached through fh.cey().beg: purpose, level range and
 * default name. Form_Shown copies those settings into the controls while _reload is set.
 * ShareType_CheckedChanged stores a new purpose as soon as the user picks a button. OnOkClick
 * stores the name and levels only when OK is clicked.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Objects;
using vBot.Core.Objects.Party;
using vBot.Core.Theming;

namespace vBot.Party.Views;

public class AutoFormParty : Form
{
    /// <summary>
    /// Set while Form_Shown fills the controls so that the CheckedChanged events it triggers are
    /// ignored. The finally block resets it even if loading throws.
    /// </summary>
    private bool _reload;

    private IContainer components;

    private Button buttonOk;

    private Button buttonCancel;

    private GroupBox groupBoxPurpose;

    private RadioButton radioButtonArk;

    private RadioButton radioButtonRene;

    private RadioButton radioButtonExpHunting;

    private RadioButton radioButtonTraining;

    private GroupBox groupBoxLevelRange;

    private Label label1;

    private Label label2;

    private NumericUpDown numericUpDownMaxLevel;

    private NumericUpDown numericUpDownMinLevel;

    private GroupBox groupBoxLootSharing;

    private Label label4;

    private Label label3;

    private Label label5;

    private Label label6;

    private GroupBox groupBoxLootMembers;

    private TextBox textBoxLootMembers;

    public AutoFormParty()
    {
        InitializeComponent();
        VBotThemeManager.ApplyIfDark(this);
    }

    /// <summary>
    /// Builds a translation key by appending the value's text to a looked-up prefix. The result is
    /// both compared with the text box and written into it.
    /// </summary>
    private string LootSharingToString(object value)
    {
        // A null value, a translation table not loaded or an empty translation all fall back to the
        // same default text.
        if (value == null || !Language.IsLoaded)
        {
            return StringLookup.bum(38133);
        }

        string text = Language.Current.Translate(string.Concat(StringLookup.bum(40175), (value != null) ? value.ToString() : null));
        if (!string.IsNullOrEmpty(text))
        {
            return text;
        }

        return StringLookup.bum(38133);
    }

    /// <summary>
    /// Returns one lookup flag when the text is empty or equals the translated label of any purpose
    /// button, and a different lookup flag otherwise. The comparison mode is also looked up.
    /// </summary>
    private bool SetLootMembersEnabled(string shareType)
    {
        if (string.IsNullOrEmpty(shareType))
        {
            return ValueLookup.bus(0) != 0;
        }

        foreach (RadioButton item in groupBoxPurpose.Controls.OfType<RadioButton>())
        {
            if (string.Equals(shareType, LootSharingToString(item.Tag), (StringComparison)ValueLookup.bus(2)))
            {
                return ValueLookup.bus(0) != 0;
            }
        }

        return ValueLookup.bus(3) != 0;
    }

    /// <summary>
    /// After filling the controls, this reads the checked button back and stores its purpose, so
    /// the stored value matches what the dialog shows.
    /// </summary>
    private void Form_Shown(object sender, EventArgs e)
    {
        _reload = ValueLookup.bus(0) != 0;
        try
        {
            // Matches a button whose Name is "rbtn_" plus the stored purpose name. If none
            // matches, this step checks nothing.
            RadioButton? obj = groupBoxPurpose.Controls.OfType<RadioButton>()
                .FirstOrDefault((RadioButton x) => x.Name == string.Concat("rbtn_", fh.cey().beg.Purpose.ToString()));
            if (obj != null)
            {
                obj.Checked = ValueLookup.bus(0) != 0;
            }

            // When this lookup finds an entry, Rene and Ark are enabled only for certain values of
            // the character's job. Each one's checked state is then set again from its own state.
            if (Game.Player?.Inventory?.GetItemAt((byte)ValueLookup.bus(4)) != null)
            {
                radioButtonRene.Enabled = ((int)(Game.Player?.JobType ?? JobType.None) == ValueLookup.bus(0)) || ((int)(Game.Player?.JobType ?? JobType.None) == ValueLookup.bus(5));
                radioButtonRene.Checked = radioButtonRene.Checked;
                radioButtonArk.Enabled = (int)(Game.Player?.JobType ?? JobType.None) == ValueLookup.bus(6);
                radioButtonArk.Checked = radioButtonArk.Checked;
                radioButtonTraining.Enabled = ValueLookup.bus(3) != 0;
                radioButtonExpHunting.Enabled = ValueLookup.bus(3) != 0;
            }
            else if ((int)fh.cey().beg.Purpose > ValueLookup.bus(0))
            {
                radioButtonTraining.Checked = ValueLookup.bus(0) != 0;
            }

            // Splits the player name on line breaks; a missing name splits an empty string. Two of
            // the pieces go to label5 and label4.
            string[] separators = new string[ValueLookup.bus(0)];
            separators[ValueLookup.bus(3)] = Environment.NewLine;
            string[] array = (Game.Player?.Name ?? "").Split(separators, (StringSplitOptions)ValueLookup.bus(0));
            label5.Text = array[ValueLookup.bus(3)];
            label4.Text = array[ValueLookup.bus(0)];
            numericUpDownMaxLevel.Value = fh.cey().beg.MaxLevel;
            numericUpDownMinLevel.Value = fh.cey().beg.MinLevel;
            textBoxLootMembers.Text = fh.cey().beg.DefaultName;
            RadioButton? radioButton = groupBoxPurpose.Controls.OfType<RadioButton>().FirstOrDefault((RadioButton x) => x.Checked);
            if (radioButton != null)
            {
                // Converts the Tag to an int, subtracts a lookup offset and casts through byte to
                // get the purpose.
                fh.cey().beg.Purpose = (PartyPurpose)(byte)(Convert.ToInt32(radioButton.Tag) - ValueLookup.bus(0));
            }

            VBotThemeManager.ApplyIfDark(this);
        }
        finally
        {
            _reload = ValueLookup.bus(3) != 0;
        }
    }

    /// <summary>
    /// Cancel skips these writes, but any purpose change was already stored by the button handler.
    /// </summary>
    private void OnOkClick(object sender, EventArgs e)
    {
        fh.cey().beg.DefaultName = textBoxLootMembers.Text;
        // These byte casts stay in range because both spinners are limited to 1..255.
        fh.cey().beg.MaxLevel = (byte)numericUpDownMaxLevel.Value;
        fh.cey().beg.MinLevel = (byte)numericUpDownMinLevel.Value;
    }

    /// <summary>
    /// Fires for the button being unchecked as well as the one being checked. The guard drops
    /// events raised while loading and those whose Checked state equals a lookup value.
    /// </summary>
    private void ShareType_CheckedChanged(object sender, EventArgs e)
    {
        RadioButton? radioButton = sender as RadioButton;
        if (_reload || (radioButton != null ? (radioButton.Checked ? 1 : 0) == ValueLookup.bus(3) : ValueLookup.bus(0) != 0))
        {
            return;
        }

        // Uses the same Tag-to-purpose mapping as Form_Shown. If the purpose equals the stored
        // one, nothing changes.
        PartyPurpose partyPurpose =
            (PartyPurpose)(byte)(Convert.ToInt32((radioButton != null) ? radioButton.Tag : null) -
                                 ValueLookup.bus(0));
        if (partyPurpose == fh.cey().beg.Purpose)
        {
            return;
        }

        // The text is tested before Purpose changes. When the flag is set, the text box takes the
        // new button's translated label.
        bool num = SetLootMembersEnabled(textBoxLootMembers.Text);
        fh.cey().beg.Purpose = partyPurpose;
        if (num)
        {
            textBoxLootMembers.Text = LootSharingToString((radioButton != null) ? radioButton.Tag : null);
        }

        // The stored name is updated even when the text was kept.
        fh.cey().beg.DefaultName = textBoxLootMembers.Text;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Both buttons set DialogResult. All four purpose buttons share one CheckedChanged handler,
    /// and each carries a Tag that is used for its purpose number and label key. Ark and Rene start
    /// disabled until Form_Shown enables them.
    /// </summary>
    private void InitializeComponent()
    {
        buttonOk = new Button();
        buttonCancel = new Button();
        groupBoxPurpose = new GroupBox();
        radioButtonArk = new RadioButton();
        radioButtonRene = new RadioButton();
        radioButtonExpHunting = new RadioButton();
        radioButtonTraining = new RadioButton();
        groupBoxLevelRange = new GroupBox();
        label1 = new Label();
        label2 = new Label();
        numericUpDownMinLevel = new NumericUpDown();
        numericUpDownMaxLevel = new NumericUpDown();
        groupBoxLootMembers = new GroupBox();
        label4 = new Label();
        label3 = new Label();
        label5 = new Label();
        label6 = new Label();
        groupBoxLootSharing = new GroupBox();
        textBoxLootMembers = new TextBox();
        groupBoxPurpose.SuspendLayout();
        groupBoxLevelRange.SuspendLayout();
        groupBoxLootMembers.SuspendLayout();
        groupBoxLootSharing.SuspendLayout();
        SuspendLayout();
        buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
        buttonOk.Location = new System.Drawing.Point(12, 300);
        buttonOk.Name = StringLookup.bum(40859);
        buttonOk.Size = new System.Drawing.Size(84, 28);
        buttonOk.TabIndex = 0;
        buttonOk.Text = StringLookup.bum(40813);
        buttonOk.UseVisualStyleBackColor = true;
        buttonOk.Click += OnOkClick;
        buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        buttonCancel.Location = new System.Drawing.Point(318, 300);
        buttonCancel.Name = StringLookup.bum(40772);
        buttonCancel.Size = new System.Drawing.Size(84, 28);
        buttonCancel.TabIndex = 1;
        buttonCancel.Text = StringLookup.bum(39658);
        buttonCancel.UseVisualStyleBackColor = true;
        groupBoxPurpose.BackColor = Color.Transparent;
        groupBoxPurpose.Controls.Add(radioButtonArk);
        groupBoxPurpose.Controls.Add(radioButtonRene);
        groupBoxPurpose.Controls.Add(radioButtonExpHunting);
        groupBoxPurpose.Controls.Add(radioButtonTraining);
        groupBoxPurpose.Location = new System.Drawing.Point(12, 12);
        groupBoxPurpose.Name = StringLookup.bum(39649);
        groupBoxPurpose.Padding = new System.Windows.Forms.Padding(3, 10, 3, 3);
        groupBoxPurpose.Size = new System.Drawing.Size(390, 66);
        groupBoxPurpose.TabIndex = 2;
        groupBoxPurpose.TabStop = false;
        groupBoxPurpose.Text = StringLookup.bum(39669);
        radioButtonArk.Enabled = false;
        radioButtonArk.Location = new System.Drawing.Point(284, 30);
        radioButtonArk.Margin = new System.Windows.Forms.Padding(0);
        radioButtonArk.Name = StringLookup.bum(39629);
        radioButtonArk.Size = new System.Drawing.Size(93, 20);
        radioButtonArk.TabIndex = 0;
        radioButtonArk.TabStop = true;
        radioButtonArk.Tag = StringLookup.bum(39616);
        radioButtonArk.Text = StringLookup.bum(39618);
        radioButtonArk.CheckedChanged += ShareType_CheckedChanged;
        radioButtonRene.Enabled = false;
        radioButtonRene.Location = new System.Drawing.Point(194, 30);
        radioButtonRene.Margin = new System.Windows.Forms.Padding(0);
        radioButtonRene.Name = StringLookup.bum(39638);
        radioButtonRene.Size = new System.Drawing.Size(95, 20);
        radioButtonRene.TabIndex = 0;
        radioButtonRene.TabStop = true;
        radioButtonRene.Tag = StringLookup.bum(39593);
        radioButtonRene.Text = StringLookup.bum(39595);
        radioButtonRene.CheckedChanged += ShareType_CheckedChanged;
        radioButtonExpHunting.Location = new System.Drawing.Point(108, 30);
        radioButtonExpHunting.Margin = new System.Windows.Forms.Padding(0);
        radioButtonExpHunting.Name = StringLookup.bum(39615);
        radioButtonExpHunting.Size = new System.Drawing.Size(63, 20);
        radioButtonExpHunting.TabIndex = 0;
        radioButtonExpHunting.TabStop = true;
        radioButtonExpHunting.Tag = StringLookup.bum(39602);
        radioButtonExpHunting.Text = StringLookup.bum(39564);
        radioButtonExpHunting.CheckedChanged += ShareType_CheckedChanged;
        radioButtonTraining.Location = new System.Drawing.Point(18, 30);
        radioButtonTraining.Margin = new System.Windows.Forms.Padding(0);
        radioButtonTraining.Name = StringLookup.bum(39562);
        radioButtonTraining.Size = new System.Drawing.Size(76, 20);
        radioButtonTraining.TabIndex = 0;
        radioButtonTraining.TabStop = true;
        radioButtonTraining.Tag = StringLookup.bum(39583);
        radioButtonTraining.Text = StringLookup.bum(39577);
        radioButtonTraining.CheckedChanged += ShareType_CheckedChanged;
        groupBoxLevelRange.BackColor = Color.Transparent;
        groupBoxLevelRange.Controls.Add(label1);
        groupBoxLevelRange.Controls.Add(label2);
        groupBoxLevelRange.Controls.Add(numericUpDownMinLevel);
        groupBoxLevelRange.Controls.Add(numericUpDownMaxLevel);
        groupBoxLevelRange.Location = new System.Drawing.Point(12, 84);
        groupBoxLevelRange.Name = StringLookup.bum(39569);
        groupBoxLevelRange.Padding = new System.Windows.Forms.Padding(3, 10, 3, 3);
        groupBoxLevelRange.Size = new System.Drawing.Size(390, 68);
        groupBoxLevelRange.TabIndex = 3;
        groupBoxLevelRange.TabStop = false;
        groupBoxLevelRange.Text = StringLookup.bum(39531);
        label1.AutoSize = true;
        label1.ForeColor = Color.FromArgb(0, 0, 0);
        label1.Location = new System.Drawing.Point(172, 35);
        label1.Name = StringLookup.bum(39551);
        label1.Size = new System.Drawing.Size(33, 15);
        label1.TabIndex = 1;
        label1.Text = StringLookup.bum(39542);
        label2.AutoSize = true;
        label2.ForeColor = Color.FromArgb(0, 0, 0);
        label2.Location = new System.Drawing.Point(26, 35);
        label2.Name = StringLookup.bum(39501);
        label2.Size = new System.Drawing.Size(31, 15);
        label2.TabIndex = 1;
        label2.Text = StringLookup.bum(39492);
        numericUpDownMinLevel.BackColor = Color.FromArgb(238, 238, 238);
        numericUpDownMinLevel.Font = new Font(StringLookup.bum(39489), 9.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        numericUpDownMinLevel.ForeColor = Color.FromArgb(0, 0, 0);
        numericUpDownMinLevel.Location = new System.Drawing.Point(240, 32);
        numericUpDownMinLevel.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
        numericUpDownMinLevel.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        numericUpDownMinLevel.MinimumSize = new System.Drawing.Size(80, 25);
        numericUpDownMinLevel.Name = StringLookup.bum(39484);
        numericUpDownMinLevel.Size = new System.Drawing.Size(96, 25);
        numericUpDownMinLevel.TabIndex = 0;
        numericUpDownMinLevel.Value = new decimal(new int[] { 1, 0, 0, 0 });
        numericUpDownMaxLevel.BackColor = Color.FromArgb(238, 238, 238);
        numericUpDownMaxLevel.Font = new Font(StringLookup.bum(39489), 9.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        numericUpDownMaxLevel.ForeColor = Color.FromArgb(0, 0, 0);
        numericUpDownMaxLevel.Location = new System.Drawing.Point(78, 32);
        numericUpDownMaxLevel.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
        numericUpDownMaxLevel.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        numericUpDownMaxLevel.MinimumSize = new System.Drawing.Size(80, 25);
        numericUpDownMaxLevel.Name = StringLookup.bum(39909);
        numericUpDownMaxLevel.Size = new System.Drawing.Size(96, 25);
        numericUpDownMaxLevel.TabIndex = 0;
        numericUpDownMaxLevel.Value = new decimal(new int[] { 140, 0, 0, 0 });
        groupBoxLootMembers.BackColor = Color.Transparent;
        groupBoxLootMembers.Controls.Add(label4);
        groupBoxLootMembers.Controls.Add(label3);
        groupBoxLootMembers.Controls.Add(label5);
        groupBoxLootMembers.Controls.Add(label6);
        groupBoxLootMembers.Location = new System.Drawing.Point(12, 158);
        groupBoxLootMembers.Name = StringLookup.bum(39931);
        groupBoxLootMembers.Padding = new System.Windows.Forms.Padding(3, 10, 3, 3);
        groupBoxLootMembers.Size = new System.Drawing.Size(390, 62);
        groupBoxLootMembers.TabIndex = 3;
        groupBoxLootMembers.TabStop = false;
        groupBoxLootMembers.Text = StringLookup.bum(39885);
        label4.AutoSize = true;
        label4.ForeColor = Color.FromArgb(0, 0, 0);
        label4.Location = new System.Drawing.Point(228, 34);
        label4.Name = StringLookup.bum(39872);
        label4.Size = new System.Drawing.Size(92, 15);
        label4.TabIndex = 1;
        label4.Text = StringLookup.bum(39867);
        label3.AutoSize = true;
        label3.Font = new Font(StringLookup.bum(39489), 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        label3.ForeColor = Color.FromArgb(0, 0, 0);
        label3.Location = new System.Drawing.Point(203, 29);
        label3.Name = StringLookup.bum(39819);
        label3.Size = new System.Drawing.Size(19, 21);
        label3.TabIndex = 0;
        label3.Text = StringLookup.bum(39780);
        label5.AutoSize = true;
        label5.ForeColor = Color.FromArgb(0, 0, 0);
        label5.Location = new System.Drawing.Point(76, 34);
        label5.Name = StringLookup.bum(39744);
        label5.Size = new System.Drawing.Size(87, 15);
        label5.TabIndex = 1;
        label5.Text = StringLookup.bum(39729);
        label6.AutoSize = true;
        label6.Font = new Font(StringLookup.bum(39489), 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        label6.ForeColor = Color.FromArgb(0, 0, 0);
        label6.Location = new System.Drawing.Point(52, 29);
        label6.Name = StringLookup.bum(39702);
        label6.Size = new System.Drawing.Size(19, 21);
        label6.TabIndex = 0;
        label6.Text = StringLookup.bum(39780);
        groupBoxLootSharing.BackColor = Color.Transparent;
        groupBoxLootSharing.Controls.Add(textBoxLootMembers);
        groupBoxLootSharing.Location = new System.Drawing.Point(12, 226);
        groupBoxLootSharing.Name = StringLookup.bum(34018);
        groupBoxLootSharing.Padding = new System.Windows.Forms.Padding(3, 10, 3, 3);
        groupBoxLootSharing.Size = new System.Drawing.Size(390, 64);
        groupBoxLootSharing.TabIndex = 3;
        groupBoxLootSharing.TabStop = false;
        groupBoxLootSharing.Text = StringLookup.bum(34036);
        textBoxLootMembers.Location = new System.Drawing.Point(12, 30);
        textBoxLootMembers.MaxLength = 32767;
        textBoxLootMembers.Multiline = false;
        textBoxLootMembers.Name = StringLookup.bum(33992);
        textBoxLootMembers.Size = new System.Drawing.Size(366, 23);
        textBoxLootMembers.TabIndex = 0;
        textBoxLootMembers.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
        textBoxLootMembers.WordWrap = false;
        AcceptButton = buttonOk;
        AutoScaleDimensions = new System.Drawing.SizeF(7f, 15f);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        BackColor = Color.FromArgb(251, 251, 251);
        CancelButton = buttonCancel;
        ClientSize = new System.Drawing.Size(414, 340);
        Controls.Add(groupBoxLootSharing);
        Controls.Add(groupBoxLootMembers);
        Controls.Add(groupBoxLevelRange);
        Controls.Add(groupBoxPurpose);
        Controls.Add(buttonCancel);
        Controls.Add(buttonOk);
        Font = new Font(StringLookup.bum(39489), 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new System.Drawing.Size(430, 379);
        Name = StringLookup.bum(33985);
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = StringLookup.bum(34007);
        Shown += Form_Shown;
        groupBoxPurpose.ResumeLayout(false);
        groupBoxLevelRange.ResumeLayout(false);
        groupBoxLevelRange.PerformLayout();
        groupBoxLootMembers.ResumeLayout(false);
        groupBoxLootMembers.PerformLayout();
        groupBoxLootSharing.ResumeLayout(false);
        ResumeLayout(false);
    }
}
