using System.Drawing;
using System.Windows.Forms;
using vBot.Resources;

namespace vBot.Views.Dialog;

internal sealed class ConfigListDialog : Form
{
    private readonly ListBox _missionList;

    public string? SelectedValue { get; private set; }

    /// <summary>
    /// Each list item is built from the entry at the same index, so SelectedIndex maps straight
    /// back into entries.
    /// </summary>
    public ConfigListDialog(IReadOnlyList<ServerListFetcher.ServerEntry> entries)
    {
        Width = 350;
        Height = 430;
        StartPosition = FormStartPosition.CenterParent;
        MaximizeBox = false;
        MinimizeBox = false;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Text = UiText("Custom Quest", "Custom Quest");

        _missionList = new ListBox
        {
            Dock = DockStyle.Top,
            Height = 240,
            IntegralHeight = false,
            Font = new Font("Tahoma", 9f)
        };

        var statusTag = UiText("VIP", "VIP");

        foreach (var entry in entries)
        {
            // Shows name and current-max capacity, e.g. "Alpha (12-50)"; entries that are not
            // operating get the VIP tag appended.
            _missionList.Items.Add($"{entry.Name} ({entry.PlayerCount}-{entry.MaxPlayers}){(entry.IsOnline ? string.Empty : " [" + statusTag + "]")}");
        }

        if (_missionList.Items.Count > 0)
        {
            _missionList.SelectedIndex = 0;
        }

        var cancelButton = new Button
        {
            Text = LauncherRuntimeText.Refresh,
            DialogResult = DialogResult.Cancel,
            Top = 255,
            Left = 180,
            Width = 90
        };

        var startButton = new Button
        {
            Text = LauncherRuntimeText.Start,
            DialogResult = DialogResult.OK,
            Top = 255,
            Left = 70,
            Width = 90
        };

        // Click runs before the modal form closes with OK, so SelectedValue is set by the time
        // ShowDialog returns.
        startButton.Click += (_, _) =>
        {
            // With no entries nothing is selected (index -1), so SelectedValue stays null even on
            // OK.
            if (_missionList.SelectedIndex >= 0 && _missionList.SelectedIndex < entries.Count)
            {
                SelectedValue = entries[_missionList.SelectedIndex].Name;
            }
        };

        AcceptButton = startButton;
        CancelButton = cancelButton;
        Controls.Add(_missionList);
        Controls.Add(startButton);
        Controls.Add(cancelButton);
    }

    private static string UiText(string zhCn, string en)
    {
        var language = LauncherRuntimeText.CurrentLanguage == LauncherLanguage.English ? "en" : "zh-cn";
        return LauncherUiText.Pick(language, zhCn, en);
    }
}
