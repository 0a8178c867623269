/*
 * Tab control that paints its own tab headers. Each header is filled with a dark color when
 * selected or the shared background otherwise, and its caption is centered.
 */
using System.Windows.Forms;
using System.Drawing;

namespace vBot.Core.Controls
{
    public class vBotTabControl : TabControl
    {
        public vBotTabControl()
        {
            // OwnerDrawFixed makes the control call OnDrawItem once per tab header instead of
            // drawing it itself. A Padding.X of 12 widens each header around its text.
            DrawMode = TabDrawMode.OwnerDrawFixed;
            this.Padding = new System.Drawing.Point(12, 4); // width spacing
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            Rectangle rect = GetTabRect(e.Index);
            bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;

            Color backColor = selected ? Color.FromArgb(40, 40, 40) : Singleton.I.BackgroundBrush;
            Color textColor = selected ? StaticBrush.TooltipBrush : Color.Silver;

            // Background
            using (var brush = new SolidBrush(backColor))
                e.Graphics.FillRectangle(brush, rect);

            // Text
            string text = TabPages[e.Index].Text;
            var flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
            TextRenderer.DrawText(e.Graphics, text, this.Font, rect, textColor, flags);
        }
    }
}
