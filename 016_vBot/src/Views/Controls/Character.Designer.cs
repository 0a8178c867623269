namespace vBot.Views.Controls
{
    using System.ComponentModel;
    using System.Windows.Forms;

    partial class Character
    {
        private IContainer components;
        private GaugeControl progressBarHealth;
        private GaugeControl progressBarMana;
        private GaugeControl progressBarLevel;
        private System.Windows.Forms.Label placeholder;
        private System.Windows.Forms.Label labelPlayerName;
        private System.Windows.Forms.Label labelNumberHp;
        private System.Windows.Forms.Label labelNumberCap;
        private System.Windows.Forms.Label labelNumberExp;
        private System.Windows.Forms.Label labelNumberMagic;
        private System.Windows.Forms.Label labelCap;
        private System.Windows.Forms.Label labelNumberSpeed;
        private System.Windows.Forms.Label labelNumberMana;
        private System.Windows.Forms.Label labelNumberLevel;
        private System.Windows.Forms.Label bar;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            labelPlayerName = new System.Windows.Forms.Label();
            labelNumberLevel = new System.Windows.Forms.Label();
            labelNumberMana = new System.Windows.Forms.Label();
            labelNumberSpeed = new System.Windows.Forms.Label();
            labelCap = new System.Windows.Forms.Label();
            labelNumberMagic = new System.Windows.Forms.Label();
            labelNumberExp = new System.Windows.Forms.Label();
            labelNumberCap = new System.Windows.Forms.Label();
            labelNumberHp = new System.Windows.Forms.Label();
            placeholder = new System.Windows.Forms.Label();
            progressBarMana = new GaugeControl();
            progressBarHealth = new GaugeControl();
            progressBarLevel = new GaugeControl();
            bar = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // labelPlayerName
            // 
            labelPlayerName.AutoSize = true;
            labelPlayerName.BackColor = System.Drawing.Color.Transparent;
            labelPlayerName.Font = new System.Drawing.Font("Microsoft Sans Serif", (float)9.25, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            labelPlayerName.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            labelPlayerName.Location = new System.Drawing.Point(535, 26);
            labelPlayerName.Name = "labelPlayerName";
            labelPlayerName.Size = new System.Drawing.Size(39, 17);
            labelPlayerName.TabIndex = 4;
            labelPlayerName.Text = "name";
            // 
            // labelNumberLevel
            // 
            labelNumberLevel.AutoSize = true;
            labelNumberLevel.BackColor = System.Drawing.Color.Transparent;
            labelNumberLevel.Font = new System.Drawing.Font("Microsoft Sans Serif", (float)9.25, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            labelNumberLevel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            labelNumberLevel.Location = new System.Drawing.Point(547, 48);
            labelNumberLevel.Name = "labelNumberLevel";
            labelNumberLevel.Size = new System.Drawing.Size(26, 17);
            labelNumberLevel.TabIndex = 5;
            labelNumberLevel.Text = "115";
            // 
            // labelNumberMana
            // 
            labelNumberMana.BackColor = System.Drawing.Color.Transparent;
            labelNumberMana.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            labelNumberMana.Location = new System.Drawing.Point(347, 4);
            labelNumberMana.Name = "labelNumberMana";
            labelNumberMana.Size = new System.Drawing.Size(65, 15);
            labelNumberMana.TabIndex = 6;
            labelNumberMana.Text = "0";
            labelNumberMana.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelNumberSpeed
            // 
            labelNumberSpeed.AutoSize = true;
            labelNumberSpeed.BackColor = System.Drawing.Color.Transparent;
            labelNumberSpeed.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            labelNumberSpeed.Location = new System.Drawing.Point(577, 29);
            labelNumberSpeed.Name = "labelNumberSpeed";
            labelNumberSpeed.Size = new System.Drawing.Size(13, 15);
            labelNumberSpeed.TabIndex = 7;
            labelNumberSpeed.Text = "0";
            // 
            // labelCap
            // 
            labelCap.AutoSize = true;
            labelCap.BackColor = System.Drawing.Color.Transparent;
            labelCap.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            labelCap.Location = new System.Drawing.Point(577, 50);
            labelCap.Name = "labelCap";
            labelCap.Size = new System.Drawing.Size(13, 15);
            labelCap.TabIndex = 8;
            labelCap.Text = "0";
            // 
            // labelNumberMagic
            // 
            labelNumberMagic.AutoSize = true;
            labelNumberMagic.BackColor = System.Drawing.Color.Transparent;
            labelNumberMagic.Font = new System.Drawing.Font("Microsoft Sans Serif", (float)9.25, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            labelNumberMagic.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            labelNumberMagic.Location = new System.Drawing.Point(7, 4);
            labelNumberMagic.Name = "labelNumberMagic";
            labelNumberMagic.Size = new System.Drawing.Size(84, 17);
            labelNumberMagic.TabIndex = 9;
            labelNumberMagic.Text = "123451236234";
            // 
            // labelNumberExp
            // 
            labelNumberExp.AutoSize = true;
            labelNumberExp.BackColor = System.Drawing.Color.Transparent;
            labelNumberExp.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            labelNumberExp.Location = new System.Drawing.Point(468, 29);
            labelNumberExp.Name = "labelNumberExp";
            labelNumberExp.Size = new System.Drawing.Size(13, 15);
            labelNumberExp.TabIndex = 11;
            labelNumberExp.Text = "0";
            // 
            // labelNumberCap
            // 
            labelNumberCap.AutoSize = true;
            labelNumberCap.BackColor = System.Drawing.Color.Transparent;
            labelNumberCap.Font = new System.Drawing.Font("Microsoft Sans Serif", (float)9.25, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            labelNumberCap.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            labelNumberCap.Location = new System.Drawing.Point(430, 26);
            labelNumberCap.Name = "labelNumberCap";
            labelNumberCap.Size = new System.Drawing.Size(33, 17);
            labelNumberCap.TabIndex = 10;
            labelNumberCap.Text = "2359";
            // 
            // labelNumberHp
            // 
            labelNumberHp.AutoSize = true;
            labelNumberHp.BackColor = System.Drawing.Color.Transparent;
            labelNumberHp.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            labelNumberHp.Location = new System.Drawing.Point(468, 50);
            labelNumberHp.Name = "labelNumberHp";
            labelNumberHp.Size = new System.Drawing.Size(13, 15);
            labelNumberHp.TabIndex = 13;
            labelNumberHp.Text = "0";
            // 
            // placeholder
            // 
            placeholder.AutoSize = true;
            placeholder.BackColor = System.Drawing.Color.Transparent;
            placeholder.Font = new System.Drawing.Font("Microsoft Sans Serif", (float)9.25, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            placeholder.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            placeholder.Location = new System.Drawing.Point(432, 48);
            placeholder.Name = "placeholder";
            placeholder.Size = new System.Drawing.Size(32, 17);
            placeholder.TabIndex = 12;
            placeholder.Text = "9999";
            // 
            // progressBarMana
            // 
            progressBarMana.BackColor = System.Drawing.Color.FromArgb(0, 192, 0);
            progressBarMana.Location = new System.Drawing.Point(10, 49);
            progressBarMana.Maximum = 1;
            progressBarMana.Name = "progressBarMana";
            progressBarMana.RightToLeftLayout = true;
            progressBarMana.Size = new System.Drawing.Size(402, 22);
            progressBarMana.TabIndex = 2;
            progressBarMana.Value = 0;
            // 
            // progressBarHealth
            // 
            progressBarHealth.BackColor = System.Drawing.Color.Blue;
            progressBarHealth.Location = new System.Drawing.Point(214, 26);
            progressBarHealth.Maximum = 1;
            progressBarHealth.Name = "progressBarHealth";
            progressBarHealth.ShowText = true;
            progressBarHealth.Size = new System.Drawing.Size(198, 22);
            progressBarHealth.TabIndex = 1;
            progressBarHealth.Value = 0;
            // 
            // progressBarLevel
            // 
            progressBarLevel.BackColor = System.Drawing.Color.Red;
            progressBarLevel.Location = new System.Drawing.Point(10, 26);
            progressBarLevel.Maximum = 1;
            progressBarLevel.Name = "progressBarLevel";
            progressBarLevel.ShowText = true;
            progressBarLevel.Size = new System.Drawing.Size(198, 22);
            progressBarLevel.TabIndex = 0;
            progressBarLevel.Value = 0;
            // 
            // bar
            // 
            bar.Dock = DockStyle.Bottom;
            bar.Location = new System.Drawing.Point(0, 73);
            bar.Name = "bar";
            bar.Size = new System.Drawing.Size(695, 2);
            bar.TabIndex = 14;
            bar.Visible = false;
            // 
            // Character
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            Controls.Add(bar);
            Controls.Add(labelNumberHp);
            Controls.Add(placeholder);
            Controls.Add(labelNumberExp);
            Controls.Add(labelNumberCap);
            Controls.Add(labelNumberMagic);
            Controls.Add(labelCap);
            Controls.Add(labelNumberSpeed);
            Controls.Add(labelNumberMana);
            Controls.Add(labelNumberLevel);
            Controls.Add(labelPlayerName);
            Controls.Add(progressBarMana);
            Controls.Add(progressBarHealth);
            Controls.Add(progressBarLevel);
            Name = "Character";
            Size = new System.Drawing.Size(695, 75);
            Visible = false;
            ResumeLayout();
        }
    }
}
