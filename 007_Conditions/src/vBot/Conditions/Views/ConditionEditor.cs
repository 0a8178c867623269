/*
 * Shows a fixed dialog that loads a Condition's fields into controls and, on Save, writes them
 * back into the same Condition object. Steps sit in the list box wrapped in StepItem, so the list
 * shows a one-line summary while keeping the ActionStep itself. Apply rebuilds the condition's
 * step list from those wrappers. Nothing is written until Apply runs, so Cancel leaves the
 * condition as it was.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using vBot.Conditions.Components;

namespace vBot.Conditions.Views
{
    /// <summary>
    /// Edits one condition: if Type Operator Value (Value2: the name an item, quest, skill or buff
    /// condition looks for, or the upper bound of Between), the cooldown, run-once, and the steps
    /// run in order (action, argument, target, seconds to wait after).
    /// </summary>
    public class ConditionEditor : Form
    {
        private readonly TextBox _name = new() { Width = 300 };
        private readonly ComboBox _type = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
        private readonly ComboBox _operator = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
        private readonly TextBox _value = new() { Width = 300 };
        private readonly TextBox _value2 = new() { Width = 300 };
        /// <summary>
        /// NumericUpDown's minimum defaults to 0, so the cooldown ranges from 0 to 86400 seconds.
        /// </summary>
        private readonly NumericUpDown _cooldown = new() { Maximum = 86400, Width = 80 };
        private readonly CheckBox _runOnce = new() { Text = "Run once", AutoSize = true };
        private readonly ListBox _steps = new() { Width = 300, Height = 100 };
        private readonly ComboBox _stepAction = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly TextBox _stepArgument = new() { Width = 100 };
        private readonly TextBox _stepTarget = new() { Width = 70 };
        /// <summary>
        /// A step's wait ranges from 0 to 3600 seconds.
        /// </summary>
        private readonly NumericUpDown _stepDelay = new() { Maximum = 3600, Width = 60 };

        public Condition Condition { get; }

        public ConditionEditor(Condition condition)
        {
            // The dialog edits the caller's object in place rather than a copy.
            Condition = condition;
            Text = "Condition";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(440, 470);

            // The combo boxes hold the boxed enum values, so SelectedItem can be cast straight
            // back in Apply.
            _type.Items.AddRange(Enum.GetValues(typeof(ConditionType)).Cast<object>().ToArray());
            _operator.Items.AddRange(Enum.GetValues(typeof(ConditionOperator)).Cast<object>().ToArray());
            _stepAction.Items.AddRange(Enum.GetValues(typeof(ActionType)).Cast<object>().ToArray());
            // The first action is preselected, so the Add step handler's cast never meets a null
            // selection.
            _stepAction.SelectedIndex = 0;

            int y = 10;
            // Each row puts its label at x 10 and its control at x 120, then moves down 30 pixels.
            void Row(string label, Control control)
            {
                Controls.Add(new Label { Text = label, AutoSize = true, Location = new Point(10, y + 3) });
                control.Location = new Point(120, y);
                Controls.Add(control);
                y += 30;
            }
            Row("Name", _name);
            Row("If", _type);
            Row("Operator", _operator);
            Row("Value", _value);
            Row("Value 2", _value2);
            Row("Cooldown (s)", _cooldown);
            Row("", _runOnce);
            Row("Then", _steps);
            // The steps list starts at y 220 and is 100 pixels high; after its row y is 250, and
            // adding 75 gives 325, just below the list's bottom edge at 320.
            y += 75;
            _stepAction.Location = new Point(10, y);
            _stepArgument.Location = new Point(135, y);
            _stepTarget.Location = new Point(240, y);
            _stepDelay.Location = new Point(315, y);
            var add = new Button { Text = "Add step", Location = new Point(120, y + 30), Size = new Size(90, 26) };
            // Builds a new ActionStep from the current inputs without trimming the text or
            // clearing the inputs afterwards.
            add.Click += (_, _) => _steps.Items.Add(new StepItem(new ActionStep { Type = (ActionType)_stepAction.SelectedItem, SourceName = _stepArgument.Text, TargetName = _stepTarget.Text, DelaySeconds = (int)_stepDelay.Value }));
            var remove = new Button { Text = "Remove step", Location = new Point(215, y + 30), Size = new Size(90, 26) };
            remove.Click += (_, _) => { if (_steps.SelectedIndex >= 0) _steps.Items.RemoveAt(_steps.SelectedIndex); };
            var ok = new Button { Text = "Save", DialogResult = DialogResult.OK, Location = new Point(250, 430), Size = new Size(85, 28) };
            // Apply runs on the click, and the button's DialogResult then closes the dialog with
            // OK.
            ok.Click += (_, _) => Apply();
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(340, 430), Size = new Size(85, 28) };
            Controls.AddRange(new Control[] { _stepAction, _stepArgument, _stepTarget, _stepDelay, add, remove, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;

            _name.Text = condition.Name;
            // The combo box finds the boxed enum value by equality, so the saved type and operator
            // appear selected.
            _type.SelectedItem = condition.Type;
            _operator.SelectedItem = condition.Operator;
            _value.Text = condition.Value;
            _value2.Text = condition.Value2;
            // Clamped to the control's range, because setting a NumericUpDown value outside its
            // range throws.
            _cooldown.Value = Math.Max(0, Math.Min(_cooldown.Maximum, condition.CooldownSeconds));
            _runOnce.Checked = condition.RunOnce;
            // A null step list shows no steps.
            foreach (var step in condition.ActionSteps ?? new System.Collections.Generic.List<ActionStep>())
                _steps.Items.Add(new StepItem(step));
            vBot.Core.Theming.VBotThemeManager.ApplyTheme(this);
        }

        /// <summary>Writes the fields back into the condition.</summary>
        public void Apply()
        {
            Condition.Name = _name.Text.Trim();
            // With nothing selected, the type falls back to PlayerHPPercentage and the operator to
            // Equal.
            Condition.Type = (ConditionType)(_type.SelectedItem ?? ConditionType.PlayerHPPercentage);
            Condition.Operator = (ConditionOperator)(_operator.SelectedItem ?? ConditionOperator.Equal);
            Condition.Value = _value.Text.Trim();
            Condition.Value2 = _value2.Text.Trim();
            Condition.CooldownSeconds = (int)_cooldown.Value;
            Condition.RunOnce = _runOnce.Checked;
            // Replaces the condition's list with a new one in list-box order; kept steps are the
            // same ActionStep objects as before.
            Condition.ActionSteps = _steps.Items.Cast<StepItem>().Select(i => i.Step).ToList();
        }

        private sealed class StepItem
        {
            public StepItem(ActionStep step) => Step = step;

            public ActionStep Step { get; }

            /// <summary>
            /// For example, UseItem with SourceName "Potion", an empty TargetName and a 3-second
            /// wait reads "UseItem Potion, wait 3 s"; TrimEnd drops the space left by the empty
            /// target.
            /// </summary>
            public override string ToString() => $"{Step.Type} {Step.SourceName} {Step.TargetName}".TrimEnd() + (Step.DelaySeconds > 0 ? $", wait {Step.DelaySeconds} s" : string.Empty);
        }
    }
}
