using System;
using System.Drawing;
using System.Windows.Forms;
using vBot.Core.Controls;

namespace Items.Views
{
    public partial class Main : DoubleBufferedControl
    {
        protected override void Dispose(bool v2)
        {
            if (v2 && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(v2);
        }

        private void ResizeColumns2()
        {
            if (this.itemListView2.Columns.Count < 4)
            {
                return;
            }
            int num = 35;
            Size size = this.itemListView2.ClientSize;
            int num2 = size.Width - num - SystemInformation.VerticalScrollBarWidth - 9;
            this.codeHeader.Width = Math.Max(num, num2);
            this.secondColumn.Width = num;
        }
    }
}
