using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using vBot.Core.Client.ReferenceObjects;

namespace vBot.Skills.Views;

public class SkillProperties : Form
{
    private readonly RefSkill _skill;

    /// <summary>
    ///     Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private PropertyGrid propertyGrid;

    public SkillProperties(RefSkill skill)
    {
        InitializeComponent();
        Text = $"{skill.Name} [Id：{skill.ID}, GroupID：{skill.GroupID}]";

        _skill = skill;
        try
        {
            using var bitmap = new Bitmap(skill.PicturePath);
            var handle = bitmap.GetHicon();
            try
            {
                using var icon = Icon.FromHandle(handle);
                Icon = (Icon)icon.Clone();
            }
            finally
            {
                if (handle != IntPtr.Zero) DestroyIcon(handle);
            }
        }
        catch
        {
            ShowInTaskbar = false;
        }

        propertyGrid.SelectedObject = new SkillData(skill);
        CenterToScreen();
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool DestroyIcon(IntPtr hIcon);

    public RefSkill Skill => _skill;

    /// <summary>
    ///     Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    ///     Required method for Designer support - do not modify
    ///     the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        propertyGrid = new PropertyGrid();
        SuspendLayout();
        // 
        // propertyGrid
        // 
        propertyGrid.BackColor = System.Drawing.SystemColors.Control;
        propertyGrid.CommandsBackColor = System.Drawing.SystemColors.Control;
        propertyGrid.CommandsForeColor = System.Drawing.SystemColors.ControlText;
        propertyGrid.CommandsLinkColor = System.Drawing.SystemColors.ControlText;
        typeof(PropertyGrid).GetProperty(nameof(PropertyGrid.DisabledItemForeColor))?.SetValue(propertyGrid, System.Drawing.Color.FromArgb(127, 255, 255, 255)); // Mono's PropertyGrid lacks it
        propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
        propertyGrid.Font = new System.Drawing.Font("微軟正黑體", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        propertyGrid.HelpForeColor = System.Drawing.SystemColors.ControlText;
        propertyGrid.HelpVisible = false;
        propertyGrid.LineColor = System.Drawing.SystemColors.ControlDark;
        propertyGrid.Location = new System.Drawing.Point(0, 0);
        propertyGrid.Margin = new System.Windows.Forms.Padding(1);
        propertyGrid.Name = "propertyGrid";
        typeof(PropertyGrid).GetProperty(nameof(PropertyGrid.SelectedItemWithFocusBackColor))?.SetValue(propertyGrid, System.Drawing.SystemColors.Highlight); // Mono's PropertyGrid lacks it
        typeof(PropertyGrid).GetProperty(nameof(PropertyGrid.SelectedItemWithFocusForeColor))?.SetValue(propertyGrid, System.Drawing.SystemColors.HighlightText); // Mono's PropertyGrid lacks it
        propertyGrid.Size = new System.Drawing.Size(772, 750);
        propertyGrid.TabIndex = 0;
        propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
        propertyGrid.ViewForeColor = System.Drawing.SystemColors.ControlText;
        // 
        // SkillProperties
        // 
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        BackColor = System.Drawing.SystemColors.Control;
        ClientSize = new Size(772, 750);
        Controls.Add(propertyGrid);
        Margin = new Padding(1);
        Name = "SkillProperties";
        ShowInTaskbar = false;
        Text = "技能属性";
        ResumeLayout(false);
    }

    #endregion
}
