/*
 * Lets the user pick a MonsterRarity from a combo box. OK stores it in SelectedRarity and returns
 * OK, and Cancel returns Cancel.
 */
using System;
using System.Windows.Forms;
using vBot.Core.Objects;

namespace vBot.Protection.Views
{
    public partial class AddTypeDialog : Form
    {
        public MonsterRarity SelectedRarity { get; private set; }

        public AddTypeDialog()
        {
            InitializeComponent();
            ApplyDarkLikeStyle(this);
        }

        private void OnOkClick(object sender, EventArgs e)
        {
            // If nothing is selected, or the selected item isn't a MonsterRarity, OK does nothing
            // and the dialog stays open.
            if (!(cboType.SelectedItem is MonsterRarity selected))
            {
                return;
            }

            SelectedRarity = selected;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
