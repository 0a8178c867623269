/*
 * Modal prompt form that collects one value, either from a text box or from a drop-down list
 * placed in the same spot. The constructor picks which of the two is visible, and Value reads or
 * writes whichever one matches Type. The static Show helper builds a text-mode dialog, shows it
 * and disposes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace vBot.Core.Controls
{
    public class InputDialog : Form
    {
        private Label lblPrompt;
        private TextBox txtInput;
        public ComboBox Selector { get; private set; }  // Holds items if in Combobox mode
        private Button btnOk;
        private Button btnCancel;

        public string Value
        {
            get
            {
                // In combo mode the result is the selected item's text, or an empty string when
                // nothing is selected.
                if(Type == InputType.Combobox)
                    return Selector.SelectedItem?.ToString() ?? "";

                return txtInput.Text;
            }
            set
            {
                if (Type == InputType.Combobox)
                    Selector.Text = value;
                else
                    txtInput.Text = value;
            }
        }

        public enum InputType { Text, Numeric, Combobox }
        public InputType Type { get; set; } = InputType.Text;
        public bool Numeric
        {
            get
            {
                return Type == InputType.Numeric;
            }
            set
            {
                // Setting Numeric to false always yields Text, so it also replaces a Combobox
                // type.
                Type = value ? InputType.Numeric : InputType.Text;
            }
        }
        /// <summary>
        /// Creates the dialog with its default layout
        /// </summary>
        public InputDialog()
        {
            InitializeComponent();
            SilentMessageFilterHost.Bind(this);
        }

        /// <summary>
        /// Creates the dialog with a prompt, title, default value and input type
        /// </summary>
        public InputDialog(string prompt, string title = "Input", string defaultValue = "", InputType type = InputType.Text) : this()
        {
            Text = title;
            lblPrompt.Text = prompt;
            txtInput.Text = defaultValue;
            Type = type;

            // Both editors occupy the same location, so combo mode hides the text box and shows
            // the selector in its place.
            if (type == InputType.Combobox)
            {
                txtInput.Visible = false;
                Selector.Visible = true;
                Selector.Text = defaultValue;
            }
            SilentMessageFilterHost.Bind(this);
        }

        private void InitializeComponent()
        {
            Width = 400;
            Height = 180;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;

            lblPrompt = new Label
            {
                Location = new Point(12, 15),
                Size = new Size(360, 40),
                Text = "Prompt"
            };
            
            txtInput = new TextBox
            {
                Location = new Point(15, 60),
                Size = new Size(350, 23)
            };

            Selector = new ComboBox()
            {
                Location = new Point(15, 60),
                Size = new Size(350, 23),
                DropDownStyle = ComboBoxStyle.DropDownList,
                Visible = false
            };

            btnOk = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Location = new Point(190, 100),
                Size = new Size(80, 25)
            };

            btnCancel = new Button
            {
                Text = "Cancel",
                DialogResult = DialogResult.Cancel,
                Location = new Point(285, 100),
                Size = new Size(80, 25)
            };

            Controls.Add(lblPrompt);
            Controls.Add(txtInput);
            Controls.Add(Selector);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);

            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        public static string Show(string prompt, string title = "Input", string defaultValue = "")
        {
            using (var dialog = new InputDialog(prompt, title, defaultValue, InputType.Text))
            {
                // Cancel or closing the window returns an empty string, the same result as
                // confirming an empty input.
                return dialog.ShowDialog() == DialogResult.OK ? dialog.Value : "";
            }
        }
    }
}
