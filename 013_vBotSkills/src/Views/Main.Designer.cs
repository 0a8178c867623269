using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using vBot.Core.Controls;

namespace vBot.Skills.Views;

[ToolboxItem(false)]
public partial class Main : DoubleBufferedControl
{
    #region Designer

    /// <summary>
    /// Builds every child control; layout stays suspended until all are configured.
    /// </summary>
    void InitializeComponent()
    {
        ActionGroup = new GroupBox();
        LimitCheck = new CheckBox();
        PinCheck = new CheckBox();
        QueueList = new ListView();
        QueueNameColumn = new ColumnHeader();
        QueueValueColumn = new ColumnHeader();
        StatusLabel = new Label();
        SearchCombo = new ComboBox();
        StopButton = new Button();
        ClearButton = new Button();
        StartButton = new Button();
        FilterGroup = new GroupBox();
        HistoryList = new ListView();
        HistoryNameColumn = new ColumnHeader();
        HistoryValueColumn = new ColumnHeader();
        UpButton = new Button();
        ModeCombo = new ComboBox();
        HeightComboBox = new ComboBox();
        ThresholdLabel = new Label();
        DownButton = new Button();
        ModeLabel = new Label();
        ActionButton = new Button();
        MainTabs = new TabControl();
        GeneralTab = new TabPage();
        MasteryTabPage = new TabPage();
        DetailGroup = new GroupBox();
        LimitCombo = new ComboBox();
        RepeatCheck = new CheckBox();
        ChipPanel = new FlowLayoutPanel();
        MuteCheck = new CheckBox();
        NoteTextBox = new TextBox();
        NoteSuffixLabel = new Label();
        ModeGroup = new GroupBox();
        SortCombo = new ComboBox();
        RepeatCombo = new ComboBox();
        RepeatLabel = new Label();
        AutoCheck = new CheckBox();
        SortLabel = new Label();
        EnableCheck = new CheckBox();
        LimitLabel = new Label();
        LimitTextBox = new TextBox();
        TimeoutCheck = new CheckBox();
        TimeoutTextBox = new TextBox();
        TimeoutLabel = new Label();
        TimeoutCombo = new ComboBox();
        ScopeGroup = new GroupBox();
        AllRadio = new RadioButton();
        SelectedRadio = new RadioButton();
        NoneRadio = new RadioButton();
        CustomRadio = new RadioButton();
        DetailTabs = new TabControl();
        GeneralTabPage = new TabPage();
        MainList = new ListView();
        MainNameColumn = new ColumnHeader();
        MainValueColumn = new ColumnHeader();
        RowMenu = new ContextMenuStrip();
        RemoveMenuItem = new ToolStripMenuItem();
        MenuSeparator = new ToolStripSeparator();
        CopyMenuItem = new ToolStripMenuItem();
        ExtraMenuSeparator = new ToolStripSeparator();
        ExportMenuItem = new ToolStripMenuItem();
        ImportMenuItem = new ToolStripMenuItem();
        LastMenuSeparator = new ToolStripSeparator();
        TopPanel = new Panel();
        BottomPanel = new Panel();
        SortAscCheck = new CheckBox();
        ShowHiddenCheck = new CheckBox();
        ShowIconsCheck = new CheckBox();
        LogTab = new TabPage();
        LogList = new ListView();
        LogTimeColumn = new ColumnHeader();
        LogMessageColumn = new ColumnHeader();
        ActionGroup.SuspendLayout();
        FilterGroup.SuspendLayout();
        MainTabs.SuspendLayout();
        GeneralTab.SuspendLayout();
        MasteryTabPage.SuspendLayout();
        DetailGroup.SuspendLayout();
        ModeGroup.SuspendLayout();
        ScopeGroup.SuspendLayout();
        DetailTabs.SuspendLayout();
        GeneralTabPage.SuspendLayout();
        RowMenu.SuspendLayout();
        TopPanel.SuspendLayout();
        LogTab.SuspendLayout();
        SuspendLayout();
        // 
        // ActionGroup
        // 
        ActionGroup.BackColor = Color.Transparent;
        ActionGroup.Controls.Add(LimitCheck);
        ActionGroup.Controls.Add(PinCheck);
        ActionGroup.Controls.Add(QueueList);
        ActionGroup.Controls.Add(StatusLabel);
        ActionGroup.Controls.Add(SearchCombo);
        ActionGroup.Controls.Add(StopButton);
        ActionGroup.Controls.Add(ClearButton);
        ActionGroup.Controls.Add(StartButton);
        ActionGroup.Location = new Point(560, 6);
        ActionGroup.Margin = new Padding(6);
        ActionGroup.Name = StringResources.GetString(24786);
        ActionGroup.Padding = new Padding(6, 20, 6, 6);
        ActionGroup.Size = new Size(560, 738);
        ActionGroup.TabIndex = 1;
        ActionGroup.TabStop = false;
        ActionGroup.Text = StringResources.GetString(24778);
        // 
        // LimitCheck
        // 
        LimitCheck.BackColor = Color.Transparent;
        LimitCheck.Location = new Point(200, 630);
        LimitCheck.Margin = new Padding(0);
        LimitCheck.Name = StringResources.GetString(24827);
        LimitCheck.Size = new Size(200, 34);
        LimitCheck.TabIndex = 10;
        LimitCheck.Text = StringResources.GetString(24813);
        LimitCheck.UseVisualStyleBackColor = false;
        LimitCheck.CheckedChanged += OnPerkSettingChanged;
        // 
        // PinCheck
        // 
        PinCheck.BackColor = Color.Transparent;
        PinCheck.Location = new Point(18, 630);
        PinCheck.Margin = new Padding(0);
        PinCheck.Name = StringResources.GetString(24734);
        PinCheck.Size = new Size(180, 34);
        PinCheck.TabIndex = 9;
        PinCheck.Text = StringResources.GetString(24719);
        PinCheck.UseVisualStyleBackColor = false;
        PinCheck.CheckedChanged += OnPerkSettingChanged;
        // 
        // QueueList
        // 
        QueueList.BackColor = Color.White;
        QueueList.Columns.AddRange(new ColumnHeader[] { QueueNameColumn, QueueValueColumn });
        QueueList.ForeColor = Color.FromArgb(0, 0, 0);
        QueueList.FullRowSelect = true;
        QueueList.HeaderStyle = ColumnHeaderStyle.None;
        QueueList.Location = new Point(12, 50);
        QueueList.Margin = new Padding(6);
        QueueList.Name = StringResources.GetString(24757);
        QueueList.Size = new Size(465, 514);
        QueueList.TabIndex = 8;
        QueueList.View = View.Details;
        // 
        // QueueNameColumn
        // 
        QueueNameColumn.Text = StringResources.GetString(24745);
        QueueNameColumn.Width = 248;
        // 
        // QueueValueColumn
        // 
        QueueValueColumn.Text = StringResources.GetString(26450);
        // 
        // StatusLabel
        // 
        StatusLabel.AutoSize = true;
        StatusLabel.ForeColor = Color.FromArgb(0, 0, 0);
        StatusLabel.Location = new Point(18, 584);
        StatusLabel.Margin = new Padding(6, 0, 6, 0);
        StatusLabel.Name = StringResources.GetString(26452);
        StatusLabel.Size = new Size(70, 32);
        StatusLabel.TabIndex = 7;
        StatusLabel.Text = StringResources.GetString(26463);
        // 
        // SearchCombo
        // 
        SearchCombo.DropDownHeight = 100;
        SearchCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        SearchCombo.FormattingEnabled = true;
        SearchCombo.IntegralHeight = false;
        SearchCombo.ItemHeight = 17;
        SearchCombo.Items.AddRange(new object[] { StringResources.GetString(26433), StringResources.GetString(26487), StringResources.GetString(26492), StringResources.GetString(26470), StringResources.GetString(26390), StringResources.GetString(26375), StringResources.GetString(26417), StringResources.GetString(26427), StringResources.GetString(26402), StringResources.GetString(26405) });
        SearchCombo.Location = new Point(90, 580);
        SearchCombo.Margin = new Padding(6);
        SearchCombo.Name = StringResources.GetString(26415);
        SearchCombo.Size = new Size(313, 23);
        SearchCombo.TabIndex = 2;
        SearchCombo.SelectedIndexChanged += OnLevelChanged;
        // 
        // StopButton
        // 
        StopButton.Font = new Font(StringResources.GetString(26588), 9.75F);
        StopButton.Location = new Point(489, 170);
        StopButton.Margin = new Padding(6);
        StopButton.Name = StringResources.GetString(26565);
        StopButton.Size = new Size(48, 48);
        StopButton.TabIndex = 1;
        StopButton.Text = StringResources.GetString(26620);
        StopButton.UseVisualStyleBackColor = true;
        StopButton.Click += MoveLeftListUp;
        // 
        // ClearButton
        // 
        ClearButton.Font = new Font(StringResources.GetString(26588), 9.75F);
        ClearButton.Location = new Point(489, 110);
        ClearButton.Margin = new Padding(6);
        ClearButton.Name = StringResources.GetString(26594);
        ClearButton.Size = new Size(48, 48);
        ClearButton.TabIndex = 1;
        ClearButton.Text = StringResources.GetString(26519);
        ClearButton.UseVisualStyleBackColor = true;
        ClearButton.Click += MoveLeftListDown;
        // 
        // StartButton
        // 
        StartButton.Font = new Font(StringResources.GetString(26588), 9.75F);
        StartButton.Location = new Point(489, 50);
        StartButton.Margin = new Padding(6);
        StartButton.Name = StringResources.GetString(26517);
        StartButton.Size = new Size(48, 44);
        StartButton.TabIndex = 1;
        StartButton.Text = StringResources.GetString(26510);
        StartButton.UseVisualStyleBackColor = true;
        StartButton.Click += ResetLeftList;
        // 
        // FilterGroup
        // 
        FilterGroup.BackColor = Color.Transparent;
        FilterGroup.Controls.Add(HistoryList);
        FilterGroup.Controls.Add(UpButton);
        FilterGroup.Controls.Add(ModeCombo);
        FilterGroup.Controls.Add(HeightComboBox);
        FilterGroup.Controls.Add(ThresholdLabel);
        FilterGroup.Controls.Add(DownButton);
        FilterGroup.Controls.Add(ModeLabel);
        FilterGroup.Controls.Add(ActionButton);
        FilterGroup.Location = new Point(1130, 6);
        FilterGroup.Margin = new Padding(6);
        FilterGroup.Name = StringResources.GetString(26508);
        FilterGroup.Padding = new Padding(6, 20, 6, 6);
        FilterGroup.Size = new Size(560, 738);
        FilterGroup.TabIndex = 2;
        FilterGroup.TabStop = false;
        FilterGroup.Text = StringResources.GetString(26554);
        // 
        // HistoryList
        // 
        HistoryList.BackColor = Color.White;
        HistoryList.Columns.AddRange(new ColumnHeader[] { HistoryNameColumn, HistoryValueColumn });
        HistoryList.ForeColor = Color.FromArgb(0, 0, 0);
        HistoryList.FullRowSelect = true;
        HistoryList.HeaderStyle = ColumnHeaderStyle.None;
        HistoryList.Location = new Point(12, 54);
        HistoryList.Margin = new Padding(6);
        HistoryList.Name = StringResources.GetString(26533);
        HistoryList.Size = new Size(465, 474);
        HistoryList.TabIndex = 8;
        HistoryList.View = View.Details;
        // 
        // HistoryNameColumn
        // 
        HistoryNameColumn.Text = StringResources.GetString(24745);
        HistoryNameColumn.Width = 248;
        // 
        // HistoryValueColumn
        // 
        HistoryValueColumn.Text = StringResources.GetString(26450);
        // 
        // UpButton
        // 
        UpButton.Font = new Font(StringResources.GetString(26588), 9.75F);
        UpButton.Location = new Point(489, 174);
        UpButton.Margin = new Padding(6);
        UpButton.Name = StringResources.GetString(26195);
        UpButton.Size = new Size(48, 48);
        UpButton.TabIndex = 8;
        UpButton.Text = StringResources.GetString(26620);
        UpButton.UseVisualStyleBackColor = true;
        UpButton.Click += MoveRightListUp;
        // 
        // ModeCombo
        // 
        ModeCombo.DropDownHeight = 100;
        ModeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        ModeCombo.FormattingEnabled = true;
        ModeCombo.IntegralHeight = false;
        ModeCombo.ItemHeight = 17;
        ModeCombo.Location = new Point(90, 616);
        ModeCombo.Margin = new Padding(6);
        ModeCombo.Name = StringResources.GetString(26180);
        ModeCombo.Size = new Size(380, 23);
        ModeCombo.TabIndex = 7;
        ModeCombo.SelectedIndexChanged += OnFirstSkillChanged;
        // 
        // DownButton
        // 
        DownButton.Font = new Font(StringResources.GetString(26588), 9.75F);
        DownButton.Location = new Point(489, 114);
        DownButton.Margin = new Padding(6);
        DownButton.Name = StringResources.GetString(26227);
        DownButton.Size = new Size(48, 48);
        DownButton.TabIndex = 9;
        DownButton.Text = StringResources.GetString(26519);
        DownButton.UseVisualStyleBackColor = true;
        DownButton.Click += MoveRightListDown;
        // 
        // ModeLabel
        // 
        ModeLabel.AutoSize = true;
        ModeLabel.ForeColor = Color.FromArgb(0, 0, 0);
        ModeLabel.Location = new Point(18, 620);
        ModeLabel.Margin = new Padding(6, 0, 6, 0);
        ModeLabel.Name = StringResources.GetString(26214);
        ModeLabel.Size = new Size(87, 32);
        ModeLabel.TabIndex = 6;
        ModeLabel.Text = StringResources.GetString(26217);
        // 
        // ActionButton
        // 
        ActionButton.Font = new Font(StringResources.GetString(26588), 9.75F);
        ActionButton.Location = new Point(489, 54);
        ActionButton.Margin = new Padding(6);
        ActionButton.Name = StringResources.GetString(26128);
        ActionButton.Size = new Size(48, 48);
        ActionButton.TabIndex = 5;
        ActionButton.Text = StringResources.GetString(26510);
        ActionButton.UseVisualStyleBackColor = true;
        ActionButton.Click += ResetRightList;
        // 
        // ThresholdLabel
        // 
        ThresholdLabel.AutoSize = true;
        ThresholdLabel.ForeColor = Color.FromArgb(0, 0, 0);
        ThresholdLabel.Location = new Point(18, 544);
        ThresholdLabel.Margin = new Padding(6, 0, 6, 0);
        ThresholdLabel.Name = StringResources.GetString(26119);
        ThresholdLabel.Size = new Size(70, 32);
        ThresholdLabel.TabIndex = 10;
        ThresholdLabel.Text = StringResources.GetString(26463);
        // 
        // HeightComboBox
        // 
        HeightComboBox.DropDownHeight = 100;
        HeightComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        HeightComboBox.FormattingEnabled = true;
        HeightComboBox.IntegralHeight = false;
        HeightComboBox.ItemHeight = 17;
        HeightComboBox.Items.AddRange(new object[] { StringResources.GetString(26433), StringResources.GetString(26487), StringResources.GetString(26492), StringResources.GetString(26470), StringResources.GetString(26390), StringResources.GetString(26375), StringResources.GetString(26417), StringResources.GetString(26427), StringResources.GetString(26402), StringResources.GetString(26405) });
        HeightComboBox.Location = new Point(90, 540);
        HeightComboBox.Margin = new Padding(6);
        HeightComboBox.Name = StringResources.GetString(26163);
        HeightComboBox.Size = new Size(313, 23);
        HeightComboBox.TabIndex = 11;
        HeightComboBox.SelectedIndexChanged += OnSecondLevelChanged;
        // 
        // MainTabs
        // 
        MainTabs.Dock = DockStyle.Right;
        MainTabs.ItemSize = new Size(100, 24);
        MainTabs.Location = new Point(724, 0);
        MainTabs.Margin = new Padding(6);
        MainTabs.Name = StringResources.GetString(26173);
        MainTabs.SelectedIndex = 0;
        MainTabs.SizeMode = TabSizeMode.Fixed;
        MainTabs.Size = new Size(784, 934);
        MainTabs.TabIndex = 5;
        // 
        // GeneralTab
        // 
        GeneralTab.BackColor = Color.White;
        GeneralTab.Location = new Point(8, 32);
        GeneralTab.Margin = new Padding(6);
        GeneralTab.Name = StringResources.GetString(26153);
        GeneralTab.Padding = new Padding(6);
        GeneralTab.Size = new Size(768, 894);
        GeneralTab.TabIndex = 0;
        GeneralTab.Text = StringResources.GetString(26326);
        // 
        // MasteryTabPage
        // 
        MasteryTabPage.AutoScroll = false;
        MasteryTabPage.BackColor = Color.White;
        MasteryTabPage.Controls.Add(DetailGroup);
        MasteryTabPage.Controls.Add(ModeGroup);
        MasteryTabPage.Controls.Add(ScopeGroup);
        MasteryTabPage.Location = new Point(8, 32);
        MasteryTabPage.Margin = new Padding(6);
        MasteryTabPage.Name = StringResources.GetString(26304);
        MasteryTabPage.Padding = new Padding(6);
        MasteryTabPage.Size = new Size(768, 894);
        MasteryTabPage.TabIndex = 1;
        MasteryTabPage.Text = StringResources.GetString(26313);
        // 
        // DetailGroup
        // 
        DetailGroup.BackColor = Color.Transparent;
        DetailGroup.Controls.Add(LimitCombo);
        DetailGroup.Controls.Add(RepeatCheck);
        DetailGroup.Controls.Add(ChipPanel);
        DetailGroup.Location = new Point(1006, 12);
        DetailGroup.Margin = new Padding(6);
        DetailGroup.Name = StringResources.GetString(26360);
        DetailGroup.Padding = new Padding(6, 20, 6, 6);
        DetailGroup.Size = new Size(480, 420);
        DetailGroup.TabIndex = 14;
        DetailGroup.TabStop = false;
        DetailGroup.Text = StringResources.GetString(26313);
        // 
        // ChipPanel
        // 
        ChipPanel.AutoSize = true;
        ChipPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        ChipPanel.BackColor = Color.Transparent;
        ChipPanel.FlowDirection = FlowDirection.LeftToRight;
        ChipPanel.Location = new Point(20, 38);
        ChipPanel.Margin = new Padding(0);
        ChipPanel.Name = StringResources.GetString(26351);
        ChipPanel.WrapContents = false;
        ChipPanel.Controls.Add(MuteCheck);
        ChipPanel.Controls.Add(NoteTextBox);
        ChipPanel.Controls.Add(NoteSuffixLabel);
        // 
        // MuteCheck
        // 
        MuteCheck.AutoSize = true;
        MuteCheck.Margin = new Padding(0, 6, 6, 0);
        MuteCheck.Name = StringResources.GetString(26271);
        MuteCheck.TabIndex = 0;
        MuteCheck.Text = StringResources.GetString(26252);
        MuteCheck.UseVisualStyleBackColor = false;
        MuteCheck.CheckedChanged += OnPerkSettingChanged;
        // 
        // NoteTextBox
        // 
        NoteTextBox.Margin = new Padding(0, 2, 6, 0);
        NoteTextBox.MaxLength = 2;
        NoteTextBox.Name = StringResources.GetString(26272);
        NoteTextBox.Size = new Size(44, 29);
        NoteTextBox.TabIndex = 1;
        NoteTextBox.Text = StringResources.GetString(25939);
        NoteTextBox.TextAlign = HorizontalAlignment.Center;
        NoteTextBox.BackColor = SystemColors.Window;
        NoteTextBox.TextChanged += OnThresholdChanged;
        // 
        // NoteSuffixLabel
        // 
        NoteSuffixLabel.AutoSize = true;
        NoteSuffixLabel.BackColor = Color.Transparent;
        NoteSuffixLabel.Margin = new Padding(0, 8, 0, 0);
        NoteSuffixLabel.Name = StringResources.GetString(25937);
        NoteSuffixLabel.TabIndex = 2;
        NoteSuffixLabel.Text = StringResources.GetString(25926);
        // 
        // RepeatCheck
        // 
        RepeatCheck.AutoSize = false;
        RepeatCheck.BackColor = Color.Transparent;
        RepeatCheck.Location = new Point(20, 78);
        RepeatCheck.Margin = new Padding(0);
        RepeatCheck.Name = StringResources.GetString(25931);
        RepeatCheck.Size = new Size(200, 30);
        RepeatCheck.TabIndex = 1;
        RepeatCheck.Text = StringResources.GetString(25981);
        RepeatCheck.UseVisualStyleBackColor = false;
        RepeatCheck.CheckedChanged += OnPerkSettingChanged;
        // 
        // LimitCombo
        // 
        LimitCombo.DropDownHeight = 100;
        LimitCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        LimitCombo.FormattingEnabled = true;
        LimitCombo.IntegralHeight = false;
        LimitCombo.ItemHeight = 16;
        LimitCombo.Location = new Point(220, 78);
        LimitCombo.Margin = new Padding(6);
        LimitCombo.Name = StringResources.GetString(25873);
        LimitCombo.Size = new Size(240, 22);
        LimitCombo.TabIndex = 9;
        LimitCombo.SelectedIndexChanged += OnPresetSelected;
        // 
        // ModeGroup
        // 
        ModeGroup.BackColor = Color.Transparent;
        ModeGroup.Controls.Add(SortCombo);
        ModeGroup.Controls.Add(RepeatCombo);
        ModeGroup.Controls.Add(RepeatLabel);
        ModeGroup.Controls.Add(AutoCheck);
        ModeGroup.Controls.Add(SortLabel);
        ModeGroup.Controls.Add(EnableCheck);
        ModeGroup.Controls.Add(LimitLabel);
        ModeGroup.Controls.Add(LimitTextBox);
        ModeGroup.Controls.Add(TimeoutCheck);
        ModeGroup.Controls.Add(TimeoutTextBox);
        ModeGroup.Controls.Add(TimeoutLabel);
        ModeGroup.Controls.Add(TimeoutCombo);
        ModeGroup.Location = new Point(12, 12);
        ModeGroup.Margin = new Padding(6);
        ModeGroup.Name = StringResources.GetString(25860);
        ModeGroup.Padding = new Padding(6, 20, 6, 6);
        ModeGroup.Size = new Size(500, 455);
        ModeGroup.TabIndex = 11;
        ModeGroup.TabStop = false;
        ModeGroup.Text = StringResources.GetString(25894);
        // 
        // SortCombo
        // 
        SortCombo.DropDownHeight = 100;
        SortCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        SortCombo.FormattingEnabled = true;
        SortCombo.IntegralHeight = false;
        SortCombo.ItemHeight = 17;
        SortCombo.Location = new Point(20, 70);
        SortCombo.Margin = new Padding(6);
        SortCombo.Name = StringResources.GetString(26073);
        SortCombo.Size = new Size(460, 23);
        SortCombo.TabIndex = 8;
        SortCombo.SelectedIndexChanged += OnQuickSlot1Changed;
        // 
        // RepeatCombo
        // 
        RepeatCombo.DropDownHeight = 100;
        RepeatCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        RepeatCombo.FormattingEnabled = true;
        RepeatCombo.IntegralHeight = false;
        RepeatCombo.ItemHeight = 17;
        RepeatCombo.Location = new Point(20, 140);
        RepeatCombo.Margin = new Padding(6);
        RepeatCombo.Name = StringResources.GetString(26096);
        RepeatCombo.Size = new Size(460, 23);
        RepeatCombo.TabIndex = 10;
        RepeatCombo.SelectedIndexChanged += OnQuickSlot2Changed;
        // 
        // RepeatLabel
        // 
        RepeatLabel.AutoSize = true;
        RepeatLabel.ForeColor = Color.FromArgb(0, 0, 0);
        RepeatLabel.Location = new Point(20, 110);
        RepeatLabel.Margin = new Padding(6, 0, 6, 0);
        RepeatLabel.Name = StringResources.GetString(26000);
        RepeatLabel.Size = new Size(107, 32);
        RepeatLabel.TabIndex = 11;
        RepeatLabel.Text = StringResources.GetString(25995);
        // 
        // AutoCheck
        // 
        AutoCheck.AutoSize = false;
        AutoCheck.BackColor = Color.Transparent;
        AutoCheck.Checked = true;
        AutoCheck.CheckState = CheckState.Checked;
        AutoCheck.Location = new Point(20, 228);
        AutoCheck.Margin = new Padding(0);
        AutoCheck.Name = StringResources.GetString(26038);
        AutoCheck.Size = new Size(460, 30);
        AutoCheck.TabIndex = 9;
        AutoCheck.Text = StringResources.GetString(26030);
        AutoCheck.UseVisualStyleBackColor = false;
        AutoCheck.CheckedChanged += OnPerkSettingChanged;
        // 
        // SortLabel
        // 
        SortLabel.AutoSize = true;
        SortLabel.ForeColor = Color.FromArgb(0, 0, 0);
        SortLabel.Location = new Point(20, 40);
        SortLabel.Margin = new Padding(6, 0, 6, 0);
        SortLabel.Name = StringResources.GetString(25714);
        SortLabel.Size = new Size(107, 32);
        SortLabel.TabIndex = 0;
        SortLabel.Text = StringResources.GetString(25717);
        // 
        // EnableCheck
        // 
        EnableCheck.AutoSize = false;
        EnableCheck.BackColor = Color.Transparent;
        EnableCheck.Location = new Point(20, 185);
        EnableCheck.Margin = new Padding(0);
        EnableCheck.Name = StringResources.GetString(25702);
        EnableCheck.Size = new Size(460, 30);
        EnableCheck.TabIndex = 6;
        EnableCheck.Text = StringResources.GetString(25626);
        EnableCheck.UseVisualStyleBackColor = false;
        EnableCheck.CheckedChanged += OnPerkSettingChanged;
        // 
        // LimitLabel
        // 
        LimitLabel.AutoSize = true;
        LimitLabel.ForeColor = Color.FromArgb(0, 0, 0);
        LimitLabel.Location = new Point(20, 268);
        LimitLabel.Name = StringResources.GetString(25655);
        LimitLabel.Size = new Size(80, 32);
        LimitLabel.TabIndex = 16;
        LimitLabel.Text = StringResources.GetString(25633);
        // 
        // LimitTextBox
        // 
        LimitTextBox.Location = new Point(140, 265);
        LimitTextBox.MaxLength = 5;
        LimitTextBox.Name = StringResources.GetString(25645);
        LimitTextBox.Size = new Size(50, 29);
        LimitTextBox.TabIndex = 17;
        LimitTextBox.Text = StringResources.GetString(25817);
        LimitTextBox.BackColor = SystemColors.Window;
        LimitTextBox.TextChanged += OnCountChanged;
        // 
        // TimeoutCheck
        // 
        TimeoutCheck.AutoSize = false;
        TimeoutCheck.BackColor = Color.Transparent;
        TimeoutCheck.Location = new Point(20, 312);
        TimeoutCheck.Margin = new Padding(0);
        TimeoutCheck.Name = StringResources.GetString(25821);
        TimeoutCheck.Size = new Size(330, 30);
        TimeoutCheck.TabIndex = 12;
        TimeoutCheck.Text = StringResources.GetString(25843);
        TimeoutCheck.UseVisualStyleBackColor = false;
        TimeoutCheck.CheckedChanged += OnPerkSettingChanged;
        // 
        // TimeoutTextBox
        // 
        TimeoutTextBox.Location = new Point(355, 312);
        TimeoutTextBox.MaxLength = 2;
        TimeoutTextBox.Name = StringResources.GetString(25745);
        TimeoutTextBox.Size = new Size(40, 29);
        TimeoutTextBox.TabIndex = 13;
        TimeoutTextBox.Text = StringResources.GetString(25739);
        TimeoutTextBox.BackColor = SystemColors.Window;
        TimeoutTextBox.TextChanged += OnModeSettingChanged;
        // 
        // TimeoutLabel
        // 
        TimeoutLabel.AutoSize = true;
        TimeoutLabel.ForeColor = Color.FromArgb(0, 0, 0);
        TimeoutLabel.Location = new Point(20, 354);
        TimeoutLabel.Name = StringResources.GetString(25737);
        TimeoutLabel.Size = new Size(200, 32);
        TimeoutLabel.TabIndex = 14;
        TimeoutLabel.Text = StringResources.GetString(25788);
        // 
        // TimeoutCombo
        // 
        TimeoutCombo.DropDownHeight = 100;
        TimeoutCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        TimeoutCombo.FormattingEnabled = true;
        TimeoutCombo.IntegralHeight = false;
        TimeoutCombo.ItemHeight = 17;
        TimeoutCombo.Location = new Point(20, 394);
        TimeoutCombo.Margin = new Padding(6);
        TimeoutCombo.Name = StringResources.GetString(31571);
        TimeoutCombo.Size = new Size(460, 23);
        TimeoutCombo.TabIndex = 15;
        TimeoutCombo.SelectedIndexChanged += OnQuickSlot3Changed;
        // 
        // ScopeGroup
        // 
        ScopeGroup.BackColor = Color.Transparent;
        ScopeGroup.Controls.Add(AllRadio);
        ScopeGroup.Controls.Add(SelectedRadio);
        ScopeGroup.Controls.Add(NoneRadio);
        ScopeGroup.Controls.Add(CustomRadio);
        ScopeGroup.Location = new Point(518, 12);
        ScopeGroup.Margin = new Padding(6);
        ScopeGroup.Name = StringResources.GetString(31567);
        ScopeGroup.Padding = new Padding(6, 20, 6, 6);
        ScopeGroup.Size = new Size(480, 188);
        ScopeGroup.TabIndex = 12;
        ScopeGroup.TabStop = false;
        ScopeGroup.Text = StringResources.GetString(31584);
        // 
        // AllRadio
        // 
        AllRadio.AutoSize = true;
        AllRadio.Checked = true;
        AllRadio.Location = new Point(16, 34);
        AllRadio.Margin = new Padding(0);
        AllRadio.Name = StringResources.GetString(31516);
        AllRadio.Size = new Size(440, 26);
        AllRadio.TabIndex = 0;
        AllRadio.TabStop = true;
        AllRadio.Text = StringResources.GetString(31542);
        AllRadio.CheckedChanged += OnSkillSettingChanged;
        // 
        // SelectedRadio
        // 
        SelectedRadio.AutoSize = true;
        SelectedRadio.Location = new Point(16, 72);
        SelectedRadio.Margin = new Padding(0);
        SelectedRadio.Name = StringResources.GetString(31704);
        SelectedRadio.Size = new Size(440, 26);
        SelectedRadio.TabIndex = 1;
        SelectedRadio.Text = StringResources.GetString(31729);
        SelectedRadio.CheckedChanged += OnSkillSettingChanged;
        // 
        // NoneRadio
        // 
        NoneRadio.AutoSize = true;
        NoneRadio.Location = new Point(16, 110);
        NoneRadio.Margin = new Padding(0);
        NoneRadio.Name = StringResources.GetString(31714);
        NoneRadio.Size = new Size(440, 26);
        NoneRadio.TabIndex = 2;
        NoneRadio.Text = StringResources.GetString(31640);
        NoneRadio.CheckedChanged += OnSkillSettingChanged;
        // 
        // CustomRadio
        // 
        CustomRadio.AutoSize = true;
        CustomRadio.Location = new Point(16, 148);
        CustomRadio.Margin = new Padding(0);
        CustomRadio.Name = StringResources.GetString(31627);
        CustomRadio.Size = new Size(440, 26);
        CustomRadio.TabIndex = 3;
        CustomRadio.Text = StringResources.GetString(31653);
        CustomRadio.CheckedChanged += OnSkillSettingChanged;
        // 
        // DetailTabs
        // 
        DetailTabs.Controls.Add(GeneralTabPage);
        DetailTabs.Controls.Add(LogTab);
        DetailTabs.Controls.Add(MasteryTabPage);
        DetailTabs.Dock = DockStyle.Fill;
        DetailTabs.ItemSize = new Size(100, 24);
        DetailTabs.Location = new Point(0, 0);
        DetailTabs.Margin = new Padding(6);
        DetailTabs.Name = StringResources.GetString(31320);
        DetailTabs.SelectedIndex = 0;
        DetailTabs.SizeMode = TabSizeMode.Fixed;
        DetailTabs.Size = new Size(724, 934);
        DetailTabs.TabIndex = 6;
        // 
        // GeneralTabPage
        // 
        GeneralTabPage.BackColor = Color.White;
        GeneralTabPage.Controls.Add(FilterGroup);
        GeneralTabPage.Controls.Add(ActionGroup);
        GeneralTabPage.Controls.Add(MainList);
        GeneralTabPage.Controls.Add(TopPanel);
        GeneralTabPage.Location = new Point(8, 32);
        GeneralTabPage.Margin = new Padding(6);
        GeneralTabPage.Name = StringResources.GetString(31300);
        GeneralTabPage.Padding = new Padding(6);
        GeneralTabPage.Size = new Size(708, 894);
        GeneralTabPage.TabIndex = 0;
        GeneralTabPage.Text = StringResources.GetString(31309);
        // 
        // MainList
        // 
        MainList.BackColor = Color.White;
        MainList.BorderStyle = BorderStyle.None;
        MainList.Columns.AddRange(new ColumnHeader[] { MainNameColumn, MainValueColumn });
        MainList.ContextMenuStrip = RowMenu;
        MainList.Dock = DockStyle.None;
        MainList.ForeColor = Color.FromArgb(0, 0, 0);
        MainList.FullRowSelect = true;
        MainList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
        MainList.Location = new Point(6, 6);
        MainList.Margin = new Padding(6);
        MainList.Name = StringResources.GetString(31359);
        MainList.Size = new Size(490, 603);
        MainList.TabIndex = 5;
        MainList.View = View.Details;
        MainList.MouseDown += OnAvailableSkillsMouseDown;
        // 
        // MainNameColumn
        // 
        MainNameColumn.Text = StringResources.GetString(24745);
        MainNameColumn.Width = 226;
        // 
        // MainValueColumn
        // 
        MainValueColumn.Text = "";
        MainValueColumn.Width = 69;
        // 
        // RowMenu
        // 
        RowMenu.ImageScalingSize = new Size(32, 32);
        RowMenu.Items.AddRange(new ToolStripItem[] { RemoveMenuItem, MenuSeparator, CopyMenuItem, ExtraMenuSeparator, ExportMenuItem, ImportMenuItem, LastMenuSeparator });
        RowMenu.Name = StringResources.GetString(31338);
        RowMenu.Size = new Size(315, 206);
        RowMenu.Opening += OnPartyMenuOpening;
        // 
        // RemoveMenuItem
        // 
        RemoveMenuItem.ForeColor = Color.FromArgb(0, 0, 0);
        RemoveMenuItem.Name = StringResources.GetString(31259);
        RemoveMenuItem.Size = new Size(314, 38);
        RemoveMenuItem.Text = StringResources.GetString(31290);
        RemoveMenuItem.Click += OnAvailableSkillsActivated;
        // 
        // MenuSeparator
        // 
        MenuSeparator.Name = StringResources.GetString(31269);
        MenuSeparator.Size = new Size(311, 6);
        // 
        // CopyMenuItem
        // 
        CopyMenuItem.ForeColor = Color.FromArgb(0, 0, 0);
        CopyMenuItem.Name = StringResources.GetString(31449);
        CopyMenuItem.Size = new Size(314, 38);
        CopyMenuItem.Text = StringResources.GetString(31482);
        CopyMenuItem.Click += OnEquippedSkillsActivated;
        // 
        // ExtraMenuSeparator
        // 
        ExtraMenuSeparator.Name = StringResources.GetString(31463);
        ExtraMenuSeparator.Size = new Size(311, 6);
        // 
        // ExportMenuItem
        // 
        ExportMenuItem.Font = new Font(StringResources.GetString(31387), 9F, FontStyle.Bold);
        ExportMenuItem.ForeColor = Color.FromArgb(0, 0, 0);
        ExportMenuItem.Name = StringResources.GetString(31360);
        ExportMenuItem.Size = new Size(314, 38);
        ExportMenuItem.Text = StringResources.GetString(31413);
        ExportMenuItem.Click += RefreshAsync;
        // 
        // ImportMenuItem
        // 
        ImportMenuItem.ForeColor = Color.FromArgb(0, 0, 0);
        ImportMenuItem.Name = StringResources.GetString(31417);
        ImportMenuItem.Size = new Size(314, 38);
        ImportMenuItem.Text = StringResources.GetString(31071);
        // 
        // LastMenuSeparator
        // 
        LastMenuSeparator.Name = StringResources.GetString(31091);
        LastMenuSeparator.Size = new Size(311, 6);
        // 
        // TopPanel
        // 
        TopPanel.BackColor = Color.Transparent;
        TopPanel.Controls.Add(BottomPanel);
        TopPanel.Controls.Add(SortAscCheck);
        TopPanel.Controls.Add(ShowHiddenCheck);
        TopPanel.Controls.Add(ShowIconsCheck);
        TopPanel.Dock = DockStyle.None;
        TopPanel.Location = new Point(6, 609);
        TopPanel.Margin = new Padding(6);
        TopPanel.Name = StringResources.GetString(31079);
        TopPanel.Size = new Size(490, 90);
        TopPanel.TabIndex = 9;
        // 
        // BottomPanel
        // 
        BottomPanel.BackColor = Color.Transparent;
        BottomPanel.Dock = DockStyle.Top;
        BottomPanel.Location = new Point(0, 0);
        BottomPanel.Margin = new Padding(6);
        BottomPanel.Name = StringResources.GetString(30997);
        BottomPanel.Size = new Size(696, 2);
        BottomPanel.TabIndex = 9;
        // 
        // SortAscCheck
        // 
        SortAscCheck.AutoSize = true;
        SortAscCheck.BackColor = Color.Transparent;
        SortAscCheck.Location = new Point(0, 44);
        SortAscCheck.Margin = new Padding(0);
        SortAscCheck.Name = StringResources.GetString(31004);
        SortAscCheck.Size = new Size(280, 30);
        SortAscCheck.TabIndex = 6;
        SortAscCheck.Text = StringResources.GetString(31034);
        SortAscCheck.UseVisualStyleBackColor = false;
        SortAscCheck.CheckedChanged += OnCompactViewToggled;
        // 
        // ShowHiddenCheck
        // 
        ShowHiddenCheck.AutoSize = true;
        ShowHiddenCheck.BackColor = Color.Transparent;
        ShowHiddenCheck.Checked = true;
        ShowHiddenCheck.CheckState = CheckState.Checked;
        ShowHiddenCheck.Location = new Point(0, 12);
        ShowHiddenCheck.Margin = new Padding(0);
        ShowHiddenCheck.Name = StringResources.GetString(31186);
        ShowHiddenCheck.Size = new Size(116, 30);
        ShowHiddenCheck.TabIndex = 7;
        ShowHiddenCheck.Text = StringResources.GetString(31171);
        ShowHiddenCheck.UseVisualStyleBackColor = false;
        ShowHiddenCheck.CheckedChanged += OnCompactViewToggled;
        // 
        // ShowIconsCheck
        // 
        ShowIconsCheck.AutoSize = true;
        ShowIconsCheck.BackColor = Color.Transparent;
        ShowIconsCheck.Checked = true;
        ShowIconsCheck.CheckState = CheckState.Checked;
        ShowIconsCheck.Location = new Point(135, 12);
        ShowIconsCheck.Margin = new Padding(0);
        ShowIconsCheck.Name = StringResources.GetString(31179);
        ShowIconsCheck.Size = new Size(94, 30);
        ShowIconsCheck.TabIndex = 8;
        ShowIconsCheck.Text = StringResources.GetString(31226);
        ShowIconsCheck.UseVisualStyleBackColor = false;
        ShowIconsCheck.CheckedChanged += OnCompactViewToggled;
        // 
        // LogTab
        // 
        LogTab.BackColor = Color.White;
        LogTab.Controls.Add(LogList);
        LogTab.Location = new Point(8, 32);
        LogTab.Margin = new Padding(6);
        LogTab.Name = StringResources.GetString(31228);
        LogTab.Padding = new Padding(6);
        LogTab.Size = new Size(708, 894);
        LogTab.TabIndex = 1;
        LogTab.Text = StringResources.GetString(31205);
        // 
        // LogList
        // 
        LogList.BackColor = Color.White;
        LogList.BorderStyle = BorderStyle.None;
        LogList.Columns.AddRange(new ColumnHeader[] { LogTimeColumn, LogMessageColumn });
        LogList.Dock = DockStyle.Fill;
        LogList.ForeColor = Color.FromArgb(0, 0, 0);
        LogList.FullRowSelect = true;
        LogList.HeaderStyle = ColumnHeaderStyle.None;
        LogList.Location = new Point(6, 6);
        LogList.Margin = new Padding(6);
        LogList.Name = StringResources.GetString(31126);
        LogList.Size = new Size(696, 882);
        LogList.TabIndex = 6;
        LogList.View = View.Details;
        LogList.MouseDown += OnSkillMouseDown;
        // 
        // LogTimeColumn
        // 
        LogTimeColumn.Text = StringResources.GetString(24745);
        LogTimeColumn.Width = 226;
        // 
        // LogMessageColumn
        // 
        LogMessageColumn.Text = "";
        LogMessageColumn.Width = 69;
        // 
        // Main
        // 
        AutoScaleDimensions = new SizeF(192F, 192F);
        AutoScaleMode = AutoScaleMode.Dpi;
        Controls.Add(DetailTabs);
        Font = new Font(StringResources.GetString(31387), 9F);
        Margin = new Padding(6);
        Name = StringResources.GetString(31110);
        Size = new Size(1508, 934);
        Load += OnViewLoad;
        ActionGroup.ResumeLayout(false);
        ActionGroup.PerformLayout();
        FilterGroup.ResumeLayout(false);
        FilterGroup.PerformLayout();
        MainTabs.ResumeLayout(false);
        GeneralTab.ResumeLayout(false);
        MasteryTabPage.ResumeLayout(false);
        DetailGroup.ResumeLayout(false);
        DetailGroup.PerformLayout();
        ModeGroup.ResumeLayout(false);
        ModeGroup.PerformLayout();
        ScopeGroup.ResumeLayout(false);
        ScopeGroup.PerformLayout();
        DetailTabs.ResumeLayout(false);
        GeneralTabPage.ResumeLayout(false);
        RowMenu.ResumeLayout(false);
        TopPanel.ResumeLayout(false);
        TopPanel.PerformLayout();
        LogTab.ResumeLayout(false);
        ResumeLayout(false);
    }

    #endregion
}
