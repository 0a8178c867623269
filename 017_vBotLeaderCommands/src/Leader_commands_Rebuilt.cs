/*
 * Adds a tab to vBot where the user stores one leader name for the player. It also registers a
 * private-chat handler under "private_into" that is routed to
 * LeaderCommandHandlers.RunLeaderCommand. The plugin's View is a single Main control, created the
 * first time it is asked for. Main saves the name in PlayerConfig under
 * "leader_commands.leader.name" and shows it in a label. A read-only text box shows localized help
 * for the start, stop, trace and notrace commands. Character-load, language and player-config
 * events trigger a refresh, which is moved onto the UI thread first.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Controls;
using vBot.Core.Event;
using vBot.Core.Objects;
using vBot.Core.Plugins;
using vBot.Core.Theming;

namespace vBot.LeaderCommands
{
    public class LeaderCommandsPlugin : IPlugin
    {
        public string InternalName => "Leader Commands";

        public string DisplayName => "/p Commands";

        public bool DisplayAsTab => true;

        public int Index => 3;

        public bool RequireIngame => false;

        public void Initialize()
        {
            try
            {
                // A failed registration is only logged and not rethrown, so Initialize still
                // returns and the plugin keeps loading.
                Bot.RegisterPrivateHandler("private_into", new Action<string, string, ChatType>(Components.LeaderCommandHandlers.RunLeaderCommand));
            }
            catch (Exception ex)
            {
                Logger.Error("[Leader Commands Plugin] Init error: " + ex.Message);
            }
        }

        /// <summary>
        /// Each read returns the same shared Main, so Translate and the host tab always work on one
        /// control.
        /// </summary>
        public Control View => Views.MainViewHolder.Instance;

        public void Translate()
        {
            Translator.Translate(this.View, Language.Current);
            // View is typed as Control, so this cast is needed to reach UpdateLayoutText; if the
            // view is not a Main, only the generic translation runs.
            if (!(this.View is Views.Main view))
                return;
            view.UpdateLayoutText();
        }
    }
}

namespace vBot.LeaderCommands.Views
{
  [ToolboxItem(false)]
  public class Main : DoubleBufferedControl
  {
    private IContainer components = (IContainer) null;
    private TableLayoutPanel tableLayoutPanelHeader;
    private GroupBox groupBoxConfiguration;
    private TableLayoutPanel tableLayoutPanelConfig;
    private GroupBox groupBoxStatus;
    private TextBox textBoxAddHuntLeader;
    private Button buttonAdd;
    private Button buttonRemove;
    private Label labelCurrentLeader;
    private TextBox textBoxLeaderList;

    /// <summary>
    /// InitializeComponent must run first, because the theme and help-text steps use the controls
    /// it creates. UpdateLeaderDisplay is not called here, so the label keeps its designer text
    /// until one of the subscribed events fires.
    /// </summary>
    public Main()
    {
      this.InitializeComponent();
      this.ApplyDarkTheme();
      this.SubscribeEvents();
      this.UpdateHelpText();
    }

    private static string FormatLeaderDisplay(string name, string store)
    {
      return $"{name}{store}";
    }

    internal void UpdateLayoutText()
    {
      this.textBoxAddHuntLeader.PlaceholderText = Language.Get("leader_commands.input.placeholder", "leader name");
      // Right-to-left layout is chosen by a case-insensitive "fa" prefix: "fa" or "FA-ir" give
      // Yes, and "en-US" gives No.
      this.textBoxLeaderList.RightToLeft = Language.Current.StartsWith("fa", StringComparison.InvariantCultureIgnoreCase) ? RightToLeft.Yes : RightToLeft.No;
      this.UpdateHelpText();
    }

    private void ApplyDarkTheme()
    {
      // In light mode nothing here runs, so the designer and UpdateHelpText colors stay in place.
      if (!VBotThemeManager.IsDark)
        return;
      VBotThemePalette themePalette = VBotThemeManager.Dark;
      this.BackColor = themePalette.Background;
      this.ForeColor = themePalette.Foreground;
      this.tableLayoutPanelHeader.BackColor = themePalette.Background;
      this.tableLayoutPanelHeader.ForeColor = themePalette.Foreground;
      this.groupBoxConfiguration.BackColor = themePalette.Background;
      this.groupBoxConfiguration.ForeColor = themePalette.Foreground;
      this.groupBoxStatus.BackColor = themePalette.Background;
      this.groupBoxStatus.ForeColor = themePalette.Foreground;
      this.textBoxAddHuntLeader.BackColor = themePalette.Surface;
      this.textBoxAddHuntLeader.ForeColor = themePalette.Foreground;
      this.textBoxLeaderList.BackColor = themePalette.Surface;
      this.textBoxLeaderList.ForeColor = themePalette.Foreground;
      this.DoubleBufferControls();
    }

    private void SubscribeEvents()
    {
      EventManager.SubscribeEvent("OnLoadCharacter", new Action(this.OnRefreshView));
      EventManager.SubscribeEvent("OnLanguageChanged", new Action(this.OnRefreshView));
      EventManager.SubscribeEvent("OnPlayerConfigChanged", new Action(this.OnRefreshView));
    }

    private void OnRefreshView()
    {
      // The subscribed events may be raised off the UI thread. In that case the method re-posts
      // itself with BeginInvoke and returns, and the real work runs on the second, UI-thread call.
      if (this.InvokeRequired)
      {
        this.BeginInvoke(new Action(this.OnRefreshView));
        return;
      }
      try
      {
        this.UpdateLayoutText();
        this.UpdateLeaderDisplay();
      }
      catch (Exception ex)
      {
        Logger.Error("[Leader Commands Plugin] Error refreshing view: " + ex.Message);
      }
    }

    private void UpdateHelpText()
    {
      try
      {
        // If the help box does not exist yet, the method returns without doing anything.
        if (this.textBoxLeaderList == null)
          return;
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendLine(Language.Get("leader_commands.help.title", "Leader Commands"));
        builder.AppendLine();
        builder.AppendLine("----------------------------------------");
        builder.AppendLine(Language.Get("leader_commands.help.usage", "Commands accepted from the leader in a private message:"));
        builder.AppendLine("----------------------------------------");
        builder.AppendLine($"1. {Language.Get("leader_commands.help.command_1", "start: start the bot")}");
        builder.AppendLine($"2. {Language.Get("leader_commands.help.command_2", "stop: stop the bot")}");
        builder.AppendLine($"3. {Language.Get("leader_commands.help.command_3", "trace: follow the leader")}");
        builder.AppendLine($"4. {Language.Get("leader_commands.help.command_4", "notrace: stop following")}");
        builder.AppendLine("----------------------------------------");
        this.textBoxLeaderList.Text = builder.ToString();
        // These set the light-mode colors. In dark mode the ApplyDarkTheme call below sets the
        // same palette again on the whole view.
        this.textBoxLeaderList.ForeColor = VBotThemeManager.IsDark ? VBotThemeManager.Dark.Foreground : SystemColors.ControlText;
        this.textBoxLeaderList.BackColor = VBotThemeManager.IsDark ? VBotThemeManager.Dark.Surface : Color.White;
        this.ApplyDarkTheme();
      }
      catch (Exception ex)
      {
        Logger.Error("[Leader Commands Plugin] Error updating lists: " + ex.Message);
      }
    }

    private void UpdateLeaderDisplay()
    {
      string leaderName = null;
      try
      {
        if (this.labelCurrentLeader == null)
          return;
        leaderName = PlayerConfig.Get<string>("leader_commands.leader.name", "");
        // A blank or whitespace name shows "None". Otherwise the localized format fills {0}, so
        // "Ann" gives "Current Leader: Ann".
        this.labelCurrentLeader.Text = string.IsNullOrWhiteSpace(leaderName) ? Language.Get("leader_commands.status.none", "None") : string.Format(Language.Get("leader_commands.status.current_leader", "Current Leader: {0}"), leaderName);
        // In light mode both branches give the same gray (90,90,90). Only dark mode tells the
        // states apart, using SecondaryText for none and Accent for a set leader.
        this.labelCurrentLeader.ForeColor = string.IsNullOrWhiteSpace(leaderName)
          ? (VBotThemeManager.IsDark ? VBotThemeManager.Dark.SecondaryText : Color.FromArgb(90, 90, 90))
          : (VBotThemeManager.IsDark ? VBotThemeManager.Dark.Accent : Color.FromArgb(90, 90, 90));
      }
      catch (Exception ex)
      {
        Logger.Error("[Leader Commands Plugin] Error updating leader display: " + ex.Message);
      }
    }

    private void buttonAdd_Click(object sender, EventArgs e)
    {
      try
      {
        // Surrounding spaces are trimmed, so "  Ann " is stored as "Ann". A blank entry is only
        // logged, and the stored name is left unchanged.
        string newLeader = this.textBoxAddHuntLeader.Text.Trim();
        if (string.IsNullOrWhiteSpace(newLeader))
        {
          Logger.Log(LogCategory.INFO, "[Leader Commands Plugin] Leader name cannot be empty");
          return;
        }
        PlayerConfig.Set<string>("leader_commands.leader.name", newLeader);
        this.UpdateLeaderDisplay();
        // The user notification is sent only when Bot.Characters is non-null. The log line below
        // is written in every case.
        if (Bot.Characters != null)
          Logger.Notify("[Leader Commands Plugin] Leader set: " + newLeader);
        Logger.Log(LogCategory.INFO, "[Leader Commands Plugin] Set leader to: " + newLeader);
        // The input is cleared only after a successful save, so a failed save keeps the typed
        // text.
        this.textBoxAddHuntLeader.Text = "";
      }
      catch (Exception ex)
      {
        Logger.Error("[Leader Commands Plugin] Error adding leader: " + ex.Message);
      }
    }

    private void buttonRemove_Click(object sender, EventArgs e)
    {
      try
      {
        // Removing a leader means storing an empty string, which UpdateLeaderDisplay treats the
        // same as never having set one.
        string str = PlayerConfig.Get<string>("leader_commands.leader.name", "");
        if (string.IsNullOrWhiteSpace(str))
        {
          Logger.Log(LogCategory.INFO, "[Leader Commands Plugin] No leader is currently set");
          return;
        }
        PlayerConfig.Set<string>("leader_commands.leader.name", "");
        this.UpdateLeaderDisplay();
        if (Bot.Characters != null)
          Logger.Notify("[Leader Commands Plugin] Leader removed: " + str);
        Logger.Log(LogCategory.INFO, "[Leader Commands Plugin] Removed leader: " + str);
      }
      catch (Exception ex)
      {
        Logger.Error("[Leader Commands Plugin] Error removing leader: " + ex.Message);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// The outer table has two rows: a fixed 130-pixel configuration box and a status box that
    /// fills the rest. The inner table puts the text box and the label in column 0, both buttons in
    /// the 150-pixel column 1, and leaves column 2 empty.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new Container();
        this.tableLayoutPanelHeader = new TableLayoutPanel();
        this.groupBoxConfiguration = new GroupBox();
        this.tableLayoutPanelConfig = new TableLayoutPanel();
        this.textBoxAddHuntLeader = new TextBox();
        this.buttonAdd = new Button();
        this.labelCurrentLeader = new Label();
        this.buttonRemove = new Button();
        this.groupBoxStatus = new GroupBox();
        this.textBoxLeaderList = new TextBox();
        this.tableLayoutPanelHeader.SuspendLayout();
        this.groupBoxConfiguration.SuspendLayout();
        this.tableLayoutPanelConfig.SuspendLayout();
        this.groupBoxStatus.SuspendLayout();
        this.SuspendLayout();

        this.tableLayoutPanelHeader.ColumnCount = 1;
        this.tableLayoutPanelHeader.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelHeader.Controls.Add(this.groupBoxConfiguration, 0, 0);
        this.tableLayoutPanelHeader.Controls.Add(this.groupBoxStatus, 0, 1);
        this.tableLayoutPanelHeader.Dock = DockStyle.Fill;
        this.tableLayoutPanelHeader.Location = new Point(0, 0);
        this.tableLayoutPanelHeader.Name = "tableLayoutPanelHeader";
        this.tableLayoutPanelHeader.RowCount = 2;
        this.tableLayoutPanelHeader.RowStyles.Add(new RowStyle(SizeType.Absolute, 130f));
        this.tableLayoutPanelHeader.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelHeader.TabIndex = 0;
        this.tableLayoutPanelHeader.Padding = new Padding(10);

        this.groupBoxConfiguration.Controls.Add(this.tableLayoutPanelConfig);
        this.groupBoxConfiguration.Dock = DockStyle.Fill;
        this.groupBoxConfiguration.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Bold);
        this.groupBoxConfiguration.Location = new Point(13, 13);
        this.groupBoxConfiguration.Name = "groupBoxConfiguration";
        this.groupBoxConfiguration.Size = new Size(1124, 124);
        this.groupBoxConfiguration.TabIndex = 0;
        this.groupBoxConfiguration.TabStop = false;
        this.groupBoxConfiguration.Text = "Leader Management";

        this.tableLayoutPanelConfig.ColumnCount = 3;
        this.tableLayoutPanelConfig.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        this.tableLayoutPanelConfig.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150f));
        this.tableLayoutPanelConfig.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        this.tableLayoutPanelConfig.Controls.Add(this.textBoxAddHuntLeader, 0, 0);
        this.tableLayoutPanelConfig.Controls.Add(this.buttonAdd, 1, 0);
        this.tableLayoutPanelConfig.Controls.Add(this.labelCurrentLeader, 0, 1);
        this.tableLayoutPanelConfig.Controls.Add(this.buttonRemove, 1, 1);
        this.tableLayoutPanelConfig.Dock = DockStyle.Fill;
        this.tableLayoutPanelConfig.Location = new Point(3, 21);
        this.tableLayoutPanelConfig.Name = "tableLayoutPanelConfig";
        this.tableLayoutPanelConfig.RowCount = 2;
        this.tableLayoutPanelConfig.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
        this.tableLayoutPanelConfig.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
        this.tableLayoutPanelConfig.Size = new Size(1118, 100);
        this.tableLayoutPanelConfig.TabIndex = 0;

        this.textBoxAddHuntLeader.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        this.textBoxAddHuntLeader.Font = new Font("Microsoft Sans Serif", 10f);
        this.textBoxAddHuntLeader.Location = new Point(10, 12);
        this.textBoxAddHuntLeader.Margin = new Padding(10, 0, 10, 0);
        this.textBoxAddHuntLeader.Name = "textBoxAddHuntLeader";
        this.textBoxAddHuntLeader.PlaceholderText = "leader name";
        this.textBoxAddHuntLeader.Size = new Size(464, 25);
        this.textBoxAddHuntLeader.TabIndex = 0;

        this.buttonAdd.Anchor = AnchorStyles.None;
        this.buttonAdd.BackColor = Color.FromArgb(0, 123, 255);
        this.buttonAdd.FlatStyle = FlatStyle.Flat;
        this.buttonAdd.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Bold);
        this.buttonAdd.ForeColor = Color.White;
        this.buttonAdd.Location = new Point(489, 10);
        this.buttonAdd.Name = "buttonAdd";
        this.buttonAdd.Size = new Size(140, 30);
        this.buttonAdd.TabIndex = 1;
        this.buttonAdd.Text = "Add/Set";
        this.buttonAdd.UseVisualStyleBackColor = false;
        this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);

        this.labelCurrentLeader.Anchor = AnchorStyles.Left;
        this.labelCurrentLeader.AutoSize = true;
        this.labelCurrentLeader.Font = new Font("Microsoft Sans Serif", 10f);
        this.labelCurrentLeader.ForeColor = SystemColors.GrayText;
        this.labelCurrentLeader.Location = new Point(13, 65);
        this.labelCurrentLeader.Margin = new Padding(13, 0, 3, 0);
        this.labelCurrentLeader.Name = "labelCurrentLeader";
        this.labelCurrentLeader.Size = new Size(90, 19);
        this.labelCurrentLeader.TabIndex = 2;
        this.labelCurrentLeader.Text = "Current Leader: None";

        this.buttonRemove.Anchor = AnchorStyles.None;
        this.buttonRemove.BackColor = Color.FromArgb(220, 53, 69);
        this.buttonRemove.FlatStyle = FlatStyle.Flat;
        this.buttonRemove.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Bold);
        this.buttonRemove.ForeColor = Color.White;
        this.buttonRemove.Location = new Point(489, 60);
        this.buttonRemove.Name = "buttonRemove";
        this.buttonRemove.Size = new Size(140, 30);
        this.buttonRemove.TabIndex = 3;
        this.buttonRemove.Text = "Remove";
        this.buttonRemove.UseVisualStyleBackColor = false;
        this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);

        this.groupBoxStatus.Controls.Add(this.textBoxLeaderList);
        this.groupBoxStatus.Dock = DockStyle.Fill;
        this.groupBoxStatus.Font = new Font("Microsoft Sans Serif", 9.75f);
        this.groupBoxStatus.Location = new Point(13, 143);
        this.groupBoxStatus.Name = "groupBoxStatus";
        this.groupBoxStatus.Padding = new Padding(10);
        this.groupBoxStatus.Size = new Size(1124, 484);
        this.groupBoxStatus.TabIndex = 1;
        this.groupBoxStatus.TabStop = false;
        this.groupBoxStatus.Text = "Leaders";

        this.textBoxLeaderList.BackColor = Color.White;
        this.textBoxLeaderList.BorderStyle = BorderStyle.None;
        this.textBoxLeaderList.Dock = DockStyle.Fill;
        this.textBoxLeaderList.Font = new Font("Microsoft Sans Serif", 9.75f);
        this.textBoxLeaderList.Location = new Point(10, 28);
        this.textBoxLeaderList.Multiline = true;
        this.textBoxLeaderList.Name = "textBoxLeaderList";
        this.textBoxLeaderList.ReadOnly = true;
        this.textBoxLeaderList.ScrollBars = ScrollBars.Vertical;
        this.textBoxLeaderList.Size = new Size(1104, 446);
        this.textBoxLeaderList.TabIndex = 0;

        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.tableLayoutPanelHeader);
        this.Name = "LeaderCommandsView";
        this.Size = new Size(1150, 640);
        this.tableLayoutPanelHeader.ResumeLayout(false);
        this.groupBoxConfiguration.ResumeLayout(false);
        this.tableLayoutPanelConfig.ResumeLayout(false);
        this.tableLayoutPanelConfig.PerformLayout();
        this.groupBoxStatus.ResumeLayout(false);
        this.groupBoxStatus.PerformLayout();
        this.ResumeLayout(false);
    }
  }

    internal static class MainViewHolder
    {
        /// <summary>
        /// This stays null until Instance is first read, and after that it holds the one view.
        /// </summary>
        private static Main? _instance;

        public static Control Instance => _instance ??= new Main();
    }
}
