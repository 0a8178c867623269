/*
 * Base control with a header, a progress label and a bar, plus a docked MiniCosControl, whose
 * Initialize and Reset derived controls override.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace vBot.Views.Controls
{
    [ToolboxItem(false)]
    public partial class CosControlBase : Core.Controls.DoubleBufferedControl
    {
        public MiniCosControl MiniCos { get; }

        public CosControlBase()
        {
            // Opaque skips background erasing, and ResizeRedraw repaints on every resize.
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Opaque, true);

            MiniCos = new MiniCosControl();
            MiniCos.Dock = DockStyle.Fill;

            InitializeComponent();
        }

        public virtual void Initialize()
        {
        }

        public virtual void Reset()
        {
            // Values drop to zero before the maxima do, so no value exceeds its maximum meanwhile.
            progressBar.Value = 0;
            MiniCos.BarOne.Value = 0;
            progressBar.Maximum = 0;
            MiniCos.BarOne.Maximum = 0;
        }

        /// <summary>
        /// Clamp(120, 100) gives 100, Clamp(-5, 100) gives 0, and a max of 0 or less always gives
        /// 0.
        /// </summary>
        protected static int Clamp(int value, int max)
        {
            if (max <= 0)
            {
                return 0;
            }

            if (value < 0)
            {
                return 0;
            }

            return value <= max ? value : max;
        }
    }
}
