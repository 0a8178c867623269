namespace vBot.Views.Controls
{
    partial class CosControlBase
    {
        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            progressLabel = new System.Windows.Forms.Label();
            headerLabel = new System.Windows.Forms.Label();
            progressBar = new System.Windows.Forms.ProgressBar();
            headerPanel = new System.Windows.Forms.Panel();
            subHeaderLabel = new System.Windows.Forms.Label();
            headerPanel.SuspendLayout();
            SuspendLayout();
            // 
            // progressLabel
            // 
            progressLabel.AutoSize = true;
            progressLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            progressLabel.Location = new System.Drawing.Point(14, 44);
            progressLabel.Name = "progressLabel";
            progressLabel.Size = new System.Drawing.Size(26, 15);
            progressLabel.TabIndex = 20;
            progressLabel.Text = "HP";
            // 
            // headerLabel
            // 
            headerLabel.AutoSize = true;
            headerLabel.Dock = System.Windows.Forms.DockStyle.Left;
            headerLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            headerLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            headerLabel.Location = new System.Drawing.Point(0, 0);
            headerLabel.Name = "headerLabel";
            headerLabel.Size = new System.Drawing.Size(81, 15);
            headerLabel.TabIndex = 19;
            headerLabel.Text = "Name";
            // 
            // progressBar
            // 
            progressBar.BackColor = System.Drawing.Color.White;
            progressBar.ForeColor = System.Drawing.Color.Red;
            progressBar.Location = new System.Drawing.Point(48, 45);
            progressBar.Maximum = 100;
            progressBar.Name = "progressBar";
            progressBar.Size = new System.Drawing.Size(180, 16);
            progressBar.TabIndex = 18;
            progressBar.Text = "0";
            progressBar.Value = 0;
            // 
            // headerPanel
            // 
            headerPanel.BackColor = System.Drawing.Color.White;
            headerPanel.Controls.Add(subHeaderLabel);
            headerPanel.Controls.Add(headerLabel);
            headerPanel.Location = new System.Drawing.Point(48, 18);
            headerPanel.Name = "headerPanel";
            headerPanel.Size = new System.Drawing.Size(180, 21);
            headerPanel.TabIndex = 21;
            // 
            // subHeaderLabel
            // 
            subHeaderLabel.AutoSize = true;
            subHeaderLabel.Dock = System.Windows.Forms.DockStyle.Left;
            subHeaderLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            subHeaderLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            subHeaderLabel.Location = new System.Drawing.Point(81, 0);
            subHeaderLabel.Name = "subHeaderLabel";
            subHeaderLabel.Size = new System.Drawing.Size(0, 15);
            subHeaderLabel.TabIndex = 20;
            // 
            // CosControlBase
            // 
            Controls.Add(headerPanel);
            Controls.Add(progressLabel);
            Controls.Add(progressBar);
            Name = "CosControlBase";
            Size = new System.Drawing.Size(243, 79);
            headerPanel.ResumeLayout(false);
            headerPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label progressLabel;
        protected System.Windows.Forms.Label subHeaderLabel;
        protected System.Windows.Forms.Label headerLabel;
        private System.Windows.Forms.Panel headerPanel;
        protected System.Windows.Forms.ProgressBar progressBar;
    }
}
