using System.Drawing;
using System.Windows.Forms;

namespace vBot.Views.Controls
{
    public partial class Entity
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.ProgressBar hpProgressBar;
        private System.Windows.Forms.Label eastEntityLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            this.eastEntityLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.nameLabel = new System.Windows.Forms.Label();
            this.hpProgressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // eastEntityLabel
            // 
            this.eastEntityLabel.BackColor = System.Drawing.Color.Transparent;
            this.eastEntityLabel.Dock = DockStyle.Bottom;
            this.eastEntityLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.eastEntityLabel.Location = new System.Drawing.Point(0, 64);
            this.eastEntityLabel.Name = "eastEntityLabel";
            this.eastEntityLabel.Size = new System.Drawing.Size(250, 19);
            this.eastEntityLabel.TabIndex = 18;
            this.eastEntityLabel.Text = "< C o n t e n t >";
            this.eastEntityLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.label1.Location = new System.Drawing.Point(20, 40);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(26, 15);
            this.label1.TabIndex = 17;
            this.label1.Text = "H P :";
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.nameLabel.Location = new System.Drawing.Point(49, 12);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Padding = new Padding(3, 0, 3, 0);
            this.nameLabel.Size = new System.Drawing.Size(108, 15);
            this.nameLabel.TabIndex = 16;
            this.nameLabel.Text = "<creature name>";
            // 
            // hpProgressBar
            // 
            this.hpProgressBar.ForeColor = System.Drawing.Color.FromArgb (((int)(((byte)(188)))), ((int)(((byte)(66)))), ((int)(((byte)(70)))));
            this.hpProgressBar.Location = new System.Drawing.Point(52, 38);
            this.hpProgressBar.Maximum = 100;
            this.hpProgressBar.Name = "hpProgressBar";
            this.hpProgressBar.Size = new System.Drawing.Size(180, 20);
            this.hpProgressBar.TabIndex = 15;
            this.hpProgressBar.Text = "<hp bar>";
            this.hpProgressBar.Value = 0;
            // 
            // Entity
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.Add(this.eastEntityLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.nameLabel);
            this.Controls.Add(this.hpProgressBar);
            this.MinimumSize = new System.Drawing.Size(250, 76);
            this.Name = "Entity";
            this.Size = new System.Drawing.Size(250, 83);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
