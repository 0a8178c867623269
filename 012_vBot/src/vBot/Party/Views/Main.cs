/*
 * Builds a double-buffered WinForms party view. The constructor wires a sortable member list,
 * image lists, extra context menu items and several binders, while a fixed table groups buff
 * entries under up to four keys. Two static helpers switch controls on or off, either directly or
 * by keeping them enabled and passing the flag to ControlEventDetacher, depending on
 * ViewStateChecker. Header clicks on the member list change the column and direction held in one
 * ListViewColumnSorter. Two registration methods hook the same view methods to named actions and
 * to named notifications, plus the context menu's opening event to OnContextMenuOpening.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core.Controls;
using vBot.Core.Extensions;
using vBot.Core.Helpers;
using vBot.Core.Objects.Party;
using vBot.Core.Objects.Skill;

namespace vBot.Party.Views
{
    [ToolboxItem(false)]
    public partial class Main : DoubleBufferedControl
    {
        private const string defaultKey = "Default";
        private const int rowLimit = 25;
        private const int refreshDelay = 150;
        private bool isReady = true;

        /// <summary>
        /// Assigned an empty list in the constructor, so it is never null once construction
        /// finishes.
        /// </summary>
        private List<BuffingPartyMember> buffingMembers;
        /// <summary>
        /// Starts as a blank ListViewItem owned by no list, so code that reads it before any
        /// selection gets an item rather than null.
        /// </summary>
        private ListViewItem selectedItem;
        /// <summary>
        /// The same instance is both memberListView.ListViewItemSorter and the state OnColumnClick
        /// edits; changing SortColumn or Order reorders nothing until memberListView.Sort() runs.
        /// </summary>
        private ListViewColumnSorter columnSorter;
        private CheckBox enableCheckBox;
        private NumericUpDown limitUpDown;
        private ComboBox primarySkillBox;
        private ComboBox secondarySkillBox;

        /// <summary>
        /// Every BuffEntry under an outer key stores that same looked-up string in its own Key, so
        /// an entry can name its group. The initializer assigns through the indexer, so two lookups
        /// that returned equal text would make the later list replace the earlier one instead of
        /// throwing. Each entry holds two to four ids cast from ValueLookup results to uint; a
        /// negative int would wrap to a large uint in the default unchecked context.
        /// </summary>
        private readonly Dictionary<string, List<BuffEntry>> profilesByName = new Dictionary<string, List<BuffEntry>>
        {
            [StringLookup.Get(38057)] = new List<BuffEntry>
            {
                new BuffEntry
                {
                    Label = StringLookup.Get(40153),
                    Name = StringLookup.Get(40127),
                    Key = StringLookup.Get(38057),
                    Ids = new List<uint> { (uint)ValueLookup.Get(7), (uint)ValueLookup.Get(8), (uint)ValueLookup.Get(9), (uint)ValueLookup.Get(10) }
                },
                new BuffEntry
                {
                    Label = StringLookup.Get(40088),
                    Name = StringLookup.Get(40083),
                    Key = StringLookup.Get(38057),
                    Ids = new List<uint> { (uint)ValueLookup.Get(11), (uint)ValueLookup.Get(12), (uint)ValueLookup.Get(13) }
                }
            },
            [StringLookup.Get(40013)] = new List<BuffEntry>
            {
                new BuffEntry
                {
                    Label = StringLookup.Get(40009),
                    Name = StringLookup.Get(40030),
                    Key = StringLookup.Get(40013),
                    Ids = new List<uint> { (uint)ValueLookup.Get(14), (uint)ValueLookup.Get(15), (uint)ValueLookup.Get(16), (uint)ValueLookup.Get(17) }
                },
                new BuffEntry
                {
                    Label = StringLookup.Get(39998),
                    Name = StringLookup.Get(39986),
                    Key = StringLookup.Get(40013),
                    Ids = new List<uint> { (uint)ValueLookup.Get(18), (uint)ValueLookup.Get(19), (uint)ValueLookup.Get(20), (uint)ValueLookup.Get(21) }
                }
            },
            [StringLookup.Get(40429)] = new List<BuffEntry>
            {
                new BuffEntry
                {
                    Label = StringLookup.Get(40421),
                    Name = StringLookup.Get(40436),
                    Key = StringLookup.Get(40429),
                    Ids = new List<uint> { (uint)ValueLookup.Get(22), (uint)ValueLookup.Get(23), (uint)ValueLookup.Get(24) }
                },
                new BuffEntry
                {
                    Label = StringLookup.Get(40378),
                    Name = StringLookup.Get(40320),
                    Key = StringLookup.Get(40429),
                    Ids = new List<uint> { (uint)ValueLookup.Get(25), (uint)ValueLookup.Get(26), (uint)ValueLookup.Get(27) }
                }
            },
            [StringLookup.Get(40288)] = new List<BuffEntry>
            {
                new BuffEntry
                {
                    Label = StringLookup.Get(40314),
                    Name = StringLookup.Get(40267),
                    Key = StringLookup.Get(40288),
                    Ids = new List<uint> { (uint)ValueLookup.Get(28), (uint)ValueLookup.Get(29), (uint)ValueLookup.Get(30) }
                },
                new BuffEntry
                {
                    Label = StringLookup.Get(40227),
                    Name = StringLookup.Get(40206),
                    Key = StringLookup.Get(40288),
                    Ids = new List<uint> { (uint)ValueLookup.Get(31), (uint)ValueLookup.Get(32) }
                }
            },
        };
        /// <summary>
        /// Keyed by CheckBox reference and starts empty; each box maps to one uint, and calling Add
        /// twice for the same box would throw.
        /// </summary>
        private readonly Dictionary<CheckBox, uint> checkBoxIds = new Dictionary<CheckBox, uint>();
        /// <summary>
        /// The constructor touches toolTip, delayUpDown, activeSkillList, listView1,
        /// memberListView, groupComboBox and contextMenu only after InitializeComponent, so these
        /// fields must be set by that call.
        /// </summary>
        private IContainer components;
        private TabPage tabPage1;
        private ListView memberListView;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private Label leaderNameLabel;
        private Label label1;
        private Button primaryButton;
        private CheckBox autoJoinCheck;
        private CheckBox sharedLootCheck;
        private CheckBox hideDeadCheckBox;
        private GroupBox optionsGroup;
        private ContextMenuStrip contextMenu;
        private ContextMenuStrip contextMenu2;
        private ToolStripMenuItem contextMenuItemOne;
        private ToolStripMenuItem contextMenuItemTwo;
        private ToolStripMenuItem contextMenuItemThree;
        private TabPage tabPage2;
        private TabPage partyTab;
        private TabPage masteryTab;
        private GroupBox buffGroupBox;
        private CheckBox buffSelfCheckBox;
        private CheckBox acceptInvitesCheck;
        private CheckBox buffAllCheckBox;
        private Button button1;
        private Button button2;
        private GroupBox groupBox1;
        private CheckBox healThresholdCheckBox;
        private CheckBox cureCheckBox;
        private CheckBox reviveCheckBox;
        private CheckBox groupAlertsCheck;
        private CheckBox autoFollowCheckBox;
        private Label label2;
        private GroupBox groupBox2;
        private Panel buttonPanel;
        private Button addBuffButton;
        private Button removeBuffButton;
        private Button formButton;
        private Button settingsButton;
        private Button reformButton;
        private Button joinButton;
        public Button addButton;
        public Button removeButton;
        public ListView availableMembersListView;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        private ColumnHeader columnHeader7;
        private ColumnHeader columnHeader8;
        private ColumnHeader columnHeader9;
        private ColumnHeader columnHeader10;
        private ColumnHeader columnHeader11;
        private Label statusLabel;
        private Panel panel1;
        private ComboBox groupComboBox;
        private TextBox filterTextBox;
        private Label label3;
        private Label label4;
        private Button button3;
        private Button button4;
        private NumericUpDown thresholdUpDown;
        private NumericUpDown countUpDown;
        private Label label5;
        private Label label6;
        private CheckBox autoFollowCheck;
        private Panel panel2;
        private ColumnHeader columnHeader12;
        private TabPage partyTab2;
        private GroupBox groupBox3;
        private ListView listView1;
        private ColumnHeader columnHeader13;
        private GroupBox groupBox4;
        private GroupBox optionsGroup2;
        private ListView activeSkillList;
        private ColumnHeader columnHeader14;
        private Panel contentPanel;
        private Label label7;
        private NumericUpDown delayUpDown;
        private CheckBox enabledCheckBox;
        private ColumnHeader columnHeader15;
        private ListView availableListView;
        private ColumnHeader columnHeader16;
        private ColumnHeader columnHeader17;
        private GroupBox groupBox5;
        private Button button5;
        private Button button6;
        private ListView assignedListView;
        private ColumnHeader columnHeader18;
        private ColumnHeader columnHeader19;
        private Button button7;
        private Button button8;
        private Button button9;
        private Button button10;
        private ToolStripMenuItem toolStripMenuItem;
        private Button button11;
        private TextBox nameTextBox;
        private CheckBox lowManaCheckBox;
        private Label label8;
        private GroupBox groupBox6;
        private Label label9;
        private Label label10;
        private Panel panel3;
        private Panel panel4;
        private TabControl mainTabs;
        private Label label11;
        private Label label12;
        private Panel panel5;
        private Label label13;
        private Label label14;
        private Panel panel6;
        private Label label15;
        private Label label16;
        private Label label17;
        private ListView listView2;
        private ColumnHeader columnHeader20;
        private ListView lootList;
        private ColumnHeader columnHeader21;
        private Label label18;
        private Label label19;
        private TextBox textBox1;
        private TextBox groupTextBox;
        private CheckBox prefixCheckBox;
        private CheckBox enableLoggingCheckBox;
        private CheckBox autoSaveCheckBox;
        private CheckBox assistCheckBox;
        private ToolTip toolTip;
        private GroupBox groupBox7;
        private CheckBox autoBuffCheckBox;
        private CheckBox autoHealCheckBox;
        private CheckBox autoStartCheckBox;
        private GroupBox groupBox8;
        private Label label20;
        private Label label21;
        private Button button12;
        private Label label22;
        private TextBox cellWidthTextBox;
        private Label label23;
        private TextBox cellHeightTextBox;
        private Label label24;
        private TextBox labelTextBox;
        private Label label25;
        private Label label26;
        private TextBox idTextBox;
        private Button button13;
        private GroupBox groupBox9;
        private Panel masteryPanel;

        public Main()
        {
            // Must run first; every later statement dereferences control fields and would throw
            // NullReferenceException on a null field.
            InitializeComponent();
            toolTip.SetToolTip(delayUpDown, StringLookup.Get(40678));
            activeSkillList.SmallImageList = ListViewExtensions.StaticImageList;
            activeSkillList.SmallImageList = ListViewExtensions.StaticImageList;
            listView1.SmallImageList = ListViewExtensions.StaticImageList;

            // The member list's header click handler and its item sorter share one
            // ListViewColumnSorter, so a click changes the comparer that Sort later uses.
            columnSorter = new ListViewColumnSorter();
            memberListView.ListViewItemSorter = columnSorter;
            memberListView.ColumnClick += OnColumnClick;

            // The selection placeholder and the buff list are created here, before any binder
            // runs, so anything the binders trigger sees non-null values.
            selectedItem = new ListViewItem();
            buffingMembers = new List<BuffingPartyMember>();

            ToggleBinder.Set(false);
            // Picks the first entry; the combo box needs at least one item by this point, or
            // setting SelectedIndex to 0 throws ArgumentOutOfRangeException.
            groupComboBox.SelectedIndex = 0;
            ListViewBinder.Bind(memberListView, true);

            // AddRange appends after the items the menu already has, so the separator divides them
            // from the two new entries, which appear in the order given.
            var separator = new ToolStripSeparator();
            var checkNamesItem = new ToolStripMenuItem(StringLookup.Get(40594));
            checkNamesItem.Click += CheckNameList;
            var pruneSkillsItem = new ToolStripMenuItem(StringLookup.Get(40569));
            pruneSkillsItem.Click += PruneSkillList;
            contextMenu.Items.AddRange(new ToolStripItem[] { separator, checkNamesItem, pruneSkillsItem });

            // The three binders receive the whole control only after the sorter, lists and menu
            // are in place, so they see the finished control tree.
            ControlBinder.Bind(this);
            ControlAttacher.Attach(this);
            ContextBinder.Bind(this);
        }

        /// <summary>
        /// A null control is ignored. When ViewStateChecker.Check() is false, only Enabled changes.
        /// When it is true, the control stays enabled and the requested state goes to
        /// ControlEventDetacher.Detach, followed by ControlAttacher.Attach on the same control.
        /// </summary>
        private static void SetControlEnabled(Control control, bool enable)
        {
            if (control == null)
                return;

            if (!ViewStateChecker.Check())
            {
                control.Enabled = enable;
                return;
            }

            // In this branch the control stays enabled even when enable is false; the flag reaches
            // the control only through the detach call.
            control.Enabled = true;
            ControlEventDetacher.Detach(control, enable);
            ControlAttacher.Attach(control);
        }

        /// <summary>
        /// Walks only the direct children in control.Controls with no recursion, so inputs nested
        /// inside a GroupBox or Panel child are left alone unless that container is passed in
        /// itself.
        /// </summary>
        private static void SetChildrenEnabled(Control control, bool enable)
        {
            foreach (Control c in control.Controls)
            {
                // Only input-like types change Enabled. TextBoxBase covers TextBox, RichTextBox
                // and MaskedTextBox. Labels, panels and group boxes keep their current state.
                if (c is Button || c is CheckBox || c is RadioButton || c is TextBoxBase || c is ComboBox ||
                    c is NumericUpDown || c is ListBox || c is ListView || c is TreeView || c is DataGridView)
                    c.Enabled = enable;

                // Runs for any child ControlTypeChecker accepts, whatever its type, so a child can
                // have Enabled set above and also be passed to the detacher.
                if (ControlTypeChecker.Check(c))
                    ControlEventDetacher.Detach(c, enable);
            }
        }

        /// <summary>
        /// Computed on every read with no caching, so each access repeats the lookup and the
        /// resource read.
        /// </summary>
        private string LocalizedTitle => ResourceTextReader.Read(StringLookup.Get(40541));

        /// <summary>
        /// Example: with the sorter on column 0, clicking column 2 sets SortColumn to 2 in
        /// ascending order, and clicking column 2 again flips it to descending. Any order other
        /// than Ascending, including None, becomes Ascending on a repeat click.
        /// </summary>
        private void OnColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Determine if clicked column is already the column that is being sorted.
            if (e.Column == columnSorter.SortColumn) // Reverse the current sort direction for this column.
            {
                if (columnSorter.Order == SortOrder.Ascending)
                    columnSorter.Order = SortOrder.Descending;
                else
                    columnSorter.Order = SortOrder.Ascending;
            }
            else // Set the column number that is to be sorted; default to ascending.
            {
                columnSorter.SortColumn = e.Column;
                columnSorter.Order = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            memberListView.Sort();
        }

        private string LocalizedSubtitle => ResourceTextReader.Read(StringLookup.Get(40531));

        /// <summary>
        /// Pairs looked-up action names with view methods. Plain methods go through
        /// ActionRegistrar, and methods taking a PartyMember, two SkillInfo values or returning a
        /// Task go through ActionRegistrarWithArg. RefreshMemberList is listed under two names.
        /// ApplyViewState and RefreshView share one name, as do ApplyMemberSettings and
        /// RefreshLayout.
        /// </summary>
        private void RegisterHandlers()
        {
            ActionRegistrar.Register(StringLookup.Get(40928), ApplyControlStates);
            // InitializeAsync is wrapped as a Func<Task>, so the registrar gets the Task to await
            // rather than a fire-and-forget call.
            ActionRegistrarWithArg.Register(StringLookup.Get(40745), new Func<Task>(InitializeAsync));
            ActionRegistrar.Register(StringLookup.Get(40765), ApplyViewState);
            ActionRegistrar.Register(StringLookup.Get(40840), LogPartyInfo);
            ActionRegistrar.Register(StringLookup.Get(40897), ApplyMemberSettings);
            ActionRegistrar.Register(StringLookup.Get(39135), RefreshMemberList);
            ActionRegistrarWithArg.Register(StringLookup.Get(39117), new Action<PartyMember>(ProcessMember));
            ActionRegistrarWithArg.Register(StringLookup.Get(40798), new Action<PartyMember>(ShowMemberDetails));
            ActionRegistrarWithArg.Register(StringLookup.Get(39137), new Action<PartyMember>(OnMemberRemoved));
            ActionRegistrarWithArg.Register(StringLookup.Get(40892), new Action<PartyMember>(UpdateMemberItem));
            ActionRegistrar.Register(StringLookup.Get(40722), EnableControls);
            ActionRegistrar.Register(StringLookup.Get(39123), RefreshMemberList);
            ActionRegistrar.Register(StringLookup.Get(40712), DisableControls);
            ActionRegistrar.Register(StringLookup.Get(40765), RefreshView);
            ActionRegistrar.Register(StringLookup.Get(40897), RefreshLayout);
            // ReplaceBuffSkill takes two SkillInfo values. The action's argument order decides
            // which skill is swapped for which.
            ActionRegistrarWithArg.Register(StringLookup.Get(40876), new Action<SkillInfo, SkillInfo>(ReplaceBuffSkill));
            // Hooks the menu's cancelable opening event, so OnContextMenuOpening can stop the menu
            // from showing.
            CancelEventRegistrar.Register(contextMenu, OnContextMenuOpening);
        }

        /// <summary>
        /// Hooks the same methods, in the same order and with the same delegate types, as
        /// RegisterHandlers. It uses the notification registrars and a separate set of looked-up
        /// names, so a method added to one list must also be added here to react to both sources.
        /// </summary>
        private void RegisterNotifications()
        {
            NotificationRegistrar.Register(StringLookup.Get(39103), ApplyControlStates);
            NotificationRegistrarWithArg.Register(StringLookup.Get(39031), new Func<Task>(InitializeAsync));
            NotificationRegistrar.Register(StringLookup.Get(38962), ApplyViewState);
            NotificationRegistrar.Register(StringLookup.Get(39383), LogPartyInfo);
            NotificationRegistrar.Register(StringLookup.Get(38999), ApplyMemberSettings);
            NotificationRegistrar.Register(StringLookup.Get(39011), RefreshMemberList);
            NotificationRegistrarWithArg.Register(StringLookup.Get(39055), new Action<PartyMember>(ProcessMember));
            NotificationRegistrarWithArg.Register(StringLookup.Get(39404), new Action<PartyMember>(ShowMemberDetails));
            NotificationRegistrarWithArg.Register(StringLookup.Get(39371), new Action<PartyMember>(OnMemberRemoved));
            NotificationRegistrarWithArg.Register(StringLookup.Get(39423), new Action<PartyMember>(UpdateMemberItem));
            NotificationRegistrar.Register(StringLookup.Get(38941), EnableControls);
            NotificationRegistrar.Register(StringLookup.Get(38987), RefreshMemberList);
            NotificationRegistrar.Register(StringLookup.Get(39065), DisableControls);
            // This name is used a second time, so ApplyViewState and RefreshView are both tied to
            // it, just as ApplyMemberSettings and RefreshLayout share the name on the next line.
            NotificationRegistrar.Register(StringLookup.Get(38962), RefreshView);
            NotificationRegistrar.Register(StringLookup.Get(38999), RefreshLayout);
            NotificationRegistrarWithArg.Register(StringLookup.Get(38946), new Action<SkillInfo, SkillInfo>(ReplaceBuffSkill));
            // Notification counterpart of the context menu hook above, again routing the opening
            // event to OnContextMenuOpening.
            CancelNotificationRegistrar.Register(contextMenu, OnContextMenuOpening);
        }
    }
}
