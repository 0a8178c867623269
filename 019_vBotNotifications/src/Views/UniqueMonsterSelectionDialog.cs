/*
 * Builds a modal WinForms dialog for ticking monsters from a catalog loaded with
 * ItemCatalog.LoadFromWidget, mirroring the ticked ones in a second list and copying their IDs and
 * names into public lists when OK is pressed. A single set of ticked IDs is the shared state.
 * Catalog ticks, search rebuilds, Select All, Remove and Clear All all change that set, then
 * rebuild the Watched list and counter from it. A flag keeps code-driven tick changes from
 * re-entering the check handler. The file also holds a lazily created Main instance that is
 * rebuilt once disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using vBot.Notifications.Components;

namespace vBot.Notifications.Views
{
    /// <summary>
    /// Dialog for selecting multiple unique monsters from the monster catalog.
    /// </summary>
    public class UniqueMonsterSelectionDialog : Form
    {
        // ── Designer-generated controls ──────────────────────────────────────
        private System.Windows.Forms.CheckedListBox _catalogListBox;
        private System.Windows.Forms.ListBox _watchedListBox;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Button _selectAllButton;
        private System.Windows.Forms.Label _watchedCountLabel;
        private System.Windows.Forms.TextBox _searchTextBox;
        private System.Windows.Forms.Label _searchLabel;
        private System.Windows.Forms.GroupBox _catalogGroup;
        private System.Windows.Forms.GroupBox _watchedGroup;

        // ── State ────────────────────────────────────────────────────────────
        public List<uint> SelectedIds { get; private set; } = new();
        public List<string> SelectedNames { get; private set; } = new();

        /// <summary>Monsters loaded from the catalog.</summary>
        private List<ItemCatalog.CatalogItem> _monsters = new();

        /// <summary>
        /// IDs the user currently has ticked.
        /// Persisted across live-search rebuilds.
        /// </summary>
        private readonly HashSet<uint> _watchedIds = new();

        /// <summary>
        /// List entries shared by the catalog and Watched listboxes.
        /// Key = monster ID, value = entry with its display text.
        /// </summary>
        private readonly Dictionary<uint, WatchedItem> _watchedItems = new();

        /// <summary>
        /// Set while code changes ticks itself, so OnCatalogItemCheck ignores those ItemCheck
        /// events; those paths update _watchedIds directly instead.
        /// </summary>
        private bool _suppressCatalogCallbacks;

        // ── Constructor ──────────────────────────────────────────────────────

        public UniqueMonsterSelectionDialog()
        {
            // Controls must exist before theming and before the catalog fills them, so this order
            // matters.
            InitializeComponent();
            vBot.Core.Theming.VBotThemeManager.ApplyTheme(this);
            LoadCatalogAndPopulate();
        }

        // ── Designer layout ───────────────────────────────────────────────────

        private void InitializeComponent()
        {
            SuspendLayout();
            Text = "Unique Monster Selection";
            ClientSize = new Size(820, 495);
            MinimumSize = new Size(660, 420);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = true;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ShowIcon = false;
            Font = new Font("Microsoft Sans Serif", 9F);

            // Outer layout (header / main / footer buttons)
            var outerLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 3,
                Padding = new Padding(12, 10, 12, 10)
            };
            outerLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));   // header
            outerLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));   // main
            outerLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 42F));   // footer
            outerLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

            // ── Header row (search) ──────────────────────────────────────────
            var headerLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                RowCount = 1,
                Margin = new Padding(0)
            };
            headerLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            headerLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            headerLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            _searchLabel = new Label { Text = "Search:", AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(0, 0, 8, 0) };
            _searchTextBox = new TextBox { Anchor = AnchorStyles.Left | AnchorStyles.Right, Margin = new Padding(0, 4, 12, 4) };
            _searchTextBox.TextChanged += OnSearchTextChanged;
            _watchedCountLabel = new Label
            {
                Text = "Watched: 0",
                AutoSize = true,
                Anchor = AnchorStyles.Right,
                Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold),
                Margin = new Padding(0, 0, 2, 0)
            };

            headerLayout.Controls.Add(_searchLabel, 0, 0);
            headerLayout.Controls.Add(_searchTextBox, 1, 0);
            headerLayout.Controls.Add(_watchedCountLabel, 2, 0);

            // ── Main body (catalog left, watched right) ─────────────────────
            var mainLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
                Margin = new Padding(0)
            };
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));

            // Left column – catalog (source of truth for monsters)
            _catalogGroup = new GroupBox
            {
                Text = "Catalog",
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 0, 6, 0),
                Padding = new Padding(10, 4, 10, 8)
            };

            _catalogListBox = new CheckedListBox
            {
                Dock = DockStyle.Fill,
                CheckOnClick = true,
                IntegralHeight = false,
                BorderStyle = BorderStyle.FixedSingle,
            };
            _catalogListBox.ItemCheck += OnCatalogItemCheck;

            var catalogBottomPanel = new Panel { Dock = DockStyle.Bottom, Height = 34 };
            _selectAllButton = new Button { Text = "Select All", Size = new Size(110, 26), Location = new Point(0, 8) };
            _selectAllButton.Click += OnSelectAllClick;
            catalogBottomPanel.Controls.Add(_selectAllButton);

            _catalogGroup.Controls.Add(_catalogListBox);
            _catalogGroup.Controls.Add(catalogBottomPanel);
            ListBoxKeyNavigation.Attach(_catalogListBox);

            // Right column – Watched (projection of ticked catalog rows)
            _watchedGroup = new GroupBox
            {
                Text = "Watched",
                Dock = DockStyle.Fill,
                Margin = new Padding(6, 0, 0, 0),
                Padding = new Padding(10, 4, 10, 8)
            };

            _watchedListBox = new ListBox
            {
                Dock = DockStyle.Fill,
                IntegralHeight = false,
                BorderStyle = BorderStyle.FixedSingle,
                SelectionMode = SelectionMode.One,
            };

            var watchedBottomPanel = new Panel { Dock = DockStyle.Bottom, Height = 34 };
            var removeSelectedButton = new Button { Text = "Remove", Size = new Size(120, 26), Location = new Point(0, 8) };
            removeSelectedButton.Click += OnRemoveSelectedClick;
            var clearButton = new Button { Text = "Clear All", Size = new Size(90, 26), Location = new Point(128, 8) };
            clearButton.Click += OnClearClick;
            watchedBottomPanel.Controls.AddRange(new Control[] { removeSelectedButton, clearButton });

            _watchedGroup.Controls.Add(_watchedListBox);
            _watchedGroup.Controls.Add(watchedBottomPanel);
            ListBoxKeyNavigation.Attach(_watchedListBox);

            mainLayout.Controls.Add(_catalogGroup, 0, 0);
            mainLayout.Controls.Add(_watchedGroup, 1, 0);

            // ── Footer row (OK / Cancel) ─────────────────────────────────────
            var footerLayout = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.RightToLeft,
                Margin = new Padding(0),
                Padding = new Padding(0, 6, 0, 0)
            };

            _cancelButton = new Button { Text = "Cancel", Size = new Size(85, 28), DialogResult = DialogResult.Cancel };
            _okButton = new Button { Text = "OK", Size = new Size(85, 28), DialogResult = DialogResult.OK, Margin = new Padding(3, 3, 8, 3) };
            _okButton.Click += OnOkClick;

            footerLayout.Controls.Add(_cancelButton);
            footerLayout.Controls.Add(_okButton);

            // assemble
            outerLayout.Controls.Add(headerLayout, 0, 0);
            outerLayout.Controls.Add(mainLayout, 0, 1);
            outerLayout.Controls.Add(footerLayout, 0, 2);
            Controls.Add(outerLayout);

            AcceptButton = _okButton;
            CancelButton = _cancelButton;

            ResumeLayout(false);
        }

        // ── Catalog loading ───────────────────────────────────────────────────

        private void LoadCatalogAndPopulate()
        {
            try
            {
                // If this throws, _monsters keeps its previous value (empty on first load) and the
                // dialog still opens with empty lists after the warning.
                _monsters = ItemCatalog.LoadFromWidget();
                _watchedItems.Clear();
                foreach (var m in _monsters)
                {
                    var display = m.Name;
                    // A race suffix is added only when Label is blank and RaceName is not, e.g.
                    // Name "A" with RaceName "B" displays as "A (B)".
                    if (string.IsNullOrWhiteSpace(m.Label) && !string.IsNullOrWhiteSpace(m.RaceName))
                        display = display + " (" + m.RaceName + ")";
                    // Dictionary.Add throws on a duplicate Id, which ends up in the catch below
                    // and shows the load error.
                    _watchedItems.Add(m.Id, new WatchedItem(m, display));
                }
                PopulateItems(_monsters);
                RefreshWatchedFromCatalog();
                UpdateWatchedCount();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to load monster catalog from widget file.\n\n" + ex.Message, "Load Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>Fill the catalog listbox from pre-queried data.</summary>
        private void PopulateItems(List<ItemCatalog.CatalogItem> filtered)
        {
            _suppressCatalogCallbacks = true;
            _catalogListBox.BeginUpdate();
            try
            {
                _catalogListBox.Items.Clear();
                // Rows are sorted by Name on every rebuild and reuse the same WatchedItem
                // instances that the Watched list shows.
                foreach (var m in filtered.OrderBy(x => x.Name))
                {
                    if (_watchedItems.TryGetValue(m.Id, out var item))
                    {
                        var idx = _catalogListBox.Items.Add(item);
                        // The tick comes from _watchedIds, so filtering hides rows without losing
                        // their ticks.
                        _catalogListBox.SetItemChecked(idx, _watchedIds.Contains(m.Id));
                    }
                }
            }
            finally
            {
                _catalogListBox.EndUpdate();
                _suppressCatalogCallbacks = false;
            }
        }

        private void OnSearchTextChanged(object sender, EventArgs e)
        {
            // The query is trimmed and lower-cased; an empty or all-space query shows the whole
            // catalog.
            var query = _searchTextBox.Text.Trim().ToLowerInvariant();
            if (string.IsNullOrWhiteSpace(query))
            {
                PopulateItems(_monsters);
                return;
            }

            // Substring match on Name, RaceName or BestiaryName; a null race or bestiary name
            // counts as no match.
            var filtered = _monsters.Where(m =>
                    m.Name.ToLowerInvariant().Contains(query) ||
                    (m.RaceName?.ToLowerInvariant().Contains(query) ?? false) ||
                    (m.BestiaryName?.ToLowerInvariant().Contains(query) ?? false))
                .ToList();
            PopulateItems(filtered);
        }

        private void OnCatalogItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_suppressCatalogCallbacks || IsDisposed) return;
            // ItemCheck fires before the box changes state, so the new value is taken from
            // NewValue rather than from the box.
            if (_catalogListBox.Items[e.Index] is WatchedItem item)
            {
                if (e.NewValue == CheckState.Checked)
                    _watchedIds.Add(item.Notification.Id);
                else
                    _watchedIds.Remove(item.Notification.Id);
            }

            // Defer the refresh until the listbox has finished processing the check event.
            if (IsHandleCreated) BeginInvoke(new Action(RefreshAfterCheck));
        }

        private void OnSelectAllClick(object sender, EventArgs e)
        {
            _suppressCatalogCallbacks = true;
            _catalogListBox.BeginUpdate();
            try
            {
                // Only the rows currently shown are ticked, so with a search active only the
                // matching monsters are added.
                for (int i = 0; i < _catalogListBox.Items.Count; i++)
                {
                    if (_catalogListBox.Items[i] is WatchedItem item)
                    {
                        _watchedIds.Add(item.Notification.Id);
                        _catalogListBox.SetItemChecked(i, true);
                    }
                }
            }
            finally
            {
                _catalogListBox.EndUpdate();
                _suppressCatalogCallbacks = false;
            }
            UpdateWatchedCount();
            RefreshWatchedFromCatalog();
        }

        private void OnRemoveSelectedClick(object sender, EventArgs e)
        {
            // Does nothing when no Watched row is selected.
            if (_watchedListBox.SelectedItem is not WatchedItem wi) return;
            _watchedIds.Remove(wi.Notification.Id);
            // Clears the tick of the removed monster if its catalog row is visible; hidden rows
            // take their tick from _watchedIds on the next rebuild.
            SyncCatalogChecks();
            RefreshWatchedFromCatalog();
            UpdateWatchedCount();
        }

        private void OnClearClick(object sender, EventArgs e)
        {
            _watchedIds.Clear();
            SyncCatalogChecks();
            RefreshWatchedFromCatalog();
            UpdateWatchedCount();
        }

        /// <summary>Re-apply the ticks of the visible catalog rows from _watchedIds.</summary>
        private void SyncCatalogChecks()
        {
            _suppressCatalogCallbacks = true;
            try
            {
                // Walks only the visible catalog rows; ticks of filtered-out monsters live only in
                // _watchedIds.
                for (int i = 0; i < _catalogListBox.Items.Count; i++)
                {
                    if (_catalogListBox.Items[i] is WatchedItem item)
                        _catalogListBox.SetItemChecked(i, _watchedIds.Contains(item.Notification.Id));
                }
            }
            finally
            {
                _suppressCatalogCallbacks = false;
            }
        }

        private void OnOkClick(object sender, EventArgs e)
        {
            SelectedIds.Clear();
            SelectedNames.Clear();
            // Output follows catalog load order, not name order, and only IDs present in the
            // catalog are emitted.
            foreach (var monster in _monsters)
            {
                if (_watchedIds.Contains(monster.Id))
                {
                    SelectedIds.Add(monster.Id);
                    SelectedNames.Add(monster.Name);
                }
            }
            // The button already carries DialogResult.OK; it is set again here before Close.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>Rebuild the Watched listbox from _watchedIds.</summary>
        private void RefreshWatchedFromCatalog()
        {
            _watchedListBox.BeginUpdate();
            try
            {
                _watchedListBox.Items.Clear();
                // Walks the whole catalog, not the filtered rows, so Watched lists every ticked
                // monster whatever the search text.
                foreach (var monster in _monsters.OrderBy(m => m.Name))
                {
                    if (!_watchedIds.Contains(monster.Id))
                        continue;

                    if (_watchedItems.TryGetValue(monster.Id, out var existing))
                        _watchedListBox.Items.Add(existing);
                }
            }
            finally
            {
                _watchedListBox.EndUpdate();
            }
        }

        /// <summary>Update the counter label.</summary>
        private void UpdateWatchedCount()
        {
            var count = _watchedIds.Count;
            // For example, 1 gives "1 monster watched" and 3 gives "3 monsters watched"; this
            // replaces the designer text "Watched: 0".
            _watchedCountLabel.Text = $"{count} monster{(count != 1 ? "s" : "")} watched";
            // Dark mode uses the theme palette; otherwise system colours are used, green when
            // anything is watched and grey when nothing is.
            if (vBot.Core.Theming.VBotThemeManager.IsDarkMode)
            {
                _watchedCountLabel.ForeColor = count > 0
                    ? vBot.Core.Theming.VBotThemeManager.Dark.Success
                    : vBot.Core.Theming.VBotThemeManager.Dark.TextSecondary;
                return;
            }
            _watchedCountLabel.ForeColor = count > 0 ? Color.Green : SystemColors.GrayText;
        }

        /// <summary>Used by the parent form to prefill ticked entries (called once before ShowDialog).</summary>
        public void SetSelectedIds(List<uint> monsterIds)
        {
            // A null list leaves the current ticks unchanged.
            if (monsterIds == null) return;

            _watchedIds.Clear();
            foreach (var id in monsterIds)
            {
                // IDs not in the loaded catalog are dropped, so they will not come back in
                // SelectedIds; the catalog must already be loaded, as the constructor does.
                if (_watchedItems.ContainsKey(id))
                    _watchedIds.Add(id);
            }

            SyncCatalogChecks();
            UpdateWatchedCount();
            RefreshWatchedFromCatalog();
        }

        private void RefreshAfterCheck()
        {
            // The deferred call can run after the dialog has been closed and disposed.
            if (IsDisposed) return;
            RefreshWatchedFromCatalog();
            UpdateWatchedCount();
        }

        // ── Nested types ─────────────────────────────────────────────────────

        internal class WatchedItem
        {
            /// <summary>
            /// Notification is the catalog entry; Key is the display text built in
            /// LoadCatalogAndPopulate, which ToString returns so both listboxes show it.
            /// </summary>
            public ItemCatalog.CatalogItem Notification { get; }
            public string Key { get; }
            public WatchedItem(ItemCatalog.CatalogItem m, string n)
            { Notification = m; Key = n; }
            public override string ToString() => Key;
        }
    }

    /// <summary>
    /// Lazy singleton for the main form, recreated once it has been disposed.
    /// </summary>
    internal static class MainSingleton
    {
        private static Main? _instance;

        public static Main Instance
        {
            get
            {
                // A new form is built on first access and again whenever the cached one has been
                // disposed.
                if (_instance == null || _instance.IsDisposed)
                {
                    try
                    {
                        _instance = new Main();
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged and rethrown, so callers see the original
                        // exception and _instance keeps its previous value.
                        vBot.Core.Logger.Log(vBot.Core.LogLevel.Error, $"Failed to create main form: {ex}");
                        throw;
                    }
                }
                return _instance;
            }
        }
    }
}
