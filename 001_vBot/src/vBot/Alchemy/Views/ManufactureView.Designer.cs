namespace vBot.Alchemy.Views {
    
    
    public partial class ManufactureView : vBot.Core.Controls.DoubleBufferedControl {
        
        private System.ComponentModel.IContainer components;
        
        private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
        
        private System.Windows.Forms.Panel pnlSettings;
        
        private System.Windows.Forms.GroupBox gpbOptions;
        
        private System.Windows.Forms.GroupBox gpbStatistics;
        
        private System.Windows.Forms.Panel pnlQueue;
        
        private System.Windows.Forms.TableLayoutPanel tableLayoutQueue;
        
        private System.Windows.Forms.GroupBox gpbQueue;
        
        private System.Windows.Forms.GroupBox gpbMaterials;
        
        private System.Windows.Forms.CheckBox chkPowerful;
        
        private System.Windows.Forms.NumericUpDown nudSpeed;
        
        private System.Windows.Forms.Label lblSpeed;
        
        private System.Windows.Forms.Label lblRunningStatus;
        
        private System.Windows.Forms.Label lblCurrent;
        
        private System.Windows.Forms.Label lblManufactured;
        
        private System.Windows.Forms.Label lblLoaded;
        
        private System.Windows.Forms.ProgressBar pgbProgress;
        
        private System.Windows.Forms.TableLayoutPanel tableLayoutQueueItems;
        
        private System.Windows.Forms.ListView lvwQueue;
        
        private System.Windows.Forms.Panel pnlFooterQueue;
        
        private System.Windows.Forms.Button btnAddTablet;
        
        private System.Windows.Forms.Button btnRemove;
        
        private System.Windows.Forms.Button btnClearQueue;
        
        private System.Windows.Forms.Button btnStartStop;
        
        private System.Windows.Forms.Button btnPause;
        
        private System.Windows.Forms.ColumnHeader chQueueItem;
        
        private System.Windows.Forms.ColumnHeader chQueueQuantity;
        
        private System.Windows.Forms.ColumnHeader chQueueCompleted;
        
        private System.Windows.Forms.ColumnHeader chQueueStatus;
        
        private System.Windows.Forms.TableLayoutPanel tableLayoutMaterials;
        
        private System.Windows.Forms.ListView lvwMaterials;
        
        private System.Windows.Forms.Panel pnlFooterMaterials;
        
        private System.Windows.Forms.Button btnCopyShoppingList;
        
        private System.Windows.Forms.ColumnHeader chMaterialName;
        
        private System.Windows.Forms.ColumnHeader chMaterialNeeded;
        
        private System.Windows.Forms.ColumnHeader chMaterialAvailable;
        
        private System.Windows.Forms.ColumnHeader chMaterialStatus;
        
        private void InitializeComponent() {
            this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.pnlSettings = new System.Windows.Forms.Panel();
            this.gpbOptions = new System.Windows.Forms.GroupBox();
            this.nudSpeed = new System.Windows.Forms.NumericUpDown();
            this.lblSpeed = new System.Windows.Forms.Label();
            this.chkPowerful = new System.Windows.Forms.CheckBox();
            this.gpbStatistics = new System.Windows.Forms.GroupBox();
            this.pgbProgress = new System.Windows.Forms.ProgressBar();
            this.lblLoaded = new System.Windows.Forms.Label();
            this.lblManufactured = new System.Windows.Forms.Label();
            this.lblCurrent = new System.Windows.Forms.Label();
            this.lblRunningStatus = new System.Windows.Forms.Label();
            this.pnlQueue = new System.Windows.Forms.Panel();
            this.tableLayoutQueue = new System.Windows.Forms.TableLayoutPanel();
            this.gpbQueue = new System.Windows.Forms.GroupBox();
            this.tableLayoutQueueItems = new System.Windows.Forms.TableLayoutPanel();
            this.lvwQueue = new System.Windows.Forms.ListView();
            this.chQueueItem = new System.Windows.Forms.ColumnHeader();
            this.chQueueQuantity = new System.Windows.Forms.ColumnHeader();
            this.chQueueCompleted = new System.Windows.Forms.ColumnHeader();
            this.chQueueStatus = new System.Windows.Forms.ColumnHeader();
            this.pnlFooterQueue = new System.Windows.Forms.Panel();
            this.btnPause = new System.Windows.Forms.Button();
            this.btnStartStop = new System.Windows.Forms.Button();
            this.btnClearQueue = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnAddTablet = new System.Windows.Forms.Button();
            this.gpbMaterials = new System.Windows.Forms.GroupBox();
            this.tableLayoutMaterials = new System.Windows.Forms.TableLayoutPanel();
            this.lvwMaterials = new System.Windows.Forms.ListView();
            this.chMaterialName = new System.Windows.Forms.ColumnHeader();
            this.chMaterialNeeded = new System.Windows.Forms.ColumnHeader();
            this.chMaterialAvailable = new System.Windows.Forms.ColumnHeader();
            this.chMaterialStatus = new System.Windows.Forms.ColumnHeader();
            this.pnlFooterMaterials = new System.Windows.Forms.Panel();
            this.btnCopyShoppingList = new System.Windows.Forms.Button();
            this.tableLayoutMain.SuspendLayout();
            this.pnlSettings.SuspendLayout();
            this.gpbOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSpeed)).BeginInit();
            this.gpbStatistics.SuspendLayout();
            this.pnlQueue.SuspendLayout();
            this.tableLayoutQueue.SuspendLayout();
            this.gpbQueue.SuspendLayout();
            this.tableLayoutQueueItems.SuspendLayout();
            this.pnlFooterQueue.SuspendLayout();
            this.gpbMaterials.SuspendLayout();
            this.tableLayoutMaterials.SuspendLayout();
            this.pnlFooterMaterials.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutMain
            // 
            this.tableLayoutMain.ColumnCount = 2;
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 300F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.Controls.Add(this.pnlSettings, 0, 0);
            this.tableLayoutMain.Controls.Add(this.pnlQueue, 1, 0);
            this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutMain.Location = new System.Drawing.Point(5, 5);
            this.tableLayoutMain.Name = "tableLayoutMain";
            this.tableLayoutMain.RowCount = 1;
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.Size = new System.Drawing.Size(790, 490);
            this.tableLayoutMain.TabIndex = 0;
            // 
            // pnlSettings
            // 
            this.pnlSettings.Controls.Add(this.gpbStatistics);
            this.pnlSettings.Controls.Add(this.gpbOptions);
            this.pnlSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlSettings.Location = new System.Drawing.Point(3, 3);
            this.pnlSettings.Name = "pnlSettings";
            this.pnlSettings.Size = new System.Drawing.Size(294, 484);
            this.pnlSettings.TabIndex = 0;
            // 
            // gpbOptions
            // 
            this.gpbOptions.Controls.Add(this.nudSpeed);
            this.gpbOptions.Controls.Add(this.lblSpeed);
            this.gpbOptions.Controls.Add(this.chkPowerful);
            this.gpbOptions.Dock = System.Windows.Forms.DockStyle.Top;
            this.gpbOptions.Location = new System.Drawing.Point(0, 0);
            this.gpbOptions.Name = "gpbOptions";
            this.gpbOptions.Size = new System.Drawing.Size(294, 110);
            this.gpbOptions.TabIndex = 0;
            this.gpbOptions.TabStop = false;
            this.gpbOptions.Text = "Options";
            // 
            // nudSpeed
            // 
            this.nudSpeed.Location = new System.Drawing.Point(20, 75);
            this.nudSpeed.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudSpeed.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudSpeed.Name = "nudSpeed";
            this.nudSpeed.Size = new System.Drawing.Size(120, 23);
            this.nudSpeed.TabIndex = 2;
            this.nudSpeed.Value = new decimal(new int[] {
            500,
            0,
            0,
            0});
            // 
            // lblSpeed
            // 
            this.lblSpeed.AutoSize = true;
            this.lblSpeed.Location = new System.Drawing.Point(17, 57);
            this.lblSpeed.Name = "lblSpeed";
            this.lblSpeed.Size = new System.Drawing.Size(111, 15);
            this.lblSpeed.TabIndex = 1;
            this.lblSpeed.Text = "Loop Delay";
            // 
            // chkPowerful
            // 
            this.chkPowerful.AutoSize = true;
            this.chkPowerful.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.chkPowerful.Location = new System.Drawing.Point(20, 25);
            this.chkPowerful.Name = "chkPowerful";
            this.chkPowerful.Size = new System.Drawing.Size(171, 21);
            this.chkPowerful.TabIndex = 0;
            this.chkPowerful.Text = "Sell all useless potions";
            this.chkPowerful.UseVisualStyleBackColor = true;
            // 
            // gpbStatistics
            // 
            this.gpbStatistics.Controls.Add(this.pgbProgress);
            this.gpbStatistics.Controls.Add(this.lblLoaded);
            this.gpbStatistics.Controls.Add(this.lblManufactured);
            this.gpbStatistics.Controls.Add(this.lblCurrent);
            this.gpbStatistics.Controls.Add(this.lblRunningStatus);
            this.gpbStatistics.Dock = System.Windows.Forms.DockStyle.Top;
            this.gpbStatistics.Location = new System.Drawing.Point(0, 110);
            this.gpbStatistics.Name = "gpbStatistics";
            this.gpbStatistics.Padding = new System.Windows.Forms.Padding(10);
            this.gpbStatistics.Size = new System.Drawing.Size(294, 180);
            this.gpbStatistics.TabIndex = 1;
            this.gpbStatistics.TabStop = false;
            this.gpbStatistics.Text = "Status";
            // 
            // pgbProgress
            // 
            this.pgbProgress.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pgbProgress.Location = new System.Drawing.Point(10, 147);
            this.pgbProgress.Name = "pgbProgress";
            this.pgbProgress.Size = new System.Drawing.Size(274, 23);
            this.pgbProgress.TabIndex = 4;
            // 
            // lblLoaded
            // 
            this.lblLoaded.AutoSize = true;
            this.lblLoaded.Location = new System.Drawing.Point(17, 110);
            this.lblLoaded.Margin = new System.Windows.Forms.Padding(3, 0, 3, 10);
            this.lblLoaded.Name = "lblLoaded";
            this.lblLoaded.Size = new System.Drawing.Size(95, 15);
            this.lblLoaded.TabIndex = 3;
            this.lblLoaded.Text = "Loaded: 0";
            // 
            // lblManufactured
            // 
            this.lblManufactured.AutoSize = true;
            this.lblManufactured.Location = new System.Drawing.Point(17, 85);
            this.lblManufactured.Margin = new System.Windows.Forms.Padding(3, 0, 3, 10);
            this.lblManufactured.Name = "lblManufactured";
            this.lblManufactured.Size = new System.Drawing.Size(117, 15);
            this.lblManufactured.TabIndex = 2;
            this.lblManufactured.Text = "Manufactured: 0";
            // 
            // lblCurrent
            // 
            this.lblCurrent.AutoSize = true;
            this.lblCurrent.Location = new System.Drawing.Point(17, 60);
            this.lblCurrent.Margin = new System.Windows.Forms.Padding(3, 0, 3, 10);
            this.lblCurrent.Name = "lblCurrent";
            this.lblCurrent.Size = new System.Drawing.Size(74, 15);
            this.lblCurrent.TabIndex = 1;
            this.lblCurrent.Text = "Current: N/A";
            // 
            // lblRunningStatus
            // 
            this.lblRunningStatus.AutoSize = true;
            this.lblRunningStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.lblRunningStatus.Location = new System.Drawing.Point(17, 35);
            this.lblRunningStatus.Margin = new System.Windows.Forms.Padding(3, 0, 3, 10);
            this.lblRunningStatus.Name = "lblRunningStatus";
            this.lblRunningStatus.Size = new System.Drawing.Size(92, 15);
            this.lblRunningStatus.TabIndex = 0;
            this.lblRunningStatus.Text = "Status: Stopped";
            // 
            // pnlQueue
            // 
            this.pnlQueue.Controls.Add(this.tableLayoutQueue);
            this.pnlQueue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlQueue.Location = new System.Drawing.Point(303, 3);
            this.pnlQueue.Name = "pnlQueue";
            this.pnlQueue.Size = new System.Drawing.Size(484, 484);
            this.pnlQueue.TabIndex = 1;
            // 
            // tableLayoutQueue
            // 
            this.tableLayoutQueue.ColumnCount = 1;
            this.tableLayoutQueue.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutQueue.Controls.Add(this.gpbQueue, 0, 0);
            this.tableLayoutQueue.Controls.Add(this.gpbMaterials, 0, 1);
            this.tableLayoutQueue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutQueue.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutQueue.Name = "tableLayoutQueue";
            this.tableLayoutQueue.RowCount = 2;
            this.tableLayoutQueue.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.tableLayoutQueue.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutQueue.Size = new System.Drawing.Size(484, 484);
            this.tableLayoutQueue.TabIndex = 0;
            // 
            // gpbQueue
            // 
            this.gpbQueue.Controls.Add(this.tableLayoutQueueItems);
            this.gpbQueue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gpbQueue.Location = new System.Drawing.Point(3, 3);
            this.gpbQueue.Name = "gpbQueue";
            this.gpbQueue.Size = new System.Drawing.Size(478, 284);
            this.gpbQueue.TabIndex = 0;
            this.gpbQueue.TabStop = false;
            this.gpbQueue.Text = "Queue";
            // 
            // tableLayoutQueueItems
            // 
            this.tableLayoutQueueItems.ColumnCount = 1;
            this.tableLayoutQueueItems.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutQueueItems.Controls.Add(this.lvwQueue, 0, 0);
            this.tableLayoutQueueItems.Controls.Add(this.pnlFooterQueue, 0, 1);
            this.tableLayoutQueueItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutQueueItems.Location = new System.Drawing.Point(3, 19);
            this.tableLayoutQueueItems.Name = "tableLayoutQueueItems";
            this.tableLayoutQueueItems.RowCount = 2;
            this.tableLayoutQueueItems.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutQueueItems.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.tableLayoutQueueItems.Size = new System.Drawing.Size(472, 262);
            this.tableLayoutQueueItems.TabIndex = 0;
            // 
            // lvwQueue
            // 
            this.lvwQueue.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvwQueue.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chQueueItem,
            this.chQueueQuantity,
            this.chQueueCompleted,
            this.chQueueStatus});
            this.lvwQueue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvwQueue.FullRowSelect = true;
            this.lvwQueue.GridLines = true;
            this.lvwQueue.HideSelection = false;
            this.lvwQueue.Location = new System.Drawing.Point(3, 3);
            this.lvwQueue.MultiSelect = false;
            this.lvwQueue.Name = "lvwQueue";
            this.lvwQueue.Size = new System.Drawing.Size(466, 211);
            this.lvwQueue.TabIndex = 0;
            this.lvwQueue.UseCompatibleStateImageBehavior = false;
            this.lvwQueue.View = System.Windows.Forms.View.Details;
            // 
            // chQueueItem
            // 
            this.chQueueItem.Text = "Item";
            this.chQueueItem.Width = 180;
            // 
            // chQueueQuantity
            // 
            this.chQueueQuantity.Text = "Qty";
            this.chQueueQuantity.Width = 60;
            // 
            // chQueueCompleted
            // 
            this.chQueueCompleted.Text = "Done";
            this.chQueueCompleted.Width = 60;
            // 
            // chQueueStatus
            // 
            this.chQueueStatus.Text = "Status";
            this.chQueueStatus.Width = 100;
            // 
            // pnlFooterQueue
            // 
            this.pnlFooterQueue.Controls.Add(this.btnPause);
            this.pnlFooterQueue.Controls.Add(this.btnStartStop);
            this.pnlFooterQueue.Controls.Add(this.btnClearQueue);
            this.pnlFooterQueue.Controls.Add(this.btnRemove);
            this.pnlFooterQueue.Controls.Add(this.btnAddTablet);
            this.pnlFooterQueue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlFooterQueue.Location = new System.Drawing.Point(3, 220);
            this.pnlFooterQueue.Name = "pnlFooterQueue";
            this.pnlFooterQueue.Size = new System.Drawing.Size(466, 39);
            this.pnlFooterQueue.TabIndex = 1;
            // 
            // btnPause
            // 
            this.btnPause.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPause.Location = new System.Drawing.Point(392, 3);
            this.btnPause.Name = "btnPause";
            this.btnPause.Size = new System.Drawing.Size(70, 30);
            this.btnPause.TabIndex = 4;
            this.btnPause.Text = "Break";
            this.btnPause.UseVisualStyleBackColor = true;
            // 
            // btnStartStop
            // 
            this.btnStartStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnStartStop.Location = new System.Drawing.Point(316, 3);
            this.btnStartStop.Name = "btnStartStop";
            this.btnStartStop.Size = new System.Drawing.Size(70, 30);
            this.btnStartStop.TabIndex = 3;
            this.btnStartStop.Text = "Start";
            this.btnStartStop.UseVisualStyleBackColor = true;
            // 
            // btnClearQueue
            // 
            this.btnClearQueue.Location = new System.Drawing.Point(155, 3);
            this.btnClearQueue.Name = "btnClearQueue";
            this.btnClearQueue.Size = new System.Drawing.Size(70, 30);
            this.btnClearQueue.TabIndex = 2;
            this.btnClearQueue.Text = "Clear";
            this.btnClearQueue.UseVisualStyleBackColor = true;
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(79, 3);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(70, 30);
            this.btnRemove.TabIndex = 1;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            // 
            // btnAddTablet
            // 
            this.btnAddTablet.Location = new System.Drawing.Point(3, 3);
            this.btnAddTablet.Name = "btnAddTablet";
            this.btnAddTablet.Size = new System.Drawing.Size(70, 30);
            this.btnAddTablet.TabIndex = 0;
            this.btnAddTablet.Text = "Add";
            this.btnAddTablet.UseVisualStyleBackColor = true;
            // 
            // gpbMaterials
            // 
            this.gpbMaterials.Controls.Add(this.tableLayoutMaterials);
            this.gpbMaterials.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gpbMaterials.Location = new System.Drawing.Point(3, 293);
            this.gpbMaterials.Name = "gpbMaterials";
            this.gpbMaterials.Size = new System.Drawing.Size(478, 188);
            this.gpbMaterials.TabIndex = 1;
            this.gpbMaterials.TabStop = false;
            this.gpbMaterials.Text = "Materials";
            // 
            // tableLayoutMaterials
            // 
            this.tableLayoutMaterials.ColumnCount = 1;
            this.tableLayoutMaterials.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMaterials.Controls.Add(this.lvwMaterials, 0, 0);
            this.tableLayoutMaterials.Controls.Add(this.pnlFooterMaterials, 0, 1);
            this.tableLayoutMaterials.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutMaterials.Location = new System.Drawing.Point(3, 19);
            this.tableLayoutMaterials.Name = "tableLayoutMaterials";
            this.tableLayoutMaterials.RowCount = 2;
            this.tableLayoutMaterials.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMaterials.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutMaterials.Size = new System.Drawing.Size(472, 166);
            this.tableLayoutMaterials.TabIndex = 0;
            // 
            // lvwMaterials
            // 
            this.lvwMaterials.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvwMaterials.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chMaterialName,
            this.chMaterialNeeded,
            this.chMaterialAvailable,
            this.chMaterialStatus});
            this.lvwMaterials.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvwMaterials.FullRowSelect = true;
            this.lvwMaterials.GridLines = true;
            this.lvwMaterials.HideSelection = false;
            this.lvwMaterials.Location = new System.Drawing.Point(3, 3);
            this.lvwMaterials.MultiSelect = false;
            this.lvwMaterials.Name = "lvwMaterials";
            this.lvwMaterials.Size = new System.Drawing.Size(466, 120);
            this.lvwMaterials.TabIndex = 0;
            this.lvwMaterials.UseCompatibleStateImageBehavior = false;
            this.lvwMaterials.View = System.Windows.Forms.View.Details;
            // 
            // chMaterialName
            // 
            this.chMaterialName.Text = "Name";
            this.chMaterialName.Width = 200;
            // 
            // chMaterialNeeded
            // 
            this.chMaterialNeeded.Text = "Needed";
            this.chMaterialNeeded.Width = 70;
            // 
            // chMaterialAvailable
            // 
            this.chMaterialAvailable.Text = "Available";
            this.chMaterialAvailable.Width = 70;
            // 
            // chMaterialStatus
            // 
            this.chMaterialStatus.Text = "Status";
            this.chMaterialStatus.Width = 80;
            // 
            // pnlFooterMaterials
            // 
            this.pnlFooterMaterials.Controls.Add(this.btnCopyShoppingList);
            this.pnlFooterMaterials.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlFooterMaterials.Location = new System.Drawing.Point(3, 129);
            this.pnlFooterMaterials.Name = "pnlFooterMaterials";
            this.pnlFooterMaterials.Size = new System.Drawing.Size(466, 34);
            this.pnlFooterMaterials.TabIndex = 1;
            // 
            // btnCopyShoppingList
            // 
            this.btnCopyShoppingList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCopyShoppingList.Location = new System.Drawing.Point(344, 3);
            this.btnCopyShoppingList.Name = "btnCopyShoppingList";
            this.btnCopyShoppingList.Size = new System.Drawing.Size(118, 28);
            this.btnCopyShoppingList.TabIndex = 0;
            this.btnCopyShoppingList.Text = "Copy List";
            this.btnCopyShoppingList.UseVisualStyleBackColor = true;
            // 
            // ManufactureView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.tableLayoutMain);
            this.Name = "UcAlchemyManufacture";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(800, 500);
            this.tableLayoutMain.ResumeLayout(false);
            this.pnlSettings.ResumeLayout(false);
            this.gpbOptions.ResumeLayout(false);
            this.gpbOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSpeed)).EndInit();
            this.gpbStatistics.ResumeLayout(false);
            this.gpbStatistics.PerformLayout();
            this.pnlQueue.ResumeLayout(false);
            this.tableLayoutQueue.ResumeLayout(false);
            this.gpbQueue.ResumeLayout(false);
            this.tableLayoutQueueItems.ResumeLayout(false);
            this.pnlFooterQueue.ResumeLayout(false);
            this.gpbMaterials.ResumeLayout(false);
            this.tableLayoutMaterials.ResumeLayout(false);
            this.pnlFooterMaterials.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
