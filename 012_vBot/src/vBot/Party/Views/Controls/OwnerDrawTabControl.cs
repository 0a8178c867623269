/*
 * Tab control that paints its own tabs. The constructor turns on double buffering and fixed
 * owner-draw mode, so OnDrawItem runs for each tab.
 */
using System.Drawing;
using System.Windows.Forms;
using vBot.Party.Properties;

namespace vBot.Party.Views.Controls
{
    sealed class OwnerDrawTabControl : TabControl
    {
        public OwnerDrawTabControl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();
            base.DrawMode = TabDrawMode.OwnerDrawFixed;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // An index outside the tab pages is passed to the base drawing.
            if (e.Index < 0 || e.Index >= TabCount)
            {
                base.OnDrawItem(e);
                return;
            }

            var tabPage = TabPages[e.Index];
            // The selected tab gets one background and all other tabs get another.
            var backColor = (SelectedIndex == e.Index) ? S.C07_4D4D33 : S.C07_383838;

            using (var sbrBackColor = new SolidBrush(backColor))
            {
                e.Graphics.FillRectangle(sbrBackColor, e.Bounds);
            }

            var tabForeColor = S.C07_A6A677;
            var strTabText = tabPage.Text;

            // The text is drawn after the fill, centred both ways so it shows on top.
            TextRenderer.DrawText(e.Graphics, strTabText, Font, e.Bounds, tabForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

            e.DrawFocusRectangle();

            using var penTabBorder = new Pen(S.C07_605E5E);
            
            // The border is drawn last so neither the fill nor the text covers it.
            e.Graphics.DrawRectangle(penTabBorder, e.Bounds);
        }
    }
}
