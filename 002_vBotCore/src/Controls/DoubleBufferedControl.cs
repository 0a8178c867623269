/*
 * Base user control that turns on its own double buffering and gives combo boxes, text boxes, list
 * boxes and list views inside it a shared background and text color. Colors are applied when the
 * handle is first created and, through ControlAdded, to the children of each control added later.
 * DoubleBufferControls is a separate call that sets double buffering on the whole child tree.
 */
using System;
using System.Windows.Forms;

namespace vBot.Core.Controls
{
    public class DoubleBufferedControl : UserControl
    {
        /// <summary>
        /// Lets the color pass in OnHandleCreated run only on the first handle creation.
        /// </summary>
        private bool _colorsApplied = false;

        public DoubleBufferedControl()
        {
            DoubleBuffered = true;

            // A) apply whenever a child control is added later
            ControlAdded += (_, e) => ApplyDefaultColors(e.Control);
        }

        /// <summary>Turns double buffering on for every control inside this one.</summary>
        public void DoubleBufferControls()
        {
            // DoubleBuffered is protected on Control, so reflection is used to set it on controls
            // this class does not derive from.
            var property = typeof(Control).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // Uses an explicit stack instead of recursion, so each descendant at any depth is
            // visited once.
            var pending = new Stack<Control>(Controls.Cast<Control>());
            while (pending.Count > 0)
            {
                var control = pending.Pop();
                property.SetValue(control, true);
                foreach (Control child in control.Controls)
                    pending.Push(child);
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // B) apply once after handle is created (existing controls)
            if (_colorsApplied) return;

            _colorsApplied = true;
            ApplyDefaultColors(this);
        }

        private static void ApplyDefaultColors(Control root)
        {
            if (root == null) return;

            // Only root's direct children are recolored here. Deeper levels come from the
            // recursive call, and root itself keeps its colors.
            foreach (Control c in root.Controls)
            {
                if (c is ComboBox cb)
                {
                    if (cb.DrawMode != DrawMode.Normal)
                        cb.DrawMode = DrawMode.Normal;

                    if (cb.BackColor != Singleton.I.BackgroundBrush) cb.BackColor = Singleton.I.BackgroundBrush;
                    if (cb.ForeColor != StaticBrush.TooltipBrush) cb.ForeColor = StaticBrush.TooltipBrush;
                }
                else if (c is TextBoxBase tb)
                {
                    if (tb.BackColor != Singleton.I.BackgroundBrush) tb.BackColor = Singleton.I.BackgroundBrush;
                    if (tb.ForeColor != StaticBrush.TooltipBrush) tb.ForeColor = StaticBrush.TooltipBrush;
                }
                else if (c is ListBox lb)
                {
                    if (lb.BackColor != Singleton.I.BackgroundBrush) lb.BackColor = Singleton.I.BackgroundBrush;
                    if (lb.ForeColor != StaticBrush.TooltipBrush) lb.ForeColor = StaticBrush.TooltipBrush;
                }
                else if (c is ListView lv)
                {
                    if (lv.BackColor != Singleton.I.BackgroundBrush) lv.BackColor = Singleton.I.BackgroundBrush;
                    if (lv.ForeColor != StaticBrush.TooltipBrush) lv.ForeColor = StaticBrush.TooltipBrush;
                }
                
                // recurse into child controls
                if (c.IsHandleCreated) ApplyDefaultColors(c);
            }
        }
    }
}
