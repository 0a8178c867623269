/*
 * Builds an item browser in code with three tabs: filtered reference items, shop sets, and saved
 * options. It wires every filter, key and button to a handler. Loading runs through small
 * state-machine structs: each launcher fills Owner and its arguments, sets State to -1 and starts
 * the machine on its builder. The internal methods here are the ones those machines can reach
 * through Owner. Handlers share items (the rows RefreshView draws), sortOrder (flipped on each
 * column click) and the option boxes, which SaveSettings writes as one set and LoadSettings reads
 * back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Controls;

namespace Items.Views
{
    /// <summary>
    /// The item browser's controls, constructor and the methods its handlers and state machines
    /// call; the async methods here start the state machines of Main.StateMachines.cs.
    /// </summary>
    public partial class Main : DoubleBufferedControl
    {
        private IContainer components;
        internal TabControl mainTabs;
        internal TabPage itemsTab, shopTab, settingsTab;
        internal ComboBox categoryBox, levelCombo, detailBox, typeCombo, categoryCombo, slotCombo, gradeBox, categoryBox2;
        internal TextBox nameBox, messageBox, excludeTextBox, firstIdInput, codeTextBox, exportNameText, exportTagText;
        internal ListView itemList, itemListView;
        private ListView itemListView2;
        private ColumnHeader nameHeader, secondColumn, codeHeader, degreeHeader;
        private Panel animationPanel;
        private System.Windows.Forms.Timer refreshTimer2, animationTimer;
        /// <summary>
        /// autoSellCheck and AutoSellCheck are separate boxes, labelled "Auto sell" and "Sell on
        /// return", that differ only by case.
        /// </summary>
        internal CheckBox enableAllCheckBox, searchEnabledCheck, ShowValueCheck, AutoUseCheck, LootAllCheck, LogEnabledCheck, autoRefreshCheck,
            filterTalismanCheckBox, hideSoldCheck, AutoDropCheck, AutoPickupCheck, autoBuyCheck, ShowNameCheck, compactCheck, AutoStackCheck,
            AutoEquipCheck, exportCompressCheck, autoLootCheck, autoSellCheck, AutoOpenCheck, KeepOpenCheck, AutoSellCheck, groupByTypeCheckBox;

        /// <summary>
        /// Replaced wholesale by ShowItemsAsync, not appended to.
        /// </summary>
        internal List<RefObjItem> items = new();
        private List<RefShopGroup> filteredGroups = new(), accessoryGroups = new(), armorGroups = new(), potionGroups = new(), allShopGroups = new(), allGroups = new();
        private bool filterEnabled;
        private bool isLoaded2 = true;
        private bool isDirty;
        private int animationStep;
        private SortOrder sortOrder = SortOrder.Ascending;

        public Main()
        {
            // Runs first so every control field is set before the loaders and the visibility
            // handler use them.
            InitializeComponent();
            LoadShopGroups();
            LoadSettings();
            // Fires OnShown each time the control becomes visible again, not just the first time.
            VisibleChanged += (_, _) => { if (Visible) OnShown(); };
        }

        /// <summary>
        /// refreshTimer2 ticks every 500 ms and animationTimer every 50 ms; only animationTimer
        /// gets a Tick handler here. itemListView2 points to the same list as itemList, not to a
        /// second control. The loading bar is drawn at animationStep times the panel width divided
        /// by ConstantSource.aqh(38); Max(1, …) keeps that divisor at least 1. The seven filter
        /// boxes all share OnFilterChanged, so changing any one of them starts a filter refresh. On
        /// the options tab, enableAllCheckBox comes first, ahead of the OptionChecks boxes.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            refreshTimer2 = new System.Windows.Forms.Timer(components) { Interval = 500 };
            animationTimer = new System.Windows.Forms.Timer(components) { Interval = 50 };
            animationTimer.Tick += OnAnimationTick;

            mainTabs = new TabControl { Dock = DockStyle.Fill };
            itemsTab = new TabPage("Items") { Name = "itemsTab" };
            shopTab = new TabPage("Shop goods") { Name = "shopTab" };
            settingsTab = new TabPage("Options") { Name = "settingsTab" };
            mainTabs.TabPages.AddRange(new[] { itemsTab, shopTab, settingsTab });
            mainTabs.SelectedIndexChanged += OnTabChanged;

            // Items: the filters on top, the list below.
            var filters = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 58 };
            categoryBox = Combo("All items", "Gold", "Weapons", "Armor", "Shields", "Accessories", "Reference items", "Etc 15", "Etc 11", "Talismans", "Tradeable");
            categoryCombo = Combo("Both", "Male", "Both", "Both", "Female");
            gradeBox = Combo(Enumerable.Range(0, 17).Select(i => i == 0 ? "Any degree" : "Degree " + i).ToArray());
            levelCombo = Combo(Enumerable.Range(0, 17).Select(i => i == 0 ? "Any level" : "Degree " + i).ToArray());
            detailBox = Combo(Enumerable.Range(0, 16).Select(i => i == 0 ? "Any kind" : "Kind " + i).ToArray());
            typeCombo = Combo("Any hand", "One-handed", "Two-handed");
            slotCombo = Combo("By level", "By name");
            nameBox = new TextBox { Width = 140 };
            nameBox.KeyDown += OnNameKeyDown;
            var refreshButton = Button("Refresh", OnRefreshClick);
            var resetButton = Button("Reset", OnResetClick);
            var loadButton = Button("Load", OnLoadClick);
            var saveButton = Button("Save", OnSaveClick);
            foreach (var box in new[] { categoryBox, categoryCombo, gradeBox, levelCombo, detailBox, typeCombo, slotCombo })
                box.SelectedIndexChanged += OnFilterChanged;
            filters.Controls.AddRange(new Control[] { categoryBox, categoryCombo, gradeBox, levelCombo, detailBox, typeCombo, slotCombo, nameBox, refreshButton, resetButton, loadButton, saveButton });

            itemList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, CheckBoxes = true, HideSelection = false };
            nameHeader = new ColumnHeader { Text = "Name", Width = 220 };
            secondColumn = new ColumnHeader { Text = "Level", Width = 35 };
            codeHeader = new ColumnHeader { Text = "Code", Width = 200 };
            degreeHeader = new ColumnHeader { Text = "Degree", Width = 50 };
            itemList.Columns.AddRange(new[] { nameHeader, secondColumn, codeHeader, degreeHeader });
            itemList.KeyDown += (s, e) => OnKeyDown(s, e);
            itemList.MouseDown += OnMouseDown;
            itemList.ColumnClick += OnColumnClick;
            itemList.Resize += (_, _) => ResizeColumns2();
            itemListView2 = itemList;
            animationPanel = new Panel { Dock = DockStyle.Bottom, Height = 4, Visible = false };
            animationPanel.Paint += (_, e) => e.Graphics.FillRectangle(Brushes.SteelBlue, animationStep * animationPanel.Width / Math.Max(1, ConstantSource.aqh(38)), 0, 40, animationPanel.Height);
            itemsTab.Controls.Add(itemList);
            itemsTab.Controls.Add(animationPanel);
            itemsTab.Controls.Add(filters);

            // Shop goods: the shop set, a search text and Apply.
            var shopBar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30 };
            categoryBox2 = Combo("Filtered", "Accessory", "Armor", "Potion", "All shops", "All");
            messageBox = new TextBox { Width = 160 };
            searchEnabledCheck = Check("All types");
            shopBar.Controls.AddRange(new Control[] { categoryBox2, messageBox, searchEnabledCheck, Button("Apply", OnApplyClick) });
            itemListView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            itemListView.Columns.Add("Item", 260);
            itemListView.Columns.Add("Slot", 50);
            shopTab.Controls.Add(itemListView);
            shopTab.Controls.Add(shopBar);

            // Options: the item options saved to the player config.
            var options = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true };
            enableAllCheckBox = Check("Enable options");
            enableAllCheckBox.CheckedChanged += (_, _) => ApplySettings();
            ShowValueCheck = Check("Show value"); AutoUseCheck = Check("Auto use"); LootAllCheck = Check("Loot all"); LogEnabledCheck = Check("Log");
            autoRefreshCheck = Check("Auto refresh"); filterTalismanCheckBox = Check("Filter talismans"); hideSoldCheck = Check("Hide sold");
            AutoDropCheck = Check("Auto drop"); AutoPickupCheck = Check("Auto pickup"); autoBuyCheck = Check("Auto buy"); ShowNameCheck = Check("Show name");
            compactCheck = Check("Compact"); AutoStackCheck = Check("Auto stack"); AutoEquipCheck = Check("Auto equip"); exportCompressCheck = Check("Compress export");
            autoLootCheck = Check("Auto loot"); autoSellCheck = Check("Auto sell"); AutoOpenCheck = Check("Auto open"); KeepOpenCheck = Check("Keep open");
            AutoSellCheck = Check("Sell on return"); groupByTypeCheckBox = Check("Group by type");
            excludeTextBox = new TextBox(); firstIdInput = new TextBox(); codeTextBox = new TextBox(); exportNameText = new TextBox(); exportTagText = new TextBox();
            options.Controls.AddRange(OptionChecks.Cast<Control>().Prepend(enableAllCheckBox)
                .Concat(new Control[] { excludeTextBox, firstIdInput, codeTextBox, exportNameText, exportTagText, Button("Save", OnSaveClick) }).ToArray());
            settingsTab.Controls.Add(options);

            Controls.Add(mainTabs);
            Size = new Size(760, 480);
        }

        /// <summary>
        /// Builds a new array on every read, always in the same order, for ApplySettings and the
        /// options layout.
        /// </summary>
        private IEnumerable<CheckBox> OptionChecks => new[] { ShowValueCheck, AutoUseCheck, LootAllCheck, LogEnabledCheck, autoRefreshCheck, filterTalismanCheckBox,
            hideSoldCheck, AutoDropCheck, AutoPickupCheck, autoBuyCheck, ShowNameCheck, compactCheck, AutoStackCheck, AutoEquipCheck, exportCompressCheck,
            autoLootCheck, autoSellCheck, AutoOpenCheck, KeepOpenCheck, AutoSellCheck, groupByTypeCheckBox };

        /// <summary>
        /// SelectedIndex is set before any handler is attached, so building a box raises no filter
        /// refresh.
        /// </summary>
        private static ComboBox Combo(params string[] texts)
        {
            var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 100 };
            box.Items.AddRange(texts);
            box.SelectedIndex = 0;
            return box;
        }

        private static CheckBox Check(string text) => new() { Text = text, AutoSize = true };

        private static Button Button(string text, EventHandler click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }

        /// <summary>The shop sets of the shop-goods tab, from the reference shops and what they sell.</summary>
        private void LoadShopGroups()
        {
            var references = ReferenceManager.ReferenceManagerInstance;
            if (references == null)
                return;

            allGroups = references.GetShopGroups().ToList();
            // Shop sets list only the groups that have an NPC code name.
            allShopGroups = allGroups.Where(g => !string.IsNullOrEmpty(g.NPCCodeName)).ToList();
            // A group joins a set when at least one of its goods resolves, through its package
            // item, to a reference item that passes kind. Goods whose package or item cannot be
            // resolved are skipped. A group selling one potion and one armor piece lands in both
            // armorGroups and potionGroups.
            List<RefShopGroup> Selling(Func<RefObjItem, bool> kind) => allGroups.Where(g => references.GetShopGoods(g)
                .Select(good => references.GetPackageItem(good.RefPackageItemCodeName)?.RefItem()).Any(i => i != null && kind(i))).ToList();
            filteredGroups = Selling(_ => true);
            accessoryGroups = Selling(i => i.IsAccessory);
            armorGroups = Selling(i => i.IsArmor);
            potionGroups = Selling(i => i.IsPotion);
        }

        /// <summary>
        /// Fire and forget: the returned Task is discarded, so a failure in the load is not seen
        /// here.
        /// </summary>
        private void RefreshPanel() => _ = LoadItemsAsync();

        private void ResetFilters()
        {
            // Each box whose index actually changes raises OnFilterChanged, so a reset can start
            // several refreshes.
            foreach (var box in new[] { categoryBox, categoryCombo, gradeBox, levelCombo, detailBox, typeCombo, slotCombo })
                box.SelectedIndex = 0;
            nameBox.Text = string.Empty;
        }

        internal void ClearItems()
        {
            items.Clear();
            itemList.Items.Clear();
        }

        /// <summary>
        /// Starts or stops animationTimer together with showing or hiding the bar.
        /// </summary>
        internal void ShowLoading(bool loading)
        {
            animationPanel.Visible = loading;
            if (loading)
                animationTimer.Start();
            else
                animationTimer.Stop();
        }

        /// <summary>Fills the list with the loaded items: name, level, code name, degree.</summary>
        internal void RefreshView()
        {
            itemList.BeginUpdate();
            itemList.Items.Clear();
            foreach (var item in items)
            {
                // The row's Name holds the code name, which SaveSettings writes beside the row's
                // check mark.
                var row = new ListViewItem(item.GetName(true)) { Tag = item, Name = item.CodeName };
                row.SubItems.Add(item.ReqLevel1.ToString());
                row.SubItems.Add(item.CodeName);
                row.SubItems.Add(item.Degree.ToString());
                itemList.Items.Add(row);
            }
            itemList.EndUpdate();
        }

        /// <summary>
        /// Sorts the passed list in place with CompareItems unless the order box is on "By name"
        /// (index 1). filterEnabled is true only while nameBox has text.
        /// </summary>
        internal Task ShowItemsAsync(List<RefObjItem> loaded)
        {
            items = loaded;
            if (slotCombo.SelectedIndex != 1)
                items.Sort(CompareItems);
            filterEnabled = !string.IsNullOrEmpty(nameBox.Text);
            RefreshView();
            ShowLoading(false);
            return Task.CompletedTask;
        }

        private void OnColumnClick(object sender, ColumnClickEventArgs e)
        {
            // sortOrder starts Ascending, so the first click sorts descending and each later click
            // flips the order again.
            sortOrder = sortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            itemList.ListViewItemSorter = new ListViewItemComparer(sortOrder);
        }

        /// <summary>The option boxes follow the enable box.</summary>
        private void ApplySettings()
        {
            // Unchecking the enable box greys out every option box but leaves each one's checked
            // state as it was.
            foreach (var check in OptionChecks)
                check.Enabled = enableAllCheckBox.Checked;
        }

        /// <summary>
        /// Writes the options under the keys LoadSettings reads, and the listed item codes with
        /// their check marks for the Load button.
        /// </summary>
        internal void SaveSettings()
        {
            PlayerConfig.Set(LocalizedStrings.aqb(19473), ShowValueCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(19514), AutoUseCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(19491), LootAllCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(19527), LogEnabledCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(19562), autoRefreshCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(19600), filterTalismanCheckBox.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(19637), hideSoldCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(19669), excludeTextBox.Text);
            PlayerConfig.Set(LocalizedStrings.aqb(19701), AutoDropCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(19724), AutoPickupCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(19749), autoBuyCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(19829), ShowNameCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(19870), firstIdInput.Text);
            PlayerConfig.Set(LocalizedStrings.aqb(19841), compactCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(19872), AutoStackCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(19962), AutoEquipCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(19992), codeTextBox.Text);
            PlayerConfig.Set(LocalizedStrings.aqb(20023), exportCompressCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(20050), autoLootCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(20089), autoSellCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(20126), exportNameText.Text);
            PlayerConfig.Set(LocalizedStrings.aqb(20149), exportTagText.Text);
            PlayerConfig.Set(LocalizedStrings.aqb(20163), AutoOpenCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(20251), KeepOpenCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(20227), AutoSellCheck.Checked);
            PlayerConfig.Set(LocalizedStrings.aqb(20256), groupByTypeCheckBox.Checked);
            // Pairs are written only when the list has rows, so saving with an empty list keeps
            // the earlier pairs. A checked row named A is stored as "A:True".
            if (itemList.Items.Count > 0)
                PlayerConfig.SetArray(FilterPairSource.Key, itemList.Items.Cast<ListViewItem>().Select(r => r.Name + ":" + r.Checked));
            PlayerConfig.Save();
            // Reads the stored values back right after saving, so the controls show what was
            // written.
            LoadSettings();
        }

        /// <summary>Reads the options again, on the window's thread once it has one.</summary>
        internal void ReloadSettings()
        {
            // Once a handle exists, BeginInvoke queues the load onto the window's thread, so other
            // threads may call this. Before that, it runs at once on the caller's thread.
            if (IsHandleCreated)
                BeginInvoke(new Action(LoadSettings));
            else
                LoadSettings();
        }

        internal Task LoadItemsAsync()
        {
            // Builder.Start runs the machine's first step on the calling thread up to its first
            // unfinished await; the returned Task completes when the machine sets the builder's
            // result.
            var machine = new ObjectLoadStateMachine { Builder = AsyncTaskMethodBuilder.Create(), Owner = this, State = -1 };
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }

        private void OnFilterChanged(object sender, EventArgs e)
        {
            // Uses a void builder, so no Task comes back and callers can neither await nor observe
            // the refresh.
            var machine = new FilterRefreshStateMachine { Builder = AsyncVoidMethodBuilder.Create(), Owner = this, State = -1 };
            machine.Builder.Start(ref machine);
        }

        internal void ApplyFilterState()
        {
            var machine = new HashLoadStateMachine { Builder = AsyncVoidMethodBuilder.Create(), Owner = this, State = -1 };
            machine.Builder.Start(ref machine);
        }

        internal void OnNameKeyDown(object sender, KeyEventArgs e)
        {
            var machine = new KeyDownStateMachine { Builder = AsyncVoidMethodBuilder.Create(), Owner = this, KeyArgs = e, State = -1 };
            machine.Builder.Start(ref machine);
        }

        internal Task LoadShopGoodsAsync(int index, string label, bool isActive)
        {
            // The arguments travel in the machine's fields, which keep them across every
            // resumption.
            var machine = new RunAsyncOperationState { Builder = AsyncTaskMethodBuilder.Create(), Owner = this, Index = index, Label = label, IsActive = isActive, State = -1 };
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }

        private partial struct RunAsyncOperationState
        {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public Main Owner;
            public int Index;
            public string Label;
            public bool IsActive;
            private TaskAwaiter<List<(string, RefShopGood, string, string)>> Awaiter;
        }
    }
}
