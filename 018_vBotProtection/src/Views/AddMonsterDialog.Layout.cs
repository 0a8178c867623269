/*
 * Fills and arranges the add-monster dialog. ApplyFilter rebuilds the list from _available,
 * keeping monsters whose real name or code name contains the search text, ignoring case.
 * LayoutControls sets every position from the current client size alone, so calling it again for
 * the same size gives the same layout.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace vBot.Protection.Views
{
    public partial class AddMonsterDialog
    {
        private static void ApplyDarkLikeStyle(Form form) => vBot.Core.Theming.VBotThemeManager.ApplyIfDark(form);

        /// <summary>
        /// Lists the monsters whose name or code name holds the search text (all of them for an
        /// empty search), at most MaxAllItems rows.
        /// </summary>
        private void ApplyFilter()
        {
            string query = txtSearch.Text.Trim();
            // Take runs after Where, so matches.Count, which lblCount shows, is capped at
            // MaxAllItems even when more monsters match.
            var matches = _available
                .Where(x => query.Length == 0
                            || x.GetRealName(false).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0
                            || x.CodeName.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                .Take(MaxAllItems)
                .ToList();

            // BeginUpdate and EndUpdate hold off repainting while the list is cleared and
            // refilled.
            lvItems.BeginUpdate();
            lvItems.Items.Clear();
            foreach (var monster in matches)
                lvItems.Items.Add(new ListViewItem(new[] { monster.CodeName, monster.GetRealName(false), monster.Level.ToString() }) { Tag = monster });
            lvItems.EndUpdate();
            lblCount.Text = $"{matches.Count} of {_available.Count} monsters";
        }

        /// <summary>Places the search row on top, the buttons at the bottom and the list between them.</summary>
        private void LayoutControls()
        {
            // Returns early while either panel is not created, so calling it before the controls
            // exist does nothing.
            if (panelTop == null || panelBottom == null)
                return;

            int width = ClientSize.Width;
            int height = ClientSize.Height;
            panelTop.SetBounds(0, 0, width, 60);
            // Buttons are right-aligned with a 12 px margin and 6 px gaps. At width 500 with 75 px
            // buttons, btnAll starts at 413 and btnAdd at 332. The search box then gets 314 px and
            // ends 6 px before btnAdd.
            btnAll.Location = new Point(width - 12 - btnAll.Width, 26);
            btnAdd.Location = new Point(btnAll.Left - 6 - btnAdd.Width, 26);
            txtSearch.SetBounds(12, 28, Math.Max(40, btnAdd.Left - 18), 23);
            // lblCount ends at width − 172, exactly where lblHint starts; Math.Max keeps the
            // computed widths at 40 or more on a very narrow form.
            lblCount.SetBounds(12, 4, Math.Max(40, width - 184), 20);
            lblHint.SetBounds(width - 172, 4, 160, 20);
            panelBottom.SetBounds(0, height - 52, width, 52);
            btnCancel.Location = new Point(width - 12 - btnCancel.Width, 10);
            btnOk.Location = new Point(btnCancel.Left - 6 - btnOk.Width, 10);
            // The list starts 4 px under the 60 px top panel and ends 4 px above the 52 px bottom
            // panel (64 + height − 120 = height − 56).
            lvItems.SetBounds(8, 64, width - 16, Math.Max(40, height - 120));
        }
    }
}
