/*
 * Displays the current character's Fellow record: name, formatted level, and health, hunger,
 * experience and skill-point bars. The level text, health and hunger are also mirrored onto the
 * MiniCos widget. Five StringTable-named events each trigger one update, and each update rereads
 * Fellow and returns while it is null. UpdateLevel also runs the other four, so Initialize calls
 * only it before swapping in the MiniCos icon, keeping the old icon when no image is found.
 */
namespace vBot.Views.Controls.Cos;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using vBot.Core.Utils;
using vBot.Views.Controls;
using vBot.Utils;

[ToolboxItem(false)]
public class CostumeVitalsPanel : CosControlBase {
    private IContainer components;
    private Label experienceLabel;
    private Label hungerLabel;
    private ProgressBar experienceBar;
    private ProgressBar hungerBar;
    private ProgressBar skillPointsBar;
    private Label skillPointsLabel;

    public CostumeVitalsPanel() {
        InitializeComponent();
        SubscribeEvents();
        // This panel never fills the shared MiniCos stamina bar; the bar is visible only when
        // decoded constant 1 is nonzero.
        MiniCos.StaminaBar.Visible = ConstantDecoder.Get(1) != 0;
    }

    private void SubscribeEvents() {
        EventManager.SubscribeEvent(StringTable.Get(262), new Action(UpdateLevel));
        EventManager.SubscribeEvent(StringTable.Get(272), new Action(UpdateExperience));
        EventManager.SubscribeEvent(StringTable.Get(368), new Action(UpdateName));
        EventManager.SubscribeEvent(StringTable.Get(812), new Action(UpdateHunger));
        EventManager.SubscribeEvent(StringTable.Get(853), new Action(UpdateHealth));
    }

    private void UpdateName() {
        var fellow = CharacterProvider.GetCharacter().Fellow;
        if (fellow == null) return;

        headerLabel.Text = fellow.Name;
    }

    private void UpdateLevel() {
        var fellow = CharacterProvider.GetCharacter().Fellow;
        if (fellow == null) return;

        byte level = fellow.Level;
        subHeaderLabel.Text = string.Format(StringTable.Get(1460), level.ToString());

        // Skill points have no event of their own. They are refreshed only here, so they change
        // when a level event fires or Initialize runs.
        int current = fellow.SkillPoints;
        int max = fellow.MaxSkillPoints;
        skillPointsBar.Maximum = max;
        skillPointsBar.Value = Math.Min(current, max);

        MiniCos.LevelLabel.Text = subHeaderLabel.Text;

        UpdateName();
        UpdateHealth();
        UpdateExperience();
        UpdateHunger();
    }

    private void UpdateHealth() {
        var fellow = CharacterProvider.GetCharacter().Fellow;
        if (fellow == null) return;

        int max = fellow.MaxHealth;
        int current = fellow.Health;

        progressBar.Maximum = max;
        progressBar.Value = Math.Min(current, max);
        MiniCos.HealthBar.Maximum = max;
        MiniCos.HealthBar.Value = Math.Min(current, max);
    }

    private void UpdateExperience() {
        var fellow = CharacterProvider.GetCharacter().Fellow;
        if (fellow == null) return;

        // MaxExperience and Experience are cast directly to int, and Math.Min then keeps Value
        // from exceeding Maximum.
        int max = (int)fellow.MaxExperience;
        int current = (int)fellow.Experience;

        experienceBar.Maximum = max;
        experienceBar.Value = Math.Min(current, max);
    }

    private void UpdateHunger() {
        var fellow = CharacterProvider.GetCharacter().Fellow;
        if (fellow == null) return;

        int hunger = fellow.Hunger;

        // Hunger uses a fixed maximum, decoded constant 292, instead of a value read from Fellow.
        // A hunger reading above it shows as a full bar on both the MiniCos and panel bars.
        MiniCos.HungerBar.Maximum = ConstantDecoder.Get(292);
        MiniCos.HungerBar.Value = Math.Min(hunger, ConstantDecoder.Get(292));
        hungerBar.Maximum = ConstantDecoder.Get(292);
        hungerBar.Value = Math.Min(hunger, ConstantDecoder.Get(292));
    }

    public override void Initialize() {
        UpdateLevel();

        var cosChar = SlotHolder368.GetRefObj(CharacterProvider.GetCharacter().Fellow);
        var image = cosChar == null ? null : SpriteUtils.GetImage(cosChar);

        if (image == null) return;

        var oldImage = MiniCos.IconBox.Image;
        MiniCos.IconBox.Image = image;

        // Disposal is skipped when the lookup returns the image already shown; otherwise IconBox
        // would be left holding a disposed image.
        if (oldImage != null && oldImage != image)
            oldImage.Dispose();
    }

    /// <summary>
    /// After a reset, hungerBar keeps its fixed constant-292 range, and only its value drops to
    /// decoded constant 1.
    /// </summary>
    public override void Reset() {
        base.Reset();

        experienceBar.Maximum = ConstantDecoder.Get(1);
        experienceBar.Value = ConstantDecoder.Get(1);
        MiniCos.HungerBar.Maximum = ConstantDecoder.Get(1);
        MiniCos.HungerBar.Value = ConstantDecoder.Get(1);
        headerLabel.Text = SlotHolder160.Translate(StringTable.Get(1711));
        hungerBar.Maximum = ConstantDecoder.Get(292);
        hungerBar.Value = ConstantDecoder.Get(1);
    }

    protected override void Dispose(bool disposing) {
        if (disposing && (components != null)) {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Each SetChildIndex(x, 0) brings a control to the front in call order, so the inherited
    /// progressBar ends frontmost. DPI autoscaling from 96 and equal minimum and maximum sizes fix
    /// the panel at 242 by 135.
    /// </summary>
    private void InitializeComponent() {
        experienceLabel = new Label();
        hungerLabel = new Label();
        experienceBar = new ProgressBar();
        hungerBar = new ProgressBar();
        skillPointsBar = new ProgressBar();
        skillPointsLabel = new Label();
        SuspendLayout();

        experienceLabel.AutoSize = true;
        experienceLabel.ForeColor = Color.FromArgb(0, 0, 0);
        experienceLabel.Location = new Point(10, 88);
        experienceLabel.Name = StringTable.Get(1681);
        experienceLabel.Size = new Size(30, 15);
        experienceLabel.TabIndex = 23;
        experienceLabel.Text = StringTable.Get(1688);

        hungerLabel.AutoSize = true;
        hungerLabel.ForeColor = Color.FromArgb(0, 0, 0);
        hungerLabel.Location = new Point(-1, 66);
        hungerLabel.Name = StringTable.Get(1763);
        hungerLabel.Size = new Size(41, 15);
        hungerLabel.TabIndex = 22;
        hungerLabel.Text = StringTable.Get(1905);

        experienceBar.ForeColor = Color.FromArgb(0, 192, 0);
        experienceBar.Location = new Point(48, 88);
        experienceBar.Maximum = 100;
        experienceBar.Name = StringTable.Get(8723);
        experienceBar.Size = new Size(180, 16);
        experienceBar.TabIndex = 19;
        experienceBar.Text = StringTable.Get(14651);
        experienceBar.Value = 0;

        hungerBar.ForeColor = Color.Orange;
        hungerBar.Location = new Point(48, 66);
        hungerBar.Maximum = 100;
        hungerBar.Name = StringTable.Get(14597);
        hungerBar.Size = new Size(180, 16);
        hungerBar.TabIndex = 18;
        hungerBar.Text = StringTable.Get(14666);
        hungerBar.Value = 0;

        skillPointsBar.ForeColor = Color.FromArgb(0, 192, 0);
        skillPointsBar.Location = new Point(48, 110);
        skillPointsBar.Maximum = 100;
        skillPointsBar.Name = StringTable.Get(14674);
        skillPointsBar.Size = new Size(180, 16);
        skillPointsBar.TabIndex = 19;
        skillPointsBar.Text = StringTable.Get(14666);
        skillPointsBar.Value = 0;

        skillPointsLabel.AutoSize = true;
        skillPointsLabel.ForeColor = Color.FromArgb(0, 0, 0);
        skillPointsLabel.Location = new Point(17, 110);
        skillPointsLabel.Name = StringTable.Get(14989);
        skillPointsLabel.Size = new Size(23, 15);
        skillPointsLabel.TabIndex = 23;
        skillPointsLabel.Text = StringTable.Get(15089);

        AutoScaleDimensions = new SizeF(96f, 96f);
        AutoScaleMode = AutoScaleMode.Dpi;
        Controls.Add(skillPointsLabel);
        Controls.Add(experienceLabel);
        Controls.Add(hungerLabel);
        Controls.Add(skillPointsBar);
        Controls.Add(experienceBar);
        Controls.Add(hungerBar);
        MaximumSize = new Size(242, 135);
        MinimumSize = new Size(242, 135);
        Name = StringTable.Get(15101);
        Size = new Size(242, 135);
        Controls.SetChildIndex(hungerBar, 0);
        Controls.SetChildIndex(experienceBar, 0);
        Controls.SetChildIndex(skillPointsBar, 0);
        Controls.SetChildIndex(hungerLabel, 0);
        Controls.SetChildIndex(experienceLabel, 0);
        Controls.SetChildIndex(skillPointsLabel, 0);
        Controls.SetChildIndex(progressBar, 0);
        ResumeLayout(false);
        PerformLayout();
    }
}
