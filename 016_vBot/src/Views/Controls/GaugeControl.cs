/*
 * Draws a flat bar, double-buffered, that fills Value out of Maximum in BarColor, with an optional
 * label of either the value or the percentage. Both setters clamp their input and repaint, so the
 * bar is always within range.
 */
using System.Drawing;
using System.Windows.Forms;
using vBot.Core.Controls;

namespace vBot.Views.Controls
{
    /// <summary>
    /// A flat bar that fills Value of Maximum in BarColor, with the value or percentage drawn on it.
    /// </summary>
    public class GaugeControl : DoubleBufferedControl
    {
        private int _maximum = 100;
        private int _value;

        public Color BarColor { get; set; } = Color.Green;

        public bool ShowValue { get; set; }

        public bool ShowPercentage { get; set; }

        public bool ShowText { get; set; }

        /// <summary>The bar fills from the right edge.</summary>
        public bool RightToLeftLayout { get; set; }

        public int Maximum
        {
            get => _maximum;
            // Maximum is kept at least 1, which guards the divisions in OnPaint, and Value is
            // pulled down to fit a smaller maximum.
            set { _maximum = value < 1 ? 1 : value; if (_value > _maximum) _value = _maximum; Invalidate(); }
        }

        public int Value
        {
            get => _value;
            // Clamped to 0..Maximum: with Maximum 100, setting 150 stores 100 and -5 stores 0.
            set { _value = value < 0 ? 0 : value > _maximum ? _maximum : value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Multiplies in long so large values don't overflow: Width 300, Value 50, Maximum 200
            // gives 75 pixels.
            int width = (int)((long)Width * _value / _maximum);
            using (var brush = new SolidBrush(BarColor))
                e.Graphics.FillRectangle(brush, RightToLeftLayout ? Width - width : 0, 0, width, Height);
            e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
            // Percentage wins over the other flags and uses integer division: 2 of 3 shows "66%".
            // ShowValue or ShowText show "2/3"; with no flag, no text is drawn.
            string text = ShowPercentage ? $"{100L * _value / _maximum}%" : ShowValue || ShowText ? $"{_value}/{_maximum}" : null;
            if (text != null)
                TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
