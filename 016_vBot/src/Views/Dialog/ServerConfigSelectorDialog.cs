using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using vBot.Core;
using vBot.Resources;

namespace vBot.Views.Dialog;

public class ServerConfigSelectorDialog : Form
{
    private IContainer? _components;
    private Panel _bottomPanel = null!;
    private Label _appTitle = null!;
    private Label _subtitle = null!;
    private ComboBox _serverCombo = null!;
    private Label _serverDetails = null!;
    private Button _startButton = null!;
    private Button _manageButton = null!;
    private Button _closeButton = null!;

    public string SelectedServer { get; private set; } = string.Empty;

    /// <summary>
    /// InitializeComponent must run first, because the control fields are null until it does.
    /// </summary>
    public ServerConfigSelectorDialog()
    {
        InitializeComponent();
        LauncherRuntimeText.ApplyTo(this, LauncherRuntimeText.CurrentLanguage);
        RefreshServers();
    }

    private void RefreshServers()
    {
        // Cleared first because this runs again after the manager closes; otherwise the items
        // would repeat.
        _serverCombo.Items.Clear();
        var servers = ServerConfig.GetConfigFiles();
        if (servers.Length == 0)
        {
            _serverDetails.Text = F("请先创建一个 .cfg 服务器配置文件。", "Create a .cfg server configuration file first.");
            _startButton.Enabled = false;
            return;
        }

        _serverCombo.Items.AddRange(servers);
        var lastServer = ServerConfig.GetLastServerName();
        // The remembered name is reselected only if its file still exists; otherwise the first
        // config is used.
        if (!string.IsNullOrWhiteSpace(lastServer) && servers.Contains(lastServer))
        {
            _serverCombo.SelectedItem = lastServer;
        }
        else
        {
            _serverCombo.SelectedIndex = 0;
        }

        SelectedServer = _serverCombo.SelectedItem?.ToString() ?? string.Empty;
        _startButton.Enabled = !string.IsNullOrWhiteSpace(SelectedServer);
        // Setting the selection above raised SelectedIndexChanged, which wrote that config's
        // details; this count message replaces them.
        _serverDetails.Text = F("已找到 {0} 个服务器配置。", "{0} server configurations found.", servers.Length);
    }

    private void ServerCombo_SelectedIndexChanged(object? sender, EventArgs e)
    {
        SelectedServer = _serverCombo.SelectedItem?.ToString() ?? string.Empty;
        _startButton.Enabled = !string.IsNullOrWhiteSpace(SelectedServer);

        if (!string.IsNullOrWhiteSpace(SelectedServer))
        {
            var config = ServerConfig.Load(SelectedServer);
            if (config != null)
            {
                // Missing lists count as zero.
                var roomCount = config.Hosts?.Count ?? 0;
                var levelsCount = config.Servers?.Count ?? 0;
                // F gets no args here, so the interpolated text is returned as is and braces in
                // the quest name are not treated as format items.
                _serverDetails.Text = F($"房间: {config.DisplayName}  |  区间: {roomCount} 项  |  等级: {levelsCount} 项", $"Quest: {config.DisplayName}  |  Ranges: {roomCount}  |  Levels: {levelsCount}");
            }
        }
    }

    private void StartButton_Click(object? sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(SelectedServer))
        {
            MessageBox.Show(this, U("请选择一个服务器配置。", "Select a server configuration first."), U("缺少配置", "Missing Configuration"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        ServerConfig.SaveLastServerConfigName(SelectedServer);
        ServerConfig.Reload();
        DialogResult = DialogResult.OK;
        Close();
    }

    private void CloseButton_Click(object? sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    private void ManageButton_Click(object? sender, EventArgs e)
    {
        // The editor is disposed when this method returns; the refresh then picks up added or
        // removed files.
        using var editor = ServerConfigEditorDialog.CreateForManagement();
        editor.ShowDialog(this);
        RefreshServers();
    }

    private static string U(string zhCn, string en)
    {
        return LauncherUiText.Pick(LauncherRuntimeText.CurrentLanguage == LauncherLanguage.English ? "en" : "zh-cn", zhCn, en);
    }

    private static string F(string zhCn, string en, params object[] args)
    {
        var text = U(zhCn, en);
        return args.Length == 0 ? text : LauncherUiText.Fmt(text, args);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && _components != null)
        {
            _components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        _components = new System.ComponentModel.Container();
        _bottomPanel = new Panel();
        _appTitle = new Label();
        _subtitle = new Label();
        _serverCombo = new ComboBox();
        _serverDetails = new Label();
        _startButton = new Button();
        _manageButton = new Button();
        _closeButton = new Button();
        _appTitle.Name = "_appTitle";
        _subtitle.Name = "_subtitle";
        _startButton.Name = "_startButton";
        _manageButton.Name = "_manageButton";
        _closeButton.Name = "_closeButton";
        SuspendLayout();
        _bottomPanel.SuspendLayout();

        _appTitle.Text = "MineTo";
        _appTitle.ForeColor = Color.White;
        _appTitle.Font = new Font("Segoe UI", 10f, FontStyle.Bold);
        _appTitle.AutoSize = false;
        _appTitle.TextAlign = ContentAlignment.MiddleLeft;
        _appTitle.Dock = DockStyle.Fill;
        _appTitle.Padding = new Padding(8, 0, 0, 0);
        _subtitle.Text = "Desktop Workbench";
        _subtitle.ForeColor = Color.Black;
        _subtitle.Font = new Font("Segoe UI", 9f);
        _subtitle.Location = new Point(14, 50);
        _subtitle.AutoSize = true;
        _serverDetails.Text = U("服务器配置说明设计位置", "Server description surface");

        _serverCombo.Location = new Point(14, 72);
        _serverCombo.Size = new Size(352, 24);
        _serverCombo.BackColor = Color.White;
        _serverCombo.ForeColor = Color.Black;
        _serverCombo.Font = new Font("Segoe UI", 9F);
        _serverCombo.DropDownStyle = ComboBoxStyle.DropDownList;
        _serverCombo.SelectedIndexChanged += ServerCombo_SelectedIndexChanged;

        _serverDetails.ForeColor = Color.Gray;
        _serverDetails.Location = new Point(14, 102);
        _serverDetails.AutoSize = false;
        _serverDetails.Size = new Size(352, 18);
        _serverDetails.Font = new Font("Segoe UI", 8f);

        const int buttonTop = 150;
        const int buttonHeight = 30;

        _startButton.Text = "Start";
        _startButton.BackColor = Color.MediumSeaGreen;
        _startButton.FlatStyle = FlatStyle.Flat;
        _startButton.FlatAppearance.BorderSize = 0;
        _startButton.ForeColor = Color.White;
        _startButton.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        _startButton.Size = new Size(110, buttonHeight);
        _startButton.Location = new Point(14, buttonTop);
        _startButton.Cursor = Cursors.Hand;
        _startButton.Click += StartButton_Click;

        _manageButton.Text = "Open Server Config";
        _manageButton.BackColor = Color.White;
        _manageButton.ForeColor = Color.Black;
        _manageButton.FlatStyle = FlatStyle.Flat;
        _manageButton.FlatAppearance.BorderColor = Color.FromArgb(180, 180, 180);
        _manageButton.Font = new Font("Segoe UI", 9f);
        _manageButton.Size = new Size(110, buttonHeight);
        _manageButton.Location = new Point(135, buttonTop);
        _manageButton.Cursor = Cursors.Hand;
        _manageButton.Click += ManageButton_Click;

        _closeButton.Text = "Close";
        _closeButton.BackColor = Color.White;
        _closeButton.ForeColor = Color.Black;
        _closeButton.FlatStyle = FlatStyle.Flat;
        _closeButton.FlatAppearance.BorderColor = Color.FromArgb(180, 180, 180);
        _closeButton.Font = new Font("Segoe UI", 9f);
        _closeButton.Size = new Size(110, buttonHeight);
        _closeButton.Location = new Point(256, buttonTop);
        _closeButton.Cursor = Cursors.Hand;
        _closeButton.Click += CloseButton_Click;

        _bottomPanel.Height = 34;
        _bottomPanel.BackColor = Color.MediumSeaGreen;
        _bottomPanel.Dock = DockStyle.Top;
        _bottomPanel.Controls.Add(_appTitle);

        BackColor = Color.White;
        ClientSize = new Size(380, 195);
        Controls.Add(_bottomPanel);
        Controls.Add(_subtitle);
        Controls.Add(_serverCombo);
        Controls.Add(_serverDetails);
        Controls.Add(_startButton);
        Controls.Add(_manageButton);
        Controls.Add(_closeButton);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Select Server Configuration";
        ControlBox = true;
        try
        {
            var iconPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icon.ico");
            if (System.IO.File.Exists(iconPath))
            {
                Icon = new Icon(iconPath);
            }
            else
            {
                Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            }
        }
        catch
        {
        }
        _bottomPanel.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}
