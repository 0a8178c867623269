using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace vBot.Views
{
    public partial class Main
    {
        private IContainer components;
        private MenuStrip menuStrip;
        private ToolStripMenuItem BotMenuItem;
        private ToolStripMenuItem ContextItemOne;
        private ToolStripMenuItem OptionsMenuItemTwo;
        private ToolStripMenuItem AboutMenuItem;
        private ToolStripMenuItem ScriptRecorderMenuItem;
        private TabControl MainTabs2;
        private TabPage GeneralTab;
        private TabPage BotTab;
        private TabControl BotbaseTabControl;
        private GroupBox LoginGroup;
        private TextBox FirstBox;
        private TextBox SecondBox;
        private CheckBox EnableCheck;
        private Button ActionButton;
        private Label ClickLabel;
        private Label MessageLabel;
        private GroupBox PreferencesGroup;
        private ComboBox CharacterComboBox;
        private ComboBox ProfileComboBox;
        private Button ToggleButton;
        private Label titleLabel;
        private Button PrimaryButton;
        private Button SecondaryButton;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel statusLabel;
        private ToolStripStatusLabel ClockLabel;
        private NotifyIcon trayIcon;
        private static readonly ToolTip toolTip = new ToolTip();

        public Main()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            components = new Container();
            menuStrip = new MenuStrip();
            BotMenuItem = new ToolStripMenuItem("Bot");
            ContextItemOne = new ToolStripMenuItem("Botbases") { Enabled = false };
            OptionsMenuItemTwo = new ToolStripMenuItem("Plugins");
            AboutMenuItem = new ToolStripMenuItem("About");
            ScriptRecorderMenuItem = new ToolStripMenuItem("Script Recorder");
            MainTabs2 = new TabControl();
            GeneralTab = new TabPage("General") { Name = "vBot.General" };
            BotTab = new TabPage("Bot") { Name = "vBot.Bot" };
            BotbaseTabControl = new TabControl { Name = "BotbaseTabControl", Dock = DockStyle.Fill };
            LoginGroup = new GroupBox { Text = "Login", Location = new Point(8, 8), Size = new Size(260, 170) };
            FirstBox = new TextBox { Name = "FirstBox", Location = new Point(10, 22), Width = 240 };
            SecondBox = new TextBox { Name = "SecondBox", Location = new Point(10, 50), Width = 240, UseSystemPasswordChar = true };
            EnableCheck = new CheckBox { Name = "EnableCheck", Text = "Remember me", Location = new Point(10, 78), AutoSize = true };
            ActionButton = new Button { Name = "ActionButton", Text = "Login", Location = new Point(10, 104), Size = new Size(100, 26) };
            ClickLabel = new Label { Name = "ClickLabel", Text = "Sign up", Location = new Point(120, 108), AutoSize = true };
            MessageLabel = new Label { Name = "MessageLabel", Location = new Point(10, 138), Size = new Size(240, 24) };
            PreferencesGroup = new GroupBox { Name = "PreferencesGroup", Text = "Preferences", Location = new Point(280, 8), Size = new Size(222, 147) };
            CharacterComboBox = new ComboBox { Name = "CharacterComboBox", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 24), Size = new Size(200, 24) };
            ProfileComboBox = new ComboBox { Name = "ProfileComboBox", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 56), Size = new Size(200, 24) };
            ToggleButton = new Button { Name = "ToggleButton", Text = "Apply", Location = new Point(10, 90), Size = new Size(80, 26) };
            titleLabel = new Label { Name = "titleLabel", Location = new Point(100, 95), AutoSize = true };
            PrimaryButton = new Button { Name = "PrimaryButton", Text = "Start", Location = new Point(8, 190), Size = new Size(100, 30) };
            SecondaryButton = new Button { Name = "SecondaryButton", Text = "Stop", Location = new Point(116, 190), Size = new Size(100, 30), Enabled = false };
            statusStrip = new StatusStrip();
            statusLabel = new ToolStripStatusLabel { Name = "statusLabel", Spring = true, TextAlign = ContentAlignment.MiddleLeft };
            ClockLabel = new ToolStripStatusLabel { Name = "ClockLabel" };
            trayIcon = new NotifyIcon(components);

            SuspendLayout();
            BotMenuItem.DropDownItems.Add(ContextItemOne);
            BotMenuItem.DropDownItems.Add(ScriptRecorderMenuItem);
            menuStrip.Items.AddRange(new ToolStripItem[] { BotMenuItem, OptionsMenuItemTwo, AboutMenuItem });

            LoginGroup.Controls.AddRange(new Control[] { FirstBox, SecondBox, EnableCheck, ActionButton, ClickLabel, MessageLabel });
            PreferencesGroup.Controls.AddRange(new Control[] { CharacterComboBox, ProfileComboBox, ToggleButton, titleLabel });
            GeneralTab.Controls.AddRange(new Control[] { LoginGroup, PreferencesGroup, PrimaryButton, SecondaryButton });
            BotTab.Controls.Add(BotbaseTabControl);
            MainTabs2.Name = "MainTabs2";
            MainTabs2.Dock = DockStyle.Fill;
            MainTabs2.TabPages.AddRange(new[] { GeneralTab, BotTab });

            statusStrip.Items.AddRange(new ToolStripItem[] { statusLabel, ClockLabel });
            trayIcon.Text = "vBot";

            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 560);
            Controls.Add(MainTabs2);
            Controls.Add(statusStrip);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;
            Name = "Main";
            Text = "vBot";
            StartPosition = FormStartPosition.CenterScreen;
            Load += Main_Load;
            AboutMenuItem.Click += (_, _) => { using var about = new AboutDialog(); about.ShowDialog(this); };
            ScriptRecorderMenuItem.Click += (_, _) => ScriptRecorder.Open();
            ActionButton.Click += async (_, _) => await LoginAsync();
            // Start runs the bot's botbase, set when the character loads or the Botbases menu's choice
            // ("vBot.BotName") changes; Stop ends it.
            PrimaryButton.Click += (_, _) => { vBot.Core.Kernel.Bot.Start(); SecondaryButton.Enabled = true; };
            SecondaryButton.Click += (_, _) => vBot.Core.Kernel.Bot.Stop();
            ClockLabel.Click += OnTrayMenuOpening;
            SecondBox.KeyDown += async (_, e) => { if (e.KeyCode == Keys.Enter) await LoginAsync(); };
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
