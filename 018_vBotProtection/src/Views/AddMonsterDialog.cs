/*
 * Lets the user pick one or more monster reference entries from a searchable list. On load,
 * LoadAvailableItems builds the candidate list from the client's reference manager and ApplyFilter
 * runs over it. Save, Enter in the list or a double-click all go through
 * ApplySelectedFromListView. That method copies the selected rows' tags into AllMonsters and
 * SelectedMonster, sets the OK result and closes the dialog.
 */
using vBot.Core.Client.ReferenceObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace vBot.Protection.Views
{
    public partial class AddMonsterDialog : Form
    {
        /// <summary>
        /// This is the first of the selected rows. It stays null until a confirm succeeds.
        /// </summary>
        public RefObjChar SelectedMonster { get; private set; }
        /// <summary>
        /// This starts empty. On confirm it is replaced by every selected row, in SelectedItems
        /// order.
        /// </summary>
        public List<RefObjChar> AllMonsters { get; private set; } = new List<RefObjChar>();

        /// <summary>
        /// Candidate entries are replaced as a whole on each load. If the references are missing,
        /// this is an empty list, never null.
        /// </summary>
        private List<RefObjChar> _available = new List<RefObjChar>();
        private const int MaxAllItems = 500;

        // ── Konstruktor ──────────────────────────────────────────────────────
        public AddMonsterDialog()
        {
            InitializeComponent();
            ApplyDarkLikeStyle(this);
        }

        // ── Data / filtrování ────────────────────────────────────────────────
        private void LoadAvailableItems()
        {
            var refManager = Core.Client.ClientManager.ReferenceManager;
            // If either the manager or its character table is null, the list is emptied and the
            // hint is set. The early return means the filter that runs next sees no entries.
            if (refManager == null || refManager.RefObjCharacters == null)
            {
                _available = new List<RefObjChar>();
                lblHint.Text = "No references.";
                return;
            }

            // Only entries with Service 1 and a code name starting "MOB" (any case) are kept, minus
            // unattackable and clone entries. They are sorted by display name.
            _available = refManager.RefObjCharacters.Values
                .Where(x => x.Service == 1
                         && x.CodeName.StartsWith("MOB", StringComparison.OrdinalIgnoreCase)
                         && !x.IsUnattackableBionic()
                         && !x.IsClone())
                .OrderBy(x => x.GetRealName(false))
                .ToList();
        }

        private void ApplySelectedFromListView()
        {
            // With nothing selected, confirming does nothing and the dialog stays open.
            if (lvItems.SelectedItems.Count < 1)
                return;

            // Each row's Tag is cast to RefObjChar, so rows must carry that object as their Tag or
            // the cast throws.
            AllMonsters = lvItems.SelectedItems.Cast<ListViewItem>()
                .Select(x => (RefObjChar)x.Tag).ToList();

            // Index 0 exists because at least one selected row was checked above.
            SelectedMonster = AllMonsters[0];
            DialogResult = DialogResult.OK;
            Close();
        }

        // ── Eventy tlačítek ──────────────────────────────────────────────────
        private void OnOkClick(object sender, EventArgs e)
        {
            ApplySelectedFromListView();
        }

        private void OnSearchChanged(object sender, EventArgs e)
        {
            ApplyFilter();
        }

        private void OnSearchKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the search box only re-filters. The key is marked handled and its key press
            // is suppressed.
            if (e.KeyCode == Keys.Enter)
            {
                ApplyFilter();
                e.SuppressKeyPress = true;
                e.Handled = true;
            }
        }

        private void OnAddClick(object sender, EventArgs e)
        {
            ApplyFilter();
        }

        private void OnAllClick(object sender, EventArgs e)
        {
            // Clearing non-empty text raises TextChanged, which runs ApplyFilter. If the box is
            // already empty, no filter runs. The box then gets focus.
            txtSearch.Clear();
            txtSearch.Select();
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void OnListDoubleClick(object sender, EventArgs e)
        {
            ApplySelectedFromListView();
        }

        // ── Klávesové zkratky v ListView ─────────────────────────────────────
        private void OnListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                ApplySelectedFromListView();
                e.SuppressKeyPress = true;
                e.Handled = true;
                return;
            }

            // With Ctrl+A, every row is selected between BeginUpdate and EndUpdate, so the list
            // redraws once instead of once per row.
            if (e.Control && e.KeyCode == Keys.A)
            {
                lvItems.BeginUpdate();
                foreach (ListViewItem item in lvItems.Items)
                    item.Selected = true;
                lvItems.EndUpdate();
                e.SuppressKeyPress = true;
            }
        }

        // ── Form eventy ──────────────────────────────────────────────────────
        private void OnFormLoad(object sender, EventArgs e)
        {
            // Items must load before the filter runs, so the first filter sees the reference data.
            LoadAvailableItems();
            ApplyFilter();
            txtSearch.Select();
        }

        private void OnFormResize(object sender, EventArgs e)
        {
            LayoutControls();
        }
    }
}
