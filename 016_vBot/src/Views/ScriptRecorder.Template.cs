/*
 * Each method takes a command name, gathers one extra value from the user or the environment, and
 * returns a string built from that command, or "" when the user cancels or leaves a field blank.
 * Most of them build a modal Form in code and read their result only after ShowDialog returns OK.
 * BrowseFilePath uses an OpenFileDialog instead, and PromptText passes the command on to
 * ShowTextPrompt. RunMatchingCommand shows no UI: it looks the name up in ScriptCommandRegistry
 * and starts the match on a background task. The helpers CommandEditorControls and
 * PlayerPositionFiller hold the controls that their event handlers need to reach.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Objects;
using vBot.Core.Components.Scripting;

namespace vBot.Views
{
    public partial class ScriptRecorder : Form
    {
        /// <summary>
        /// Returns "" on Cancel. Otherwise it appends one of three suffixes based on which radio
        /// button is checked. The entry choice also adds the selected entry's Id. The three radios
        /// share optionsLayout as their parent, so WinForms lets only one of them be checked at a
        /// time.
        /// </summary>
        private string ShowCommandEditor(string command)
        {
            // The entry radio and combo are stored on this helper rather than as locals, so its
            // UpdateRadioOnComboChange and UpdateRadioOnSelection handlers can reach them.
            CommandEditorControls controls = new CommandEditorControls();
            // The entry count decides whether the entry radio and combo are enabled, and which
            // hint text is shown.
            List<CommandEntry> entries = GetCommandEntries();
            // ControlBox is false, so the dialog has no close box. It is dismissed through the OK
            // and Cancel buttons or the Enter and Esc keys wired to them below.
            using (Form form = new Form { Text = StringTable.Get(6799),  ClientSize = new Size(ConstantDecoder.Int(239), ConstantDecoder.Int(12)),  MinimumSize = new Size(ConstantDecoder.Int(11), ConstantDecoder.Int(232)),  FormBorderStyle = FormBorderStyle.FixedDialog,  StartPosition = FormStartPosition.CenterParent,  MinimizeBox = false,  ShowInTaskbar = false,  ControlBox = false,  MaximizeBox = false,  Padding = new Padding(14) })
            {
                // The rows hold, in order, the header, the options group, the hint and the
                // buttons. Only the options row is percent-sized, so it takes whatever height the
                // auto-sized rows leave.
                TableLayoutPanel formContentLayout = new TableLayoutPanel { Dock = DockStyle.Fill,  ColumnCount = 1,  RowCount = 4,  Margin = new Padding(0) };
                formContentLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, ConstantDecoder.Float(12)));
                formContentLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                formContentLayout.RowStyles.Add(new RowStyle(SizeType.Percent, ConstantDecoder.Float(12)));
                formContentLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                formContentLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                Label headerLabel = new Label { Text = StringTable.Get(7137),  Dock = DockStyle.Top,  AutoSize = true,  Font = new Font(StringTable.Get(7115), ConstantDecoder.Float(2), FontStyle.Bold),  Margin = new Padding(0, 0, 0, 4) };
                Label descriptionLabel = new Label { Text = StringTable.Get(6759),  Dock = DockStyle.Top,  AutoSize = false,  Height = ConstantDecoder.Int(34),  Margin = new Padding(0, 0, 0, ConstantDecoder.Int(24)) };
                Panel headerPanel = new Panel { Dock = DockStyle.Fill,  AutoSize = true,  Margin = new Padding(0) };
                // Docked controls are laid out from the last one added backward, so adding the
                // description first leaves the header label above it.
                headerPanel.Controls.Add(descriptionLabel);
                headerPanel.Controls.Add(headerLabel);

                GroupBox optionsGroup = new GroupBox { Text = StringTable.Get(7069),  Dock = DockStyle.Fill,  Padding = new Padding(ConstantDecoder.Int(32)),  MinimumSize = new Size(0, ConstantDecoder.Int(57)),  Margin = new Padding(0, 0, 0, ConstantDecoder.Int(24)) };
                TableLayoutPanel optionsLayout = new TableLayoutPanel { Dock = DockStyle.Fill,  ColumnCount = 1,  RowCount = 4,  Margin = new Padding(0) };
                optionsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, ConstantDecoder.Float(12)));
                optionsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                optionsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                optionsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                optionsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

                // This option starts checked, so pressing OK without touching anything takes the
                // final fallback return.
                RadioButton defaultOption = new RadioButton
                {
                    Text = StringTable.Get(6885),
                    Dock = DockStyle.Top,
                    Checked = true,
                    AutoSize = true,
                    Margin = new Padding(0, 4, 0, 8)
                };
                RadioButton alternateOption = new RadioButton
                {
                    Text = StringTable.Get(6868),
                    Dock = DockStyle.Top,
                    AutoSize = true,
                    Margin = new Padding(0, 0, 0, 8)
                };
                // When there are no entries this radio is disabled, so the branch that reads the
                // combo cannot be chosen.
                controls.radio = new RadioButton
                {
                    Text = StringTable.Get(6711),
                    Dock = DockStyle.Top,
                    AutoSize = true,
                    Enabled = entries.Count > 0,
                    Margin = new Padding(0, 0, 0, 6)
                };

                // DropDownList blocks typed text, so SelectedItem is either null or one of the
                // entries. Sorted is false so the items keep the order GetCommandEntries gave
                // them.
                controls.combo = new ComboBox {  Dock = DockStyle.Top,  DropDownStyle = ComboBoxStyle.DropDownList,  Enabled = entries.Count > 0,  Sorted = false,  DropDownHeight = ConstantDecoder.Int(32),  Width = ConstantDecoder.Int(241),  Height = ConstantDecoder.Int(0),  Margin = new Padding(ConstantDecoder.Int(72), 2, 0, 0) };
                // The drop-down is widened, but never beyond the dialog's client width minus a
                // margin.
                controls.combo.DropDownWidth = Math.Min(ConstantDecoder.Int(242), form.ClientSize.Width - ConstantDecoder.Int(42));
                controls.combo.Items.AddRange(entries.Cast<object>().ToArray());
                // The first entry is preselected so the entry radio has a value to use. The change
                // handlers are attached only after this, so this initial selection does not fire
                // them.
                if (controls.combo.Items.Count > 0)
                {
                    controls.combo.SelectedIndex = 0;
                }
                controls.combo.SelectedIndexChanged += controls.UpdateRadioOnComboChange;
                controls.combo.SelectionChangeCommitted += controls.UpdateRadioOnSelection;

                optionsLayout.Controls.Add(defaultOption, 0, 0);
                optionsLayout.Controls.Add(alternateOption, 0, 1);
                optionsLayout.Controls.Add(controls.radio, 0, 2);
                optionsLayout.Controls.Add(controls.combo, 0, 3);
                optionsGroup.Controls.Add(optionsLayout);

                // With no entries a different hint is shown, matching the disabled radio and
                // combo.
                Label hintLabel = new Label { Text = (entries.Count > 0) ? StringTable.Get(6976) : StringTable.Get(7129),  Dock = DockStyle.Top,  AutoSize = false,  Height = ConstantDecoder.Int(76),  Margin = new Padding(0, 0, 0, ConstantDecoder.Int(24)) };

                // Flowing right to left puts the first-added OK button at the right edge, with
                // Cancel to its left.
                FlowLayoutPanel buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Fill,  FlowDirection = FlowDirection.RightToLeft,  AutoSize = true,  Margin = new Padding(0) };
                Button okButton = new Button { Text = StringTable.Get(7415),  DialogResult = DialogResult.OK,  Width = ConstantDecoder.Int(138),  Height = ConstantDecoder.Int(37),  FlatStyle = FlatStyle.Flat };
                Button cancelButton = new Button { Text = StringTable.Get(7323),  DialogResult = DialogResult.Cancel,  Width = ConstantDecoder.Int(67),  Height = ConstantDecoder.Int(37),  FlatStyle = FlatStyle.Flat };
                buttonPanel.Controls.Add(okButton);
                buttonPanel.Controls.Add(cancelButton);

                formContentLayout.Controls.Add(headerPanel, 0, 0);
                formContentLayout.Controls.Add(optionsGroup, 0, 1);
                formContentLayout.Controls.Add(hintLabel, 0, 2);
                formContentLayout.Controls.Add(buttonPanel, 0, 3);
                form.Controls.Add(formContentLayout);
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;
                form.Invalidate();

                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return "";
                }
                // Alternate is tested before the entry radio. Default is never tested directly and
                // is handled by the last return.
                if (alternateOption.Checked)
                {
                    return command + StringTable.Get(7363);
                }
                if (controls.radio.Checked)
                {
                    // The `as` cast yields null when nothing is selected. In that case control
                    // falls through to the default suffix instead of appending an Id.
                    CommandEntry entry = controls.combo.SelectedItem as CommandEntry;
                    if (entry != null)
                    {
                        return command + StringTable.Get(7381) + entry.Id;
                    }
                }
                // Reached when the default option is checked, or when the entry radio is checked
                // but no entry is selected.
                return command + StringTable.Get(7384);
            }
        }

        /// <summary>
        /// Shows a text prompt titled from the string table, passing this window's own Text and the
        /// command. A null result becomes "", so callers never get null.
        /// </summary>
        private string PromptText(string command)
        {
            string text = ShowTextPrompt(StringTable.Get(7580), Text, command);
            if (text == null)
            {
                text = "";
            }
            return text;
        }

        private string ShowInputDialog(string command)
        {
            // Controls are placed at fixed coordinates instead of through layout panels, so
            // changing a size means moving the neighbouring controls by hand.
            using (Form form = new Form { Text = StringTable.Get(7624),  ClientSize = new Size(ConstantDecoder.Int(230), ConstantDecoder.Int(193)),  FormBorderStyle = FormBorderStyle.FixedDialog,  StartPosition = FormStartPosition.CenterParent,  MinimizeBox = false,  ShowInTaskbar = false })
            {
                Label promptLabel = new Label { Text = StringTable.Get(7435),  Location = new Point(ConstantDecoder.Int(40), ConstantDecoder.Int(40)),  AutoSize = true };
                TextBox inputTextBox = new TextBox { Location = new Point(ConstantDecoder.Int(40), ConstantDecoder.Int(81)),  Size = new Size(ConstantDecoder.Int(243), ConstantDecoder.Int(76)) };
                Button okButton = new Button { Text = StringTable.Get(7520),  Location = new Point(100, ConstantDecoder.Int(115)),  Size = new Size(ConstantDecoder.Int(105), ConstantDecoder.Int(0)),  DialogResult = DialogResult.OK,  FlatStyle = FlatStyle.Flat };
                Button cancelButton = new Button { Text = StringTable.Get(7442),  Location = new Point(ConstantDecoder.Int(202), ConstantDecoder.Int(115)),  Size = new Size(ConstantDecoder.Int(105), ConstantDecoder.Int(0)),  DialogResult = DialogResult.Cancel,  FlatStyle = FlatStyle.Flat };
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;
                form.Controls.AddRange(new Control[]
                {
                    promptLabel,
                    inputTextBox,
                    okButton,
                    cancelButton
                });
                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return "";
                }
                // The input is trimmed before the blank check, so whitespace-only input returns
                // "". Otherwise it returns command, separator and trimmed text, e.g. "  abc  "
                // gives command + separator + "abc".
                string text = inputTextBox.Text.Trim();
                return string.IsNullOrWhiteSpace(text) ? "" : command + StringTable.Get(8172) + text;
            }
        }

        /// <summary>
        /// Opens the browser in Cavebot.CaveFileFullPath when FS.Exists reports it, and in
        /// FS.AssetsFolderPath otherwise. Returns command, separator and the chosen full path, or
        /// "" on cancel.
        /// </summary>
        private string BrowseFilePath(string command)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = StringTable.Get(8180);
                dialog.InitialDirectory = (FS.Exists(Cavebot.CaveFileFullPath) ? Cavebot.CaveFileFullPath : FS.AssetsFolderPath);
                dialog.Filter = StringTable.Get(7985);
                // Together with single selection, this means FileName on OK names exactly one file
                // that exists.
                dialog.CheckFileExists = true;
                dialog.Multiselect = false;
                return (dialog.ShowDialog(this) == DialogResult.OK) ? command + StringTable.Get(4265) + dialog.FileName : "";
            }
        }

        /// <summary>
        /// Returns null when no registered command matches the name and "" once a match has been
        /// started, so callers can tell the two cases apart.
        /// </summary>
        private string RunMatchingCommand(string command)
        {
            InteractiveCommandRunner runner = new InteractiveCommandRunner();
            // The name is stored before the lookup, because the lookup passes runner.MatchesName
            // as the predicate for FirstOrDefault.
            runner.commandName = command;
            runner.command = ScriptCommandRegistry.GetCommands().FirstOrDefault(runner.MatchesName);
            if (runner.command == null)
            {
                return null;
            }
            // The matched command runs on a thread-pool task that is not awaited, so this method
            // returns "" before execution finishes.
            Task.Run(new Action(runner.ExecuteSafely));
            return "";
        }

        /// <summary>
        /// Pre-fills X and Y from the player's position, and lets a button refill them through the
        /// filler. Returns "" on cancel or if any coordinate is blank. Otherwise it returns the
        /// command and the three coordinates joined by one separator.
        /// </summary>
        private string ShowPositionEditor(string command)
        {
            // X and Y boxes live on the filler so its FillPlayerPosition click handler can write
            // into them. The Z box stays local and starts with a fixed text from the string table.
            PlayerPositionFiller filler = new PlayerPositionFiller();
            using (Form form = new Form { Text = StringTable.Get(4242) + command,  ClientSize = new Size(ConstantDecoder.Int(23), ConstantDecoder.Int(244)),  FormBorderStyle = FormBorderStyle.FixedDialog,  StartPosition = FormStartPosition.CenterParent,  MinimizeBox = false,  ShowInTaskbar = false })
            {
                Label xLabel = new Label { Text = StringTable.Get(4329),  Location = new Point(ConstantDecoder.Int(40), ConstantDecoder.Int(32)),  AutoSize = true };
                filler.xBox = new TextBox { Location = new Point(ConstantDecoder.Int(40), ConstantDecoder.Int(37)),  Size = new Size(ConstantDecoder.Int(245), ConstantDecoder.Int(76)),  Name = StringTable.Get(4288) };
                Label yLabel = new Label { Text = StringTable.Get(6030),  Location = new Point(ConstantDecoder.Int(40), ConstantDecoder.Int(52)),  AutoSize = true };
                filler.yBox = new TextBox { Location = new Point(ConstantDecoder.Int(40), ConstantDecoder.Int(112)),  Size = new Size(ConstantDecoder.Int(245), ConstantDecoder.Int(76)),  Name = StringTable.Get(4298) };
                Label zLabel = new Label { Text = StringTable.Get(4131),  Location = new Point(ConstantDecoder.Int(40), ConstantDecoder.Int(136)),  AutoSize = true };
                TextBox zBox = new TextBox { Location = new Point(ConstantDecoder.Int(40), ConstantDecoder.Int(152)),  Size = new Size(ConstantDecoder.Int(245), ConstantDecoder.Int(76)),  Name = StringTable.Get(4131),  Text = StringTable.Get(6067) };
                Button btnGetCurrentCharPos = new Button { Text = StringTable.Get(4344),  Location = new Point(ConstantDecoder.Int(40), ConstantDecoder.Int(185)),  Size = new Size(ConstantDecoder.Int(53), ConstantDecoder.Int(0)),  BackColor = Color.FromArgb(ConstantDecoder.Int(245), ConstantDecoder.Int(246), ConstantDecoder.Int(245)),  FlatStyle = FlatStyle.Flat };
                btnGetCurrentCharPos.Click += filler.FillPlayerPosition;
                Button btnOk = new Button { Text = StringTable.Get(4302),  Location = new Point(ConstantDecoder.Int(52), ConstantDecoder.Int(247)),  Size = new Size(ConstantDecoder.Int(105), ConstantDecoder.Int(0)),  DialogResult = DialogResult.OK,  FlatStyle = FlatStyle.Flat };
                Button btnCancel = new Button { Text = StringTable.Get(4351),  Location = new Point(ConstantDecoder.Int(166), ConstantDecoder.Int(247)),  Size = new Size(ConstantDecoder.Int(105), ConstantDecoder.Int(0)),  DialogResult = DialogResult.Cancel,  FlatStyle = FlatStyle.Flat };
                form.AcceptButton = btnOk;
                form.CancelButton = btnCancel;
                form.Controls.AddRange(new Control[]
                {
                    xLabel,
                    filler.xBox,
                    yLabel,
                    filler.yBox,
                    zLabel,
                    zBox,
                    btnGetCurrentCharPos,
                    btnOk,
                    btnCancel
                });

                Player player = CharacterProvider.Player;
                // Without a player the X and Y boxes start empty, and pressing OK with them empty
                // returns "".
                if (player != null)
                {
                    Position position = CharacterProvider.Player.Position;
                    // X and Y are formatted with the same format string before being shown.
                    filler.xBox.Text = position.X.ToString(StringTable.Get(6036));
                    filler.yBox.Text = position.Y.ToString(StringTable.Get(6036));
                }

                if (form.ShowDialog() != DialogResult.OK)
                {
                    return "";
                }
                string x = filler.xBox.Text.Trim();
                string y = filler.yBox.Text.Trim();
                string z = zBox.Text.Trim();
                // One blank coordinate is enough to discard the whole entry.
                if (string.IsNullOrWhiteSpace(x) || string.IsNullOrWhiteSpace(y) || string.IsNullOrWhiteSpace(z))
                {
                    return "";
                }
                string separator = StringTable.Get(6032);
                // The same separator goes between every part. For example, command "go" with x 10,
                // y 20 and z 7 becomes "go", separator, "10", separator, "20", separator, "7".
                return $"{command}{separator}{x}{separator}{y}{separator}{z}";
            }
        }
    }
}
