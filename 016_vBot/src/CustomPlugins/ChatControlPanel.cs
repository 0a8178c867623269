/*
 * Builds a plugin panel that keeps a player ignore list, stores it in shared configuration and
 * shows status and relayed chat text in a scrolling log. The constructor builds three stacked rows
 * of controls, loads the saved list into the list box, then subscribes to `ProxyEventManager` text
 * events and starts its monitor. The add and delete button handlers change the list box and then
 * rewrite the whole saved array under one configuration key. Every status line and every relayed
 * message goes through `LogMessage`, which moves itself onto the UI thread and keeps the log to a
 * bounded size. `Dispose` removes the event handler and calls `ProxyEventManager.Unsubscribe`.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using vBot.Core;
using vBot.Interface;
using vBot.Library;

namespace vBot.CustomPlugins
{
    public class ChatControlPanel : BasePluginPanel
    {
        /// <summary>
        /// Single-column, three-row grid that fills the panel. Every group box is placed in one of
        /// its rows.
        /// </summary>
        private TableLayoutPanel mainTableLayout;
        private GroupBox ignorePlayersGroup;
        private GroupBox dialogResponsesGroup;
        private GroupBox relayGroup;
        private GroupBox privateMessageGroup;
        /// <summary>
        /// Fixed "GLOBAL" label. It is the only child of the ignored-players group box.
        /// </summary>
        private Label channelIndicator;
        private RichTextBox chatLogTextBox;
        private TextBox playerNameInput;
        private Button addIgnorePlayerButton;
        private Button deleteIgnorePlayerButton;
        /// <summary>
        /// Holds the ignore list as plain strings. The save method casts every item to string, so
        /// only strings may be added.
        /// </summary>
        private ListBox ignorePlayersListBox;
        /// <summary>
        /// Log box behind `LogMessage`. It must exist before any status line can be shown.
        /// </summary>
        private RichTextBox ignoredMessagesLogTextBox;
        
        public ChatControlPanel()
        {
            // The order matters. `CreateMainLayout` creates the log box that the load and
            // subscribe steps write to. Before that, `LogMessage` would hit a null reference,
            // swallow it and drop the line.
            try
            {
                Log("[ChatControlPanel] Constructor started");
                InitializeComponent();
                Log("[ChatControlPanel] Components initialized");
                BackColor = Customization.Color.PanelColor();
                BorderStyle = BorderStyle.None;
                Paint += new PaintEventHandler(OnPanelPaint);
                Log("[ChatControlPanel] Creating layout");
                CreateMainLayout();
                Log("[ChatControlPanel] Layout created");
                IgnorePlayerLoadFromJSONFile();
                Log("[ChatControlPanel] Ignore list loaded");
                SubscribeToChatMessages();
                StartChatMonitor();
                Log("[ChatControlPanel] Chat monitor started");
                // Pairs with the `SuspendLayout` call in `InitializeComponent`, so the panel lays
                // out its controls once, after they have all been added.
                ResumeLayout();
                Log("[ChatControlPanel] Constructor completed");
            }
            catch (Exception ex)
            {
                LogError("[ChatControlPanel] Constructor failed: " + ex.Message);
                // A bare `throw` rethrows with the original stack trace after the failure has been
                // logged.
                throw;
            }
        }

        #region UI Initialization

        /// <summary>
        /// Draws a one-pixel border. `DrawRectangle` puts the right and bottom edges at x + width
        /// and y + height, so `Width - 1` and `Height - 1` keep the lines inside the panel. For
        /// example, an 800-pixel-wide panel gets its right edge at x = 799.
        /// </summary>
        private void OnPanelPaint(object sender, PaintEventArgs e)
        {
            Pen borderPen = new Pen(SystemColors.ControlDark);
            try
            {
                Rectangle borderRect = new Rectangle(0, 0, this.Width - 1, this.Height - 1);
                e.Graphics.DrawRectangle(borderPen, borderRect);
            }
            finally
            {
                // The pen is disposed in `finally`, so every paint releases its GDI pen even if
                // drawing throws.
                borderPen?.Dispose();
            }
        }

        /// <summary>
        /// Starts a layout suspension that stays open until the end of the constructor, then sets
        /// the base panel's title, size and color.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            Text = "CHAT CONTROL PANEL";
            Size = new Size(800, 600);
            BackColor = Customization.Color.PanelColor();
            ShowIcon = false;
        }
        
        /// <summary>
        /// Row 0 holds the ignored-players and relay pair, row 1 holds the dialog response box and
        /// row 2 holds the private message log. Each create method adds its control at a fixed row
        /// index, so the calls and the three row styles must stay in step.
        /// </summary>
        private void CreateMainLayout()
        {
            this.mainTableLayout = new TableLayoutPanel();
            this.mainTableLayout.Dock = DockStyle.Fill;
            this.mainTableLayout.ColumnCount = 1;
            this.mainTableLayout.RowCount = 3;
            this.mainTableLayout.BackColor = Customization.Color.PanelColor();
            this.mainTableLayout.Padding = new Padding(5);
            
            CreateIgnorePlayersGroup();
            CreateDialogResponseGroup();
            CreatePrivateMessageGroup();
            
            // Set column and row styles
            mainTableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            // Row 0 takes the leftover height, row 1 sizes to its content and row 2 is fixed at
            // 150 pixels for the log.
            mainTableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            mainTableLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            mainTableLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 150F));
            
            Controls.Add(this.mainTableLayout);
        }
        
        /// <summary>
        /// Places the ignored-players group and the relay group side by side in a nested one-row,
        /// two-column grid, then puts that grid in row 0 of the main layout.
        /// </summary>
        private void CreateIgnorePlayersGroup()
        {
            TableLayoutPanel layout = new TableLayoutPanel();
            
            layout.Dock = DockStyle.Fill;
            layout.ColumnCount = 2;
            layout.RowCount = 1;
            layout.BackColor = Customization.Color.PanelColor();
            layout.Margin = new Padding(0, 0, 0, 5);
            
            ignorePlayersGroup = CreateGroupBox("IGNORED PLAYERS LIST");
            ignorePlayersGroup.Height = 60;
            ignorePlayersGroup.Margin = new Padding(0, 0, 5, 0);
            
            // Create label
            channelIndicator = new Label();
            channelIndicator.Dock = DockStyle.Fill;
            channelIndicator.Text = "GLOBAL";
            channelIndicator.BackColor = Customization.Color.LogColor();
            channelIndicator.ForeColor = Customization.Color.LogForeColor();
            channelIndicator.Font = new Font("Microsoft Sans Serif", 10F);
            channelIndicator.Padding = new Padding(10);
            channelIndicator.AutoSize = false;
            channelIndicator.TextAlign = ContentAlignment.TopLeft;
            ignorePlayersGroup.Controls.Add(channelIndicator);
            
            // Must run before `relayGroup` is added to the layout below, because this call is what
            // assigns the field.
            CreateRelayGroup();
            
            layout.Controls.Add(ignorePlayersGroup, 0, 0);
            layout.Controls.Add(relayGroup, 1, 0);
            // Two fixed 380-pixel columns. The pair does not widen when the panel grows.
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 380F));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 380F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            
            mainTableLayout.Controls.Add(layout, 0, 0);
        }
        
        /// <summary>
        /// Read-only box that shows only the instruction text. Nothing else in this class writes to
        /// it.
        /// </summary>
        private void CreateDialogResponseGroup()
        {
            dialogResponsesGroup = CreateGroupBox("DIALOG RESPONSE");
            dialogResponsesGroup.Dock = DockStyle.Fill;
            dialogResponsesGroup.Margin = new Padding(0, 0, 0, 5);
            
            // Create RichTextBox
            chatLogTextBox = new RichTextBox();
            chatLogTextBox.Dock = DockStyle.Fill;
            chatLogTextBox.ReadOnly = true;
            chatLogTextBox.BackColor = Customization.Color.LogColor();
            chatLogTextBox.ForeColor = Customization.Color.LogForeColor();
            chatLogTextBox.Font = new Font("Verdana", 10F);
            chatLogTextBox.BorderStyle = BorderStyle.None;
            chatLogTextBox.ScrollBars = RichTextBoxScrollBars.Vertical;
            chatLogTextBox.Text = GetInstructionsText();
            
            dialogResponsesGroup.Controls.Add(chatLogTextBox);
            mainTableLayout.Controls.Add(dialogResponsesGroup, 0, 1);
        }
        
        /// <summary>
        /// Stacks the name input, the add button, the delete button and the list box in one column.
        /// </summary>
        private void CreateRelayGroup()
        {
            relayGroup = CreateGroupBox("RELAY");
            relayGroup.Margin = new Padding(5, 0, 0, 0);
            
            TableLayoutPanel layout = new TableLayoutPanel();
            layout.Dock = DockStyle.Fill;
            layout.ColumnCount = 1;
            layout.RowCount = 4;
            layout.BackColor = Customization.Color.LogColor();
            layout.Padding = new Padding(10);
            
            // Set styles
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // The first three rows size to their controls, and the fourth row takes the rest of
            // the height, so the list box grows with the group.
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            
            // Create controls
            playerNameInput = CreateInputBox();
            playerNameInput.Margin = new Padding(0, 0, 0, 4);
            playerNameInput.Height = 25;
            
            // Despite its "SEND" caption, this button runs `AddIgnorePlayerClick`, which adds the
            // typed name to the ignore list.
            addIgnorePlayerButton = CreateButton("SEND");
            addIgnorePlayerButton.Click += new EventHandler(AddIgnorePlayerClick);
            addIgnorePlayerButton.Margin = new Padding(0, 0, 0, 4);
            addIgnorePlayerButton.Height = 30;
            
            deleteIgnorePlayerButton = CreateButton("DELETE PLAYER FROM LIST");
            deleteIgnorePlayerButton.Click += new EventHandler(DeleteIgnorePlayersClick);
            deleteIgnorePlayerButton.Margin = new Padding(0, 0, 0, 4);
            deleteIgnorePlayerButton.Height = 30;
            
            ignorePlayersListBox = new ListBox();
            ignorePlayersListBox.Dock = DockStyle.Fill;
            ignorePlayersListBox.BackColor = Customization.Color.PanelColor();
            ignorePlayersListBox.ForeColor = Customization.Color.LogForeColor();
            ignorePlayersListBox.BorderStyle = BorderStyle.FixedSingle;
            ignorePlayersListBox.Font = new Font("Verdana", 10F);
            ignorePlayersListBox.SelectionMode = SelectionMode.One;
            ignorePlayersListBox.Margin = new Padding(0);
            
            // Add to layout
            layout.Controls.Add(playerNameInput, 0, 0);
            layout.Controls.Add(addIgnorePlayerButton, 0, 1);
            layout.Controls.Add(deleteIgnorePlayerButton, 0, 2);
            layout.Controls.Add(ignorePlayersListBox, 0, 3);
            
            relayGroup.Controls.Add(layout);
        }
        
        /// <summary>
        /// Creates the log box used by `LogMessage` and puts it in row 2 of the main layout.
        /// </summary>
        private void CreatePrivateMessageGroup()
        {
            privateMessageGroup = CreateGroupBox("PRIVATE MESSAGE");
            privateMessageGroup.Dock = DockStyle.Fill;
            privateMessageGroup.Margin = new Padding(0);
            
            ignoredMessagesLogTextBox = new RichTextBox();
            ignoredMessagesLogTextBox.Dock = DockStyle.Fill;
            ignoredMessagesLogTextBox.ReadOnly = true;
            ignoredMessagesLogTextBox.BackColor = Customization.Color.PanelColor();
            ignoredMessagesLogTextBox.ForeColor = Customization.Color.LogForeColor();
            ignoredMessagesLogTextBox.Font = new Font("Consolas", 9F);
            ignoredMessagesLogTextBox.BorderStyle = BorderStyle.None;
            ignoredMessagesLogTextBox.ScrollBars = RichTextBoxScrollBars.Vertical;
            
            privateMessageGroup.Controls.Add(ignoredMessagesLogTextBox);
            mainTableLayout.Controls.Add(privateMessageGroup, 0, 2);
        }

        #endregion

        #region UI Helper Methods
        
        /// <summary>
        /// `mainTableLayout` stays null until `CreateMainLayout` has run. A theme change before
        /// then recolors only the panel itself.
        /// </summary>
        protected override void ApplyTheme()
        {
            base.ApplyTheme();
            BackColor = Customization.Color.PanelColor();
            if (mainTableLayout != null)
                ApplyThemeToGroupBoxControls(mainTableLayout);
            Refresh();
        }

        /// <summary>
        /// Walks the control tree depth-first. Each control gets colors from the first type test it
        /// matches, then all of its children are themed the same way. `RichTextBox` does not derive
        /// from `TextBox`, so rich text boxes reach their own branch.
        /// </summary>
        private static void ApplyThemeToGroupBoxControls(Control parent)
        {
            if (parent == null)
                return;
            if (parent is GroupBox groupBox)
            {
                groupBox.BackColor = Customization.Color.LogColor();
                groupBox.ForeColor = Customization.Color.GroupBoxForeColor();
            }
            else if (parent is TextBox textBox)
            {
                // Enabled read-only text boxes get fixed dark gray colors. All other text boxes
                // use the theme's panel and log colors.
                if (textBox.Enabled && textBox.ReadOnly)
                {
                    textBox.BackColor = Color.FromArgb(74, 74, 76);
                    textBox.ForeColor = Color.FromArgb(56, 56, 56);
                }
                else
                {
                    textBox.BackColor = Customization.Color.PanelColor();
                    textBox.ForeColor = Customization.Color.LogForeColor();
                }
            }
            else if (parent is RichTextBox richTextBox)
            {
                richTextBox.BackColor = Customization.Color.LogColor();
                richTextBox.ForeColor = Customization.Color.LogForeColor();
            }
            else if (parent is ListBox listBox)
            {
                listBox.BackColor = Customization.Color.PanelColor();
                listBox.ForeColor = Customization.Color.LogForeColor();
            }
            else if (parent is Button button)
            {
                // Buttons also lose their tab stop, so keyboard Tab skips them after any theme
                // pass.
                button.BackColor = Customization.Color.Combat.GetButtonBorderColor();
                button.TabStop = false;
                button.ForeColor = Color.White;
            }
            else if (parent is Label label)
            {
                label.BackColor = Customization.Color.LogColor();
                label.ForeColor = Customization.Color.LogForeColor();
            }
            else
            {
                parent.BackColor = Customization.Color.PanelColor();
                parent.ForeColor = Customization.Color.LogForeColor();
            }
            // The recursion goes into every control, including those already colored above. For
            // example, the label inside the ignored-players group box is reached through the group
            // box.
            foreach (Control item2 in parent.Controls)
                ApplyThemeToGroupBoxControls(item2);
            // Each visited control is invalidated, so it repaints in its new colors.
            parent.Invalidate();
        }

        private string GetInstructionsText()
        {
            return "Type a player name and press SEND to add the player to the ignore list. Select a player in the list and press DELETE PLAYER FROM LIST to remove the player.";
        }

        #endregion

        #region Event Handlers
        
        /// <summary>
        /// Trims the typed name and rejects an empty one. It also rejects a name already listed,
        /// ignoring case, then appends the name and saves the whole list. For example, "  Bob "
        /// becomes "Bob" and is refused if "bob" is already listed.
        /// </summary>
        private void AddIgnorePlayerClick(object sender, EventArgs e)
        {
            try
            {
                string input = playerNameInput.Text;
                // A name made only of spaces trims to "" and is refused by the check below.
                string playerName = input == null ? null : input.Trim();
                if (string.IsNullOrEmpty(playerName))
                {
                    LogMessage("Please enter a player name.");
                    return;
                }
                
                // Check if player is already ignored
                if (ignorePlayersListBox.Items.Cast<string>().Any(p => string.Equals(p, playerName, StringComparison.OrdinalIgnoreCase)))
                {
                    LogMessage("Player " + playerName + " is already in the ignore list.");
                    return;
                }
                
                ignorePlayersListBox.Items.Add(playerName);
                LogMessage("Player added to your ignore list: " + playerName);
                // The save method catches its own errors, so the input is cleared even if the save
                // fails.
                IgnorePlayerSAVEtoJSONFile();
                playerNameInput.Text = "";
            }
            catch (Exception ex)
            {
                LogMessage("Error adding player to ignore list: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Removes the selected entry and rewrites the saved list. With nothing selected,
        /// `SelectedItem` is null, the `as` cast gives null and the handler only logs a prompt.
        /// </summary>
        private void DeleteIgnorePlayersClick(object sender, EventArgs e)
        {
            try
            {
                string selectedPlayer = ignorePlayersListBox.SelectedItem as string;
                if (string.IsNullOrEmpty(selectedPlayer))
                {
                    LogMessage("Please select a player to delete.");
                    return;
                }
                
                // Remove and save
                ignorePlayersListBox.Items.Remove(selectedPlayer);
                LogMessage(string.Format("Player {0} unblocked.", selectedPlayer));
                IgnorePlayerSAVEtoJSONFile();
            }
            catch (Exception ex)
            {
                LogMessage("Error removing player from ignore list: " + ex.Message);
            }
        }
        
        #endregion

        #region Methods Functions
        
        /// <summary>
        /// Replaces the list box contents with the configured array and skips null, empty or
        /// whitespace-only entries. A null array makes `Length` throw, and the catch below logs
        /// that as a load error.
        /// </summary>
        private void IgnorePlayerLoadFromJSONFile()
        {
            try
            {
                // Load players from JSON config
                string[] ignoredPlayers = GlobalConfig.GetArray<string>("vBot.ChatControlPanel.ChatActivityMonitor");
                
                ignorePlayersListBox.Items.Clear();
                for (int i = 0; i < ignoredPlayers.Length; i++)
                {
                    string playerName = ignoredPlayers[i];
                    if (!string.IsNullOrWhiteSpace(playerName))
                        ignorePlayersListBox.Items.Add(playerName);
                }
                
                // The count is the length of the stored array, including any blank entries skipped
                // above.
                LogMessage($"Loaded {ignoredPlayers.Length} players from ignore list");
            }
            catch (Exception ex)
            {
                LogMessage("Error loading ignore list: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Writes the current list box items, in display order, under the same configuration key
        /// that the load method reads.
        /// </summary>
        private void IgnorePlayerSAVEtoJSONFile()
        {
            try
            {
                // Convert list items to array
                string[] playerList = ignorePlayersListBox.Items
                    .Cast<string>()
                    .ToArray();
                
                // Save to JSON
                GlobalConfig.Set<string[]>("vBot.ChatControlPanel.ChatActivityMonitor", playerList);
                
                LogMessage($"Saved {playerList.Length} players to ignore list");
            }
            catch (Exception ex)
            {
                LogMessage("Error saving ignore list to JSON: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Forwards every `TextSent` text into the log. Log writes go through `LogMessage`, which
        /// marshals them to the UI thread, so the event may fire from any thread.
        /// </summary>
        private void SubscribeToChatMessages()
        {
            try
            {
                ProxyEventManager.TextSent += new Action<string>(AddMessageToChatLog);
                LogMessage("Subscribed to chat messages");
            }
            catch (Exception ex)
            {
                LogMessage("Error subscribing to chat messages: " + ex.Message);
            }
        }
        
        private void AddMessageToChatLog(string message)
        {
            LogMessage(message);
        }
        
        /// <summary>
        /// When called off the UI thread, it uses `Invoke` to run itself again on that thread and
        /// waits for it. On the second call `InvokeRequired` is false, so the write happens there.
        /// </summary>
        private void LogMessage(string message)
        {
            try
            {
                // Thread-safe UI update
                if (ignoredMessagesLogTextBox.InvokeRequired)
                {
                    ignoredMessagesLogTextBox.Invoke(new Action<string>(LogMessage), new object[] { message });
                    return;
                }
                
                string timestamp = DateTime.Now.ToString("HH:mm");
                
                // Trim the oldest text when the log grows too long
                if (ignoredMessagesLogTextBox.TextLength > 20000)
                {
                    // `ReadOnly` is cleared only for the deletion and then restored to its earlier
                    // value.
                    bool wasReadOnly = ignoredMessagesLogTextBox.ReadOnly;
                    if (wasReadOnly)
                        ignoredMessagesLogTextBox.ReadOnly = false;
                    ignoredMessagesLogTextBox.Select(0, ignoredMessagesLogTextBox.TextLength - 10000);
                    ignoredMessagesLogTextBox.SelectedText = "";
                    // Puts the caret at the end, so the append and scroll that follow start from
                    // the newest text.
                    ignoredMessagesLogTextBox.Select(ignoredMessagesLogTextBox.TextLength, 0);
                    if (wasReadOnly)
                        ignoredMessagesLogTextBox.ReadOnly = true;
                }
                
                // Add timestamp and message
                ignoredMessagesLogTextBox.AppendText($"[{timestamp}] {message}\r\n");
                // Scrolls to the newest line after each append.
                ControlExtensions.ScrollToBottom(ignoredMessagesLogTextBox);
            }
            catch (Exception)
            {
                // No error display to not miss log messages
            }
        }
        
        /// <summary>
        /// Calls `ProxyEventManager.Subscribe`. `Dispose` makes the matching `Unsubscribe` call.
        /// </summary>
        private void StartChatMonitor()
        {
            try
            {
                ProxyEventManager.Subscribe();
                LogMessage("Chat monitor started");
            }
            catch (Exception ex)
            {
                LogMessage("Error starting chat monitor: " + ex.Message);
            }
        }

        #endregion

        #region Save/Load Methods

        /// <summary>
        /// When disposing, it detaches the handler and stops the monitor. Errors there are
        /// swallowed, so `base.Dispose` always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Unsubscribe from events
                    ProxyEventManager.TextSent -= new Action<string>(AddMessageToChatLog);
                    
                    ProxyEventManager.Unsubscribe();
                }
                catch (Exception)
                {
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Adds a "loaded" line to the log each time the base class reports activation.
        /// </summary>
        protected override void OnActivated()
        {
            // Call base method
            base.OnActivated();
            
            LogMessage("Chat Control Panel loaded");
        }

        /// <summary>
        /// Adds an "unloaded" line on deactivation. The event subscriptions stay in place until
        /// `Dispose`.
        /// </summary>
        protected override void OnDeactivated()
        {
            // Call base method
            base.OnDeactivated();
            
            LogMessage("Chat Control Panel unloaded");
        }

        #endregion
    }
}
