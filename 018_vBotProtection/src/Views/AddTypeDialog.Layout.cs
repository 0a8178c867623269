/*
 * Builds a fixed-size dialog whose drop-down lists every MonsterRarity value, with OK and Cancel
 * also bound to Enter and Escape.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using vBot.Core.Objects;

namespace vBot.Protection.Views
{
    public partial class AddTypeDialog
    {
        private void InitializeComponent()
        {
            Text = "Add monster type";
            ClientSize = new Size(260, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;

            cboType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(12, 12), Width = 236 };
            foreach (MonsterRarity rarity in Enum.GetValues(typeof(MonsterRarity)))
                cboType.Items.Add(rarity);

            btnOk = new Button { Text = "OK", Location = new Point(92, 60), Size = new Size(75, 27) };
            btnOk.Click += OnOkClick;
            btnCancel = new Button { Text = "Cancel", Location = new Point(173, 60), Size = new Size(75, 27) };
            btnCancel.Click += OnCancelClick;

            Controls.AddRange(new Control[] { cboType, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        private static void ApplyDarkLikeStyle(Form form) => vBot.Core.Theming.VBotThemeManager.ApplyIfDark(form);
    }
}
