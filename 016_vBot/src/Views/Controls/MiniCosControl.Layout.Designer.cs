using System;
using System.Windows.Forms;
using System.Drawing;

namespace vBot.Views.Controls
{
	public partial class MiniCosControl
	{
		void InitializeComponent()
		{
			this.BarOne = new System.Windows.Forms.ProgressBar();
			this.BarTwo = new System.Windows.Forms.ProgressBar();
			this.BarThree = new System.Windows.Forms.ProgressBar();
			this.InfoLabel = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.ImagePanel = new System.Windows.Forms.Panel();
			this.ImagePanel.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// BarOne
			// 
			this.BarOne.BackColor = System.Drawing.Color.Black;
			this.BarOne.Dock = DockStyle.Top;
			this.BarOne.Location = new System.Drawing.Point(3, 41);
			this.BarOne.Maximum = 100;
			this.BarOne.Name = "otUpProgressBar";
			this.BarOne.Size = new System.Drawing.Size(34, 5);
			this.BarOne.TabIndex = 1;
			this.BarOne.Value = 55;
			this.BarOne.Click += new System.EventHandler(this.DoubleBufferedPanel_Click);
			// 
			// BarTwo
			// 
			this.BarTwo.BackColor = System.Drawing.Color.Black;
			this.BarTwo.Dock = DockStyle.Top;
			this.BarTwo.Location = new System.Drawing.Point(3, 46);
			this.BarTwo.Maximum = 100;
			this.BarTwo.Name = "otDownProgressBar";
			this.BarTwo.Size = new System.Drawing.Size(34, 5);
			this.BarTwo.TabIndex = 2;
			this.BarTwo.Value = 55;
			this.BarTwo.Click += new System.EventHandler(this.DoubleBufferedPanel_Click);
			// 
			// BarThree
			// 
			this.BarThree.BackColor = System.Drawing.Color.Black;
			this.BarThree.Dock = DockStyle.Top;
			this.BarThree.Location = new System.Drawing.Point(3, 51);
			this.BarThree.Maximum = 100;
			this.BarThree.Name = "__spear";
			this.BarThree.Size = new System.Drawing.Size(34, 5);
			this.BarThree.TabIndex = 3;
			this.BarThree.Value = 55;
			this.BarThree.Click += new System.EventHandler(this.DoubleBufferedPanel_Click);
			// 
			// ImagePanel
			// 
			this.ImagePanel.BackgroundImageLayout = ImageLayout.Zoom;
			this.ImagePanel.Controls.Add(this.InfoLabel);
			this.ImagePanel.Dock = DockStyle.Top;
			this.ImagePanel.Location = new System.Drawing.Point(3, 3);
			this.ImagePanel.Name = "foodPanel";
			this.ImagePanel.Size = new System.Drawing.Size(34, 38);
			this.ImagePanel.TabIndex = 4;
			this.ImagePanel.Click += new System.EventHandler(this.DoubleBufferedPanel_Click);
			// 
			// InfoLabel
			// 
			this.InfoLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.InfoLabel.AutoSize = true;
			this.InfoLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(150)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.InfoLabel.Font = new System.Drawing.Font("Segoe UI", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.InfoLabel.ForeColor = System.Drawing.Color.White;
			this.InfoLabel.Location = new System.Drawing.Point(0, 23);
			this.InfoLabel.Name = "foodLabel";
			this.InfoLabel.Size = new System.Drawing.Size(26, 12);
			this.InfoLabel.TabIndex = 0;
			this.InfoLabel.Text = "(None)";
			this.InfoLabel.Click += new System.EventHandler(this.DoubleBufferedPanel_Click);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Transparent;
			this.panel1.Controls.Add(this.BarThree);
			this.panel1.Controls.Add(this.BarTwo);
			this.panel1.Controls.Add(this.BarOne);
			this.panel1.Controls.Add(this.ImagePanel);
			this.panel1.Dock = DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(1, 1);
			this.panel1.Name = "panel1";
			this.panel1.Padding = new Padding(3);
			this.panel1.Size = new System.Drawing.Size(40, 60);
			this.panel1.TabIndex = 1;
			this.panel1.Click += new System.EventHandler(this.DoubleBufferedPanel_Click);
			// 
			// MiniCosControl
			// 
			this.Controls.Add(this.panel1);
			this.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.Margin = new Padding(0);
			this.Name = "MiniCosControl";
			this.Padding = new Padding(1);
			this.Size = new System.Drawing.Size(42, 62);
			this.ImagePanel.ResumeLayout(false);
			this.ImagePanel.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
