/*
 * Displays the current character's Growth record in a fixed-size panel. It shows a header name, a
 * formatted level line, and health, stamina and experience bars, and copies the level text, health
 * and stamina onto the MiniCos widget. Five named events each drive one update method. Each update
 * rereads Growth from CharacterProvider and does nothing while it is null. Initialize refreshes
 * everything through UpdateLevel alone, and Reset returns the bars to a decoded constant.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using vBot.Core.Utils;
using vBot.Views.Controls;
using vBot.Utils;

namespace vBot.Views.Controls.Cos;
[ToolboxItem(false)]
public class CostumeSkillPanel : CosControlBase {
    private IContainer components;
    private ProgressBar experienceBar;
    private ProgressBar staminaBar;
    private Label staminaLabel;
    private Label experienceLabel;

    public CostumeSkillPanel() {
        InitializeComponent();
        SubscribeEvents();
        // The shared MiniCos hunger bar is never filled by this panel; it is visible only when
        // decoded constant 1 is nonzero.
        MiniCos.HungerBar.Visible = ConstantDecoder.Get(1) != 0;
    }

    private void SubscribeEvents() {
        EventManager.SubscribeEvent(StringTable.Get(333), new Action(UpdateLevel));
        EventManager.SubscribeEvent(StringTable.Get(686), new Action(UpdateStamina));
        EventManager.SubscribeEvent(StringTable.Get(574), new Action(UpdateHealth));
        EventManager.SubscribeEvent(StringTable.Get(521), new Action(UpdateName));
        EventManager.SubscribeEvent(StringTable.Get(619), new Action(UpdateExperience));
    }

    private void UpdateName() {
        var growth = CharacterProvider.GetCharacter().Growth;
        if (growth == null) return;

        headerLabel.Text = growth.Name;
    }

    /// <summary>
    /// After writing the level text here and on MiniCos, this calls the other four updates, so one
    /// level event refreshes every field.
    /// </summary>
    private void UpdateLevel() {
        var growth = CharacterProvider.GetCharacter().Growth;
        if (growth == null) return;

        byte level = growth.Level;
        subHeaderLabel.Text = string.Format(StringTable.Get(938), level.ToString());

        MiniCos.LevelLabel.Text = subHeaderLabel.Text;

        UpdateName();
        UpdateHealth();
        UpdateExperience();
        UpdateStamina();
    }

    private void UpdateHealth() {
        var growth = CharacterProvider.GetCharacter().Growth;
        if (growth == null) return;

        int max = growth.MaxHealth;
        int current = growth.Health;

        // Maximum is set before Value, and Value is clamped with Math.Min, because ProgressBar
        // throws ArgumentOutOfRangeException for a Value above Maximum; health above MaxHealth
        // shows as a full bar.
        progressBar.Maximum = max;
        progressBar.Value = Math.Min(current, max);
        MiniCos.HealthBar.Maximum = max;
        MiniCos.HealthBar.Value = Math.Min(current, max);
    }

    private void UpdateExperience() {
        var growth = CharacterProvider.GetCharacter().Growth;
        if (growth == null) return;

        // MaxExperience is an unsigned 64-bit value, so it is capped by decoded constant 229 and
        // floored at decoded constant 1 before the int cast. Experience is then held between
        // constant 1 and that max, so experience above a capped max shows as a full bar.
        int max = (int)Math.Max((ulong)ConstantDecoder.Get(1), Math.Min(growth.MaxExperience, (ulong)ConstantDecoder.Get(229)));
        int current = (int)Math.Max((ulong)ConstantDecoder.Get(1), Math.Min(growth.Experience, (ulong)max));

        experienceBar.Maximum = max;
        experienceBar.Value = Math.Min(current, max);
    }

    private void UpdateStamina() {
        var growth = CharacterProvider.GetCharacter().Growth;
        if (growth == null) return;

        ushort max = growth.MaxStamina;
        ushort current = growth.Stamina;

        staminaBar.Maximum = max;
        staminaBar.Value = Math.Min(current, max);
        MiniCos.StaminaBar.Maximum = max;
        MiniCos.StaminaBar.Value = Math.Min(current, max);
    }

    public override void Initialize() {
        UpdateLevel();

        var cosChar = SlotHolder368.GetRefObj(CharacterProvider.GetCharacter().Growth);
        var image = cosChar == null ? null : SpriteUtils.GetImage(cosChar);

        if (image == null) return;

        var oldImage = MiniCos.IconBox.Image;
        MiniCos.IconBox.Image = image;

        // The replaced image is disposed only when it is a different object, so an image reused as
        // the new icon stays usable while displayed.
        if (oldImage != null && oldImage != image)
            oldImage.Dispose();
    }

    public override void Reset() {
        base.Reset();

        staminaBar.Maximum = ConstantDecoder.Get(1);
        staminaBar.Value = ConstantDecoder.Get(1);
        MiniCos.StaminaBar.Maximum = ConstantDecoder.Get(1);
        MiniCos.StaminaBar.Value = ConstantDecoder.Get(1);
        experienceBar.Maximum = ConstantDecoder.Get(1);
        experienceBar.Value = ConstantDecoder.Get(1);
        headerLabel.Text = SlotHolder160.Translate(StringTable.Get(992));
    }

    protected override void Dispose(bool disposing) {
        if (disposing && (components != null)) {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Each SetChildIndex(x, 0) moves a control to the front in call order, so the inherited
    /// progressBar, moved last, ends frontmost. Equal minimum and maximum sizes fix the panel at
    /// 242 by 110.
    /// </summary>
    private void InitializeComponent() {
        staminaLabel = new Label();
        experienceLabel = new Label();
        experienceBar = new ProgressBar();
        staminaBar = new ProgressBar();
        SuspendLayout();

        staminaLabel.AutoSize = true;
        staminaLabel.ForeColor = Color.FromArgb(0, 0, 0);
        staminaLabel.Location = new Point(6, 65);
        staminaLabel.Name = StringTable.Get(966);
        staminaLabel.Size = new Size(34, 15);
        staminaLabel.TabIndex = 15;
        staminaLabel.Text = StringTable.Get(971);

        experienceLabel.AutoSize = true;
        experienceLabel.ForeColor = Color.FromArgb(0, 0, 0);
        experienceLabel.Location = new Point(9, 86);
        experienceLabel.Name = StringTable.Get(990);
        experienceLabel.Size = new Size(30, 15);
        experienceLabel.TabIndex = 16;
        experienceLabel.Text = StringTable.Get(1772);

        experienceBar.ForeColor = Color.FromArgb(0, 192, 0);
        experienceBar.Location = new Point(48, 87);
        experienceBar.Maximum = 100;
        experienceBar.Name = StringTable.Get(1783);
        experienceBar.Size = new Size(180, 16);
        experienceBar.TabIndex = 12;
        experienceBar.Text = StringTable.Get(1787);
        experienceBar.Value = 0;

        staminaBar.ForeColor = Color.Orange;
        staminaBar.Location = new Point(48, 66);
        staminaBar.Maximum = 100;
        staminaBar.Name = StringTable.Get(1733);
        staminaBar.Size = new Size(180, 16);
        staminaBar.TabIndex = 11;
        staminaBar.Text = StringTable.Get(1787);
        staminaBar.Value = 0;

        Controls.Add(experienceLabel);
        Controls.Add(staminaLabel);
        Controls.Add(experienceBar);
        Controls.Add(staminaBar);
        MaximumSize = new Size(242, 110);
        MinimumSize = new Size(242, 110);
        Name = StringTable.Get(1756);
        Size = new Size(242, 110);
        Controls.SetChildIndex(staminaBar, 0);
        Controls.SetChildIndex(experienceBar, 0);
        Controls.SetChildIndex(staminaLabel, 0);
        Controls.SetChildIndex(experienceLabel, 0);
        Controls.SetChildIndex(progressBar, 0);
        ResumeLayout(false);
        PerformLayout();
    }
}
