using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using vBot.Conditions.Components;
using vBot.Core.Controls;

namespace vBot.Conditions.Views
{
    /// <summary>
    /// The Conditions tab: monitoring on/off, the character's conditions (the box enables one),
    /// and add, edit, remove and reset. Every change is saved through ConditionManager.
    /// </summary>
    public class Main : DoubleBufferedControl
    {
        private readonly CheckBox _monitorBox;
        private readonly Label _statusLabel;
        private readonly ListView _list;
        private bool _loading;

        public Main()
        {
            Size = new Size(800, 410);
            _monitorBox = new CheckBox { Text = "Enable monitoring", AutoSize = true, Location = new Point(10, 10) };
            _monitorBox.CheckedChanged += OnMonitorChanged;
            _statusLabel = new Label { AutoSize = true, Location = new Point(180, 12) };

            _list = new ListView { View = View.Details, CheckBoxes = true, FullRowSelect = true, MultiSelect = false, HideSelection = false, Location = new Point(10, 40), Size = new Size(660, 360), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
            foreach (var (text, width) in new[] { ("Name", 150), ("If", 170), ("Value", 90), ("Then", 170), ("Cooldown", 70) })
                _list.Columns.Add(text, width);
            _list.ItemChecked += OnItemChecked;
            _list.DoubleClick += (_, _) => EditSelected();

            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, Location = new Point(680, 40), Size = new Size(110, 200), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            buttons.Controls.Add(MakeButton("Add", (_, _) => AddCondition()));
            buttons.Controls.Add(MakeButton("Edit", (_, _) => EditSelected()));
            buttons.Controls.Add(MakeButton("Remove", (_, _) => RemoveSelected()));
            buttons.Controls.Add(MakeButton("Reset cooldowns", (_, _) => ConditionManager.ResetAllConditions()));

            Controls.AddRange(new Control[] { _monitorBox, _statusLabel, _list, buttons });

            ConditionManager.SettingsChanged += OnSettingsChanged;
            ConditionManager.StatusChanged += OnStatusChanged;
            Disposed += (_, _) =>
            {
                ConditionManager.SettingsChanged -= OnSettingsChanged;
                ConditionManager.StatusChanged -= OnStatusChanged;
            };
            RefreshList();
        }

        private static Button MakeButton(string text, EventHandler click)
        {
            var button = new Button { Text = text, Size = new Size(105, 26) };
            button.Click += click;
            return button;
        }

        /// <summary>Shows the loaded settings: the monitoring box and one row per condition.</summary>
        public void RefreshList()
        {
            _loading = true;
            try
            {
                _monitorBox.Checked = ConditionManager.Settings.Enabled;
                _list.BeginUpdate();
                _list.Items.Clear();
                foreach (var condition in ConditionManager.GetConditions())
                {
                    string actions = string.Join(", ", condition.ActionSteps?.Count > 0 ? condition.ActionSteps.Select(s => s.Type.ToString()) : condition.ActionTypes.Select(t => t.ToString()));
                    var item = new ListViewItem(new[] { condition.Name, $"{condition.Type} {condition.Operator}", condition.Value, actions, condition.CooldownSeconds + " s" })
                    {
                        Tag = condition,
                        Checked = condition.Enabled
                    };
                    _list.Items.Add(item);
                }
                _list.EndUpdate();
            }
            finally
            {
                _loading = false;
            }
        }

        private void OnMonitorChanged(object sender, EventArgs e)
        {
            if (_loading)
                return;
            ConditionManager.Settings.Enabled = _monitorBox.Checked;
            ConditionManager.SaveSettings();
            if (_monitorBox.Checked)
                ConditionManager.Start();
            else
                ConditionManager.Stop();
        }

        private void OnItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (_loading || e.Item.Tag is not Condition condition)
                return;
            condition.Enabled = e.Item.Checked;
            ConditionManager.RemoveCondition(condition);
        }

        private void AddCondition()
        {
            using var editor = new ConditionEditor(new Condition { Name = "Condition " + (_list.Items.Count + 1) });
            if (editor.ShowDialog(this) != DialogResult.OK)
                return;
            ConditionManager.AddCondition(editor.Condition);
            RefreshList();
        }

        private void EditSelected()
        {
            if (_list.SelectedItems.Count == 0 || _list.SelectedItems[0].Tag is not Condition condition)
                return;
            using var editor = new ConditionEditor(condition);
            if (editor.ShowDialog(this) != DialogResult.OK)
                return;
            // RemoveCondition stores the edited condition in place of the one with its id.
            ConditionManager.RemoveCondition(editor.Condition);
            RefreshList();
        }

        private void RemoveSelected()
        {
            if (_list.SelectedItems.Count == 0 || _list.SelectedItems[0].Tag is not Condition condition)
                return;
            ConditionManager.RemoveConditionById(condition.Id);
            RefreshList();
        }

        private void OnSettingsChanged(object sender, EventArgs e) => RunOnView(RefreshList);

        private void OnStatusChanged(object sender, string status) => RunOnView(() => _statusLabel.Text = status);

        private void RunOnView(Action action)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                if (IsHandleCreated)
                    BeginInvoke(action);
                return;
            }
            action();
        }
    }
}
