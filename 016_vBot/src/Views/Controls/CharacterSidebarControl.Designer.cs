namespace vBot.Views.Controls
{
    partial class CharacterSidebarControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            lblPlayerName = new System.Windows.Forms.Label();
            lblPlayerTitle = new System.Windows.Forms.Label();
            lblLevel = new System.Windows.Forms.Label();
            lblMapLabel = new System.Windows.Forms.Label();
            mapPositionBar = new GaugeControl();
            lblMapCoords = new System.Windows.Forms.Label();
            coordinateBar = new GaugeControl();
            lblPartnerCoords = new System.Windows.Forms.Label();
            partnerCoordinateBar = new GaugeControl();
            equipmentPanel1 = new System.Windows.Forms.Panel();
            lblStamLabel = new System.Windows.Forms.Label();
            lblStamValue = new System.Windows.Forms.Label();
            lblAPLabel = new System.Windows.Forms.Label();
            lblAPValue = new System.Windows.Forms.Label();
            lblWeaponLabel = new System.Windows.Forms.Label();
            lblWeaponValue = new System.Windows.Forms.Label();
            lblDPLabel = new System.Windows.Forms.Label();
            lblDPValue = new System.Windows.Forms.Label();
            divider1 = new System.Windows.Forms.Panel();
            SuspendLayout();
            // 
            // lblPlayerName
            // 
            lblPlayerName.AutoSize = true;
            lblPlayerName.Font = new System.Drawing.Font("Segoe UI", 8.5F);
            lblPlayerName.ForeColor = System.Drawing.Color.Black;
            lblPlayerName.Location = new System.Drawing.Point(11, 10);
            lblPlayerName.Name = "lblPlayerName";
            lblPlayerName.Size = new System.Drawing.Size(90, 15);
            lblPlayerName.Text = "Username";
            // 
            // lblPlayerTitle
            // 
            lblPlayerTitle.AutoSize = false;
            lblPlayerTitle.BackColor = System.Drawing.Color.White;
            lblPlayerTitle.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            lblPlayerTitle.ForeColor = System.Drawing.Color.Black;
            lblPlayerTitle.Location = new System.Drawing.Point(230, 8);
            lblPlayerTitle.Name = "lblPlayerTitle";
            lblPlayerTitle.Size = new System.Drawing.Size(170, 17);
            lblPlayerTitle.Text = "Character";
            // 
            // lblLevel
            // 
            lblLevel.AutoSize = true;
            lblLevel.BackColor = System.Drawing.Color.White;
            lblLevel.Font = new System.Drawing.Font("Segoe UI", 8F);
            lblLevel.ForeColor = System.Drawing.Color.Black;
            lblLevel.Location = new System.Drawing.Point(520, 10);
            lblLevel.Name = "lblLevel";
            lblLevel.Size = new System.Drawing.Size(35, 15);
            lblLevel.Text = "Lv --";
            lblLevel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblMapLabel
            // 
            lblMapLabel.AutoSize = true;
            lblMapLabel.Font = new System.Drawing.Font("Segoe UI", 8.5F);
            lblMapLabel.ForeColor = System.Drawing.Color.Black;
            lblMapLabel.Location = new System.Drawing.Point(11, 34);
            lblMapLabel.Name = "lblMapLabel";
            lblMapLabel.Size = new System.Drawing.Size(23, 15);
            lblMapLabel.Text = "Map";
            // 
            // mapPositionBar
            // 
            mapPositionBar.BarColor = System.Drawing.Color.Red;
            mapPositionBar.Location = new System.Drawing.Point(245, 31);
            mapPositionBar.Maximum = 1;
            mapPositionBar.Name = "mapPositionBar";
            mapPositionBar.ShowValue = true;
            mapPositionBar.Size = new System.Drawing.Size(210, 18);
            mapPositionBar.Value = 0;
            // 
            // lblMapCoords
            // 
            lblMapCoords.AutoSize = true;
            lblMapCoords.Font = new System.Drawing.Font("Segoe UI", 8.5F);
            lblMapCoords.ForeColor = System.Drawing.Color.Black;
            lblMapCoords.Location = new System.Drawing.Point(11, 56);
            lblMapCoords.Name = "lblMapCoords";
            lblMapCoords.Size = new System.Drawing.Size(24, 15);
            lblMapCoords.Text = "Loc";
            // 
            // coordinateBar
            // 
            coordinateBar.Location = new System.Drawing.Point(245, 53);
            coordinateBar.Maximum = 1;
            coordinateBar.Name = "coordinateBar";
            coordinateBar.BarColor = System.Drawing.Color.Blue;
            coordinateBar.ShowValue = true;
            coordinateBar.Size = new System.Drawing.Size(210, 18);
            coordinateBar.Value = 0;
            // 
            // lblPartnerCoords
            // 
            lblPartnerCoords.AutoSize = true;
            lblPartnerCoords.Font = new System.Drawing.Font("Segoe UI", 8.5F);
            lblPartnerCoords.ForeColor = System.Drawing.Color.Black;
            lblPartnerCoords.Location = new System.Drawing.Point(11, 78);
            lblPartnerCoords.Name = "lblPartnerCoords";
            lblPartnerCoords.Size = new System.Drawing.Size(28, 15);
            lblPartnerCoords.Text = "Rev";
            // 
            // partnerCoordinateBar
            // 
            partnerCoordinateBar.BarColor = System.Drawing.Color.FromArgb(0, 192, 0);
            partnerCoordinateBar.Location = new System.Drawing.Point(245, 75);
            partnerCoordinateBar.Maximum = 1;
            partnerCoordinateBar.Name = "partnerCoordinateBar";
            partnerCoordinateBar.ShowPercentage = true;
            partnerCoordinateBar.Size = new System.Drawing.Size(210, 16);
            partnerCoordinateBar.Value = 0;
            // 
            // equipmentPanel1
            // 
            equipmentPanel1.BackColor = System.Drawing.Color.FromArgb(230, 230, 230);
            equipmentPanel1.Location = new System.Drawing.Point(245, 96);
            equipmentPanel1.Name = "equipmentPanel1";
            equipmentPanel1.Size = new System.Drawing.Size(210, 1);
            // 
            // lblStamLabel
            // 
            lblStamLabel.AutoSize = true;
            lblStamLabel.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Bold);
            lblStamLabel.ForeColor = System.Drawing.Color.Black;
            lblStamLabel.Location = new System.Drawing.Point(11, 105);
            lblStamLabel.Name = "lblStamLabel";
            lblStamLabel.Size = new System.Drawing.Size(28, 13);
            lblStamLabel.Text = "Stam";
            // 
            // lblStamValue
            // 
            lblStamValue.AutoSize = true;
            lblStamValue.Font = new System.Drawing.Font("Segoe UI", 8F);
            lblStamValue.ForeColor = System.Drawing.Color.Black;
            lblStamValue.Location = new System.Drawing.Point(245, 105);
            lblStamValue.Name = "lblStamValue";
            lblStamValue.Size = new System.Drawing.Size(30, 13);
            lblStamValue.Text = "0";
            // 
            // lblAPLabel
            // 
            lblAPLabel.AutoSize = true;
            lblAPLabel.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Bold);
            lblAPLabel.ForeColor = System.Drawing.Color.Black;
            lblAPLabel.Location = new System.Drawing.Point(11, 126);
            lblAPLabel.Name = "lblAPLabel";
            lblAPLabel.Size = new System.Drawing.Size(24, 13);
            lblAPLabel.Text = "AP";
            // 
            // lblAPValue
            // 
            lblAPValue.AutoSize = true;
            lblAPValue.Font = new System.Drawing.Font("Segoe UI", 8F);
            lblAPValue.ForeColor = System.Drawing.Color.Black;
            lblAPValue.Location = new System.Drawing.Point(245, 126);
            lblAPValue.Name = "lblAPValue";
            lblAPValue.Size = new System.Drawing.Size(30, 13);
            lblAPValue.Text = "0";
            // 
            // lblDPLabel
            // 
            lblDPLabel.AutoSize = true;
            lblDPLabel.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Bold);
            lblDPLabel.ForeColor = System.Drawing.Color.Black;
            lblDPLabel.Location = new System.Drawing.Point(11, 147);
            lblDPLabel.Name = "lblDPLabel";
            lblDPLabel.Size = new System.Drawing.Size(24, 13);
            lblDPLabel.Text = "DP";
            lblDPLabel.AutoEllipsis = true;
            // 
            // lblDPValue
            // 
            lblDPValue.AutoSize = true;
            lblDPValue.Font = new System.Drawing.Font("Segoe UI", 8F);
            lblDPValue.ForeColor = System.Drawing.Color.Black;
            lblDPValue.Location = new System.Drawing.Point(245, 147);
            lblDPValue.Name = "lblDPValue";
            lblDPValue.Size = new System.Drawing.Size(13, 13);
            lblDPValue.Text = "0";
            lblDPValue.AutoEllipsis = true;
            // 
            // lblWeaponLabel
            // 
            lblWeaponLabel.AutoSize = true;
            lblWeaponLabel.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Bold);
            lblWeaponLabel.ForeColor = System.Drawing.Color.Black;
            lblWeaponLabel.Location = new System.Drawing.Point(11, 168);
            lblWeaponLabel.Name = "lblWeaponLabel";
            lblWeaponLabel.Size = new System.Drawing.Size(32, 13);
            lblWeaponLabel.Text = "Weapon";
            // 
            // lblWeaponValue
            // 
            lblWeaponValue.AutoSize = true;
            lblWeaponValue.Font = new System.Drawing.Font("Segoe UI", 8F);
            lblWeaponValue.ForeColor = System.Drawing.Color.Black;
            lblWeaponValue.Location = new System.Drawing.Point(245, 168);
            lblWeaponValue.Name = "lblWeaponValue";
            lblWeaponValue.Size = new System.Drawing.Size(13, 13);
            lblWeaponValue.Text = "0";
            // 
            // divider1
            // 
            divider1.BackColor = System.Drawing.Color.FromArgb(230, 230, 230);
            divider1.Location = new System.Drawing.Point(245, 190);
            divider1.Name = "divider1";
            divider1.Size = new System.Drawing.Size(210, 1);
            // 
            // CharacterSidebarControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            BackColor = System.Drawing.Color.White;
            Controls.Add(lblPlayerName);
            Controls.Add(lblPlayerTitle);
            Controls.Add(lblLevel);
            Controls.Add(lblMapLabel);
            Controls.Add(mapPositionBar);
            Controls.Add(lblMapCoords);
            Controls.Add(coordinateBar);
            Controls.Add(lblPartnerCoords);
            Controls.Add(partnerCoordinateBar);
            Controls.Add(equipmentPanel1);
            Controls.Add(lblStamLabel);
            Controls.Add(lblStamValue);
            Controls.Add(lblAPLabel);
            Controls.Add(lblAPValue);
            Controls.Add(lblWeaponLabel);
            Controls.Add(lblWeaponValue);
            Controls.Add(lblDPLabel);
            Controls.Add(lblDPValue);
            Controls.Add(divider1);
            Name = "CharacterSidebarControl";
            Size = new System.Drawing.Size(560, 200);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblPlayerName;
        private System.Windows.Forms.Label lblPlayerTitle;
        private System.Windows.Forms.Label lblMapLabel;
        private GaugeControl mapPositionBar;
        private System.Windows.Forms.Label lblMapCoords;
        private GaugeControl coordinateBar;
        private System.Windows.Forms.Label lblPartnerCoords;
        private GaugeControl partnerCoordinateBar;
        private System.Windows.Forms.Label lblLevel;
        private System.Windows.Forms.Panel equipmentPanel1;
        private System.Windows.Forms.Label lblStamLabel;
        private System.Windows.Forms.Label lblStamValue;
        private System.Windows.Forms.Label lblAPLabel;
        private System.Windows.Forms.Label lblAPValue;
        private System.Windows.Forms.Label lblDPLabel;
        private System.Windows.Forms.Label lblDPValue;
        private System.Windows.Forms.Label lblWeaponLabel;
        private System.Windows.Forms.Label lblWeaponValue;
        private System.Windows.Forms.Panel divider1;
    }
}
