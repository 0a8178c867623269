using vBot.Core;
using vBot.Core.Controls;
using vBot.Core.Event;
using vBot.Notifications.Components;

namespace vBot.Notifications.Views;

/// <summary>
/// The Notifications tab: alarms on/off, one box per alarm, the sound repeat count, the watched
/// unique monsters and the alarms raised so far. Every change is stored at once in the
/// character's config.
/// </summary>
public class Main : DoubleBufferedControl
{
    private readonly CheckBox _enabledBox;
    private readonly FlowLayoutPanel _alarmPanel;
    private readonly ComboBox _repeatCombo;
    private readonly Label _watchedLabel;
    private readonly ListBox _recordList;
    private bool _loading;

    public Main()
    {
        _enabledBox = new CheckBox { Text = "Enable alarms", AutoSize = true, Location = new Point(10, 10), Tag = "Enabled" };
        _enabledBox.CheckedChanged += OnBoxChanged;

        _alarmPanel = new FlowLayoutPanel { Location = new Point(10, 40), Size = new Size(420, 330), FlowDirection = FlowDirection.TopDown, AutoScroll = true };
        foreach (string alarm in Enum.GetNames(typeof(AlarmType)).Append(NotificationManager.InventoryFullAlarm))
        {
            var box = new CheckBox { Text = alarm, Tag = alarm, AutoSize = true };
            box.CheckedChanged += OnBoxChanged;
            _alarmPanel.Controls.Add(box);
        }

        var repeatLabel = new Label { Text = "Sound repeats:", AutoSize = true, Location = new Point(450, 14) };
        _repeatCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(550, 10), Width = 90 };
        _repeatCombo.Items.AddRange(Enum.GetValues(typeof(SoundRepeatCount)).Cast<object>().ToArray());
        _repeatCombo.SelectedIndexChanged += (_, _) => { if (!_loading) PlayerConfig.Set(NotificationManager.KeyPrefix + "SoundRepeat", _repeatCombo.SelectedItem?.ToString()); };

        var uniquesButton = new Button { Text = "Unique monsters...", Location = new Point(450, 42), Size = new Size(140, 26) };
        uniquesButton.Click += OnUniquesClick;
        _watchedLabel = new Label { AutoSize = true, Location = new Point(600, 48) };

        _recordList = new ListBox { Location = new Point(450, 80), Size = new Size(330, 260), IntegralHeight = false };
        var clearButton = new Button { Text = "Clear", Location = new Point(450, 345), Size = new Size(90, 26) };
        clearButton.Click += (_, _) => { NotificationManager.ClearAlertRecords(); RefreshRecords(); };

        Controls.AddRange(new Control[] { _enabledBox, _alarmPanel, repeatLabel, _repeatCombo, uniquesButton, _watchedLabel, _recordList, clearButton });
        Size = new Size(800, 380);

        NotificationManager.AlarmRaised += OnAlarmRaised;
        Disposed += (_, _) => NotificationManager.AlarmRaised -= OnAlarmRaised;
        LoadSettings();
        EventManager.SubscribeEvent("OnEnterGame", new Action(OnEnterGame));
        Disposed += (_, _) => EventManager.UnsubscribeEvent("OnEnterGame", new Action(OnEnterGame));
    }

    /// <summary>
    /// The view is built at start, before the character's config loads, and its OnLoadCharacter
    /// handler would run before the main window's, which loads it: it reads it again when the
    /// character enters the game.
    /// </summary>
    private void OnEnterGame()
    {
        if (InvokeRequired)
            BeginInvoke(new Action(LoadSettings));
        else
            LoadSettings();
    }

    /// <summary>Reads the boxes, the repeat count and the watch list from the character's config.</summary>
    public void LoadSettings()
    {
        _loading = true;
        try
        {
            foreach (CheckBox box in _alarmPanel.Controls.OfType<CheckBox>().Append(_enabledBox))
                box.Checked = PlayerConfig.Get(NotificationManager.KeyPrefix + box.Tag, false);
            _repeatCombo.SelectedItem = NotificationManager.SoundRepeat;
            _watchedLabel.Text = NotificationManager.WatchedUniques.Count + " watched";
            RefreshRecords();
        }
        finally
        {
            _loading = false;
        }
    }

    private void OnBoxChanged(object sender, EventArgs e)
    {
        if (!_loading && sender is CheckBox box)
            PlayerConfig.Set(NotificationManager.KeyPrefix + box.Tag, box.Checked);
    }

    private void OnUniquesClick(object sender, EventArgs e)
    {
        using var dialog = new UniqueMonsterSelectionDialog();
        dialog.SetSelectedIds(NotificationManager.WatchedUniques);
        if (dialog.ShowDialog(this) != DialogResult.OK)
            return;
        PlayerConfig.SetArray(NotificationManager.KeyPrefix + "UniqueMonsters", dialog.SelectedIds);
        _watchedLabel.Text = dialog.SelectedIds.Count + " watched";
    }

    private void OnAlarmRaised(string alarm, string text)
    {
        if (IsDisposed || !IsHandleCreated)
            return;
        BeginInvoke(new Action(RefreshRecords));
    }

    private void RefreshRecords()
    {
        _recordList.Items.Clear();
        _recordList.Items.AddRange(NotificationManager.Records.Cast<object>().ToArray());
    }
}
