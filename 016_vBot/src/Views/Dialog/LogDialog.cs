/*
 * Builds a fixed-layout dialog with a read-only rich text box of styled lines, a side panel, an
 * accent panel and a top panel holding a checkbox and a button. The static constructor prepares a
 * shared colour and two fonts, which both the constructor and AppendColoredLine use for styling.
 * The nested DialogHandlers object keeps references to the panels and checkbox so its paint
 * handlers can draw separator lines and its closing handler can copy the checkbox state into
 * IsModified. Callers read IsModified only after the form has closed, because only the closing
 * handler writes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace vBot.Views.Dialog
{
    internal sealed class LogDialog : Form
    {
        /// <summary>
        /// Shared by every instance and set once in the static constructor, so they exist before
        /// the first dialog is constructed.
        /// </summary>
        private static readonly Color seperatorColor;
        private static readonly Font titleFont;
        private static readonly Font hashFont;

        /// <summary>
        /// Written only by DialogHandlers.OnFormClosing, which can reach the private setter because
        /// it is a nested type; it stays false until the form closes.
        /// </summary>
        public bool IsModified { get; private set; }

        public LogDialog()
        {
            // Created first and given the form as Owner so the closing handler can later write
            // IsModified back to this instance.
            DialogHandlers handlers = new DialogHandlers();
            handlers.Owner = this;
            SuspendLayout();
            Text = StringTable.fcu(25098);
            ClientSize = new Size(ConstantDecoder.fda(288), ConstantDecoder.fda(248));
            StartPosition = (FormStartPosition)ConstantDecoder.fda(10);
            FormBorderStyle = (FormBorderStyle)ConstantDecoder.fda(3);
            MaximizeBox = ConstantDecoder.fda(1) != 0;
            MinimizeBox = ConstantDecoder.fda(1) != 0;
            ControlBox = ConstantDecoder.fda(1) != 0;
            BackColor = Color.FromArgb(ConstantDecoder.fda(76), ConstantDecoder.fda(76), ConstantDecoder.fda(36));
            ForeColor = Color.White;
            Font = new Font(StringTable.fcu(25527), ConstantDecoder.fdc(1));

            // Any exception while reading the icon resource is swallowed, and a null resource is
            // skipped, so in both cases the form keeps its default icon.
            try
            {
                Icon icon = Properties.Resources.botIcon;
                if (icon != null)
                {
                    Icon = icon;
                }
            }
            catch
            {
            }

            Panel accentPanel = new Panel();
            accentPanel.Dock = (DockStyle)ConstantDecoder.fda(3);
            accentPanel.Padding = new Padding(ConstantDecoder.fda(10));
            accentPanel.BackColor = seperatorColor;

            Panel sidePanel = new Panel();
            sidePanel.Dock = (DockStyle)ConstantDecoder.fda(2);
            sidePanel.Height = ConstantDecoder.fda(48);
            sidePanel.BackColor = Color.FromArgb(ConstantDecoder.fda(0), ConstantDecoder.fda(0), ConstantDecoder.fda(6));
            // Stored on the handlers object so PaintSidePanel reads the panel's live size at paint
            // time rather than the size it has now.
            handlers.SidePanel = sidePanel;
            handlers.SidePanel.Paint += handlers.PaintSidePanel;

            Label titleLabel = new Label();
            titleLabel.Text = StringTable.fcu(25833);
            titleLabel.Font = new Font(StringTable.fcu(25527), ConstantDecoder.fdc(0), (FontStyle)ConstantDecoder.fda(2));
            titleLabel.ForeColor = Color.FromArgb(ConstantDecoder.fda(147), ConstantDecoder.fda(147), ConstantDecoder.fda(164));
            titleLabel.AutoSize = ConstantDecoder.fda(2) != 0;
            titleLabel.Location = new Point(ConstantDecoder.fda(74), ConstantDecoder.fda(14));

            Label subtitleLabel = new Label();
            subtitleLabel.Text = StringTable.fcu(26041);
            subtitleLabel.Font = new Font(StringTable.fcu(25527), ConstantDecoder.fdc(4), (FontStyle)ConstantDecoder.fda(2));
            subtitleLabel.ForeColor = seperatorColor;
            subtitleLabel.AutoSize = ConstantDecoder.fda(2) != 0;
            subtitleLabel.Location = new Point(ConstantDecoder.fda(72), ConstantDecoder.fda(38));

            handlers.SidePanel.Controls.Add(titleLabel);
            handlers.SidePanel.Controls.Add(subtitleLabel);

            RichTextBox contentBox = new RichTextBox();
            contentBox.ReadOnly = ConstantDecoder.fda(2) != 0;
            contentBox.BackColor = Color.FromArgb(ConstantDecoder.fda(76), ConstantDecoder.fda(76), ConstantDecoder.fda(36));
            contentBox.ForeColor = Color.FromArgb(ConstantDecoder.fda(236), ConstantDecoder.fda(236), ConstantDecoder.fda(274));
            contentBox.BorderStyle = (BorderStyle)ConstantDecoder.fda(1);
            contentBox.Font = new Font(StringTable.fcu(25527), ConstantDecoder.fdc(2));
            contentBox.ScrollBars = (RichTextBoxScrollBars)ConstantDecoder.fda(4);
            contentBox.Dock = (DockStyle)ConstantDecoder.fda(5);
            contentBox.Padding = new Padding(ConstantDecoder.fda(74), ConstantDecoder.fda(14), ConstantDecoder.fda(32), ConstantDecoder.fda(14));
            contentBox.WordWrap = ConstantDecoder.fda(2) != 0;
            contentBox.TabStop = ConstantDecoder.fda(1) != 0;

            // Lines are appended in this order and keep it; each empty string adds only a line
            // break, and the flag chooses the hash or title styling in AppendColoredLine.
            AppendColoredLine(contentBox, StringTable.fcu(26174), ConstantDecoder.fda(1) != 0);
            AppendColoredLine(contentBox, "", ConstantDecoder.fda(1) != 0);
            AppendColoredLine(contentBox, StringTable.fcu(25387), ConstantDecoder.fda(1) != 0);
            AppendColoredLine(contentBox, "", ConstantDecoder.fda(1) != 0);
            AppendColoredLine(contentBox, StringTable.fcu(26315), ConstantDecoder.fda(2) != 0);
            AppendColoredLine(contentBox, StringTable.fcu(25957), ConstantDecoder.fda(1) != 0);
            AppendColoredLine(contentBox, "", ConstantDecoder.fda(1) != 0);
            AppendColoredLine(contentBox, StringTable.fcu(26558), ConstantDecoder.fda(1) != 0);
            AppendColoredLine(contentBox, "", ConstantDecoder.fda(1) != 0);
            AppendColoredLine(contentBox, StringTable.fcu(26067), ConstantDecoder.fda(1) != 0);

            Panel topPanel = new Panel();
            topPanel.Dock = (DockStyle)ConstantDecoder.fda(4);
            topPanel.Height = ConstantDecoder.fda(42);
            topPanel.BackColor = Color.FromArgb(ConstantDecoder.fda(0), ConstantDecoder.fda(0), ConstantDecoder.fda(6));
            // As with the side panel, the handlers object needs this reference before the first
            // Paint event, which uses its width.
            handlers.TopPanel = topPanel;
            handlers.TopPanel.Paint += handlers.PaintTopPanel;

            CheckBox optionCheckBox = new CheckBox();
            optionCheckBox.Text = StringTable.fcu(26107);
            optionCheckBox.ForeColor = Color.FromArgb(ConstantDecoder.fda(59), ConstantDecoder.fda(59), ConstantDecoder.fda(197));
            optionCheckBox.Font = new Font(StringTable.fcu(25527), ConstantDecoder.fdc(3));
            optionCheckBox.AutoSize = ConstantDecoder.fda(2) != 0;
            optionCheckBox.Location = new Point(ConstantDecoder.fda(74), ConstantDecoder.fda(76));
            optionCheckBox.Cursor = Cursors.Hand;
            optionCheckBox.BackColor = Color.Transparent;
            // Kept on the handlers object because OnFormClosing reads its Checked state when the
            // form closes.
            handlers.OptionCheckBox = optionCheckBox;

            Button okButton = new Button();
            okButton.Text = StringTable.fcu(26395);
            okButton.Size = new Size(ConstantDecoder.fda(138), ConstantDecoder.fda(34));
            okButton.FlatStyle = (FlatStyle)ConstantDecoder.fda(1);
            okButton.BackColor = seperatorColor;
            okButton.ForeColor = Color.White;
            okButton.Font = new Font(StringTable.fcu(25527), ConstantDecoder.fdc(1), (FontStyle)ConstantDecoder.fda(2));
            // A button with a DialogResult set makes a click assign that result to the form, which
            // closes a form shown with ShowDialog.
            okButton.DialogResult = (DialogResult)ConstantDecoder.fda(2);
            okButton.Cursor = Cursors.Hand;
            okButton.FlatAppearance.BorderSize = ConstantDecoder.fda(1);
            okButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(ConstantDecoder.fda(1), ConstantDecoder.fda(50), ConstantDecoder.fda(188));
            okButton.FlatAppearance.MouseDownBackColor = Color.FromArgb(ConstantDecoder.fda(1), ConstantDecoder.fda(57), ConstantDecoder.fda(47));
            // X places the button its own width plus a margin in from the panel's right edge,
            // using the panel width at this moment; Y comes from the height left over once the
            // button height is subtracted.
            okButton.Location = new Point(
                handlers.TopPanel.Width - okButton.Width - ConstantDecoder.fda(74),
                (handlers.TopPanel.Height - okButton.Height) / ConstantDecoder.fda(4));
            // The anchor keeps the offset computed above as the top panel is resized.
            okButton.Anchor = (AnchorStyles)ConstantDecoder.fda(25);

            handlers.TopPanel.Controls.Add(handlers.OptionCheckBox);
            handlers.TopPanel.Controls.Add(okButton);

            // WinForms lays out docked controls in reverse of their order in this collection, so
            // the first-added content box is placed after the three panels and gets the space they
            // leave.
            Controls.Add(contentBox);
            Controls.Add(handlers.SidePanel);
            Controls.Add(accentPanel);
            Controls.Add(handlers.TopPanel);

            // Pressing Enter clicks the button, so it takes the same DialogResult path as a mouse
            // click.
            AcceptButton = okButton;
            // Hooked to FormClosing rather than to the button, so the checkbox state is captured
            // on every close that raises this event, including the control box.
            FormClosing += handlers.OnFormClosing;
            ShowIcon = ConstantDecoder.fda(1) != 0;
        }

        /// <summary>
        /// Appends one line whose style depends on isHash; selection font and colour are set before
        /// AppendText so the new text picks them up.
        /// </summary>
        private static void AppendColoredLine(RichTextBox rtbLicense, string text, bool isHash)
        {
            // Null or empty text appends only the same suffix used after non-empty lines, without
            // touching font or colour, giving a blank line.
            if (string.IsNullOrEmpty(text))
            {
                rtbLicense.AppendText(StringTable.fcu(32633));
                return;
            }

            rtbLicense.SelectionFont = isHash ? hashFont : titleFont;
            rtbLicense.SelectionColor = isHash
                ? Color.FromArgb(ConstantDecoder.fda(241), ConstantDecoder.fda(241), ConstantDecoder.fda(27))
                : Color.FromArgb(ConstantDecoder.fda(236), ConstantDecoder.fda(236), ConstantDecoder.fda(274));
            rtbLicense.AppendText(text + StringTable.fcu(32633));
        }

        /// <summary>
        /// Runs once, before the first instance is created or a static member is used, so every
        /// dialog shares these objects.
        /// </summary>
        static LogDialog()
        {
            seperatorColor = Color.FromArgb(ConstantDecoder.fda(1), ConstantDecoder.fda(55), ConstantDecoder.fda(44));
            titleFont = new Font(StringTable.fcu(28839), ConstantDecoder.fdc(2));
            hashFont = new Font(StringTable.fcu(28839), ConstantDecoder.fdc(2), (FontStyle)ConstantDecoder.fda(2));
        }

        /// <summary>
        /// Holds the state the event handlers need; Owner, SidePanel, TopPanel and OptionCheckBox
        /// must all be assigned before the events they serve are raised.
        /// </summary>
        internal sealed class DialogHandlers
        {
            public LogDialog Owner;
            public Panel SidePanel;
            public Panel TopPanel;
            public CheckBox OptionCheckBox;

            internal void PaintSidePanel(object sender, PaintEventArgs e)
            {
                // A new pen is created for each paint and disposed by the using block when drawing
                // ends.
                using (Pen pen = new Pen(Color.FromArgb(45, 45, 54)))
                {
                    // Height - 1 is the last visible pixel row; for a panel 48 pixels high the
                    // line is drawn at y = 47, along the bottom edge.
                    e.Graphics.DrawLine(pen, 0, SidePanel.Height - 1, SidePanel.Width, SidePanel.Height - 1);
                }
            }

            internal void PaintTopPanel(object sender, PaintEventArgs e)
            {
                using (Pen pen = new Pen(Color.FromArgb(45, 45, 54)))
                {
                    // Draws the line at y = 0 so it runs along the panel's top edge, the opposite
                    // edge to the side panel's line.
                    e.Graphics.DrawLine(pen, 0, 0, TopPanel.Width, 0);
                }
            }

            internal void OnFormClosing(object sender, FormClosingEventArgs e)
            {
                // Copies the checkbox state at close time, so IsModified reflects the last state
                // the user left it in.
                Owner.IsModified = OptionCheckBox.Checked;
            }
        }
    }
}
