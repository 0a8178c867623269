/*
 * Window that shows a given SpawnedEntity in a docked PropertyGrid, styled with dark system
 * colours.
 */
using System.ComponentModel;
using System.Windows.Forms;

using vBot.Core.Extensions;
using vBot.Core.Objects.Spawn;

namespace vBot.Map.Views.Dialog;

public class EntityDetailsDialog : Form
{
    private IContainer components;

    private PropertyGrid propertyGrid1;

    public EntityDetailsDialog(SpawnedEntity entity)
    {
        // Must run first, because it creates the grid that the next line assigns.
        InitializeComponent();
        propertyGrid1.SelectedObject = entity;
        this.SetStyle();
    }

    /// <summary>
    /// Releases components when disposing, then defers to the base form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
        this.SuspendLayout();
        // 
        // propertyGrid1
        // 
        this.propertyGrid1.BackColor = System.Drawing.SystemColors.ControlDark;
        this.propertyGrid1.CategoryForeColor = System.Drawing.Color.White;
        // Mono's PropertyGrid lacks these four colours (a missing member would stop the whole method).
        if (Type.GetType("Mono.Runtime") == null)
            this.SetFocusColors();
        this.propertyGrid1.CommandsBackColor = System.Drawing.SystemColors.WindowFrame;
        this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.propertyGrid1.Font = new System.Drawing.Font(Localizer.chb(19054), 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        this.propertyGrid1.HelpBackColor = System.Drawing.SystemColors.WindowFrame;
        this.propertyGrid1.HelpVisible = false;
        this.propertyGrid1.LineColor = System.Drawing.SystemColors.ControlDarkDark;
        this.propertyGrid1.Location = new System.Drawing.Point(0, 0);
        this.propertyGrid1.Margin = new System.Windows.Forms.Padding(1);
        this.propertyGrid1.Name = "propertyGrid1";
        this.propertyGrid1.Size = new System.Drawing.Size(458, 450);
        this.propertyGrid1.TabIndex = 1;
        this.propertyGrid1.ViewBackColor = System.Drawing.SystemColors.Control;
        this.propertyGrid1.ViewForeColor = System.Drawing.SystemColors.ControlLightLight;
        // 
        // EntityDetailsDialog
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(8f, 20f);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(458, 450);
        this.Controls.Add(this.propertyGrid1);
        this.MaximizeBox = false;
        this.Name = "EntityDetailsDialog";
        this.ShowIcon = false;
        this.Text = Localizer.chb(18950);
        this.ResumeLayout(false);
    }

    /// <summary>
    /// Sets the four remaining grid colours; disabled item text is white at alpha 127 out of 255.
    /// </summary>
    private void SetFocusColors()
    {
        this.propertyGrid1.CategorySplitterColor = System.Drawing.SystemColors.WindowFrame;
        this.propertyGrid1.DisabledItemForeColor = System.Drawing.Color.FromArgb(127, 255, 255, 255);
        this.propertyGrid1.SelectedItemWithFocusBackColor = System.Drawing.SystemColors.Highlight;
        this.propertyGrid1.SelectedItemWithFocusForeColor = System.Drawing.SystemColors.HighlightText;
    }
}
