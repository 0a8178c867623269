using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace vBot.Views.Controls
{
    [ToolboxItem(false)]
    public partial class MiniCosControl : vBot.Core.Controls.DoubleBufferedControl
    {
        bool m_isLocked;
        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.ProgressBar BarOne;
        public System.Windows.Forms.ProgressBar BarThree;
        public System.Windows.Forms.ProgressBar BarTwo;
        public System.Windows.Forms.Label InfoLabel;
        private System.Windows.Forms.Panel panel1;
        public System.Windows.Forms.Panel ImagePanel;

        /// <summary>The pet's icon, inside the image panel.</summary>
        public System.Windows.Forms.PictureBox IconBox;

        public System.Windows.Forms.ProgressBar HealthBar => BarOne;

        public System.Windows.Forms.ProgressBar StaminaBar => BarTwo;

        public System.Windows.Forms.ProgressBar HungerBar => BarThree;

        public System.Windows.Forms.Label LevelLabel => InfoLabel;

        public MiniCosControl()
        {
            this.InitializeComponent();
            IconBox = new System.Windows.Forms.PictureBox { Dock = System.Windows.Forms.DockStyle.Fill, SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom };
            ImagePanel.Controls.Add(IconBox);
        }

        public bool IsLocked
        {
            get { return m_isLocked; }
            set { m_isLocked = value; }
        }

        void DoubleBufferedPanel_Click(object sender, EventArgs e)
        {
            this.OnClick(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }
    }
}
