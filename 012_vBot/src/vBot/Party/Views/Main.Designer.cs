using System.ComponentModel;
using System.Windows.Forms;

namespace vBot.Party.Views;

public partial class Main : Core.Controls.DoubleBufferedControl
{
    private void InitializeComponent2()
    {
        toolTip = new ToolTip();
        mainTabs = new TabControl();
        generalTab = new TabPage();
        memberListView = new ListView();
        memberColumn1 = new ColumnHeader();
        memberColumn2 = new ColumnHeader();
        memberColumn3 = new ColumnHeader();
        memberColumn4 = new ColumnHeader();
        memberColumn5 = new ColumnHeader();
        contextMenu = new ContextMenuStrip();
        contextMenuItemOne = new ToolStripMenuItem();
        contextMenuItemTwo = new ToolStripMenuItem();
        toolStripMenuItem = new ToolStripMenuItem();
        memberListSpacer = new Label();
        leaderPanel = new Panel();
        primaryButton = new Button();
        leaderCaptionLabel = new Label();
        leaderNameLabel = new Label();
        optionsGroup = new GroupBox();
        hideDeadCheckBox = new CheckBox();
        autoJoinCheck = new CheckBox();
        sharedLootCheck = new CheckBox();
        settingsTab = new TabPage();
        generalSettingsGroup = new GroupBox();
        autoSaveCheckBox = new CheckBox();
        assistCheckBox = new CheckBox();
        settingsDividerLabel = new Label();
        settingsInfoLabel = new Label();
        hiddenLabelOne = new Label();
        hiddenLabelTwo = new Label();
        nameTextBox = new TextBox();
        lowManaCheckBox = new CheckBox();
        autoFollowCheck = new CheckBox();
        autoFollowCheckBox = new CheckBox();
        optionsNoteLabel = new Label();
        healThresholdCheckBox = new CheckBox();
        cureCheckBox = new CheckBox();
        reviveCheckBox = new CheckBox();
        groupAlertsCheck = new CheckBox();
        settingsLeftSpacer = new Label();
        lootPanel = new Panel();
        extraGroupBox = new GroupBox();
        extraListView = new ListView();
        extraColumn = new ColumnHeader();
        extraButtonPanel = new Panel();
        extraSpacer = new Label();
        lootGroupBox = new GroupBox();
        lootList = new ListView();
        lootColumn = new ColumnHeader();
        lootButtonPanel = new Panel();
        addLootButton = new Button();
        removeLootButton = new Button();
        settingsTopSpacer = new Label();
        buffGroupBox = new GroupBox();
        buffSelfCheckBox = new CheckBox();
        acceptInvitesCheck = new CheckBox();
        buffAllCheckBox = new CheckBox();
        partyTab = new TabPage();
        availableMembersListView = new ListView();
        availableColumn1 = new ColumnHeader();
        availableColumn2 = new ColumnHeader();
        availableColumn3 = new ColumnHeader();
        availableColumn4 = new ColumnHeader();
        availableColumn5 = new ColumnHeader();
        availableColumn6 = new ColumnHeader();
        availableColumn7 = new ColumnHeader();
        filterPanel = new Panel();
        nameSettingTextBox = new TextBox();
        groupTextBox = new TextBox();
        prefixCheckBox = new CheckBox();
        enableLoggingCheckBox = new CheckBox();
        filterDividerLabel = new Label();
        copyStatusButton = new Button();
        applyFilterButton = new Button();
        thresholdUpDown = new NumericUpDown();
        countUpDown = new NumericUpDown();
        groupComboBox = new ComboBox();
        filterTextBox = new TextBox();
        thresholdLabel = new Label();
        countLabel = new Label();
        groupLabel = new Label();
        filterLabel = new Label();
        buttonPanel = new Panel();
        addBuffButton = new Button();
        removeBuffButton = new Button();
        formButton = new Button();
        settingsButton = new Button();
        reformButton = new Button();
        joinButton = new Button();
        addButton = new Button();
        removeButton = new Button();
        statusLabel = new Label();
        masteryTab = new TabPage();
        automationGroup = new GroupBox();
        autoBuffCheckBox = new CheckBox();
        autoHealCheckBox = new CheckBox();
        autoStartCheckBox = new CheckBox();
        cellGroup = new GroupBox();
        cellInfoLabel = new Label();
        cellDescriptionLabel = new Label();
        visibilityButton = new Button();
        cellWidthLabel = new Label();
        cellWidthTextBox = new TextBox();
        cellSeparatorLabel = new Label();
        cellHeightTextBox = new TextBox();
        cellLabelCaption = new Label();
        labelTextBox = new TextBox();
        cellHintLabel = new Label();
        idLabel = new Label();
        idTextBox = new TextBox();
        enterIdButton = new Button();
        masteryGroup = new GroupBox();
        masteryPanel = new Panel();
        partyTab2 = new TabPage();
        availableGroup = new GroupBox();
        clearMembersButton = new Button();
        addSkillsButton = new Button();
        removeFromListButton = new Button();
        removeBuffedSkillButton = new Button();
        availableListView = new ListView();
        availableListColumn1 = new ColumnHeader();
        availableListColumn2 = new ColumnHeader();
        assignedSpacer = new Label();
        assignedGroup = new GroupBox();
        addGroupButton = new Button();
        refreshButton = new Button();
        removeMemberButton = new Button();
        assignedListView = new ListView();
        assignedColumn1 = new ColumnHeader();
        assignedColumn2 = new ColumnHeader();
        rightSpacer = new Label();
        optionsGroup2 = new GroupBox();
        activeSkillList = new ListView();
        activeSkillColumn = new ColumnHeader();
        contentPanel = new Panel();
        delayLabel = new Label();
        delayUpDown = new NumericUpDown();
        leftSpacer = new Label();
        skillsGroup = new GroupBox();
        skillListView = new ListView();
        skillColumn1 = new ColumnHeader();
        skillColumn2 = new ColumnHeader();
        skillContextMenu = new ContextMenuStrip();
        contextMenuItemThree = new ToolStripMenuItem();
        enabledPanel = new Panel();
        enabledCheckBox = new CheckBox();
        mainTabs.SuspendLayout();
        generalTab.SuspendLayout();
        contextMenu.SuspendLayout();
        leaderPanel.SuspendLayout();
        optionsGroup.SuspendLayout();
        settingsTab.SuspendLayout();
        generalSettingsGroup.SuspendLayout();
        lootPanel.SuspendLayout();
        extraGroupBox.SuspendLayout();
        extraButtonPanel.SuspendLayout();
        lootGroupBox.SuspendLayout();
        lootButtonPanel.SuspendLayout();
        buffGroupBox.SuspendLayout();
        partyTab.SuspendLayout();
        filterPanel.SuspendLayout();
        buttonPanel.SuspendLayout();
        masteryTab.SuspendLayout();
        partyTab2.SuspendLayout();
        availableGroup.SuspendLayout();
        assignedGroup.SuspendLayout();
        optionsGroup2.SuspendLayout();
        ((ISupportInitialize)delayUpDown).BeginInit();
        skillsGroup.SuspendLayout();
        skillContextMenu.SuspendLayout();
        enabledPanel.SuspendLayout();
        SuspendLayout();
        // 
        // mainTabs
        // 
        mainTabs.Controls.Add(generalTab);
        mainTabs.Controls.Add(settingsTab);
        mainTabs.Controls.Add(partyTab);
        mainTabs.Controls.Add(masteryTab);
        mainTabs.Controls.Add(partyTab2);
        mainTabs.Dock = DockStyle.Fill;
        mainTabs.ItemSize = new System.Drawing.Size(100, 24);
        mainTabs.Location = new System.Drawing.Point(0, 0);
        mainTabs.Margin = new Padding(4);
        mainTabs.Name = StringLookup.bum(45782);
        mainTabs.SelectedIndex = 0;
        mainTabs.SizeMode = TabSizeMode.Fixed;
        mainTabs.Size = new System.Drawing.Size(942, 584);
        mainTabs.TabIndex = 0;
        mainTabs.SelectedIndexChanged += OnTabSelected;
        // 
        // generalTab
        // 
        generalTab.BackColor = System.Drawing.Color.White;
        generalTab.Controls.Add(memberListView);
        generalTab.Controls.Add(memberListSpacer);
        generalTab.Controls.Add(leaderPanel);
        generalTab.Controls.Add(optionsGroup);
        generalTab.Location = new System.Drawing.Point(4, 28);
        generalTab.Margin = new Padding(4);
        generalTab.Name = StringLookup.bum(45742);
        generalTab.Padding = new Padding(4);
        generalTab.Size = new System.Drawing.Size(934, 552);
        generalTab.TabIndex = 0;
        generalTab.Text = StringLookup.bum(45758);
        // 
        // memberListView
        // 
        memberListView.BackColor = System.Drawing.Color.White;
        memberListView.BorderStyle = BorderStyle.None;
        memberListView.Columns.AddRange(new ColumnHeader[] { memberColumn1, memberColumn2, memberColumn3, memberColumn4, memberColumn5 });
        memberListView.ContextMenuStrip = contextMenu;
        memberListView.Dock = DockStyle.Fill;
        memberListView.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        memberListView.FullRowSelect = true;
        memberListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
        memberListView.Location = new System.Drawing.Point(4, 116);
        memberListView.Margin = new Padding(4);
        memberListView.HideSelection = false;
        memberListView.Name = StringLookup.bum(45748);
        memberListView.Size = new System.Drawing.Size(926, 392);
        memberListView.TabIndex = 0;
        memberListView.View = View.Details;
        // 
        // memberColumn1
        // 
        memberColumn1.Text = StringLookup.bum(45710);
        memberColumn1.Width = 158;
        // 
        // memberColumn2
        // 
        memberColumn2.Text = StringLookup.bum(45707);
        memberColumn2.Width = 47;
        // 
        // memberColumn3
        // 
        memberColumn3.Text = StringLookup.bum(45697);
        memberColumn3.Width = 145;
        // 
        // memberColumn4
        // 
        memberColumn4.Text = StringLookup.bum(45727);
        memberColumn4.Width = 208;
        // 
        // memberColumn5
        // 
        memberColumn5.Text = StringLookup.bum(45713);
        // 
        // contextMenu
        // 
        contextMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
        contextMenu.Items.AddRange(new ToolStripItem[] { contextMenuItemOne, contextMenuItemTwo, toolStripMenuItem });
        contextMenu.Name = StringLookup.bum(45674);
        contextMenu.Size = new System.Drawing.Size(177, 76);
        // 
        // contextMenuItemOne
        // 
        contextMenuItemOne.Enabled = false;
        contextMenuItemOne.Name = StringLookup.bum(45695);
        contextMenuItemOne.Size = new System.Drawing.Size(176, 24);
        contextMenuItemOne.Text = StringLookup.bum(45682);
        contextMenuItemOne.Click += LogMemberInfo;
        // 
        // contextMenuItemTwo
        // 
        contextMenuItemTwo.Enabled = false;
        contextMenuItemTwo.Name = StringLookup.bum(45641);
        contextMenuItemTwo.Size = new System.Drawing.Size(176, 24);
        contextMenuItemTwo.Text = StringLookup.bum(45635);
        contextMenuItemTwo.Click += OnPartyChanged;
        // 
        // toolStripMenuItem
        // 
        toolStripMenuItem.Name = StringLookup.bum(45657);
        toolStripMenuItem.Size = new System.Drawing.Size(176, 24);
        toolStripMenuItem.Text = StringLookup.bum(45606);
        toolStripMenuItem.Click += OnMemberSelected;
        // 
        // memberListSpacer
        // 
        memberListSpacer.Dock = DockStyle.Top;
        memberListSpacer.Location = new System.Drawing.Point(4, 104);
        memberListSpacer.Margin = new Padding(4);
        memberListSpacer.Name = StringLookup.bum(45622);
        memberListSpacer.Size = new System.Drawing.Size(926, 12);
        memberListSpacer.TabIndex = 9;
        // 
        // leaderPanel
        // 
        leaderPanel.BackColor = System.Drawing.Color.Transparent;
        leaderPanel.Controls.Add(primaryButton);
        leaderPanel.Controls.Add(leaderCaptionLabel);
        leaderPanel.Controls.Add(leaderNameLabel);
        leaderPanel.Dock = DockStyle.Bottom;
        leaderPanel.Location = new System.Drawing.Point(4, 508);
        leaderPanel.Margin = new Padding(4);
        leaderPanel.Name = StringLookup.bum(45577);
        leaderPanel.Padding = new Padding(8);
        leaderPanel.Size = new System.Drawing.Size(926, 40);
        leaderPanel.TabIndex = 8;
        // 
        // primaryButton
        // 
        primaryButton.Dock = DockStyle.Right;
        primaryButton.Enabled = false;
        primaryButton.ForeColor = System.Drawing.Color.White;
        primaryButton.Location = new System.Drawing.Point(797, 8);
        primaryButton.Margin = new Padding(4);
        primaryButton.Name = StringLookup.bum(45568);
        primaryButton.Size = new System.Drawing.Size(121, 24);
        primaryButton.TabIndex = 2;
        primaryButton.Text = StringLookup.bum(45590);
        primaryButton.Click += OnPartyChanged;
        // 
        // leaderCaptionLabel
        // 
        leaderCaptionLabel.BackColor = System.Drawing.Color.Transparent;
        leaderCaptionLabel.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F, System.Drawing.FontStyle.Bold);
        leaderCaptionLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        leaderCaptionLabel.Location = new System.Drawing.Point(4, 10);
        leaderCaptionLabel.Margin = new Padding(4, 0, 4, 0);
        leaderCaptionLabel.Name = StringLookup.bum(46051);
        leaderCaptionLabel.Size = new System.Drawing.Size(76, 19);
        leaderCaptionLabel.TabIndex = 1;
        leaderCaptionLabel.Text = StringLookup.bum(46074);
        // 
        // leaderNameLabel
        // 
        leaderNameLabel.BackColor = System.Drawing.Color.Transparent;
        leaderNameLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        leaderNameLabel.Location = new System.Drawing.Point(88, 11);
        leaderNameLabel.Margin = new Padding(4, 0, 4, 0);
        leaderNameLabel.Name = StringLookup.bum(46066);
        leaderNameLabel.Size = new System.Drawing.Size(179, 18);
        leaderNameLabel.TabIndex = 1;
        leaderNameLabel.Text = StringLookup.bum(46020);
        // 
        // optionsGroup
        // 
        optionsGroup.BackColor = System.Drawing.Color.Transparent;
        optionsGroup.Controls.Add(hideDeadCheckBox);
        optionsGroup.Controls.Add(autoJoinCheck);
        optionsGroup.Controls.Add(sharedLootCheck);
        optionsGroup.Dock = DockStyle.Top;
        optionsGroup.Enabled = false;
        optionsGroup.Location = new System.Drawing.Point(4, 4);
        optionsGroup.Margin = new Padding(4);
        optionsGroup.Name = StringLookup.bum(46037);
        optionsGroup.Padding = new Padding(4, 12, 4, 4);
        optionsGroup.Size = new System.Drawing.Size(926, 115);
        optionsGroup.TabIndex = 7;
        optionsGroup.TabStop = false;
        optionsGroup.Text = StringLookup.bum(45990);
        // 
        // hideDeadCheckBox
        // 
        hideDeadCheckBox.BackColor = System.Drawing.Color.Transparent;
        hideDeadCheckBox.Enabled = false;
        hideDeadCheckBox.Location = new System.Drawing.Point(179, 39);
        hideDeadCheckBox.Margin = new Padding(0);
        hideDeadCheckBox.Name = StringLookup.bum(46005);
        hideDeadCheckBox.AutoSize = true;
        hideDeadCheckBox.Size = new System.Drawing.Size(160, 24);
        hideDeadCheckBox.TabIndex = 6;
        hideDeadCheckBox.Text = StringLookup.bum(45978);
        hideDeadCheckBox.UseVisualStyleBackColor = false;
        hideDeadCheckBox.CheckedChanged += SaveLootSettings;
        // 
        // autoJoinCheck
        // 
        autoJoinCheck.BackColor = System.Drawing.Color.Transparent;
        autoJoinCheck.Enabled = false;
        autoJoinCheck.Location = new System.Drawing.Point(16, 68);
        autoJoinCheck.Margin = new Padding(0);
        autoJoinCheck.Name = StringLookup.bum(45924);
        autoJoinCheck.AutoSize = true;
        autoJoinCheck.Size = new System.Drawing.Size(150, 24);
        autoJoinCheck.TabIndex = 5;
        autoJoinCheck.Text = StringLookup.bum(45903);
        autoJoinCheck.UseVisualStyleBackColor = false;
        autoJoinCheck.CheckedChanged += SaveLootSettings;
        // 
        // sharedLootCheck
        // 
        sharedLootCheck.BackColor = System.Drawing.Color.Transparent;
        sharedLootCheck.Enabled = false;
        sharedLootCheck.Location = new System.Drawing.Point(16, 39);
        sharedLootCheck.Margin = new Padding(0);
        sharedLootCheck.Name = StringLookup.bum(45919);
        sharedLootCheck.AutoSize = true;
        sharedLootCheck.Size = new System.Drawing.Size(150, 24);
        sharedLootCheck.TabIndex = 5;
        sharedLootCheck.Text = StringLookup.bum(45856);
        sharedLootCheck.UseVisualStyleBackColor = false;
        sharedLootCheck.CheckedChanged += SaveLootSettings;
        // 
        // settingsTab
        // 
        settingsTab.BackColor = System.Drawing.Color.White;
        settingsTab.Controls.Add(generalSettingsGroup);
        settingsTab.Controls.Add(settingsLeftSpacer);
        settingsTab.Controls.Add(lootPanel);
        settingsTab.Controls.Add(settingsTopSpacer);
        settingsTab.Controls.Add(buffGroupBox);
        settingsTab.Location = new System.Drawing.Point(4, 28);
        settingsTab.Margin = new Padding(4);
        settingsTab.Name = StringLookup.bum(45879);
        settingsTab.Padding = new Padding(4);
        settingsTab.Size = new System.Drawing.Size(934, 552);
        settingsTab.TabIndex = 1;
        settingsTab.Text = StringLookup.bum(45835);
        // 
        // generalSettingsGroup
        // 
        generalSettingsGroup.BackColor = System.Drawing.Color.Transparent;
        generalSettingsGroup.Controls.Add(autoSaveCheckBox);
        generalSettingsGroup.Controls.Add(assistCheckBox);
        generalSettingsGroup.Controls.Add(settingsDividerLabel);
        generalSettingsGroup.Controls.Add(hiddenLabelOne);
        generalSettingsGroup.Controls.Add(hiddenLabelTwo);
        generalSettingsGroup.Controls.Add(nameTextBox);
        generalSettingsGroup.Controls.Add(lowManaCheckBox);
        generalSettingsGroup.Controls.Add(autoFollowCheck);
        generalSettingsGroup.Controls.Add(autoFollowCheckBox);
        generalSettingsGroup.Controls.Add(optionsNoteLabel);
        generalSettingsGroup.Controls.Add(healThresholdCheckBox);
        generalSettingsGroup.Controls.Add(cureCheckBox);
        generalSettingsGroup.Controls.Add(reviveCheckBox);
        generalSettingsGroup.Controls.Add(groupAlertsCheck);
        generalSettingsGroup.Dock = DockStyle.Fill;
        generalSettingsGroup.Location = new System.Drawing.Point(292, 116);
        generalSettingsGroup.Margin = new Padding(4);
        generalSettingsGroup.Name = StringLookup.bum(45854);
        generalSettingsGroup.Padding = new Padding(4, 12, 4, 4);
        generalSettingsGroup.Size = new System.Drawing.Size(638, 432);
        generalSettingsGroup.TabIndex = 11;
        generalSettingsGroup.TabStop = false;
        generalSettingsGroup.Text = StringLookup.bum(45840);
        // 
        // autoSaveCheckBox
        // 
        autoSaveCheckBox.AutoSize = true;
        autoSaveCheckBox.BackColor = System.Drawing.Color.Transparent;
        autoSaveCheckBox.Location = new System.Drawing.Point(351, 36);
        autoSaveCheckBox.Margin = new Padding(0);
        autoSaveCheckBox.Name = StringLookup.bum(48353);
        autoSaveCheckBox.Size = new System.Drawing.Size(239, 30);
        autoSaveCheckBox.TabIndex = 20;
        autoSaveCheckBox.Text = StringLookup.bum(48334);
        autoSaveCheckBox.UseVisualStyleBackColor = false;
        autoSaveCheckBox.CheckedChanged += HandleAutoSaveCheckChanged;
        // 
        // settingsDividerLabel
        // 
        settingsDividerLabel.Location = new System.Drawing.Point(331, 30);
        settingsDividerLabel.Margin = new Padding(4);
        settingsDividerLabel.Name = StringLookup.bum(48337);
        settingsDividerLabel.Size = new System.Drawing.Size(12, 200);
        settingsDividerLabel.TabIndex = 19;
        // 
        // settingsInfoLabel
        // 
        settingsInfoLabel.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
        settingsInfoLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        settingsInfoLabel.Location = new System.Drawing.Point(351, 160);
        settingsInfoLabel.Margin = new Padding(4, 0, 4, 0);
        settingsInfoLabel.Name = StringLookup.bum(48293);
        settingsInfoLabel.Size = new System.Drawing.Size(275, 130);
        settingsInfoLabel.TabIndex = 16;
        settingsInfoLabel.Text = StringLookup.bum(48311);
        // 
        // hiddenLabelOne
        // 
        hiddenLabelOne.Location = new System.Drawing.Point(0, 0);
        hiddenLabelOne.Margin = new Padding(0);
        hiddenLabelOne.Name = StringLookup.bum(48141);
        hiddenLabelOne.Size = new System.Drawing.Size(0, 0);
        hiddenLabelOne.TabIndex = 15;
        hiddenLabelOne.Visible = false;
        // 
        // hiddenLabelTwo
        // 
        hiddenLabelTwo.Location = new System.Drawing.Point(0, 0);
        hiddenLabelTwo.Margin = new Padding(0);
        hiddenLabelTwo.Name = StringLookup.bum(48128);
        hiddenLabelTwo.Size = new System.Drawing.Size(0, 0);
        hiddenLabelTwo.TabIndex = 15;
        hiddenLabelTwo.Visible = false;
        // 
        // nameTextBox
        // 
        nameTextBox.BackColor = System.Drawing.Color.FromArgb(232, 232, 232);
        nameTextBox.Location = new System.Drawing.Point(521, 68);
        nameTextBox.Margin = new Padding(4);
        nameTextBox.MaxLength = 32767;
        nameTextBox.Multiline = false;
        nameTextBox.Name = StringLookup.bum(48155);
        nameTextBox.Size = new System.Drawing.Size(106, 25);
        nameTextBox.TabIndex = 14;
        nameTextBox.TextAlign = HorizontalAlignment.Left;
        nameTextBox.ReadOnly = false;
        // 
        // lowManaCheckBox
        // 
        lowManaCheckBox.AutoSize = true;
        lowManaCheckBox.BackColor = System.Drawing.Color.Transparent;
        lowManaCheckBox.Location = new System.Drawing.Point(351, 66);
        lowManaCheckBox.Margin = new Padding(0);
        lowManaCheckBox.Name = StringLookup.bum(48639);
        lowManaCheckBox.Size = new System.Drawing.Size(167, 30);
        lowManaCheckBox.TabIndex = 13;
        lowManaCheckBox.Text = StringLookup.bum(48576);
        lowManaCheckBox.UseVisualStyleBackColor = false;
        lowManaCheckBox.CheckedChanged += OnOptionCheckedChanged;
        // 
        // assistCheckBox
        // 
        assistCheckBox.AutoSize = true;
        assistCheckBox.BackColor = System.Drawing.Color.Transparent;
        assistCheckBox.Location = new System.Drawing.Point(370, 96);
        assistCheckBox.Margin = new Padding(0);
        assistCheckBox.Name = StringLookup.bum(48552);
        assistCheckBox.Size = new System.Drawing.Size(200, 30);
        assistCheckBox.TabIndex = 21;
        assistCheckBox.Text = StringLookup.bum(48522);
        assistCheckBox.UseVisualStyleBackColor = false;
        assistCheckBox.CheckedChanged += OnOptionCheckedChanged;
        // 
        // autoFollowCheck
        // 
        autoFollowCheck.AutoSize = true;
        autoFollowCheck.BackColor = System.Drawing.Color.Transparent;
        autoFollowCheck.Location = new System.Drawing.Point(25, 180);
        autoFollowCheck.Margin = new Padding(0);
        autoFollowCheck.Name = StringLookup.bum(48528);
        autoFollowCheck.Size = new System.Drawing.Size(219, 30);
        autoFollowCheck.TabIndex = 12;
        autoFollowCheck.Text = StringLookup.bum(48504);
        autoFollowCheck.UseVisualStyleBackColor = false;
        autoFollowCheck.CheckedChanged += OnOptionCheckedChanged;
        // 
        // autoFollowCheckBox
        // 
        autoFollowCheckBox.AutoSize = true;
        autoFollowCheckBox.BackColor = System.Drawing.Color.Transparent;
        autoFollowCheckBox.Location = new System.Drawing.Point(25, 151);
        autoFollowCheckBox.Margin = new Padding(0);
        autoFollowCheckBox.Name = StringLookup.bum(48472);
        autoFollowCheckBox.Size = new System.Drawing.Size(267, 30);
        autoFollowCheckBox.TabIndex = 10;
        autoFollowCheckBox.Text = StringLookup.bum(48419);
        autoFollowCheckBox.UseVisualStyleBackColor = false;
        autoFollowCheckBox.CheckedChanged += OnOptionCheckedChanged;
        // 
        // optionsNoteLabel
        // 
        optionsNoteLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        optionsNoteLabel.Location = new System.Drawing.Point(25, 210);
        optionsNoteLabel.Margin = new Padding(4, 0, 4, 0);
        optionsNoteLabel.Name = StringLookup.bum(48409);
        optionsNoteLabel.Size = new System.Drawing.Size(236, 22);
        optionsNoteLabel.TabIndex = 11;
        optionsNoteLabel.Text = StringLookup.bum(48400);
        // 
        // healThresholdCheckBox
        // 
        healThresholdCheckBox.AutoSize = true;
        healThresholdCheckBox.BackColor = System.Drawing.Color.Transparent;
        healThresholdCheckBox.Location = new System.Drawing.Point(25, 122);
        healThresholdCheckBox.Margin = new Padding(0);
        healThresholdCheckBox.Name = StringLookup.bum(48887);
        healThresholdCheckBox.Size = new System.Drawing.Size(282, 30);
        healThresholdCheckBox.TabIndex = 9;
        healThresholdCheckBox.Text = StringLookup.bum(48835);
        healThresholdCheckBox.UseVisualStyleBackColor = false;
        healThresholdCheckBox.CheckedChanged += OnOptionCheckedChanged;
        // 
        // cureCheckBox
        // 
        cureCheckBox.AutoSize = true;
        cureCheckBox.BackColor = System.Drawing.Color.Transparent;
        cureCheckBox.Location = new System.Drawing.Point(25, 94);
        cureCheckBox.Margin = new Padding(0);
        cureCheckBox.Name = StringLookup.bum(48801);
        cureCheckBox.Size = new System.Drawing.Size(178, 30);
        cureCheckBox.TabIndex = 8;
        cureCheckBox.Text = StringLookup.bum(48816);
        cureCheckBox.UseVisualStyleBackColor = false;
        cureCheckBox.CheckedChanged += OnOptionCheckedChanged;
        // 
        // reviveCheckBox
        // 
        reviveCheckBox.AutoSize = true;
        reviveCheckBox.BackColor = System.Drawing.Color.Transparent;
        reviveCheckBox.Location = new System.Drawing.Point(25, 65);
        reviveCheckBox.Margin = new Padding(0);
        reviveCheckBox.Name = StringLookup.bum(48794);
        reviveCheckBox.Size = new System.Drawing.Size(257, 30);
        reviveCheckBox.TabIndex = 7;
        reviveCheckBox.Text = StringLookup.bum(48742);
        reviveCheckBox.UseVisualStyleBackColor = false;
        reviveCheckBox.CheckedChanged += OnOptionCheckedChanged;
        // 
        // groupAlertsCheck
        // 
        groupAlertsCheck.AutoSize = true;
        groupAlertsCheck.BackColor = System.Drawing.Color.Transparent;
        groupAlertsCheck.Location = new System.Drawing.Point(25, 36);
        groupAlertsCheck.Margin = new Padding(0);
        groupAlertsCheck.Name = StringLookup.bum(48710);
        groupAlertsCheck.Size = new System.Drawing.Size(179, 30);
        groupAlertsCheck.TabIndex = 6;
        groupAlertsCheck.Text = StringLookup.bum(48725);
        groupAlertsCheck.UseVisualStyleBackColor = false;
        groupAlertsCheck.CheckedChanged += OnOptionCheckedChanged;
        // 
        // settingsLeftSpacer
        // 
        settingsLeftSpacer.Dock = DockStyle.Left;
        settingsLeftSpacer.Location = new System.Drawing.Point(280, 116);
        settingsLeftSpacer.Margin = new Padding(4);
        settingsLeftSpacer.Name = StringLookup.bum(48673);
        settingsLeftSpacer.Size = new System.Drawing.Size(12, 432);
        settingsLeftSpacer.TabIndex = 16;
        // 
        // lootPanel
        // 
        lootPanel.Controls.Add(lootGroupBox);
        lootPanel.Dock = DockStyle.Left;
        lootPanel.Location = new System.Drawing.Point(4, 116);
        lootPanel.Margin = new Padding(4);
        lootPanel.Name = StringLookup.bum(48692);
        lootPanel.Size = new System.Drawing.Size(276, 432);
        lootPanel.TabIndex = 14;
        // 
        // extraGroupBox
        // 
        extraGroupBox.BackColor = System.Drawing.Color.Transparent;
        extraGroupBox.Dock = DockStyle.Fill;
        extraGroupBox.Location = new System.Drawing.Point(0, 236);
        extraGroupBox.Margin = new Padding(4);
        extraGroupBox.Name = StringLookup.bum(48691);
        extraGroupBox.Padding = new Padding(1, 10, 1, 1);
        extraGroupBox.Size = new System.Drawing.Size(276, 196);
        extraGroupBox.TabIndex = 13;
        extraGroupBox.TabStop = false;
        extraGroupBox.Text = StringLookup.bum(48645);
        extraGroupBox.Visible = false;
        // 
        // extraListView
        // 
        extraListView.BackColor = System.Drawing.Color.White;
        extraListView.BorderStyle = BorderStyle.None;
        extraListView.Columns.AddRange(new ColumnHeader[] { extraColumn });
        extraListView.Dock = DockStyle.Fill;
        extraListView.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        extraListView.FullRowSelect = true;
        extraListView.HeaderStyle = ColumnHeaderStyle.None;
        extraListView.Location = new System.Drawing.Point(1, 30);
        extraListView.Margin = new Padding(4);
        extraListView.HideSelection = false;
        extraListView.Name = StringLookup.bum(48663);
        extraListView.Size = new System.Drawing.Size(274, 124);
        extraListView.TabIndex = 18;
        extraListView.View = View.Details;
        // 
        // extraColumn
        // 
        extraColumn.Width = 206;
        // 
        // extraButtonPanel
        // 
        extraButtonPanel.BackColor = System.Drawing.Color.Transparent;
        extraButtonPanel.Dock = DockStyle.Bottom;
        extraButtonPanel.Location = new System.Drawing.Point(1, 154);
        extraButtonPanel.Margin = new Padding(4);
        extraButtonPanel.Name = StringLookup.bum(49122);
        extraButtonPanel.Size = new System.Drawing.Size(274, 41);
        extraButtonPanel.TabIndex = 10;
        // 
        // extraSpacer
        // 
        extraSpacer.Dock = DockStyle.Top;
        extraSpacer.Location = new System.Drawing.Point(0, 170);
        extraSpacer.Margin = new Padding(4);
        extraSpacer.Name = StringLookup.bum(49145);
        extraSpacer.Size = new System.Drawing.Size(276, 12);
        extraSpacer.TabIndex = 13;
        // 
        // lootGroupBox
        // 
        lootGroupBox.BackColor = System.Drawing.Color.Transparent;
        lootGroupBox.Controls.Add(lootList);
        lootGroupBox.Controls.Add(lootButtonPanel);
        lootGroupBox.Dock = DockStyle.Fill;
        lootGroupBox.Location = new System.Drawing.Point(0, 0);
        lootGroupBox.Margin = new Padding(4);
        lootGroupBox.Name = StringLookup.bum(49100);
        lootGroupBox.Padding = new Padding(1, 10, 1, 1);
        lootGroupBox.Size = new System.Drawing.Size(276, 170);
        lootGroupBox.TabIndex = 12;
        lootGroupBox.TabStop = false;
        lootGroupBox.Text = StringLookup.bum(49094);
        // 
        // lootList
        // 
        lootList.BackColor = System.Drawing.Color.White;
        lootList.BorderStyle = BorderStyle.None;
        lootList.Columns.AddRange(new ColumnHeader[] { lootColumn });
        lootList.Dock = DockStyle.Fill;
        lootList.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        lootList.FullRowSelect = true;
        lootList.HeaderStyle = ColumnHeaderStyle.None;
        lootList.Location = new System.Drawing.Point(1, 30);
        lootList.Margin = new Padding(4);
        lootList.HideSelection = false;
        lootList.Name = StringLookup.bum(49114);
        lootList.Size = new System.Drawing.Size(274, 152);
        lootList.TabIndex = 17;
        lootList.View = View.Details;
        // 
        // lootColumn
        // 
        lootColumn.Width = 206;
        // 
        // lootButtonPanel
        // 
        lootButtonPanel.BackColor = System.Drawing.Color.Transparent;
        lootButtonPanel.Controls.Add(addLootButton);
        lootButtonPanel.Controls.Add(removeLootButton);
        lootButtonPanel.Dock = DockStyle.Bottom;
        lootButtonPanel.Location = new System.Drawing.Point(1, 182);
        lootButtonPanel.Margin = new Padding(4);
        lootButtonPanel.Name = StringLookup.bum(49064);
        lootButtonPanel.Size = new System.Drawing.Size(274, 41);
        lootButtonPanel.TabIndex = 17;
        // 
        // addLootButton
        // 
        addLootButton.Location = new System.Drawing.Point(6, 5);
        addLootButton.Margin = new Padding(4);
        addLootButton.Name = StringLookup.bum(49063);
        addLootButton.Size = new System.Drawing.Size(102, 29);
        addLootButton.TabIndex = 10;
        addLootButton.Text = StringLookup.bum(49073);
        addLootButton.Click += AddLootItem;
        // 
        // removeLootButton
        // 
        removeLootButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        removeLootButton.Location = new System.Drawing.Point(172, 5);
        removeLootButton.Margin = new Padding(4);
        removeLootButton.Name = StringLookup.bum(49037);
        removeLootButton.Size = new System.Drawing.Size(98, 29);
        removeLootButton.TabIndex = 10;
        removeLootButton.Text = StringLookup.bum(49044);
        removeLootButton.Click += RemoveLootItem;
        // 
        // settingsTopSpacer
        // 
        settingsTopSpacer.Dock = DockStyle.Top;
        settingsTopSpacer.Location = new System.Drawing.Point(4, 104);
        settingsTopSpacer.Margin = new Padding(4);
        settingsTopSpacer.Name = StringLookup.bum(49043);
        settingsTopSpacer.Size = new System.Drawing.Size(926, 12);
        settingsTopSpacer.TabIndex = 15;
        // 
        // buffGroupBox
        // 
        buffGroupBox.BackColor = System.Drawing.Color.Transparent;
        buffGroupBox.Controls.Add(buffSelfCheckBox);
        buffGroupBox.Controls.Add(acceptInvitesCheck);
        buffGroupBox.Controls.Add(buffAllCheckBox);
        buffGroupBox.Dock = DockStyle.Top;
        buffGroupBox.Location = new System.Drawing.Point(4, 4);
        buffGroupBox.Margin = new Padding(4);
        buffGroupBox.Name = StringLookup.bum(48998);
        buffGroupBox.Padding = new Padding(4, 12, 4, 4);
        buffGroupBox.Size = new System.Drawing.Size(926, 100);
        buffGroupBox.TabIndex = 8;
        buffGroupBox.TabStop = false;
        buffGroupBox.Text = StringLookup.bum(49011);
        // 
        // buffSelfCheckBox
        // 
        buffSelfCheckBox.AutoSize = true;
        buffSelfCheckBox.BackColor = System.Drawing.Color.Transparent;
        buffSelfCheckBox.Checked = true;
        buffSelfCheckBox.CheckState = CheckState.Checked;
        buffSelfCheckBox.Location = new System.Drawing.Point(179, 31);
        buffSelfCheckBox.Margin = new Padding(0);
        buffSelfCheckBox.Name = StringLookup.bum(48958);
        buffSelfCheckBox.Size = new System.Drawing.Size(145, 30);
        buffSelfCheckBox.TabIndex = 6;
        buffSelfCheckBox.Text = StringLookup.bum(48896);
        buffSelfCheckBox.UseVisualStyleBackColor = false;
        buffSelfCheckBox.CheckedChanged += SaveGeneralSettings;
        // 
        // acceptInvitesCheck
        // 
        acceptInvitesCheck.AutoSize = true;
        acceptInvitesCheck.BackColor = System.Drawing.Color.Transparent;
        acceptInvitesCheck.Location = new System.Drawing.Point(16, 60);
        acceptInvitesCheck.Margin = new Padding(0);
        acceptInvitesCheck.Name = StringLookup.bum(47338);
        acceptInvitesCheck.Size = new System.Drawing.Size(138, 30);
        acceptInvitesCheck.TabIndex = 5;
        acceptInvitesCheck.Text = StringLookup.bum(47345);
        acceptInvitesCheck.UseVisualStyleBackColor = false;
        acceptInvitesCheck.CheckedChanged += SaveGeneralSettings;
        // 
        // buffAllCheckBox
        // 
        buffAllCheckBox.AutoSize = true;
        buffAllCheckBox.BackColor = System.Drawing.Color.Transparent;
        buffAllCheckBox.Checked = true;
        buffAllCheckBox.CheckState = CheckState.Checked;
        buffAllCheckBox.Location = new System.Drawing.Point(16, 31);
        buffAllCheckBox.Margin = new Padding(0);
        buffAllCheckBox.Name = StringLookup.bum(47301);
        buffAllCheckBox.Size = new System.Drawing.Size(135, 30);
        buffAllCheckBox.TabIndex = 5;
        buffAllCheckBox.Text = StringLookup.bum(47315);
        buffAllCheckBox.UseVisualStyleBackColor = false;
        buffAllCheckBox.CheckedChanged += SaveGeneralSettings;
        // 
        // partyTab
        // 
        partyTab.BackColor = System.Drawing.Color.White;
        partyTab.Controls.Add(availableMembersListView);
        partyTab.Controls.Add(filterPanel);
        partyTab.Controls.Add(buttonPanel);
        partyTab.Location = new System.Drawing.Point(4, 28);
        partyTab.Margin = new Padding(4);
        partyTab.Name = StringLookup.bum(47269);
        partyTab.Padding = new Padding(4);
        partyTab.Size = new System.Drawing.Size(934, 552);
        partyTab.TabIndex = 2;
        partyTab.Text = StringLookup.bum(47285);
        // 
        // availableMembersListView
        // 
        availableMembersListView.BackColor = System.Drawing.Color.White;
        availableMembersListView.BorderStyle = BorderStyle.None;
        availableMembersListView.Columns.AddRange(new ColumnHeader[] { availableColumn1, availableColumn2, availableColumn3, availableColumn4, availableColumn5, availableColumn6, availableColumn7 });
        availableMembersListView.Dock = DockStyle.Fill;
        availableMembersListView.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        availableMembersListView.FullRowSelect = true;
        availableMembersListView.Location = new System.Drawing.Point(4, 63);
        availableMembersListView.Margin = new Padding(4);
        availableMembersListView.HideSelection = false;
        availableMembersListView.Name = StringLookup.bum(47236);
        availableMembersListView.GridLines = true;
        availableMembersListView.Size = new System.Drawing.Size(926, 421);
        availableMembersListView.TabIndex = 15;
        availableMembersListView.View = View.Details;
        // 
        // availableColumn1
        // 
        availableColumn1.Text = StringLookup.bum(47252);
        availableColumn1.Width = 47;
        // 
        // availableColumn2
        // 
        availableColumn2.Text = StringLookup.bum(47255);
        availableColumn2.TextAlign = HorizontalAlignment.Center;
        availableColumn2.Width = 64;
        // 
        // availableColumn3
        // 
        availableColumn3.Text = StringLookup.bum(45710);
        availableColumn3.TextAlign = HorizontalAlignment.Center;
        availableColumn3.Width = 100;
        // 
        // availableColumn4
        // 
        availableColumn4.Text = StringLookup.bum(47212);
        availableColumn4.Width = 321;
        // 
        // availableColumn5
        // 
        availableColumn5.Text = StringLookup.bum(47210);
        // 
        // availableColumn6
        // 
        availableColumn6.Text = StringLookup.bum(47202);
        // 
        // availableColumn7
        // 
        availableColumn7.Text = StringLookup.bum(47225);
        availableColumn7.Width = 56;
        // 
        // filterPanel
        // 
        filterPanel.BackColor = System.Drawing.Color.Transparent;
        filterPanel.Controls.Add(filterDividerLabel);
        filterPanel.Controls.Add(copyStatusButton);
        filterPanel.Controls.Add(applyFilterButton);
        filterPanel.Controls.Add(thresholdUpDown);
        filterPanel.Controls.Add(countUpDown);
        filterPanel.Controls.Add(groupComboBox);
        filterPanel.Controls.Add(filterTextBox);
        filterPanel.Controls.Add(thresholdLabel);
        filterPanel.Controls.Add(countLabel);
        filterPanel.Controls.Add(groupLabel);
        filterPanel.Controls.Add(filterLabel);
        filterPanel.Dock = DockStyle.Top;
        filterPanel.Location = new System.Drawing.Point(4, 4);
        filterPanel.Margin = new Padding(4);
        filterPanel.Name = StringLookup.bum(47223);
        filterPanel.Size = new System.Drawing.Size(926, 59);
        filterPanel.TabIndex = 16;
        // 
        // enableLoggingCheckBox
        // 
        enableLoggingCheckBox.AutoSize = false;
        enableLoggingCheckBox.BackColor = System.Drawing.Color.Transparent;
        enableLoggingCheckBox.Location = new System.Drawing.Point(10, 150);
        enableLoggingCheckBox.Margin = new Padding(0);
        enableLoggingCheckBox.Name = StringLookup.bum(47173);
        enableLoggingCheckBox.Size = new System.Drawing.Size(190, 25);
        enableLoggingCheckBox.TabIndex = 9;
        enableLoggingCheckBox.Text = StringLookup.bum(47184);
        enableLoggingCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        enableLoggingCheckBox.UseVisualStyleBackColor = false;
        enableLoggingCheckBox.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        enableLoggingCheckBox.CheckedChanged += HandleDebugCheckChanged;
        // 
        // groupTextBox
        // 
        groupTextBox.Location = new System.Drawing.Point(205, 150);
        groupTextBox.Margin = new Padding(4);
        groupTextBox.MaxLength = 64;
        groupTextBox.Multiline = false;
        groupTextBox.Name = StringLookup.bum(47161);
        groupTextBox.Size = new System.Drawing.Size(283, 25);
        groupTextBox.TabIndex = 10;
        groupTextBox.TextAlign = HorizontalAlignment.Left;
        groupTextBox.ReadOnly = false;
        groupTextBox.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        groupTextBox.TextChanged += SaveGroupSetting;
        // 
        // prefixCheckBox
        // 
        prefixCheckBox.AutoSize = false;
        prefixCheckBox.BackColor = System.Drawing.Color.Transparent;
        prefixCheckBox.Location = new System.Drawing.Point(10, 186);
        prefixCheckBox.Margin = new Padding(0);
        prefixCheckBox.Name = StringLookup.bum(47115);
        prefixCheckBox.Size = new System.Drawing.Size(190, 25);
        prefixCheckBox.TabIndex = 11;
        prefixCheckBox.Text = StringLookup.bum(47127);
        prefixCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        prefixCheckBox.UseVisualStyleBackColor = false;
        prefixCheckBox.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        prefixCheckBox.CheckedChanged += HandleAutoBuffCheckChanged;
        // 
        // nameSettingTextBox
        // 
        nameSettingTextBox.Location = new System.Drawing.Point(205, 186);
        nameSettingTextBox.Margin = new Padding(4);
        nameSettingTextBox.MaxLength = 64;
        nameSettingTextBox.Multiline = false;
        nameSettingTextBox.Name = StringLookup.bum(47609);
        nameSettingTextBox.Size = new System.Drawing.Size(283, 25);
        nameSettingTextBox.TabIndex = 12;
        nameSettingTextBox.TextAlign = HorizontalAlignment.Left;
        nameSettingTextBox.ReadOnly = false;
        nameSettingTextBox.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        nameSettingTextBox.TextChanged += SaveNameSetting;
        // 
        // filterDividerLabel
        // 
        filterDividerLabel.Location = new System.Drawing.Point(19, 51);
        filterDividerLabel.Margin = new Padding(4);
        filterDividerLabel.Name = StringLookup.bum(47556);
        filterDividerLabel.Size = new System.Drawing.Size(884, 12);
        filterDividerLabel.TabIndex = 14;
        // 
        // copyStatusButton
        // 
        copyStatusButton.Location = new System.Drawing.Point(741, 16);
        copyStatusButton.Margin = new Padding(4);
        copyStatusButton.Name = StringLookup.bum(47576);
        copyStatusButton.Size = new System.Drawing.Size(80, 26);
        copyStatusButton.TabIndex = 4;
        copyStatusButton.Text = StringLookup.bum(47528);
        copyStatusButton.Click += OnCopyStatusClicked;
        // 
        // applyFilterButton
        // 
        applyFilterButton.Location = new System.Drawing.Point(660, 16);
        applyFilterButton.Margin = new Padding(4);
        applyFilterButton.Name = StringLookup.bum(47520);
        applyFilterButton.Size = new System.Drawing.Size(75, 26);
        applyFilterButton.TabIndex = 4;
        applyFilterButton.Text = StringLookup.bum(47543);
        applyFilterButton.Click += ApplyBuffFilters;
        // 
        // thresholdUpDown
        // 
        thresholdUpDown.Font = new System.Drawing.Font(StringLookup.bum(46058), 9.25F);
        thresholdUpDown.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        thresholdUpDown.Location = new System.Drawing.Point(552, 14);
        thresholdUpDown.Margin = new Padding(4);
        thresholdUpDown.Maximum = new decimal(new int[] { 140, 0, 0, 0 });
        thresholdUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        thresholdUpDown.MinimumSize = new System.Drawing.Size(100, 31);
        thresholdUpDown.Name = StringLookup.bum(47502);
        thresholdUpDown.Size = new System.Drawing.Size(100, 31);
        thresholdUpDown.TabIndex = 3;
        thresholdUpDown.Value = new decimal(new int[] { 140, 0, 0, 0 });
        // 
        // countUpDown
        // 
        countUpDown.Font = new System.Drawing.Font(StringLookup.bum(46058), 9.25F);
        countUpDown.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        countUpDown.Location = new System.Drawing.Point(449, 14);
        countUpDown.Margin = new Padding(4);
        countUpDown.Maximum = new decimal(new int[] { 140, 0, 0, 0 });
        countUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        countUpDown.MinimumSize = new System.Drawing.Size(100, 31);
        countUpDown.Name = StringLookup.bum(47512);
        countUpDown.Size = new System.Drawing.Size(100, 31);
        countUpDown.TabIndex = 3;
        countUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
        // 
        // groupComboBox
        // 
        groupComboBox.DropDownHeight = 100;
        groupComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        groupComboBox.FormattingEnabled = true;
        groupComboBox.IntegralHeight = false;
        groupComboBox.ItemHeight = 17;
        groupComboBox.Items.AddRange(new object[] { StringLookup.bum(47466), StringLookup.bum(47462), StringLookup.bum(47486), StringLookup.bum(47476), StringLookup.bum(47432) });
        groupComboBox.Location = new System.Drawing.Point(260, 15);
        groupComboBox.Margin = new Padding(4);
        groupComboBox.Name = StringLookup.bum(47452);
        groupComboBox.Size = new System.Drawing.Size(134, 23);
        groupComboBox.TabIndex = 2;
        // 
        // filterTextBox
        // 
        filterTextBox.Location = new System.Drawing.Point(64, 15);
        filterTextBox.Margin = new Padding(4);
        filterTextBox.MaxLength = 32767;
        filterTextBox.Multiline = false;
        filterTextBox.Name = StringLookup.bum(47401);
        filterTextBox.Size = new System.Drawing.Size(125, 25);
        filterTextBox.TabIndex = 1;
        filterTextBox.TextAlign = HorizontalAlignment.Left;
        filterTextBox.ReadOnly = false;
        // 
        // thresholdLabel
        // 
        thresholdLabel.BackColor = System.Drawing.Color.Transparent;
        thresholdLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        thresholdLabel.Location = new System.Drawing.Point(524, 20);
        thresholdLabel.Margin = new Padding(4, 0, 4, 0);
        thresholdLabel.Name = StringLookup.bum(47419);
        thresholdLabel.Size = new System.Drawing.Size(28, 22);
        thresholdLabel.TabIndex = 0;
        thresholdLabel.Text = StringLookup.bum(47410);
        // 
        // countLabel
        // 
        countLabel.BackColor = System.Drawing.Color.Transparent;
        countLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        countLabel.Location = new System.Drawing.Point(402, 19);
        countLabel.Margin = new Padding(4, 0, 4, 0);
        countLabel.Name = StringLookup.bum(47372);
        countLabel.Size = new System.Drawing.Size(42, 22);
        countLabel.TabIndex = 0;
        countLabel.Text = StringLookup.bum(45707);
        // 
        // groupLabel
        // 
        groupLabel.BackColor = System.Drawing.Color.Transparent;
        groupLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        groupLabel.Location = new System.Drawing.Point(195, 19);
        groupLabel.Margin = new Padding(4, 0, 4, 0);
        groupLabel.Name = StringLookup.bum(47371);
        groupLabel.Size = new System.Drawing.Size(62, 16);
        groupLabel.TabIndex = 0;
        groupLabel.Text = StringLookup.bum(47210);
        // 
        // filterLabel
        // 
        filterLabel.BackColor = System.Drawing.Color.Transparent;
        filterLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        filterLabel.Location = new System.Drawing.Point(11, 18);
        filterLabel.Margin = new Padding(4, 0, 4, 0);
        filterLabel.Name = StringLookup.bum(47362);
        filterLabel.Size = new System.Drawing.Size(49, 16);
        filterLabel.TabIndex = 0;
        filterLabel.Text = StringLookup.bum(45710);
        // 
        // buttonPanel
        // 
        buttonPanel.BackColor = System.Drawing.Color.Transparent;
        buttonPanel.Controls.Add(addBuffButton);
        buttonPanel.Controls.Add(removeBuffButton);
        buttonPanel.Controls.Add(formButton);
        buttonPanel.Controls.Add(settingsButton);
        buttonPanel.Controls.Add(reformButton);
        buttonPanel.Controls.Add(joinButton);
        buttonPanel.Controls.Add(addButton);
        buttonPanel.Controls.Add(removeButton);
        buttonPanel.Controls.Add(statusLabel);
        buttonPanel.Dock = DockStyle.Bottom;
        buttonPanel.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        buttonPanel.Location = new System.Drawing.Point(4, 484);
        buttonPanel.Margin = new Padding(4);
        buttonPanel.Name = StringLookup.bum(47385);
        buttonPanel.Size = new System.Drawing.Size(926, 64);
        buttonPanel.TabIndex = 14;
        // 
        // addBuffButton
        // 
        addBuffButton.Enabled = false;
        addBuffButton.Location = new System.Drawing.Point(794, 18);
        addBuffButton.Margin = new Padding(4);
        addBuffButton.Name = StringLookup.bum(47850);
        addBuffButton.Size = new System.Drawing.Size(109, 29);
        addBuffButton.TabIndex = 16;
        addBuffButton.Text = StringLookup.bum(47859);
        addBuffButton.Click += OnAutoBuffToggled;
        // 
        // removeBuffButton
        // 
        removeBuffButton.Enabled = false;
        removeBuffButton.Location = new System.Drawing.Point(678, 18);
        removeBuffButton.Margin = new Padding(4);
        removeBuffButton.Name = StringLookup.bum(47808);
        removeBuffButton.Size = new System.Drawing.Size(109, 29);
        removeBuffButton.TabIndex = 15;
        removeBuffButton.Text = StringLookup.bum(47785);
        removeBuffButton.Click += OnButtonClicked;
        // 
        // formButton
        // 
        formButton.Location = new System.Drawing.Point(556, 18);
        formButton.Margin = new Padding(4);
        formButton.Name = StringLookup.bum(47806);
        formButton.Size = new System.Drawing.Size(112, 29);
        formButton.TabIndex = 14;
        formButton.Text = StringLookup.bum(47752);
        formButton.Click += OnButtonClicked;
        // 
        // settingsButton
        // 
        settingsButton.Enabled = false;
        settingsButton.Location = new System.Drawing.Point(225, 18);
        settingsButton.Margin = new Padding(4);
        settingsButton.Name = StringLookup.bum(47747);
        settingsButton.Size = new System.Drawing.Size(120, 29);
        settingsButton.TabIndex = 10;
        settingsButton.Text = StringLookup.bum(47725);
        // 
        // reformButton
        // 
        reformButton.Enabled = false;
        reformButton.Location = new System.Drawing.Point(124, 18);
        reformButton.Margin = new Padding(4);
        reformButton.Name = StringLookup.bum(47712);
        reformButton.Size = new System.Drawing.Size(94, 29);
        reformButton.TabIndex = 9;
        reformButton.Text = StringLookup.bum(47694);
        // 
        // joinButton
        // 
        joinButton.Location = new System.Drawing.Point(22, 18);
        joinButton.Margin = new Padding(4);
        joinButton.Name = StringLookup.bum(47686);
        joinButton.Size = new System.Drawing.Size(94, 29);
        joinButton.TabIndex = 8;
        joinButton.Text = StringLookup.bum(47697);
        joinButton.Click += OnMemberListSelect;
        // 
        // addButton
        // 
        addButton.Enabled = false;
        addButton.Font = new System.Drawing.Font(StringLookup.bum(47652), 11.25F);
        addButton.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        addButton.Location = new System.Drawing.Point(394, 18);
        addButton.Margin = new Padding(4);
        addButton.Name = StringLookup.bum(47650);
        addButton.Size = new System.Drawing.Size(29, 29);
        addButton.TabIndex = 11;
        addButton.Text = StringLookup.bum(47674);
        addButton.Click += OnToggleButtonClicked;
        // 
        // removeButton
        // 
        removeButton.Enabled = false;
        removeButton.Font = new System.Drawing.Font(StringLookup.bum(47652), 11.25F);
        removeButton.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        removeButton.Location = new System.Drawing.Point(484, 18);
        removeButton.Margin = new Padding(4);
        removeButton.Name = StringLookup.bum(47668);
        removeButton.Size = new System.Drawing.Size(29, 29);
        removeButton.TabIndex = 12;
        removeButton.Text = StringLookup.bum(47628);
        removeButton.Click += OnToggleButtonClicked;
        // 
        // statusLabel
        // 
        statusLabel.BackColor = System.Drawing.Color.Transparent;
        statusLabel.Font = new System.Drawing.Font(StringLookup.bum(47630), 12F);
        statusLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        statusLabel.Location = new System.Drawing.Point(430, 19);
        statusLabel.Margin = new Padding(4, 0, 4, 0);
        statusLabel.Name = StringLookup.bum(47622);
        statusLabel.Size = new System.Drawing.Size(49, 24);
        statusLabel.TabIndex = 13;
        statusLabel.Text = StringLookup.bum(47633);
        // 
        // masteryTab
        // 
        masteryTab.BackColor = System.Drawing.Color.White;
        masteryTab.Controls.Add(automationGroup);
        masteryTab.Controls.Add(cellGroup);
        masteryTab.Controls.Add(masteryGroup);
        masteryTab.Location = new System.Drawing.Point(4, 28);
        masteryTab.Margin = new Padding(4);
        masteryTab.Name = StringLookup.bum(48111);
        masteryTab.Padding = new Padding(4);
        masteryTab.Size = new System.Drawing.Size(934, 552);
        masteryTab.TabIndex = 3;
        masteryTab.Text = StringLookup.bum(48124);
        masteryTab.AutoScroll = false;
        // 
        // automationGroup
        // 
        automationGroup.BackColor = System.Drawing.Color.Transparent;
        automationGroup.Controls.Add(autoBuffCheckBox);
        automationGroup.Controls.Add(autoHealCheckBox);
        automationGroup.Controls.Add(autoStartCheckBox);
        automationGroup.Controls.Add(idLabel);
        automationGroup.Controls.Add(idTextBox);
        automationGroup.Controls.Add(enterIdButton);
        automationGroup.Controls.Add(enableLoggingCheckBox);
        automationGroup.Controls.Add(groupTextBox);
        automationGroup.Controls.Add(prefixCheckBox);
        automationGroup.Controls.Add(nameSettingTextBox);
        automationGroup.Location = new System.Drawing.Point(10, 10);
        automationGroup.Margin = new Padding(10);
        automationGroup.Name = StringLookup.bum(48112);
        automationGroup.Padding = new Padding(10, 25, 10, 10);
        automationGroup.Size = new System.Drawing.Size(500, 240);
        automationGroup.TabIndex = 0;
        automationGroup.TabStop = false;
        automationGroup.Text = StringLookup.bum(48088);
        automationGroup.Font = new System.Drawing.Font(StringLookup.bum(46058), 10F, System.Drawing.FontStyle.Bold);
        // 
        // autoBuffCheckBox
        // 
        autoBuffCheckBox.AutoSize = false;
        autoBuffCheckBox.BackColor = System.Drawing.Color.Transparent;
        autoBuffCheckBox.Location = new System.Drawing.Point(10, 30);
        autoBuffCheckBox.Margin = new Padding(0);
        autoBuffCheckBox.Name = StringLookup.bum(48047);
        autoBuffCheckBox.Size = new System.Drawing.Size(480, 22);
        autoBuffCheckBox.TabIndex = 0;
        autoBuffCheckBox.Text = StringLookup.bum(48053);
        autoBuffCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        autoBuffCheckBox.UseVisualStyleBackColor = false;
        autoBuffCheckBox.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        autoBuffCheckBox.CheckedChanged += OnAutoBuffChecked;
        // 
        // autoHealCheckBox
        // 
        autoHealCheckBox.AutoSize = false;
        autoHealCheckBox.BackColor = System.Drawing.Color.Transparent;
        autoHealCheckBox.Location = new System.Drawing.Point(10, 54);
        autoHealCheckBox.Margin = new Padding(0);
        autoHealCheckBox.Name = StringLookup.bum(48027);
        autoHealCheckBox.Size = new System.Drawing.Size(480, 22);
        autoHealCheckBox.TabIndex = 2;
        autoHealCheckBox.Text = StringLookup.bum(47993);
        autoHealCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        autoHealCheckBox.UseVisualStyleBackColor = false;
        autoHealCheckBox.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        autoHealCheckBox.CheckedChanged += OnAutoHealChecked;
        // 
        // autoStartCheckBox
        // 
        autoStartCheckBox.AutoSize = false;
        autoStartCheckBox.BackColor = System.Drawing.Color.Transparent;
        autoStartCheckBox.Location = new System.Drawing.Point(10, 78);
        // 
        // idLabel
        // 
        idLabel.AutoSize = true;
        idLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        idLabel.Location = new System.Drawing.Point(10, 115);
        idLabel.Margin = new Padding(6, 0, 6, 0);
        idLabel.Name = StringLookup.bum(47931);
        idLabel.Size = new System.Drawing.Size(115, 15);
        idLabel.TabIndex = 5;
        idLabel.Text = StringLookup.bum(47875);
        idLabel.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        // 
        // idTextBox
        // 
        idTextBox.BackColor = System.Drawing.Color.White;
        idTextBox.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        idTextBox.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        idTextBox.Location = new System.Drawing.Point(140, 111);
        idTextBox.Margin = new Padding(4);
        idTextBox.MaxLength = 10;
        idTextBox.Multiline = false;
        idTextBox.Name = StringLookup.bum(42222);
        idTextBox.Size = new System.Drawing.Size(75, 25);
        idTextBox.TabIndex = 6;
        idTextBox.Text = StringLookup.bum(42230);
        idTextBox.TextAlign = HorizontalAlignment.Left;
        idTextBox.ReadOnly = false;
        idTextBox.KeyPress += OnDigitsOnlyKeyPressThird;
        // 
        // enterIdButton
        // 
        enterIdButton.Location = new System.Drawing.Point(225, 110);
        enterIdButton.Margin = new Padding(4);
        enterIdButton.Name = StringLookup.bum(42224);
        enterIdButton.Size = new System.Drawing.Size(80, 28);
        enterIdButton.TabIndex = 7;
        enterIdButton.Text = StringLookup.bum(42178);
        enterIdButton.UseVisualStyleBackColor = true;
        enterIdButton.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        enterIdButton.Click += OnIdEntered;
        autoStartCheckBox.Margin = new Padding(0);
        autoStartCheckBox.Name = StringLookup.bum(42207);
        autoStartCheckBox.Size = new System.Drawing.Size(480, 22);
        autoStartCheckBox.TabIndex = 3;
        autoStartCheckBox.Text = StringLookup.bum(42168);
        autoStartCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        autoStartCheckBox.UseVisualStyleBackColor = false;
        autoStartCheckBox.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        autoStartCheckBox.CheckedChanged += OnAutoStartChecked;
        // 
        // cellGroup
        // 
        cellGroup.BackColor = System.Drawing.Color.Transparent;
        cellGroup.Controls.Add(cellInfoLabel);
        cellGroup.Controls.Add(cellDescriptionLabel);
        cellGroup.Controls.Add(visibilityButton);
        cellGroup.Controls.Add(cellWidthLabel);
        cellGroup.Controls.Add(cellWidthTextBox);
        cellGroup.Controls.Add(cellSeparatorLabel);
        cellGroup.Controls.Add(cellHeightTextBox);
        cellGroup.Controls.Add(cellLabelCaption);
        cellGroup.Controls.Add(labelTextBox);
        cellGroup.Controls.Add(cellHintLabel);
        cellGroup.Location = new System.Drawing.Point(530, 10);
        cellGroup.Margin = new Padding(10);
        cellGroup.Name = StringLookup.bum(42135);
        cellGroup.Padding = new Padding(10, 25, 10, 10);
        cellGroup.Size = new System.Drawing.Size(455, 240);
        cellGroup.TabIndex = 1;
        cellGroup.TabStop = false;
        cellGroup.Text = StringLookup.bum(42110);
        cellGroup.Font = new System.Drawing.Font(StringLookup.bum(46058), 10F, System.Drawing.FontStyle.Bold);
        // 
        // cellInfoLabel
        // 
        cellInfoLabel.AutoSize = true;
        cellInfoLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        cellInfoLabel.Location = new System.Drawing.Point(10, 28);
        cellInfoLabel.Margin = new Padding(6, 0, 6, 0);
        cellInfoLabel.Name = StringLookup.bum(42053);
        cellInfoLabel.Size = new System.Drawing.Size(150, 15);
        cellInfoLabel.TabIndex = 0;
        cellInfoLabel.Text = StringLookup.bum(42065);
        cellInfoLabel.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        // 
        // cellDescriptionLabel
        // 
        cellDescriptionLabel.AutoSize = true;
        cellDescriptionLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        cellDescriptionLabel.Location = new System.Drawing.Point(10, 46);
        cellDescriptionLabel.Margin = new Padding(6, 0, 6, 0);
        cellDescriptionLabel.Name = StringLookup.bum(42033);
        cellDescriptionLabel.Size = new System.Drawing.Size(90, 15);
        cellDescriptionLabel.TabIndex = 1;
        cellDescriptionLabel.Text = StringLookup.bum(42010);
        cellDescriptionLabel.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        // 
        // visibilityButton
        // 
        visibilityButton.Location = new System.Drawing.Point(320, 40);
        visibilityButton.Margin = new Padding(4);
        visibilityButton.Name = StringLookup.bum(42474);
        visibilityButton.Size = new System.Drawing.Size(120, 28);
        visibilityButton.TabIndex = 2;
        visibilityButton.Text = StringLookup.bum(42483);
        visibilityButton.UseVisualStyleBackColor = true;
        visibilityButton.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        visibilityButton.Click += OnVisibleChanged;
        // 
        // cellWidthLabel
        // 
        cellWidthLabel.AutoSize = true;
        cellWidthLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        cellWidthLabel.Location = new System.Drawing.Point(10, 78);
        cellWidthLabel.Margin = new Padding(6, 0, 6, 0);
        cellWidthLabel.Name = StringLookup.bum(42432);
        cellWidthLabel.Size = new System.Drawing.Size(70, 15);
        cellWidthLabel.TabIndex = 3;
        cellWidthLabel.Text = StringLookup.bum(42408);
        cellWidthLabel.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        // 
        // cellWidthTextBox
        // 
        cellWidthTextBox.BackColor = System.Drawing.Color.White;
        cellWidthTextBox.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        cellWidthTextBox.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        cellWidthTextBox.Location = new System.Drawing.Point(100, 73);
        cellWidthTextBox.Margin = new Padding(4);
        cellWidthTextBox.MaxLength = 3;
        cellWidthTextBox.Multiline = false;
        cellWidthTextBox.Name = StringLookup.bum(42429);
        cellWidthTextBox.Size = new System.Drawing.Size(80, 25);
        cellWidthTextBox.TabIndex = 4;
        cellWidthTextBox.Text = StringLookup.bum(42372);
        cellWidthTextBox.TextAlign = HorizontalAlignment.Left;
        cellWidthTextBox.ReadOnly = false;
        cellWidthTextBox.TextChanged += OnCellWidthChanged;
        cellWidthTextBox.KeyPress += OnDigitsOnlyKeyPress;
        // 
        // cellSeparatorLabel
        // 
        cellSeparatorLabel.AutoSize = true;
        cellSeparatorLabel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        cellSeparatorLabel.Location = new System.Drawing.Point(190, 78);
        cellSeparatorLabel.Margin = new Padding(6, 0, 6, 0);
        cellSeparatorLabel.Name = StringLookup.bum(42374);
        cellSeparatorLabel.Size = new System.Drawing.Size(18, 15);
        cellSeparatorLabel.TabIndex = 5;
        cellSeparatorLabel.Text = StringLookup.bum(42387);
        cellSeparatorLabel.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        // 
        // cellHeightTextBox
        // 
        cellHeightTextBox.BackColor = System.Drawing.Color.White;
        cellHeightTextBox.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        cellHeightTextBox.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        cellHeightTextBox.Location = new System.Drawing.Point(215, 73);
        cellHeightTextBox.Margin = new Padding(4);
        cellHeightTextBox.MaxLength = 3;
        cellHeightTextBox.Multiline = false;
        cellHeightTextBox.Name = StringLookup.bum(42350);
        cellHeightTextBox.Size = new System.Drawing.Size(80, 25);
        cellHeightTextBox.TabIndex = 6;
        cellHeightTextBox.Text = StringLookup.bum(42363);
        cellHeightTextBox.TextAlign = HorizontalAlignment.Left;
        cellHeightTextBox.ReadOnly = false;
        cellHeightTextBox.TextChanged += OnCellHeightChanged;
        cellHeightTextBox.KeyPress += OnDigitsOnlyKeyPressSecond;
        // 
        // cellLabelCaption
        // 
        cellLabelCaption.AutoSize = true;
        cellLabelCaption.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        cellLabelCaption.Location = new System.Drawing.Point(10, 108);
        cellLabelCaption.Margin = new Padding(6, 0, 6, 0);
        cellLabelCaption.Name = StringLookup.bum(42359);
        cellLabelCaption.Size = new System.Drawing.Size(35, 15);
        cellLabelCaption.TabIndex = 7;
        cellLabelCaption.Text = StringLookup.bum(42306);
        cellLabelCaption.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        // 
        // labelTextBox
        // 
        labelTextBox.BackColor = System.Drawing.Color.White;
        labelTextBox.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        labelTextBox.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        labelTextBox.Location = new System.Drawing.Point(10, 126);
        labelTextBox.Margin = new Padding(6);
        labelTextBox.MaxLength = 32767;
        labelTextBox.Multiline = false;
        labelTextBox.Name = StringLookup.bum(42329);
        labelTextBox.Size = new System.Drawing.Size(430, 25);
        labelTextBox.TabIndex = 8;
        labelTextBox.TextAlign = HorizontalAlignment.Left;
        labelTextBox.Text = StringLookup.bum(42276);
        labelTextBox.ReadOnly = false;
        labelTextBox.TextChanged += OnLabelChanged;
        // 
        // cellHintLabel
        // 
        cellHintLabel.AutoSize = false;
        cellHintLabel.ForeColor = System.Drawing.Color.FromArgb(100, 100, 100);
        cellHintLabel.Location = new System.Drawing.Point(10, 158);
        cellHintLabel.Margin = new Padding(6, 0, 6, 0);
        cellHintLabel.Name = StringLookup.bum(42246);
        cellHintLabel.Size = new System.Drawing.Size(430, 70);
        cellHintLabel.TabIndex = 9;
        cellHintLabel.Text = StringLookup.bum(42256);
        cellHintLabel.Font = new System.Drawing.Font(StringLookup.bum(46058), 8F, System.Drawing.FontStyle.Italic);
        // 
        // masteryGroup
        // 
        masteryGroup.BackColor = System.Drawing.Color.Transparent;
        masteryGroup.Controls.Add(masteryPanel);
        masteryGroup.Location = new System.Drawing.Point(10, 260);
        masteryGroup.Margin = new Padding(10, 10, 10, 0);
        masteryGroup.Name = StringLookup.bum(42675);
        masteryGroup.Padding = new Padding(10, 25, 10, 10);
        masteryGroup.Size = new System.Drawing.Size(969, 220);
        masteryGroup.TabIndex = 3;
        masteryGroup.TabStop = false;
        masteryGroup.Text = StringLookup.bum(42646);
        masteryGroup.Font = new System.Drawing.Font(StringLookup.bum(46058), 10F, System.Drawing.FontStyle.Bold);
        // 
        // masteryPanel
        // 
        masteryPanel.AutoScroll = false;
        masteryPanel.BackColor = System.Drawing.Color.Transparent;
        masteryPanel.Location = new System.Drawing.Point(20, 30);
        masteryPanel.Margin = new Padding(0);
        masteryPanel.Name = StringLookup.bum(42595);
        masteryPanel.Size = new System.Drawing.Size(929, 180);
        masteryPanel.TabIndex = 0;
        // 
        // partyTab2
        // 
        partyTab2.BackColor = System.Drawing.Color.White;
        partyTab2.Controls.Add(availableGroup);
        partyTab2.Controls.Add(rightSpacer);
        partyTab2.Controls.Add(optionsGroup2);
        partyTab2.Controls.Add(leftSpacer);
        partyTab2.Controls.Add(skillsGroup);
        partyTab2.Location = new System.Drawing.Point(4, 28);
        partyTab2.Margin = new Padding(4);
        partyTab2.Name = StringLookup.bum(42573);
        partyTab2.Padding = new Padding(8);
        partyTab2.Size = new System.Drawing.Size(934, 552);
        partyTab2.TabIndex = 3;
        partyTab2.Text = StringLookup.bum(42588);
        // 
        // availableGroup
        // 
        availableGroup.BackColor = System.Drawing.Color.Transparent;
        availableGroup.Controls.Add(clearMembersButton);
        availableGroup.Controls.Add(availableListView);
        availableGroup.Controls.Add(addSkillsButton);
        availableGroup.Controls.Add(refreshButton);
        availableGroup.Controls.Add(removeFromListButton);
        availableGroup.Controls.Add(removeBuffedSkillButton);
        availableGroup.Dock = DockStyle.Fill;
        availableGroup.Location = new System.Drawing.Point(354, 8);
        availableGroup.Margin = new Padding(4);
        availableGroup.Name = StringLookup.bum(42580);
        availableGroup.Padding = new Padding(2, 10, 2, 2);
        availableGroup.Size = new System.Drawing.Size(269, 536);
        availableGroup.TabIndex = 11;
        availableGroup.TabStop = false;
        availableGroup.Text = StringLookup.bum(42542);
        // 
        // clearMembersButton
        // 
        clearMembersButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        clearMembersButton.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        clearMembersButton.Location = new System.Drawing.Point(180, 30);
        clearMembersButton.Margin = new Padding(4);
        clearMembersButton.Name = StringLookup.bum(42548);
        clearMembersButton.Size = new System.Drawing.Size(82, 28);
        clearMembersButton.TabIndex = 15;
        clearMembersButton.Text = StringLookup.bum(42524);
        clearMembersButton.Click += HandleClearMembersClick;
        // 
        // addSkillsButton
        // 
        addSkillsButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        addSkillsButton.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        addSkillsButton.Location = new System.Drawing.Point(6, 484);
        addSkillsButton.Margin = new Padding(4);
        addSkillsButton.Name = StringLookup.bum(42518);
        addSkillsButton.Size = new System.Drawing.Size(120, 28);
        addSkillsButton.TabIndex = 11;
        addSkillsButton.Text = StringLookup.bum(42977);
        addSkillsButton.Click += AddSelectedSkillsToGroup;
        // 
        // refreshButton
        // 
        refreshButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        refreshButton.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        refreshButton.Location = new System.Drawing.Point(6, 30);
        refreshButton.Margin = new Padding(4);
        refreshButton.Name = StringLookup.bum(43002);
        refreshButton.Size = new System.Drawing.Size(79, 28);
        refreshButton.TabIndex = 14;
        refreshButton.Text = StringLookup.bum(47528);
        refreshButton.Click += OnRefreshClicked;
        // 
        // removeFromListButton
        // 
        removeFromListButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        removeFromListButton.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        removeFromListButton.ForeColor = System.Drawing.Color.Red;
        removeFromListButton.Location = new System.Drawing.Point(91, 30);
        removeFromListButton.Margin = new Padding(4);
        removeFromListButton.Name = StringLookup.bum(42945);
        removeFromListButton.Size = new System.Drawing.Size(83, 28);
        removeFromListButton.TabIndex = 12;
        removeFromListButton.Text = StringLookup.bum(42917);
        removeFromListButton.Click += HandleRemoveFromListClick;
        // 
        // removeBuffedSkillButton
        // 
        removeBuffedSkillButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        removeBuffedSkillButton.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        removeBuffedSkillButton.Location = new System.Drawing.Point(142, 484);
        removeBuffedSkillButton.Margin = new Padding(4);
        removeBuffedSkillButton.Name = StringLookup.bum(42938);
        removeBuffedSkillButton.Size = new System.Drawing.Size(120, 28);
        removeBuffedSkillButton.TabIndex = 12;
        removeBuffedSkillButton.Text = StringLookup.bum(42882);
        removeBuffedSkillButton.Click += RemoveBuffedSkill;
        // 
        // availableListView
        // 
        availableListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        availableListView.BackColor = System.Drawing.Color.White;
        availableListView.BorderStyle = BorderStyle.None;
        availableListView.Columns.AddRange(new ColumnHeader[] { availableListColumn1, availableListColumn2 });
        availableListView.Dock = DockStyle.None;
        availableListView.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        availableListView.FullRowSelect = true;
        availableListView.HeaderStyle = ColumnHeaderStyle.None;
        availableListView.Location = new System.Drawing.Point(2, 64);
        availableListView.Margin = new Padding(4);
        availableListView.HideSelection = false;
        availableListView.Name = StringLookup.bum(42902);
        availableListView.Size = new System.Drawing.Size(265, 412);
        availableListView.TabIndex = 10;
        availableListView.View = View.Details;
        availableListView.SelectedIndexChanged += RefreshGroupList;
        // 
        // availableListColumn1
        // 
        availableListColumn1.Text = StringLookup.bum(45710);
        availableListColumn1.Width = 140;
        // 
        // availableListColumn2
        // 
        availableListColumn2.Text = StringLookup.bum(45707);
        availableListColumn2.Width = 50;
        // 
        // assignedSpacer
        // 
        assignedSpacer.Dock = DockStyle.Top;
        assignedSpacer.Location = new System.Drawing.Point(354, 227);
        assignedSpacer.Margin = new Padding(4);
        assignedSpacer.Name = StringLookup.bum(42851);
        assignedSpacer.Size = new System.Drawing.Size(269, 12);
        assignedSpacer.TabIndex = 17;
        // 
        // assignedGroup
        // 
        assignedGroup.BackColor = System.Drawing.Color.Transparent;
        assignedGroup.Controls.Add(addGroupButton);
        assignedGroup.Controls.Add(removeMemberButton);
        assignedGroup.Controls.Add(assignedListView);
        assignedGroup.Dock = DockStyle.Top;
        assignedGroup.Location = new System.Drawing.Point(354, 8);
        assignedGroup.Margin = new Padding(4);
        assignedGroup.Name = StringLookup.bum(42870);
        assignedGroup.Padding = new Padding(2, 10, 2, 2);
        assignedGroup.Size = new System.Drawing.Size(269, 110);
        assignedGroup.TabIndex = 14;
        assignedGroup.TabStop = false;
        assignedGroup.Text = StringLookup.bum(42824);
        // 
        // addGroupButton
        // 
        addGroupButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        addGroupButton.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        addGroupButton.Location = new System.Drawing.Point(8, 75);
        addGroupButton.Margin = new Padding(4);
        addGroupButton.Name = StringLookup.bum(42823);
        addGroupButton.Size = new System.Drawing.Size(79, 26);
        addGroupButton.TabIndex = 0;
        addGroupButton.Text = StringLookup.bum(42838);
        addGroupButton.Click += HandleAddGroupClick;
        // 
        // removeMemberButton
        // 
        removeMemberButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        removeMemberButton.Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        removeMemberButton.Location = new System.Drawing.Point(171, 75);
        removeMemberButton.Margin = new Padding(4);
        removeMemberButton.Name = StringLookup.bum(42797);
        removeMemberButton.Size = new System.Drawing.Size(90, 26);
        removeMemberButton.TabIndex = 0;
        removeMemberButton.Text = StringLookup.bum(49044);
        removeMemberButton.Click += HandleRemoveMemberClick;
        // 
        // assignedListView
        // 
        assignedListView.BackColor = System.Drawing.Color.White;
        assignedListView.BorderStyle = BorderStyle.None;
        assignedListView.Columns.AddRange(new ColumnHeader[] { assignedColumn1, assignedColumn2 });
        assignedListView.Dock = DockStyle.Top;
        assignedListView.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        assignedListView.FullRowSelect = true;
        assignedListView.HeaderStyle = ColumnHeaderStyle.None;
        assignedListView.Location = new System.Drawing.Point(2, 30);
        assignedListView.Margin = new Padding(4);
        assignedListView.HideSelection = false;
        assignedListView.Name = StringLookup.bum(42815);
        assignedListView.Size = new System.Drawing.Size(265, 65);
        assignedListView.TabIndex = 1;
        assignedListView.View = View.Details;
        assignedListView.SelectedIndexChanged += OnPresetSelectionChanged;
        // 
        // assignedColumn1
        // 
        assignedColumn1.Text = StringLookup.bum(42766);
        assignedColumn1.Width = 135;
        // 
        // assignedColumn2
        // 
        assignedColumn2.Text = StringLookup.bum(42753);
        // 
        // rightSpacer
        // 
        rightSpacer.Dock = DockStyle.Right;
        rightSpacer.Location = new System.Drawing.Point(623, 8);
        rightSpacer.Margin = new Padding(4);
        rightSpacer.Name = StringLookup.bum(42777);
        rightSpacer.Size = new System.Drawing.Size(12, 536);
        rightSpacer.TabIndex = 16;
        // 
        // optionsGroup2
        // 
        optionsGroup2.BackColor = System.Drawing.Color.Transparent;
        optionsGroup2.Controls.Add(activeSkillList);
        optionsGroup2.Controls.Add(contentPanel);
        optionsGroup2.Dock = DockStyle.Right;
        optionsGroup2.Location = new System.Drawing.Point(635, 8);
        optionsGroup2.Margin = new Padding(4);
        optionsGroup2.Name = StringLookup.bum(41196);
        optionsGroup2.Padding = new Padding(2, 10, 2, 2);
        optionsGroup2.Size = new System.Drawing.Size(291, 536);
        optionsGroup2.TabIndex = 12;
        optionsGroup2.TabStop = false;
        optionsGroup2.Text = StringLookup.bum(41190);
        // 
        // activeSkillList
        // 
        activeSkillList.BackColor = System.Drawing.Color.White;
        activeSkillList.BorderStyle = BorderStyle.None;
        activeSkillList.Columns.AddRange(new ColumnHeader[] { activeSkillColumn });
        activeSkillList.Dock = DockStyle.Fill;
        activeSkillList.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        activeSkillList.FullRowSelect = true;
        activeSkillList.HeaderStyle = ColumnHeaderStyle.None;
        activeSkillList.Location = new System.Drawing.Point(2, 30);
        activeSkillList.Margin = new Padding(4);
        activeSkillList.Name = StringLookup.bum(41211);
        activeSkillList.Size = new System.Drawing.Size(287, 464);
        activeSkillList.TabIndex = 9;
        activeSkillList.View = View.Details;
        // 
        // activeSkillColumn
        // 
        activeSkillColumn.Text = StringLookup.bum(45710);
        activeSkillColumn.Width = 220;
        // 
        // contentPanel
        // 
        contentPanel.BackColor = System.Drawing.Color.Transparent;
        contentPanel.Controls.Add(delayLabel);
        contentPanel.Controls.Add(delayUpDown);
        contentPanel.Dock = DockStyle.Bottom;
        contentPanel.Location = new System.Drawing.Point(2, 494);
        contentPanel.Margin = new Padding(4);
        contentPanel.Name = StringLookup.bum(41159);
        contentPanel.Padding = new Padding(8, 6, 8, 6);
        contentPanel.Size = new System.Drawing.Size(287, 40);
        contentPanel.TabIndex = 10;
        // 
        // delayLabel
        // 
        delayLabel.AutoSize = true;
        delayLabel.BackColor = System.Drawing.Color.Transparent;
        delayLabel.Location = new System.Drawing.Point(8, 11);
        delayLabel.Margin = new Padding(4, 0, 4, 0);
        delayLabel.Name = StringLookup.bum(41133);
        delayLabel.Size = new System.Drawing.Size(87, 15);
        delayLabel.TabIndex = 0;
        delayLabel.Text = StringLookup.bum(41144);
        // 
        // delayUpDown
        // 
        delayUpDown.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        delayUpDown.Location = new System.Drawing.Point(190, 8);
        delayUpDown.Margin = new Padding(4);
        delayUpDown.Maximum = new decimal(new int[] { 150, 0, 0, 0 });
        delayUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        delayUpDown.Name = StringLookup.bum(41096);
        delayUpDown.Size = new System.Drawing.Size(88, 23);
        delayUpDown.TabIndex = 1;
        delayUpDown.Value = new decimal(new int[] { 25, 0, 0, 0 });
        delayUpDown.ValueChanged += SaveDelaySetting;
        // 
        // leftSpacer
        // 
        leftSpacer.Dock = DockStyle.Left;
        leftSpacer.Location = new System.Drawing.Point(342, 8);
        leftSpacer.Margin = new Padding(4);
        leftSpacer.Name = StringLookup.bum(41109);
        leftSpacer.Size = new System.Drawing.Size(12, 536);
        leftSpacer.TabIndex = 15;
        // 
        // skillsGroup
        // 
        skillsGroup.BackColor = System.Drawing.Color.Transparent;
        skillsGroup.Controls.Add(skillListView);
        skillsGroup.Controls.Add(enabledPanel);
        skillsGroup.Dock = DockStyle.Left;
        skillsGroup.Location = new System.Drawing.Point(8, 8);
        skillsGroup.Margin = new Padding(4);
        skillsGroup.Name = StringLookup.bum(41064);
        skillsGroup.Padding = new Padding(2, 10, 2, 2);
        skillsGroup.Size = new System.Drawing.Size(334, 536);
        skillsGroup.TabIndex = 10;
        skillsGroup.TabStop = false;
        skillsGroup.Text = StringLookup.bum(41058);
        // 
        // skillListView
        // 
        skillListView.BackColor = System.Drawing.Color.White;
        skillListView.BorderStyle = BorderStyle.None;
        skillListView.Columns.AddRange(new ColumnHeader[] { skillColumn1, skillColumn2 });
        skillListView.ContextMenuStrip = skillContextMenu;
        skillListView.Dock = DockStyle.Fill;
        skillListView.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        skillListView.FullRowSelect = true;
        skillListView.HeaderStyle = ColumnHeaderStyle.None;
        skillListView.Location = new System.Drawing.Point(2, 30);
        skillListView.Margin = new Padding(4);
        skillListView.Name = StringLookup.bum(41080);
        skillListView.Size = new System.Drawing.Size(330, 472);
        skillListView.TabIndex = 9;
        skillListView.View = View.Details;
        // 
        // skillColumn1
        // 
        skillColumn1.Text = StringLookup.bum(45710);
        skillColumn1.Width = 160;
        // 
        // skillColumn2
        // 
        skillColumn2.Text = StringLookup.bum(41028);
        skillColumn2.TextAlign = HorizontalAlignment.Center;
        skillColumn2.Width = 80;
        // 
        // skillContextMenu
        // 
        skillContextMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
        skillContextMenu.Items.AddRange(new ToolStripItem[] { contextMenuItemThree });
        skillContextMenu.Name = StringLookup.bum(41026);
        skillContextMenu.Size = new System.Drawing.Size(165, 28);
        // 
        // contextMenuItemThree
        // 
        contextMenuItemThree.Name = StringLookup.bum(41004);
        contextMenuItemThree.Size = new System.Drawing.Size(164, 24);
        contextMenuItemThree.Text = StringLookup.bum(41017);
        contextMenuItemThree.Click += OnRefreshClick;
        // 
        // enabledPanel
        // 
        enabledPanel.BackColor = System.Drawing.Color.Transparent;
        enabledPanel.Controls.Add(enabledCheckBox);
        enabledPanel.Dock = DockStyle.Bottom;
        enabledPanel.Location = new System.Drawing.Point(2, 502);
        enabledPanel.Margin = new Padding(4);
        enabledPanel.Name = StringLookup.bum(40975);
        enabledPanel.Padding = new Padding(12, 0, 0, 0);
        enabledPanel.Size = new System.Drawing.Size(330, 32);
        enabledPanel.TabIndex = 11;
        // 
        // enabledCheckBox
        // 
        enabledCheckBox.AutoSize = true;
        enabledCheckBox.BackColor = System.Drawing.Color.Transparent;
        enabledCheckBox.Dock = DockStyle.Fill;
        enabledCheckBox.Location = new System.Drawing.Point(12, 0);
        enabledCheckBox.Margin = new Padding(0);
        enabledCheckBox.Name = StringLookup.bum(40966);
        enabledCheckBox.Size = new System.Drawing.Size(318, 32);
        enabledCheckBox.TabIndex = 10;
        enabledCheckBox.Text = StringLookup.bum(41448);
        enabledCheckBox.UseVisualStyleBackColor = false;
        enabledCheckBox.CheckedChanged += SaveEnabledState;
        // 
        // Main
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
        AutoScaleMode = AutoScaleMode.Dpi;
        Controls.Add(mainTabs);
        Font = new System.Drawing.Font(StringLookup.bum(46058), 9F);
        Margin = new Padding(4);
        Name = StringLookup.bum(41456);
        Size = new System.Drawing.Size(942, 584);
        Load += HandleSettingsClick;
        mainTabs.ResumeLayout(false);
        generalTab.ResumeLayout(false);
        contextMenu.ResumeLayout(false);
        leaderPanel.ResumeLayout(false);
        optionsGroup.ResumeLayout(false);
        settingsTab.ResumeLayout(false);
        generalSettingsGroup.ResumeLayout(false);
        generalSettingsGroup.PerformLayout();
        lootPanel.ResumeLayout(false);
        lootGroupBox.ResumeLayout(false);
        lootButtonPanel.ResumeLayout(false);
        buffGroupBox.ResumeLayout(false);
        buffGroupBox.PerformLayout();
        masteryTab.ResumeLayout(false);
        partyTab.ResumeLayout(false);
        filterPanel.ResumeLayout(false);
        filterPanel.PerformLayout();
        buttonPanel.ResumeLayout(false);
        partyTab2.ResumeLayout(false);
        availableGroup.ResumeLayout(false);
        assignedGroup.ResumeLayout(false);
        optionsGroup2.ResumeLayout(false);
        ((ISupportInitialize)delayUpDown).EndInit();
        skillsGroup.ResumeLayout(false);
        skillContextMenu.ResumeLayout(false);
        enabledPanel.ResumeLayout(false);
        enabledPanel.PerformLayout();
        ResumeLayout(false);
    }
}
