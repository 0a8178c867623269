using System.Windows.Forms;
using vBot.Core.Objects;

namespace vBot.Protection.Views
{
    public partial class AddTypeDialog : Form
    {
        private ComboBox cboType;
        private Button btnOk;
        private Button btnCancel;
    }
}
