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

        public MiniCosControl()
        {
            this.InitializeComponent();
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
