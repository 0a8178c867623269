/*
 * Keeps a button at exactly 100 by 25 pixels whatever the form, layout or text asks for. The
 * constructor sets size, minimum and maximum to that value, and each resizing path either reports
 * the fixed size or forces it back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using static vBot.Constants;
using vBot.FileSystem;

namespace vBot.Views.Tabs
{
    internal class FixedSizeButton : Button
    {
        /// <summary>
        /// Static fonts shared by every instance; the bold one is the default.
        /// </summary>
        internal static readonly Font BoldFont = new(Abc.Oswald, 9f, FontStyle.Bold);
        internal static readonly Font ItalicFont = new(Abc.Oswald, 9f, FontStyle.Italic);
        private readonly Size fixedSize = new(100, 25);

        public FixedSizeButton()
        {
            Size = fixedSize;
            AutoSize = false;
            MinimumSize = fixedSize;
            MaximumSize = fixedSize;
            Font = BoldFont;
        }

        public override string Text
        {
            get => base.Text;
            set
            {
                var autosize = AutoSize;
                AutoSize = false;
                base.Text = value;
                AutoSize = autosize;
                // Changing the text may have resized the control, so any drift is undone here.
                if (Size != fixedSize) SetBoundsCore(Left, Top, fixedSize.Width, fixedSize.Height, BoundsSpecified.Size);
            }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            return fixedSize;
        }

        protected override void SetBoundsCore(int x, int y, int width, int height,
            BoundsSpecified specified)
        {
            // Only the size part is clamped, so moves pass through: SetBounds(10, 10, 300, 80,
            // All) lands at (10, 10) with size 100 by 25.
            if ((specified & BoundsSpecified.Size) != 0)
            {
                width = fixedSize.Width;
                height = fixedSize.Height;
            }

            base.SetBoundsCore(x, y, width, height, specified);
        }

        public override bool AutoSize
        {
            // Always reports false and ignores writes, so turning AutoSize off elsewhere has no
            // effect.
            get => false;
            set { }
        }

        protected override void OnResize(EventArgs e)
        {
            // The base handler runs only once the size matches the fixed value.
            if (Size != fixedSize)
                SetBoundsCore(Left, Top, fixedSize.Width, fixedSize.Height, BoundsSpecified.Size);
            else
                base.OnResize(e);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (Size != fixedSize) MinimumSize = fixedSize;
        }
        
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            if (Size != fixedSize) MinimumSize = fixedSize;
        }
    }
}
