using System.Drawing;
using System.Windows.Forms;
using vBot.Core.Controls;

namespace vBot.Alchemy.Views
{
    public partial class Main : DoubleBufferedControl
    {
        private void InitializeLayout()
        {
            this.mainTabControl = new TabControl();
            this.craftingTab = new TabPage();
            this.settingsTab = new TabPage();
            this.filterGroup = new GroupBox();
            this.filterComboBox = new ComboBox();
            this.themeLabel = new Label();
            this.descriptionLabel = new Label();
            this.leftPanel = new Panel();
            this.centerPanel = new Panel();
            this.rightPanel = new Panel();
            this.armorRadio = new RadioButton();
            this.secondBotRadio = new RadioButton();
            this.allItemsRadio = new RadioButton();
            this.itemListView = new ListView();
            this.nameColumn = new ColumnHeader();
            this.levelColumn = new ColumnHeader();
            this.typeColumn = new ColumnHeader();
            this.valueColumn = new ColumnHeader();
            this.costColumn = new ColumnHeader();
            this.rarityColumn = new ColumnHeader();
            this.qualityColumn = new ColumnHeader();
            this.addButton = new Button();
            this.removeButton = new Button();
            this.moveUpButton = new Button();
            this.moveDownButton = new Button();
            this.saveButton = new Button();
            this.resetButton = new Button();
            this.closeButton = new Button();
            this.startButton = new Button();
            this.stopButton = new Button();
            this.innerTabControl = new TabControl();
            this.listTab = new TabPage();
            this.ignoredListBox = new ListBox();
            this.whitelistTab = new TabPage();
            this.attributesList = new ListBox();
            this.statsTab = new TabPage();
            this.manufactureTab = new TabPage();
            this.manufactureView = new ManufactureView();
            this.attributesTab = new TabPage();
            this.attributeGroup = new GroupBox();
            this.autoSellCheckBox = new CheckBox();
            this.agilityCheck = new CheckBox();
            this.autoCheckBox = new CheckBox();
            this.amountUpDown = new NumericUpDown();
            this.targetValueLabel = new Label();
            this.optionsGroup = new GroupBox();
            this.itemsListView = new ListView();
            this.queueItemColumn = new ColumnHeader();
            this.queueCountColumn = new ColumnHeader();
            this.queueStatusColumn = new ColumnHeader();
            this.queueAddButton = new Button();
            this.queueRemoveButton = new Button();
            this.addItemButton = new Button();
            this.autoRepeatCheck = new CheckBox();
            this.maximumValueUpDown = new NumericUpDown();
            this.repeatCountLabel = new Label();
            this.progressGroup = new GroupBox();
            this.progressLabel = new Label();
            this.elapsedLabel = new Label();
            this.itemCountLabel = new Label();
            this.percentLabel = new Label();
            this.pauseButton = new Button();
            this.cancelButton = new Button();
            this.progressBar = new ProgressBar();
            this.logGroup = new GroupBox();
            this.logListView = new ListView();
            this.logTimeColumn = new ColumnHeader();
            this.logMessageColumn = new ColumnHeader();
            this.logLevelColumn = new ColumnHeader();
            this.goldLabel = new Label();
            this.expLabel = new Label();
            this.levelLabel = new Label();
            this.strengthLabel = new Label();
            this.agilityLabel = new Label();
            this.bonusLabelA = new Label();
            this.staminaLabel = new Label();
            this.bonusLabelE = new Label();
            this.critLabel = new Label();
            this.bonusLabelD = new Label();
            this.armorLabel = new Label();
            this.bonusLabelC = new Label();
            this.healthLabel = new Label();
            this.bonusLabelB = new Label();
            this.speedLabel = new Label();
            this.bonusLabelF = new Label();
            this.refreshButton = new Button();
            this.ingredientsGroup = new GroupBox();
            this.successLabel = new Label();
            this.recipeTabControl = new TabControl();
            this.optionsTab = new TabPage();
            this.recipeListBox = new ListBox();
            this.recipesTab = new TabPage();
            this.optionsListBox = new ListBox();
            this.ingredientCombo = new ComboBox();
            this.requiredLabel = new Label();
            this.optionsLabel = new Label();
            this.chanceLabel = new Label();
            this.recipeCostLabel = new Label();
            this.ingredientLabel = new Label();
            this.ingredientsListView = new ListView();
            this.ingredientNameColumn = new ColumnHeader();
            this.ingredientCountColumn = new ColumnHeader();
            this.topPanel = new Panel();
            this.modePanel = new Panel();
            this.bottomPanel = new Panel();
            this.manualRadio = new RadioButton();
            this.highRadio = new RadioButton();
            this.lowRadio = new RadioButton();
            this.mainTabControl.SuspendLayout();
            this.craftingTab.SuspendLayout();
            this.settingsTab.SuspendLayout();
            this.filterGroup.SuspendLayout();
            this.leftPanel.SuspendLayout();
            this.rightPanel.SuspendLayout();
            this.statsTab.SuspendLayout();
            this.manufactureTab.SuspendLayout();
            this.attributesTab.SuspendLayout();
            this.attributeGroup.SuspendLayout();
            this.optionsGroup.SuspendLayout();
            this.progressGroup.SuspendLayout();
            this.logGroup.SuspendLayout();
            this.ingredientsGroup.SuspendLayout();
            this.recipeTabControl.SuspendLayout();
            this.optionsTab.SuspendLayout();
            this.recipesTab.SuspendLayout();
            this.topPanel.SuspendLayout();
            this.bottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainTabControl
            // 
            this.mainTabControl.Controls.Add( this.settingsTab );
            this.mainTabControl.Controls.Add( this.statsTab );
            this.mainTabControl.Controls.Add( this.manufactureTab );
            this.mainTabControl.Controls.Add( this.attributesTab );
            this.mainTabControl.Dock = DockStyle.Fill;
            this.mainTabControl.ItemSize = new Size( 100, 24 );
            this.mainTabControl.Location = new Point( 0, 0 );
            this.mainTabControl.Margin = new Padding( 4, 3, 4, 3 );
            this.mainTabControl.Name = StringTable.Get( 13599 );
            this.mainTabControl.SelectedIndex = 0;
            this.mainTabControl.Size = new Size( 791, 503 );
            this.mainTabControl.TabIndex = 0;
            // 
            // craftingTab
            // 
            this.craftingTab.BackColor = SystemColors.Window;
            this.craftingTab.Controls.Add( this.ingredientsGroup );
            this.craftingTab.Controls.Add( this.topPanel );
            this.craftingTab.Controls.Add( this.ingredientsListView );
            this.craftingTab.Controls.Add( this.startButton );
            this.craftingTab.Controls.Add( this.stopButton );
            this.craftingTab.Location = new Point( 4, 28 );
            this.craftingTab.Margin = new Padding( 4, 3, 4, 3 );
            this.craftingTab.Name = StringTable.Get( 13541 );
            this.craftingTab.Padding = new Padding( 4, 3, 4, 3 );
            this.craftingTab.Size = new Size( 783, 471 );
            this.craftingTab.TabIndex = 0;
            this.craftingTab.Text = StringTable.Get( 13450 );
            // 
            // settingsTab
            // 
            this.settingsTab.BackColor = SystemColors.Window;
            this.settingsTab.Controls.Add( this.filterGroup );
            this.settingsTab.Controls.Add( this.leftPanel );
            this.settingsTab.Controls.Add( this.itemListView );
            this.settingsTab.Controls.Add( this.addButton );
            this.settingsTab.Controls.Add( this.removeButton );
            this.settingsTab.Controls.Add( this.moveUpButton );
            this.settingsTab.Controls.Add( this.moveDownButton );
            this.settingsTab.Controls.Add( this.saveButton );
            this.settingsTab.Controls.Add( this.resetButton );
            this.settingsTab.Controls.Add( this.closeButton );
            this.settingsTab.Controls.Add( this.innerTabControl );
            this.settingsTab.Location = new Point( 4, 28 );
            this.settingsTab.Margin = new Padding( 4, 3, 4, 3 );
            this.settingsTab.Name = StringTable.Get( 13319 );
            this.settingsTab.Padding = new Padding( 4, 3, 4, 3 );
            this.settingsTab.Size = new Size( 783, 471 );
            this.settingsTab.TabIndex = 1;
            this.settingsTab.Text = StringTable.Get( 13338 );
            // 
            // filterGroup
            // 
            this.filterGroup.BackColor = Color.Transparent;
            this.filterGroup.Controls.Add( this.filterComboBox );
            this.filterGroup.Controls.Add( this.themeLabel );
            this.filterGroup.Controls.Add( this.descriptionLabel );
            this.filterGroup.Location = new Point( 6, 4 );
            this.filterGroup.Margin = new Padding( 4, 3, 4, 3 );
            this.filterGroup.Name = StringTable.Get( 13366 );
            this.filterGroup.Padding = new Padding( 4, 10, 4, 3 );
            this.filterGroup.Size = new Size( 220, 58 );
            this.filterGroup.TabIndex = 0;
            this.filterGroup.TabStop = false;
            this.filterGroup.Text = StringTable.Get( 14287 );
            // 
            // filterComboBox
            // 
            this.filterComboBox.DropDownHeight = 100;
            this.filterComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.filterComboBox.FormattingEnabled = true;
            this.filterComboBox.IntegralHeight = false;
            this.filterComboBox.Location = new Point( 10, 32 );
            this.filterComboBox.Margin = new Padding( 4, 3, 4, 3 );
            this.filterComboBox.Name = StringTable.Get( 14300 );
            this.filterComboBox.Size = new Size( 200, 23 );
            this.filterComboBox.TabIndex = 0;
            this.filterComboBox.SelectedIndexChanged += this.OnFilterChanged;
            // 
            // themeLabel
            // 
            this.themeLabel.AutoSize = true;
            this.themeLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.themeLabel.Location = new Point( 10, 16 );
            this.themeLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.themeLabel.Name = StringTable.Get( 13977 );
            this.themeLabel.Size = new Size( 34, 15 );
            this.themeLabel.TabIndex = 1;
            this.themeLabel.Text = StringTable.Get( 14003 );
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AutoSize = false;
            this.descriptionLabel.Cursor = Cursors.Hand;
            this.descriptionLabel.Font = new Font( StringTable.Get( 14013 ), 15.75f, FontStyle.Regular, GraphicsUnit.Point );
            this.descriptionLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.descriptionLabel.Location = new Point( 185, 26 );
            this.descriptionLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.descriptionLabel.Name = StringTable.Get( 13890 );
            this.descriptionLabel.Size = new Size( 34, 30 );
            this.descriptionLabel.TabIndex = 2;
            this.descriptionLabel.Text = StringTable.Get( 13915 );
            this.descriptionLabel.Visible = false;
            this.descriptionLabel.Click += this.OnPlayerChanged;
            // 
            // leftPanel
            // 
            this.leftPanel.BackColor = Color.Transparent;
            this.leftPanel.Controls.Add( this.centerPanel );
            this.leftPanel.Controls.Add( this.rightPanel );
            this.leftPanel.Location = new Point( 231, 4 );
            this.leftPanel.Margin = new Padding( 4, 3, 4, 3 );
            this.leftPanel.Name = StringTable.Get( 13926 );
            this.leftPanel.Size = new Size( 293, 295 );
            this.leftPanel.TabIndex = 1;
            // 
            // centerPanel
            // 
            this.centerPanel.BackColor = Color.Transparent;
            this.centerPanel.AutoScroll = true;
            this.centerPanel.Dock = DockStyle.Fill;
            this.centerPanel.Location = new Point( 0, 28 );
            this.centerPanel.Margin = new Padding( 0 );
            this.centerPanel.Name = StringTable.Get( 13847 );
            this.centerPanel.Size = new Size( 293, 267 );
            this.centerPanel.TabIndex = 1;
            // 
            // rightPanel
            // 
            this.rightPanel.BackColor = Color.Transparent;
            this.rightPanel.Controls.Add( this.armorRadio );
            this.rightPanel.Controls.Add( this.secondBotRadio );
            this.rightPanel.Controls.Add( this.allItemsRadio );
            this.rightPanel.Dock = DockStyle.Top;
            this.rightPanel.Location = new Point( 0, 0 );
            this.rightPanel.Margin = new Padding( 4, 3, 4, 3 );
            this.rightPanel.Name = StringTable.Get( 12659 );
            this.rightPanel.Size = new Size( 293, 28 );
            this.rightPanel.TabIndex = 0;
            // 
            // armorRadio
            // 
            this.armorRadio.AutoSize = true;
            this.armorRadio.Location = new Point( 235, 8 );
            this.armorRadio.Margin = new Padding( 0 );
            this.armorRadio.Name = StringTable.Get( 12547 );
            this.armorRadio.Size = new Size( 57, 30 );
            this.armorRadio.TabIndex = 2;
            this.armorRadio.Text = StringTable.Get( 12572 );
            this.armorRadio.CheckedChanged += this.OnModeChanged;
            // 
            // secondBotRadio
            // 
            this.secondBotRadio.AutoSize = true;
            this.secondBotRadio.Location = new Point( 135, 8 );
            this.secondBotRadio.Margin = new Padding( 0 );
            this.secondBotRadio.Name = StringTable.Get( 12604 );
            this.secondBotRadio.Size = new Size( 59, 30 );
            this.secondBotRadio.TabIndex = 1;
            this.secondBotRadio.Text = StringTable.Get( 12503 );
            this.secondBotRadio.CheckedChanged += this.OnModeChanged;
            // 
            // allItemsRadio
            // 
            this.allItemsRadio.AutoSize = true;
            this.allItemsRadio.Checked = true;
            this.allItemsRadio.Location = new Point( 10, 8 );
            this.allItemsRadio.Margin = new Padding( 0 );
            this.allItemsRadio.Name = StringTable.Get( 12517 );
            this.allItemsRadio.Size = new Size( 96, 30 );
            this.allItemsRadio.TabIndex = 0;
            this.allItemsRadio.TabStop = true;
            this.allItemsRadio.Text = StringTable.Get( 12454 );
            this.allItemsRadio.CheckedChanged += this.OnModeChanged;
            // 
            // itemListView
            // 
            this.itemListView.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.itemListView.BackColor = SystemColors.Window;
            this.itemListView.Columns.AddRange( new ColumnHeader[] { this.nameColumn, this.levelColumn, this.typeColumn, this.valueColumn, this.costColumn, this.rarityColumn, this.qualityColumn } );
            this.itemListView.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.itemListView.FullRowSelect = true;
            this.itemListView.GridLines = true;
            this.itemListView.Location = new Point( 528, 4 );
            this.itemListView.Margin = new Padding( 4, 3, 4, 3 );
            this.itemListView.MultiSelect = false;
            this.itemListView.Name = StringTable.Get( 12383 );
            this.itemListView.Size = new Size( 249, 295 );
            this.itemListView.TabIndex = 2;
            this.itemListView.UseCompatibleStateImageBehavior = false;
            this.itemListView.View = View.Details;
            // 
            // nameColumn
            // 
            this.nameColumn.Text = StringTable.Get( 12388 );
            this.nameColumn.Width = 200;
            // 
            // levelColumn
            // 
            this.levelColumn.Text = StringTable.Get( 12385 );
            this.levelColumn.Width = 80;
            // 
            // typeColumn
            // 
            this.typeColumn.Text = StringTable.Get( 12393 );
            this.typeColumn.Width = 100;
            // 
            // valueColumn
            // 
            this.valueColumn.Text = StringTable.Get( 12400 );
            this.valueColumn.Width = 90;
            // 
            // costColumn
            // 
            this.costColumn.Text = StringTable.Get( 12292 );
            this.costColumn.Width = 90;
            // 
            // rarityColumn
            // 
            this.rarityColumn.Text = StringTable.Get( 12297 );
            this.rarityColumn.Width = 90;
            // 
            // qualityColumn
            // 
            this.qualityColumn.Text = StringTable.Get( 12314 );
            this.qualityColumn.Width = 120;
            // 
            // addButton
            // 
            this.addButton.Location = new Point( 6, 303 );
            this.addButton.Margin = new Padding( 2, 2, 2, 2 );
            this.addButton.Name = StringTable.Get( 12325 );
            this.addButton.Size = new Size( 65, 28 );
            this.addButton.TabIndex = 3;
            this.addButton.Text = StringTable.Get( 12329 );
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += this.OnAddToQueueClick;
            // 
            // removeButton
            // 
            this.removeButton.Location = new Point( 75, 303 );
            this.removeButton.Margin = new Padding( 2, 2, 2, 2 );
            this.removeButton.Name = StringTable.Get( 13255 );
            this.removeButton.Size = new Size( 75, 28 );
            this.removeButton.TabIndex = 4;
            this.removeButton.Text = StringTable.Get( 13296 );
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += this.OnOpenWindowClick;
            // 
            // moveUpButton
            // 
            this.moveUpButton.Location = new Point( 154, 303 );
            this.moveUpButton.Margin = new Padding( 2, 2, 2, 2 );
            this.moveUpButton.Name = StringTable.Get( 13186 );
            this.moveUpButton.Size = new Size( 65, 28 );
            this.moveUpButton.TabIndex = 5;
            this.moveUpButton.Text = StringTable.Get( 13205 );
            this.moveUpButton.UseVisualStyleBackColor = true;
            this.moveUpButton.Click += this.OnRemoveQueueItemClick;
            // 
            // moveDownButton
            // 
            this.moveDownButton.Location = new Point( 223, 303 );
            this.moveDownButton.Margin = new Padding( 2, 2, 2, 2 );
            this.moveDownButton.Name = StringTable.Get( 13212 );
            this.moveDownButton.Size = new Size( 80, 28 );
            this.moveDownButton.TabIndex = 6;
            this.moveDownButton.Text = StringTable.Get( 13226 );
            this.moveDownButton.UseVisualStyleBackColor = true;
            this.moveDownButton.Click += this.OnClearQueueClick;
            // 
            // saveButton
            // 
            this.saveButton.Location = new Point( 307, 303 );
            this.saveButton.Margin = new Padding( 2, 2, 2, 2 );
            this.saveButton.Name = StringTable.Get( 13247 );
            this.saveButton.Size = new Size( 79, 28 );
            this.saveButton.TabIndex = 7;
            this.saveButton.Text = StringTable.Get( 13121 );
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += this.OnStartClick;
            // 
            // resetButton
            // 
            this.resetButton.Location = new Point( 391, 303 );
            this.resetButton.Margin = new Padding( 2, 2, 2, 2 );
            this.resetButton.Name = StringTable.Get( 13141 );
            this.resetButton.Size = new Size( 79, 28 );
            this.resetButton.TabIndex = 8;
            this.resetButton.Text = StringTable.Get( 13158 );
            this.resetButton.UseVisualStyleBackColor = true;
            this.resetButton.Click += this.OnFormClosing;
            // 
            // closeButton
            // 
            this.closeButton.Location = new Point( 475, 303 );
            this.closeButton.Margin = new Padding( 2, 2, 2, 2 );
            this.closeButton.Name = StringTable.Get( 13168 );
            this.closeButton.Size = new Size( 79, 28 );
            this.closeButton.TabIndex = 11;
            this.closeButton.Text = StringTable.Get( 13067 );
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += this.OnFormLoadFailed;
            // 
            // innerTabControl
            // 
            this.innerTabControl.Controls.Add( this.listTab );
            this.innerTabControl.Controls.Add( this.whitelistTab );
            this.innerTabControl.ItemSize = new Size( 80, 24 );
            this.innerTabControl.Location = new Point( 6, 66 );
            this.innerTabControl.Margin = new Padding( 4, 3, 4, 3 );
            this.innerTabControl.Name = StringTable.Get( 13086 );
            this.innerTabControl.SelectedIndex = 0;
            this.innerTabControl.Size = new Size( 220, 233 );
            this.innerTabControl.TabIndex = 12;
            // 
            // listTab
            // 
            this.listTab.BackColor = SystemColors.Window;
            this.listTab.Controls.Add( this.ignoredListBox );
            this.listTab.Location = new Point( 4, 28 );
            this.listTab.Margin = new Padding( 4, 3, 4, 3 );
            this.listTab.Name = StringTable.Get( 13110 );
            this.listTab.Padding = new Padding( 4, 3, 4, 3 );
            this.listTab.Size = new Size( 167, 212 );
            this.listTab.TabIndex = 0;
            this.listTab.Text = StringTable.Get( 12503 );
            // 
            // ignoredListBox
            // 
            this.ignoredListBox.BorderStyle = BorderStyle.None;
            this.ignoredListBox.Dock = DockStyle.Fill;
            this.ignoredListBox.ItemHeight = 15;
            this.ignoredListBox.Location = new Point( 4, 3 );
            this.ignoredListBox.Margin = new Padding( 4, 3, 4, 3 );
            this.ignoredListBox.Name = StringTable.Get( 13033 );
            this.ignoredListBox.Size = new Size( 159, 206 );
            this.ignoredListBox.TabIndex = 0;
            // 
            // whitelistTab
            // 
            this.whitelistTab.BackColor = SystemColors.Window;
            this.whitelistTab.Controls.Add( this.attributesList );
            this.whitelistTab.Location = new Point( 4, 28 );
            this.whitelistTab.Margin = new Padding( 4, 3, 4, 3 );
            this.whitelistTab.Name = StringTable.Get( 12931 );
            this.whitelistTab.Padding = new Padding( 4, 3, 4, 3 );
            this.whitelistTab.Size = new Size( 167, 212 );
            this.whitelistTab.TabIndex = 1;
            this.whitelistTab.Text = StringTable.Get( 12572 );
            // 
            // attributesList
            // 
            this.attributesList.BorderStyle = BorderStyle.None;
            this.attributesList.Dock = DockStyle.Fill;
            this.attributesList.ItemHeight = 15;
            this.attributesList.Location = new Point( 4, 3 );
            this.attributesList.Margin = new Padding( 4, 3, 4, 3 );
            this.attributesList.Name = StringTable.Get( 12958 );
            this.attributesList.Size = new Size( 159, 206 );
            this.attributesList.TabIndex = 0;
            // 
            // statsTab
            // 
            this.statsTab.BackColor = SystemColors.Window;
            this.statsTab.Controls.Add( this.goldLabel );
            this.statsTab.Controls.Add( this.expLabel );
            this.statsTab.Controls.Add( this.levelLabel );
            this.statsTab.Controls.Add( this.strengthLabel );
            this.statsTab.Controls.Add( this.agilityLabel );
            this.statsTab.Controls.Add( this.bonusLabelA );
            this.statsTab.Controls.Add( this.staminaLabel );
            this.statsTab.Controls.Add( this.bonusLabelE );
            this.statsTab.Controls.Add( this.critLabel );
            this.statsTab.Controls.Add( this.bonusLabelD );
            this.statsTab.Controls.Add( this.armorLabel );
            this.statsTab.Controls.Add( this.bonusLabelC );
            this.statsTab.Controls.Add( this.healthLabel );
            this.statsTab.Controls.Add( this.bonusLabelB );
            this.statsTab.Controls.Add( this.speedLabel );
            this.statsTab.Controls.Add( this.bonusLabelF );
            this.statsTab.Controls.Add( this.refreshButton );
            this.statsTab.Location = new Point( 4, 28 );
            this.statsTab.Margin = new Padding( 4, 3, 4, 3 );
            this.statsTab.Name = StringTable.Get( 12894 );
            this.statsTab.Padding = new Padding( 4, 3, 4, 3 );
            this.statsTab.Size = new Size( 783, 471 );
            this.statsTab.TabIndex = 2;
            this.statsTab.Text = StringTable.Get( 12917 );
            // 
            // goldLabel
            // 
            this.goldLabel.AutoSize = true;
            this.goldLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.goldLabel.Location = new Point( 50, 50 );
            this.goldLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.goldLabel.Name = StringTable.Get( 12920 );
            this.goldLabel.Size = new Size( 85, 15 );
            this.goldLabel.TabIndex = 0;
            this.goldLabel.Text = StringTable.Get( 12863 );
            // 
            // expLabel
            // 
            this.expLabel.AutoSize = true;
            this.expLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.expLabel.Location = new Point( 200, 50 );
            this.expLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.expLabel.Name = StringTable.Get( 11727 );
            this.expLabel.Size = new Size( 18, 15 );
            this.expLabel.TabIndex = 1;
            this.expLabel.Text = StringTable.Get( 11661 );
            // 
            // levelLabel
            // 
            this.levelLabel.AutoSize = true;
            this.levelLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.levelLabel.Location = new Point( 50, 80 );
            this.levelLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.levelLabel.Name = StringTable.Get( 11656 );
            this.levelLabel.Size = new Size( 72, 15 );
            this.levelLabel.TabIndex = 2;
            this.levelLabel.Text = StringTable.Get( 11675 );
            // 
            // strengthLabel
            // 
            this.strengthLabel.AutoSize = true;
            this.strengthLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.strengthLabel.Location = new Point( 200, 80 );
            this.strengthLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.strengthLabel.Name = StringTable.Get( 11692 );
            this.strengthLabel.Size = new Size( 18, 15 );
            this.strengthLabel.TabIndex = 3;
            this.strengthLabel.Text = StringTable.Get( 11661 );
            // 
            // agilityLabel
            // 
            this.agilityLabel.AutoSize = true;
            this.agilityLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.agilityLabel.Location = new Point( 50, 110 );
            this.agilityLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.agilityLabel.Name = StringTable.Get( 11704 );
            this.agilityLabel.Size = new Size( 70, 15 );
            this.agilityLabel.TabIndex = 4;
            this.agilityLabel.Text = StringTable.Get( 11595 );
            // 
            // bonusLabelA
            // 
            this.bonusLabelA.AutoSize = true;
            this.bonusLabelA.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.bonusLabelA.Location = new Point( 200, 110 );
            this.bonusLabelA.Margin = new Padding( 4, 0, 4, 0 );
            this.bonusLabelA.Name = StringTable.Get( 11612 );
            this.bonusLabelA.Size = new Size( 18, 15 );
            this.bonusLabelA.TabIndex = 5;
            this.bonusLabelA.Text = StringTable.Get( 11661 );
            // 
            // staminaLabel
            // 
            this.staminaLabel.AutoSize = true;
            this.staminaLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.staminaLabel.Location = new Point( 50, 140 );
            this.staminaLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.staminaLabel.Name = StringTable.Get( 11624 );
            this.staminaLabel.Size = new Size( 42, 15 );
            this.staminaLabel.TabIndex = 6;
            this.staminaLabel.Text = StringTable.Get( 11647 );
            // 
            // bonusLabelE
            // 
            this.bonusLabelE.AutoSize = true;
            this.bonusLabelE.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.bonusLabelE.Location = new Point( 200, 140 );
            this.bonusLabelE.Margin = new Padding( 4, 0, 4, 0 );
            this.bonusLabelE.Name = StringTable.Get( 11527 );
            this.bonusLabelE.Size = new Size( 18, 15 );
            this.bonusLabelE.TabIndex = 7;
            this.bonusLabelE.Text = StringTable.Get( 11661 );
            // 
            // critLabel
            // 
            this.critLabel.AutoSize = true;
            this.critLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.critLabel.Location = new Point( 50, 170 );
            this.critLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.critLabel.Name = StringTable.Get( 11543 );
            this.critLabel.Size = new Size( 75, 15 );
            this.critLabel.TabIndex = 8;
            this.critLabel.Text = StringTable.Get( 11558 );
            // 
            // bonusLabelD
            // 
            this.bonusLabelD.AutoSize = true;
            this.bonusLabelD.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.bonusLabelD.Location = new Point( 200, 170 );
            this.bonusLabelD.Margin = new Padding( 4, 0, 4, 0 );
            this.bonusLabelD.Name = StringTable.Get( 11563 );
            this.bonusLabelD.Size = new Size( 18, 15 );
            this.bonusLabelD.TabIndex = 9;
            this.bonusLabelD.Text = StringTable.Get( 11661 );
            // 
            // armorLabel
            // 
            this.armorLabel.AutoSize = true;
            this.armorLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.armorLabel.Location = new Point( 50, 200 );
            this.armorLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.armorLabel.Name = StringTable.Get( 11463 );
            this.armorLabel.Size = new Size( 72, 15 );
            this.armorLabel.TabIndex = 10;
            this.armorLabel.Text = StringTable.Get( 11478 );
            // 
            // bonusLabelC
            // 
            this.bonusLabelC.AutoSize = true;
            this.bonusLabelC.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.bonusLabelC.Location = new Point( 200, 200 );
            this.bonusLabelC.Margin = new Padding( 4, 0, 4, 0 );
            this.bonusLabelC.Name = StringTable.Get( 11483 );
            this.bonusLabelC.Size = new Size( 18, 15 );
            this.bonusLabelC.TabIndex = 11;
            this.bonusLabelC.Text = StringTable.Get( 11661 );
            // 
            // healthLabel
            // 
            this.healthLabel.AutoSize = true;
            this.healthLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.healthLabel.Location = new Point( 50, 230 );
            this.healthLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.healthLabel.Name = StringTable.Get( 11511 );
            this.healthLabel.Size = new Size( 95, 15 );
            this.healthLabel.TabIndex = 12;
            this.healthLabel.Text = StringTable.Get( 11424 );
            // 
            // bonusLabelB
            // 
            this.bonusLabelB.AutoSize = true;
            this.bonusLabelB.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.bonusLabelB.Location = new Point( 200, 230 );
            this.bonusLabelB.Margin = new Padding( 4, 0, 4, 0 );
            this.bonusLabelB.Name = StringTable.Get( 11328 );
            this.bonusLabelB.Size = new Size( 18, 15 );
            this.bonusLabelB.TabIndex = 13;
            this.bonusLabelB.Text = StringTable.Get( 11661 );
            // 
            // speedLabel
            // 
            this.speedLabel.AutoSize = true;
            this.speedLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.speedLabel.Location = new Point( 50, 260 );
            this.speedLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.speedLabel.Name = StringTable.Get( 12239 );
            this.speedLabel.Size = new Size( 78, 15 );
            this.speedLabel.TabIndex = 14;
            this.speedLabel.Text = StringTable.Get( 12281 );
            // 
            // bonusLabelF
            // 
            this.bonusLabelF.AutoSize = true;
            this.bonusLabelF.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.bonusLabelF.Location = new Point( 200, 260 );
            this.bonusLabelF.Margin = new Padding( 4, 0, 4, 0 );
            this.bonusLabelF.Name = StringTable.Get( 12188 );
            this.bonusLabelF.Size = new Size( 18, 15 );
            this.bonusLabelF.TabIndex = 15;
            this.bonusLabelF.Text = StringTable.Get( 11661 );
            // 
            // refreshButton
            // 
            this.refreshButton.Location = new Point( 300, 350 );
            this.refreshButton.Margin = new Padding( 4, 3, 4, 3 );
            this.refreshButton.Name = StringTable.Get( 12033 );
            this.refreshButton.Size = new Size( 100, 35 );
            this.refreshButton.TabIndex = 16;
            this.refreshButton.Text = StringTable.Get( 12078 );
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += this.ResetStatistics;
            // 
            // attributesTab
            // 
            this.attributesTab.BackColor = SystemColors.Window;
            this.attributesTab.Controls.Add( this.logGroup );
            this.attributesTab.Controls.Add( this.progressGroup );
            this.attributesTab.Controls.Add( this.optionsGroup );
            this.attributesTab.Controls.Add( this.attributeGroup );
            this.attributesTab.Location = new Point( 4, 28 );
            this.attributesTab.Margin = new Padding( 4, 3, 4, 3 );
            this.attributesTab.Name = StringTable.Get( 11988 );
            this.attributesTab.Padding = new Padding( 4, 3, 4, 3 );
            this.attributesTab.Size = new Size( 783, 471 );
            this.attributesTab.TabIndex = 4;
            this.attributesTab.Text = StringTable.Get( 11993 );
            // 
            // manufactureTab
            // 
            this.manufactureTab.BackColor = SystemColors.Window;
            this.manufactureTab.Controls.Add( this.manufactureView );
            this.manufactureTab.Location = new Point( 4, 28 );
            this.manufactureTab.Margin = new Padding( 4, 3, 4, 3 );
            this.manufactureTab.Name = StringTable.Get( 12015 );
            this.manufactureTab.Padding = new Padding( 4, 3, 4, 3 );
            this.manufactureTab.Size = new Size( 783, 471 );
            this.manufactureTab.TabIndex = 3;
            this.manufactureTab.Text = StringTable.Get( 12030 );
            // 
            // manufactureView
            // 
            this.manufactureView.Dock = DockStyle.Fill;
            this.manufactureView.Location = new Point( 4, 3 );
            this.manufactureView.Name = StringTable.Get( 11906 );
            this.manufactureView.Size = new Size( 775, 465 );
            this.manufactureView.TabIndex = 0;
            // 
            // attributeGroup
            // 
            this.attributeGroup.BackColor = Color.Transparent;
            this.attributeGroup.Controls.Add( this.autoSellCheckBox );
            this.attributeGroup.Controls.Add( this.agilityCheck );
            this.attributeGroup.Controls.Add( this.autoCheckBox );
            this.attributeGroup.Controls.Add( this.amountUpDown );
            this.attributeGroup.Controls.Add( this.targetValueLabel );
            this.attributeGroup.Location = new Point( 16, 14 );
            this.attributeGroup.Margin = new Padding( 4, 3, 4, 3 );
            this.attributeGroup.Name = StringTable.Get( 11922 );
            this.attributeGroup.Padding = new Padding( 4, 12, 4, 3 );
            this.attributeGroup.Size = new Size( 370, 140 );
            this.attributeGroup.TabIndex = 0;
            this.attributeGroup.TabStop = false;
            this.attributeGroup.Text = StringTable.Get( 11949 );
            this.attributeGroup.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            // 
            // autoSellCheckBox
            // 
            this.autoSellCheckBox.AutoSize = false;
            this.autoSellCheckBox.BackColor = Color.Transparent;
            this.autoSellCheckBox.Location = new Point( 20, 35 );
            this.autoSellCheckBox.Margin = new Padding( 0 );
            this.autoSellCheckBox.Name = StringTable.Get( 11845 );
            this.autoSellCheckBox.Size = new Size( 330, 30 );
            this.autoSellCheckBox.TabIndex = 0;
            this.autoSellCheckBox.Text = StringTable.Get( 11871 );
            this.autoSellCheckBox.UseVisualStyleBackColor = false;
            this.autoSellCheckBox.Font = new Font( StringTable.Get( 14013 ), 9F );
            this.autoSellCheckBox.CheckedChanged += this.OnEnabledCheckedChanged;
            // 
            // agilityCheck
            // 
            this.agilityCheck.AutoSize = false;
            this.agilityCheck.BackColor = Color.Transparent;
            this.agilityCheck.Location = new Point( 20, 70 );
            this.agilityCheck.Margin = new Padding( 0 );
            this.agilityCheck.Name = StringTable.Get( 11881 );
            this.agilityCheck.Size = new Size( 330, 30 );
            this.agilityCheck.TabIndex = 1;
            this.agilityCheck.Text = StringTable.Get( 11778 );
            this.agilityCheck.UseVisualStyleBackColor = false;
            this.agilityCheck.Font = new Font( StringTable.Get( 14013 ), 9F );
            this.agilityCheck.CheckedChanged += this.OnRefreshCheckedChanged;
            // 
            // autoCheckBox
            // 
            this.autoCheckBox.AutoSize = false;
            this.autoCheckBox.BackColor = Color.Transparent;
            this.autoCheckBox.Location = new Point( 20, 105 );
            this.autoCheckBox.Margin = new Padding( 0 );
            this.autoCheckBox.Name = StringTable.Get( 11812 );
            this.autoCheckBox.Size = new Size( 330, 30 );
            this.autoCheckBox.TabIndex = 2;
            this.autoCheckBox.Text = StringTable.Get( 11835 );
            this.autoCheckBox.UseVisualStyleBackColor = false;
            this.autoCheckBox.Font = new Font( StringTable.Get( 14013 ), 9F );
            this.autoCheckBox.CheckedChanged += this.OnAutoCheckedChanged;
            // 
            // targetValueLabel
            // 
            this.targetValueLabel.AutoSize = true;
            this.targetValueLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.targetValueLabel.Location = new Point( 370, 35 );
            this.targetValueLabel.Margin = new Padding( 6, 0, 6, 0 );
            this.targetValueLabel.Name = StringTable.Get( 10717 );
            this.targetValueLabel.Size = new Size( 0, 15 );
            this.targetValueLabel.TabIndex = 3;
            this.targetValueLabel.Font = new Font( StringTable.Get( 14013 ), 9F );
            // 
            // amountUpDown
            // 
            this.amountUpDown.Font = new Font( StringTable.Get( 14013 ), 9.25F );
            this.amountUpDown.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.amountUpDown.Location = new Point( 20, 110 );
            this.amountUpDown.Margin = new Padding( 4 );
            this.amountUpDown.Maximum = new decimal( new int[] { 10000, 0, 0, 0 } );
            this.amountUpDown.Minimum = new decimal( new int[] { 100, 0, 0, 0 } );
            this.amountUpDown.MinimumSize = new Size( 80, 31 );
            this.amountUpDown.Name = StringTable.Get( 10731 );
            this.amountUpDown.Size = new Size( 80, 31 );
            this.amountUpDown.TabIndex = 4;
            this.amountUpDown.Value = new decimal( new int[] { 500, 0, 0, 0 } );
            this.amountUpDown.Visible = false;
            // 
            // optionsGroup
            // 
            this.optionsGroup.BackColor = Color.Transparent;
            this.optionsGroup.Controls.Add( this.itemsListView );
            this.optionsGroup.Controls.Add( this.queueAddButton );
            this.optionsGroup.Controls.Add( this.queueRemoveButton );
            this.optionsGroup.Controls.Add( this.addItemButton );
            this.optionsGroup.Controls.Add( this.autoRepeatCheck );
            this.optionsGroup.Controls.Add( this.maximumValueUpDown );
            this.optionsGroup.Controls.Add( this.repeatCountLabel );
            this.optionsGroup.Location = new Point( 396, 14 );
            this.optionsGroup.Margin = new Padding( 4, 3, 4, 3 );
            this.optionsGroup.Name = StringTable.Get( 10745 );
            this.optionsGroup.Padding = new Padding( 4, 12, 4, 3 );
            this.optionsGroup.Size = new Size( 379, 332 );
            this.optionsGroup.TabIndex = 1;
            this.optionsGroup.TabStop = false;
            this.optionsGroup.Text = StringTable.Get( 10643 );
            this.optionsGroup.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // 
            // itemsListView
            // 
            this.itemsListView.BackColor = SystemColors.Window;
            this.itemsListView.BorderStyle = BorderStyle.None;
            this.itemsListView.Columns.AddRange( new ColumnHeader[] { this.queueItemColumn, this.queueCountColumn, this.queueStatusColumn } );
            this.itemsListView.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.itemsListView.FullRowSelect = true;
            this.itemsListView.GridLines = true;
            this.itemsListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.itemsListView.Location = new Point( 20, 35 );
            this.itemsListView.Margin = new Padding( 4, 3, 4, 3 );
            this.itemsListView.MultiSelect = false;
            this.itemsListView.Name = StringTable.Get( 10660 );
            this.itemsListView.Size = new Size( 339, 223 );
            this.itemsListView.TabIndex = 0;
            this.itemsListView.UseCompatibleStateImageBehavior = false;
            this.itemsListView.View = View.Details;
            this.itemsListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // 
            // queueItemColumn
            // 
            this.queueItemColumn.Text = StringTable.Get( 10675 );
            this.queueItemColumn.Width = 200;
            // 
            // queueCountColumn
            // 
            this.queueCountColumn.Text = StringTable.Get( 10681 );
            this.queueCountColumn.Width = 80;
            // 
            // queueStatusColumn
            // 
            this.queueStatusColumn.Text = StringTable.Get( 10574 );
            this.queueStatusColumn.Width = 90;
            // 
            // queueAddButton
            // 
            this.queueAddButton.Location = new Point( 20, 268 );
            this.queueAddButton.Margin = new Padding( 4, 3, 4, 3 );
            this.queueAddButton.Name = StringTable.Get( 10583 );
            this.queueAddButton.Size = new Size( 60, 28 );
            this.queueAddButton.TabIndex = 1;
            this.queueAddButton.Text = StringTable.Get( 12329 );
            this.queueAddButton.UseVisualStyleBackColor = true;
            this.queueAddButton.Font = new Font( StringTable.Get( 14013 ), 9F );
            this.queueAddButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.queueAddButton.Click += this.OnAddItemClick;
            // 
            // queueRemoveButton
            // 
            this.queueRemoveButton.Location = new Point( 90, 268 );
            this.queueRemoveButton.Margin = new Padding( 4, 3, 4, 3 );
            this.queueRemoveButton.Name = StringTable.Get( 10599 );
            this.queueRemoveButton.Size = new Size( 70, 28 );
            this.queueRemoveButton.TabIndex = 2;
            this.queueRemoveButton.Text = StringTable.Get( 13205 );
            this.queueRemoveButton.UseVisualStyleBackColor = true;
            this.queueRemoveButton.Font = new Font( StringTable.Get( 14013 ), 9F );
            this.queueRemoveButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.queueRemoveButton.Click += this.OnUseItemClick;
            // 
            // addItemButton
            // 
            this.addItemButton.Location = new Point( 170, 268 );
            this.addItemButton.Margin = new Padding( 4, 3, 4, 3 );
            this.addItemButton.Name = StringTable.Get( 10449 );
            this.addItemButton.Size = new Size( 90, 28 );
            this.addItemButton.TabIndex = 3;
            this.addItemButton.Text = StringTable.Get( 10378 );
            this.addItemButton.UseVisualStyleBackColor = true;
            this.addItemButton.Font = new Font( StringTable.Get( 14013 ), 9F );
            this.addItemButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.addItemButton.Click += this.OnInfoClick;
            // 
            // autoRepeatCheck
            // 
            this.autoRepeatCheck.AutoSize = false;
            this.autoRepeatCheck.BackColor = Color.Transparent;
            this.autoRepeatCheck.Location = new Point( 20, 302 );
            this.autoRepeatCheck.Margin = new Padding( 0 );
            this.autoRepeatCheck.Name = StringTable.Get( 10306 );
            this.autoRepeatCheck.Size = new Size( 120, 28 );
            this.autoRepeatCheck.TabIndex = 4;
            this.autoRepeatCheck.Text = StringTable.Get( 11252 );
            this.autoRepeatCheck.UseVisualStyleBackColor = false;
            this.autoRepeatCheck.Font = new Font( StringTable.Get( 14013 ), 9F );
            this.autoRepeatCheck.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            // 
            // repeatCountLabel
            // 
            this.repeatCountLabel.AutoSize = true;
            this.repeatCountLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.repeatCountLabel.Location = new Point( 140, 307 );
            this.repeatCountLabel.Margin = new Padding( 6, 0, 6, 0 );
            this.repeatCountLabel.Name = StringTable.Get( 11172 );
            this.repeatCountLabel.Size = new Size( 0, 15 );
            this.repeatCountLabel.TabIndex = 5;
            this.repeatCountLabel.Text = "";
            this.repeatCountLabel.Font = new Font( StringTable.Get( 14013 ), 9F );
            this.repeatCountLabel.Visible = false;
            this.repeatCountLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            // 
            // maximumValueUpDown
            // 
            this.maximumValueUpDown.Font = new Font( StringTable.Get( 14013 ), 9.25F );
            this.maximumValueUpDown.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.maximumValueUpDown.Location = new Point( 140, 300 );
            this.maximumValueUpDown.Margin = new Padding( 4 );
            this.maximumValueUpDown.Maximum = new decimal( new int[] { 140, 0, 0, 0 } );
            this.maximumValueUpDown.Minimum = new decimal( new int[] { 1, 0, 0, 0 } );
            this.maximumValueUpDown.MinimumSize = new Size( 60, 31 );
            this.maximumValueUpDown.Name = StringTable.Get( 11113 );
            this.maximumValueUpDown.Size = new Size( 60, 31 );
            this.maximumValueUpDown.TabIndex = 6;
            this.maximumValueUpDown.Value = new decimal( new int[] { 100, 0, 0, 0 } );
            this.maximumValueUpDown.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            // 
            // progressGroup
            // 
            this.progressGroup.BackColor = Color.Transparent;
            this.progressGroup.Controls.Add( this.progressLabel );
            this.progressGroup.Controls.Add( this.elapsedLabel );
            this.progressGroup.Controls.Add( this.itemCountLabel );
            this.progressGroup.Controls.Add( this.percentLabel );
            this.progressGroup.Controls.Add( this.pauseButton );
            this.progressGroup.Controls.Add( this.cancelButton );
            this.progressGroup.Controls.Add( this.progressBar );
            this.progressGroup.Location = new Point( 16, 160 );
            this.progressGroup.Margin = new Padding( 4, 3, 4, 3 );
            this.progressGroup.Name = StringTable.Get( 11047 );
            this.progressGroup.Padding = new Padding( 4, 12, 4, 3 );
            this.progressGroup.Size = new Size( 370, 186 );
            this.progressGroup.TabIndex = 2;
            this.progressGroup.TabStop = false;
            this.progressGroup.Text = StringTable.Get( 11065 );
            this.progressGroup.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            // 
            // progressLabel
            // 
            this.progressLabel.AutoSize = true;
            this.progressLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.progressLabel.Location = new Point( 20, 35 );
            this.progressLabel.Margin = new Padding( 6, 0, 6, 0 );
            this.progressLabel.Name = StringTable.Get( 10952 );
            this.progressLabel.Size = new Size( 80, 15 );
            this.progressLabel.TabIndex = 0;
            this.progressLabel.Text = StringTable.Get( 10983 );
            this.progressLabel.Font = new Font( StringTable.Get( 14013 ), 9F );
            // 
            // elapsedLabel
            // 
            this.elapsedLabel.AutoSize = true;
            this.elapsedLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.elapsedLabel.Location = new Point( 20, 60 );
            this.elapsedLabel.Margin = new Padding( 6, 0, 6, 0 );
            this.elapsedLabel.Name = StringTable.Get( 10999 );
            this.elapsedLabel.Size = new Size( 100, 15 );
            this.elapsedLabel.TabIndex = 1;
            this.elapsedLabel.Text = StringTable.Get( 10895 );
            this.elapsedLabel.Font = new Font( StringTable.Get( 14013 ), 9F );
            // 
            // itemCountLabel
            // 
            this.itemCountLabel.AutoSize = true;
            this.itemCountLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.itemCountLabel.Location = new Point( 20, 85 );
            this.itemCountLabel.Margin = new Padding( 6, 0, 6, 0 );
            this.itemCountLabel.Name = StringTable.Get( 10906 );
            this.itemCountLabel.Size = new Size( 130, 15 );
            this.itemCountLabel.TabIndex = 2;
            this.itemCountLabel.Text = StringTable.Get( 10942 );
            this.itemCountLabel.Font = new Font( StringTable.Get( 14013 ), 9F );
            // 
            // percentLabel
            // 
            this.percentLabel.AutoSize = true;
            this.percentLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.percentLabel.Location = new Point( 20, 110 );
            this.percentLabel.Margin = new Padding( 6, 0, 6, 0 );
            this.percentLabel.Name = StringTable.Get( 10826 );
            this.percentLabel.Size = new Size( 150, 15 );
            this.percentLabel.TabIndex = 3;
            this.percentLabel.Text = StringTable.Get( 10860 );
            this.percentLabel.Font = new Font( StringTable.Get( 14013 ), 9F );
            // 
            // progressBar
            // 
            this.progressBar.Location = new Point( 20, 147 );
            this.progressBar.Margin = new Padding( 4, 3, 4, 3 );
            this.progressBar.Name = StringTable.Get( 10758 );
            this.progressBar.Size = new Size( 200, 20 );
            this.progressBar.TabIndex = 4;
            this.progressBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            // 
            // pauseButton
            // 
            this.pauseButton.BackColor = Color.FromArgb( 0, 150, 0 );
            this.pauseButton.Location = new Point( 230, 145 );
            this.pauseButton.Name = StringTable.Get( 10772 );
            this.pauseButton.Size = new Size( 60, 25 );
            this.pauseButton.TabIndex = 5;
            this.pauseButton.Text = StringTable.Get( 10786 );
            this.pauseButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.pauseButton.Click += this.OnRunClick;
            // 
            // cancelButton
            // 
            this.cancelButton.BackColor = Color.FromArgb( 200, 50, 50 );
            this.cancelButton.Enabled = false;
            this.cancelButton.Location = new Point( 295, 145 );
            this.cancelButton.Name = StringTable.Get( 10796 );
            this.cancelButton.Size = new Size( 60, 25 );
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = StringTable.Get( 10813 );
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.cancelButton.Click += this.OnOpenSettingsClick;
            // 
            // logGroup
            // 
            this.logGroup.BackColor = Color.Transparent;
            this.logGroup.Controls.Add( this.logListView );
            this.logGroup.Location = new Point( 16, 352 );
            this.logGroup.Margin = new Padding( 4, 3, 4, 3 );
            this.logGroup.Name = StringTable.Get( 9612 );
            this.logGroup.Padding = new Padding( 4, 12, 4, 3 );
            this.logGroup.Size = new Size( 759, 103 );
            this.logGroup.TabIndex = 3;
            this.logGroup.TabStop = false;
            this.logGroup.Text = StringTable.Get( 9568 );
            this.logGroup.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // 
            // logListView
            // 
            this.logListView.BackColor = SystemColors.Window;
            this.logListView.BorderStyle = BorderStyle.None;
            this.logListView.Columns.AddRange( new ColumnHeader[] { this.logTimeColumn, this.logMessageColumn, this.logLevelColumn } );
            this.logListView.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.logListView.FullRowSelect = true;
            this.logListView.GridLines = true;
            this.logListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.logListView.Location = new Point( 20, 31 );
            this.logListView.Margin = new Padding( 4, 3, 4, 3 );
            this.logListView.MultiSelect = false;
            this.logListView.Name = StringTable.Get( 9598 );
            this.logListView.Size = new Size( 719, 58 );
            this.logListView.TabIndex = 0;
            this.logListView.UseCompatibleStateImageBehavior = false;
            this.logListView.View = View.Details;
            this.logListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // 
            // logTimeColumn
            // 
            this.logTimeColumn.Text = StringTable.Get( 9410 );
            this.logTimeColumn.Width = 400;
            // 
            // logMessageColumn
            // 
            this.logMessageColumn.Text = StringTable.Get( 10681 );
            this.logMessageColumn.Width = 150;
            // 
            // logLevelColumn
            // 
            this.logLevelColumn.Text = StringTable.Get( 9428 );
            this.logLevelColumn.Width = 169;
            // 
            // ingredientsGroup
            // 
            this.ingredientsGroup.BackColor = Color.Transparent;
            this.ingredientsGroup.Controls.Add( this.successLabel );
            this.ingredientsGroup.Controls.Add( this.recipeTabControl );
            this.ingredientsGroup.Controls.Add( this.ingredientCombo );
            this.ingredientsGroup.Controls.Add( this.requiredLabel );
            this.ingredientsGroup.Controls.Add( this.optionsLabel );
            this.ingredientsGroup.Controls.Add( this.chanceLabel );
            this.ingredientsGroup.Controls.Add( this.recipeCostLabel );
            this.ingredientsGroup.Controls.Add( this.ingredientLabel );
            this.ingredientsGroup.Location = new Point( 16, 14 );
            this.ingredientsGroup.Margin = new Padding( 4, 3, 4, 3 );
            this.ingredientsGroup.Name = StringTable.Get( 9432 );
            this.ingredientsGroup.Padding = new Padding( 4, 12, 4, 3 );
            this.ingredientsGroup.Size = new Size( 322, 331 );
            this.ingredientsGroup.TabIndex = 0;
            this.ingredientsGroup.TabStop = false;
            this.ingredientsGroup.Text = StringTable.Get( 12388 );
            // 
            // successLabel
            // 
            this.successLabel.AutoSize = true;
            this.successLabel.Font = new Font( StringTable.Get( 14013 ), 8.25f, FontStyle.Bold, GraphicsUnit.Point );
            this.successLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.successLabel.Location = new Point( 118, 102 );
            this.successLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.successLabel.Name = StringTable.Get( 9456 );
            this.successLabel.Size = new Size( 108, 13 );
            this.successLabel.TabIndex = 1;
            this.successLabel.Text = StringTable.Get( 10224 );
            // 
            // recipeTabControl
            // 
            this.recipeTabControl.Controls.Add( this.optionsTab );
            this.recipeTabControl.Controls.Add( this.recipesTab );
            this.recipeTabControl.ItemSize = new Size( 80, 24 );
            this.recipeTabControl.Location = new Point( 9, 146 );
            this.recipeTabControl.Margin = new Padding( 4, 3, 4, 3 );
            this.recipeTabControl.Name = StringTable.Get( 10090 );
            this.recipeTabControl.SelectedIndex = 0;
            this.recipeTabControl.Size = new Size( 304, 179 );
            this.recipeTabControl.TabIndex = 5;
            // 
            // optionsTab
            // 
            this.optionsTab.BackColor = SystemColors.Window;
            this.optionsTab.Controls.Add( this.recipeListBox );
            this.optionsTab.Location = new Point( 4, 28 );
            this.optionsTab.Margin = new Padding( 4, 3, 4, 3 );
            this.optionsTab.Name = StringTable.Get( 9816 );
            this.optionsTab.Padding = new Padding( 4, 3, 4, 3 );
            this.optionsTab.Size = new Size( 296, 147 );
            this.optionsTab.TabIndex = 0;
            this.optionsTab.Text = StringTable.Get( 12503 );
            // 
            // recipeListBox
            // 
            this.recipeListBox.BorderStyle = BorderStyle.None;
            this.recipeListBox.Dock = DockStyle.Fill;
            this.recipeListBox.ItemHeight = 15;
            this.recipeListBox.Location = new Point( 4, 3 );
            this.recipeListBox.Margin = new Padding( 4, 3, 4, 3 );
            this.recipeListBox.Name = StringTable.Get( 9760 );
            this.recipeListBox.Size = new Size( 288, 141 );
            this.recipeListBox.TabIndex = 2;
            // 
            // recipesTab
            // 
            this.recipesTab.BackColor = SystemColors.Window;
            this.recipesTab.Controls.Add( this.optionsListBox );
            this.recipesTab.Location = new Point( 4, 28 );
            this.recipesTab.Margin = new Padding( 4, 3, 4, 3 );
            this.recipesTab.Name = StringTable.Get( 8697 );
            this.recipesTab.Padding = new Padding( 4, 3, 4, 3 );
            this.recipesTab.Size = new Size( 296, 147 );
            this.recipesTab.TabIndex = 1;
            this.recipesTab.Text = StringTable.Get( 12572 );
            // 
            // optionsListBox
            // 
            this.optionsListBox.BorderStyle = BorderStyle.None;
            this.optionsListBox.Dock = DockStyle.Fill;
            this.optionsListBox.ItemHeight = 15;
            this.optionsListBox.Location = new Point( 4, 3 );
            this.optionsListBox.Margin = new Padding( 4, 3, 4, 3 );
            this.optionsListBox.Name = StringTable.Get( 8490 );
            this.optionsListBox.Size = new Size( 288, 141 );
            this.optionsListBox.TabIndex = 3;
            // 
            // ingredientCombo
            // 
            this.ingredientCombo.DropDownHeight = 100;
            this.ingredientCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.ingredientCombo.FormattingEnabled = true;
            this.ingredientCombo.IntegralHeight = false;
            this.ingredientCombo.Location = new Point( 21, 47 );
            this.ingredientCombo.Margin = new Padding( 4, 3, 4, 3 );
            this.ingredientCombo.Name = StringTable.Get( 8509 );
            this.ingredientCombo.Size = new Size( 255, 23 );
            this.ingredientCombo.TabIndex = 4;
            this.ingredientCombo.SelectedIndexChanged += this.OnIgnoredEventB;
            // 
            // requiredLabel
            // 
            this.requiredLabel.AutoSize = true;
            this.requiredLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.requiredLabel.Location = new Point( 18, 102 );
            this.requiredLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.requiredLabel.Name = StringTable.Get( 8387 );
            this.requiredLabel.Size = new Size( 83, 15 );
            this.requiredLabel.TabIndex = 0;
            this.requiredLabel.Text = StringTable.Get( 8403 );
            // 
            // optionsLabel
            // 
            this.optionsLabel.AutoSize = true;
            this.optionsLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.optionsLabel.Location = new Point( 18, 29 );
            this.optionsLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.optionsLabel.Name = StringTable.Get( 8428 );
            this.optionsLabel.Size = new Size( 34, 15 );
            this.optionsLabel.TabIndex = 3;
            this.optionsLabel.Text = StringTable.Get( 14003 );
            // 
            // chanceLabel
            // 
            this.chanceLabel.AutoSize = true;
            this.chanceLabel.Font = new Font( StringTable.Get( 14013 ), 8.25f, FontStyle.Bold, GraphicsUnit.Point );
            this.chanceLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.chanceLabel.Location = new Point( 118, 75 );
            this.chanceLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.chanceLabel.Name = StringTable.Get( 8193 );
            this.chanceLabel.Size = new Size( 108, 13 );
            this.chanceLabel.TabIndex = 1;
            this.chanceLabel.Text = StringTable.Get( 10224 );
            // 
            // recipeCostLabel
            // 
            this.recipeCostLabel.AutoSize = true;
            this.recipeCostLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.recipeCostLabel.Location = new Point( 18, 75 );
            this.recipeCostLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.recipeCostLabel.Name = StringTable.Get( 8962 );
            this.recipeCostLabel.Size = new Size( 47, 15 );
            this.recipeCostLabel.TabIndex = 0;
            this.recipeCostLabel.Text = StringTable.Get( 8903 );
            // 
            // ingredientLabel
            // 
            this.ingredientLabel.AutoSize = false;
            this.ingredientLabel.Cursor = Cursors.Hand;
            this.ingredientLabel.Font = new Font( StringTable.Get( 14013 ), 15.75f, FontStyle.Regular, GraphicsUnit.Point );
            this.ingredientLabel.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.ingredientLabel.Location = new Point( 272, 39 );
            this.ingredientLabel.Margin = new Padding( 4, 0, 4, 0 );
            this.ingredientLabel.Name = StringTable.Get( 8873 );
            this.ingredientLabel.Size = new Size( 34, 30 );
            this.ingredientLabel.TabIndex = 5;
            this.ingredientLabel.Text = StringTable.Get( 13915 );
            this.ingredientLabel.Visible = false;
            this.ingredientLabel.Click += this.OnIgnoredEventA;
            // 
            // startButton
            // 
            this.startButton.Location = new Point( 500, 351 );
            this.startButton.Margin = new Padding( 4, 3, 4, 3 );
            this.startButton.Name = StringTable.Get( 8735 );
            this.startButton.Size = new Size( 130, 35 );
            this.startButton.TabIndex = 2;
            this.startButton.Text = StringTable.Get( 7639 );
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += this.OnIgnoredEventD;
            // 
            // stopButton
            // 
            this.stopButton.Location = new Point( 638, 351 );
            this.stopButton.Margin = new Padding( 4, 3, 4, 3 );
            this.stopButton.Name = StringTable.Get( 7641 );
            this.stopButton.Size = new Size( 130, 35 );
            this.stopButton.TabIndex = 3;
            this.stopButton.Text = StringTable.Get( 7659 );
            this.stopButton.UseVisualStyleBackColor = true;
            this.stopButton.Click += this.OnIgnoredEventE;
            // 
            // ingredientsListView
            // 
            this.ingredientsListView.BackColor = SystemColors.Window;
            this.ingredientsListView.Columns.AddRange( new ColumnHeader[] { this.ingredientNameColumn, this.ingredientCountColumn } );
            this.ingredientsListView.ForeColor = Color.FromArgb( 0, 0, 0 );
            this.ingredientsListView.FullRowSelect = true;
            this.ingredientsListView.Location = new Point( 16, 393 );
            this.ingredientsListView.Margin = new Padding( 4, 3, 4, 3 );
            this.ingredientsListView.Name = StringTable.Get( 7676 );
            this.ingredientsListView.Size = new Size( 751, 68 );
            this.ingredientsListView.TabIndex = 1;
            this.ingredientsListView.UseCompatibleStateImageBehavior = false;
            this.ingredientsListView.View = View.Details;
            // 
            // ingredientNameColumn
            // 
            this.ingredientNameColumn.Text = StringTable.Get( 12388 );
            this.ingredientNameColumn.Width = 228;
            // 
            // ingredientCountColumn
            // 
            this.ingredientCountColumn.Text = StringTable.Get( 7558 );
            this.ingredientCountColumn.Width = 500;
            // 
            // topPanel
            // 
            this.topPanel.BackColor = Color.Transparent;
            this.topPanel.Controls.Add( this.modePanel );
            this.topPanel.Controls.Add( this.bottomPanel );
            this.topPanel.Location = new Point( 351, 14 );
            this.topPanel.Margin = new Padding( 4, 3, 4, 3 );
            this.topPanel.Name = StringTable.Get( 7566 );
            this.topPanel.Size = new Size( 424, 331 );
            this.topPanel.TabIndex = 7;
            // 
            // modePanel
            // 
            this.modePanel.BackColor = Color.Transparent;
            this.modePanel.Dock = DockStyle.Fill;
            this.modePanel.Location = new Point( 0, 38 );
            this.modePanel.Margin = new Padding( 0 );
            this.modePanel.Name = StringTable.Get( 7581 );
            this.modePanel.Size = new Size( 424, 293 );
            this.modePanel.TabIndex = 1;
            // 
            // bottomPanel
            // 
            this.bottomPanel.BackColor = Color.Transparent;
            this.bottomPanel.Controls.Add( this.manualRadio );
            this.bottomPanel.Controls.Add( this.highRadio );
            this.bottomPanel.Controls.Add( this.lowRadio );
            this.bottomPanel.Dock = DockStyle.Top;
            this.bottomPanel.Location = new Point( 0, 0 );
            this.bottomPanel.Margin = new Padding( 4, 3, 4, 3 );
            this.bottomPanel.Name = StringTable.Get( 7599 );
            this.bottomPanel.Size = new Size( 424, 38 );
            this.bottomPanel.TabIndex = 0;
            // 
            // manualRadio
            // 
            this.manualRadio.AutoSize = true;
            this.manualRadio.Location = new Point( 235, 8 );
            this.manualRadio.Margin = new Padding( 0 );
            this.manualRadio.Name = StringTable.Get( 7606 );
            this.manualRadio.Size = new Size( 57, 30 );
            this.manualRadio.TabIndex = 2;
            this.manualRadio.Text = StringTable.Get( 12572 );
            this.manualRadio.CheckedChanged += this.OnIgnoredEventC;
            // 
            // highRadio
            // 
            this.highRadio.AutoSize = true;
            this.highRadio.Location = new Point( 135, 8 );
            this.highRadio.Margin = new Padding( 0 );
            this.highRadio.Name = StringTable.Get( 7494 );
            this.highRadio.Size = new Size( 59, 30 );
            this.highRadio.TabIndex = 1;
            this.highRadio.Text = StringTable.Get( 12503 );
            this.highRadio.CheckedChanged += this.OnIgnoredEventC;
            // 
            // lowRadio
            // 
            this.lowRadio.AutoSize = true;
            this.lowRadio.Checked = true;
            this.lowRadio.Location = new Point( 10, 8 );
            this.lowRadio.Margin = new Padding( 0 );
            this.lowRadio.Name = StringTable.Get( 7508 );
            this.lowRadio.Size = new Size( 96, 30 );
            this.lowRadio.TabIndex = 0;
            this.lowRadio.TabStop = true;
            this.lowRadio.Text = StringTable.Get( 12454 );
            this.lowRadio.CheckedChanged += this.OnIgnoredEventC;
            // 
            // Main
            // 
            this.AutoScaleDimensions = new SizeF( 7F, 15F );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add( this.mainTabControl );
            this.DoubleBuffered = true;
            this.Font = new Font( StringTable.Get( 14013 ), 9F, FontStyle.Regular, GraphicsUnit.Point );
            this.Margin = new Padding( 4, 3, 4, 3 );
            this.Name = StringTable.Get( 7513 );
            this.Size = new Size( 791, 503 );
            this.mainTabControl.ResumeLayout( false );
            this.craftingTab.ResumeLayout( false );
            this.settingsTab.ResumeLayout( false );
            this.filterGroup.ResumeLayout( false );
            this.filterGroup.PerformLayout();
            this.leftPanel.ResumeLayout( false );
            this.rightPanel.ResumeLayout( false );
            this.rightPanel.PerformLayout();
            this.statsTab.ResumeLayout( false );
            this.statsTab.PerformLayout();
            this.manufactureTab.ResumeLayout( false );
            this.attributesTab.ResumeLayout( false );
            this.attributeGroup.ResumeLayout( false );
            this.attributeGroup.PerformLayout();
            this.optionsGroup.ResumeLayout( false );
            this.progressGroup.ResumeLayout( false );
            this.progressGroup.PerformLayout();
            this.logGroup.ResumeLayout( false );
            this.ingredientsGroup.ResumeLayout( false );
            this.ingredientsGroup.PerformLayout();
            this.recipeTabControl.ResumeLayout( false );
            this.optionsTab.ResumeLayout( false );
            this.recipesTab.ResumeLayout( false );
            this.topPanel.ResumeLayout( false );
            this.bottomPanel.ResumeLayout( false );
            this.bottomPanel.PerformLayout();
            this.ResumeLayout( false );
        }
    }
}
