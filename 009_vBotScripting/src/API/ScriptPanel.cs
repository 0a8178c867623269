/*
 * Builds a scrollable, themed WinForms panel on which scripts place labels, inputs, lists and
 * containers at fixed coordinates. Every Create* method builds a control and passes it to
 * AddControl. AddControl records the control, attaches it to the panel or to a given parent on the
 * UI thread, and applies the dark theme. Static helpers read or change control contents, and move
 * writes onto the control's thread. Dispose strips event handler lists across the control tree,
 * disposes site components, then disposes the recorded controls and finally the container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using vBot.Core.Theming;

namespace vBot.Scripting.API;

public class ScriptPanel : IDisposable
{
    /// <summary>
    /// Every control made through a Create* method, whether it sits on the container or on a parent
    /// the caller passed in; Dispose walks this list and the per-panel control counts come from it.
    /// </summary>
    private readonly Panel _container;
    private readonly List<Control> _controls = new();

    public string Title { get; }
    public string Description { get; set; }
    /// <summary>
    /// Exposed so scripts can add their own controls; those are themed by the ControlAdded handler
    /// set up in the constructor.
    /// </summary>
    public Panel Container => _container;

    internal string OwnerKey { get; set; }

    internal ScriptPanel(string title, string description)
    {
        Title = title;
        Description = description;

        // A double-buffered panel that fills its host and scrolls when controls lie past its
        // visible area; its colors are picked from the dark-mode setting at construction.
        _container = new BufferedPanel
        {
            Dock = DockStyle.Fill,
            AutoScroll = true,
            Padding = new Padding(10),
            BackColor = VBotThemeManager.IsDarkMode ? VBotThemeManager.Dark.Surface : SystemColors.Window,
            ForeColor = VBotThemeManager.IsDarkMode ? VBotThemeManager.Dark.Foreground : SystemColors.ControlText
        };

        // Themed colors for any controls added later (e.g. via Container property)
        _container.ControlAdded += (_, args) => VBotThemeManager.ApplyIfDark(args.Control);
        // Themes the container itself, because the handler above only covers controls added to it
        // afterwards.
        VBotThemeManager.ApplyIfDark(_container);
    }

    #region Labels

    public Label CreateLabel(string text, int x, int y, int width = 0, Control parent = null)
    {
        // A width of 0 turns on AutoSize so the label fits its text; a positive width such as 120
        // gives a fixed 120-pixel label.
        var label = new Label
        {
            Text = text,
            Location = new Point(x, y),
            AutoSize = width == 0,
            Width = width > 0 ? width : 100
        };
        AddControl(label, parent);
        return label;
    }

    #endregion

    #region Inputs

    public TextBox CreateTextBox(int x, int y, int width = 150, int height = 20, string text = "", Control parent = null)
    {
        var textBox = new TextBox
        {
            Location = new Point(x, y),
            Size = new Size(width, height),
            Text = text
        };
        AddControl(textBox, parent);
        return textBox;
    }

    public Button CreateButton(string text, int x, int y, int width = 80, int height = 25, Action onClick = null, Control parent = null)
    {
        var button = new Button
        {
            Text = text,
            Location = new Point(x, y),
            Size = new Size(width, height),
            FlatStyle = FlatStyle.Flat
        };

        // The click handler ignores sender and event args and just calls the script's action.
        if (onClick != null)
            button.Click += (s, e) => onClick();

        AddControl(button, parent);
        return button;
    }

    public CheckBox CreateCheckBox(string text, int x, int y, bool isChecked = false, Action<bool> onChanged = null, Control parent = null)
    {
        // Checked is set in the initializer, before the handler below is attached, so the initial
        // state does not call onChanged.
        var checkBox = new CheckBox
        {
            Text = text,
            Location = new Point(x, y),
            Checked = isChecked,
            AutoSize = true
        };

        // The callback receives the new checked state rather than the event args.
        if (onChanged != null)
            checkBox.CheckedChanged += (s, e) => onChanged(checkBox.Checked);

        AddControl(checkBox, parent);
        return checkBox;
    }

    #endregion

    #region Lists

    public ListBox CreateListBox(int x, int y, int width = 200, int height = 100, Control parent = null)
    {
        var listBox = new ListBox
        {
            Location = new Point(x, y),
            Size = new Size(width, height)
        };
        AddControl(listBox, parent);
        return listBox;
    }

    public ComboBox CreateComboBox(int x, int y, int width = 150, Action<int> onSelectedChanged = null, Control parent = null)
    {
        // DropDownList blocks free text entry, so the value is either one of the added items or
        // nothing.
        var comboBox = new ComboBox
        {
            Location = new Point(x, y),
            Width = width,
            DropDownStyle = ComboBoxStyle.DropDownList
        };

        // The callback gets the selected index, which is -1 when the selection is cleared.
        if (onSelectedChanged != null)
            comboBox.SelectedIndexChanged += (s, e) => onSelectedChanged(comboBox.SelectedIndex);

        AddControl(comboBox, parent);
        return comboBox;
    }

    public NumericUpDown CreateNumeric(int x, int y, int width = 80, int min = 0, int max = 100, int value = 0, Action<int> onChanged = null, Control parent = null)
    {
        // Value must lie between min and max or NumericUpDown rejects it; with the defaults the
        // range is 0 to 100.
        var numeric = new NumericUpDown
        {
            Location = new Point(x, y),
            Width = width,
            Minimum = min,
            Maximum = max,
            Value = value
        };

        // The decimal value is cast to int; with the default of zero decimal places nothing is
        // lost.
        if (onChanged != null)
            numeric.ValueChanged += (s, e) => onChanged((int)numeric.Value);

        AddControl(numeric, parent);
        return numeric;
    }

    #endregion

    #region Containers

    public GroupBox CreateGroupBox(string text, int x, int y, int width, int height, Control parent = null)
    {
        var groupBox = new GroupBox
        {
            Text = text,
            Location = new Point(x, y),
            Size = new Size(width, height)
        };
        AddControl(groupBox, parent);
        return groupBox;
    }

    public ListView CreateListView(int x, int y, int width, int height, string[] columns, Control parent = null)
    {
        var listView = new ListView
        {
            Location = new Point(x, y),
            Size = new Size(width, height),
            View = View.Details,
            FullRowSelect = true,
            GridLines = true,
            HeaderStyle = ColumnHeaderStyle.Nonclickable
        };

        // DoubleBuffered is protected on Control, so it is set through reflection to reduce
        // flicker as rows are added; if the property is not found, the call is skipped.
        typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(listView, true, null);

        // columns must not be null; one header is added per entry, in order.
        foreach (var col in columns)
            listView.Columns.Add(col, -2); // -2 = auto-fit to header

        AddControl(listView, parent);
        return listView;
    }

    #endregion

    #region Multi Line Text

    public TextBox CreateMultiLineTextBox(int x, int y, int width, int height, string text = "", Control parent = null)
    {
        var textBox = new TextBox
        {
            Multiline = true,
            ScrollBars = ScrollBars.Vertical,
            Location = new Point(x, y),
            Size = new Size(width, height),
            Text = text
        };
        AddControl(textBox, parent);
        return textBox;
    }

    #endregion

    private void AddControl(Control control, Control parent)
    {
        // The control is recorded before it is attached, so Dispose still reaches it even if
        // attaching throws.
        _controls.Add(control);

        if (_container.InvokeRequired)
        {
            // Invoke blocks until the UI thread has run the delegate, so the control is attached
            // and themed before the Create* method returns to a script on another thread.
            _container.Invoke(new Action(() =>
            {
                // A parent such as a group box from CreateGroupBox nests the control inside it;
                // without one, the control goes straight onto the panel.
                if (parent != null)
                    parent.Controls.Add(control);
                else
                    _container.Controls.Add(control);
                control.Visible = true;
                control.BringToFront();
                // The theme is applied here as well because the container's ControlAdded handler
                // does not fire for controls nested under another parent.
                VBotThemeManager.ApplyIfDark(control);
            }));
        }
        else
        {
            if (parent != null)
                parent.Controls.Add(control);
            else
                _container.Controls.Add(control);
            control.Visible = true;
            control.BringToFront();
            VBotThemeManager.ApplyIfDark(control);
        }
    }

    /// <summary>
    /// The panels holding the most controls made through their Create* methods, largest first, as
    /// (title, count).
    /// </summary>
    public static IEnumerable<Tuple<string, int>> GetTopControlCounts(int top) =>
        GUI.GetAllPanels().Select(p => Tuple.Create(p.Title, p._controls.Count)).OrderByDescending(t => t.Item2).Take(top);

    #region Helpers

    /// <summary>
    /// Reads the text without moving to the UI thread; a null box yields an empty string.
    /// </summary>
    public static string GetText(TextBox textBox) => textBox?.Text ?? "";
    public static void SetText(TextBox textBox, string text)
    {
        if (textBox == null)
            return;
        // When called off the UI thread, the write is marshalled with Invoke; a null control is
        // ignored, and the setters below follow the same pattern.
        if (textBox.InvokeRequired)
            textBox.Invoke(new Action(() => textBox.Text = text));
        else
            textBox.Text = text;
    }

    public static bool IsChecked(CheckBox checkBox) => checkBox?.Checked ?? false;
    public static void SetChecked(CheckBox checkBox, bool isChecked)
    {
        if (checkBox == null)
            return;
        if (checkBox.InvokeRequired)
            checkBox.Invoke(new Action(() => checkBox.Checked = isChecked));
        else
            checkBox.Checked = isChecked;
    }

    public static void AddItem(ListBox listBox, string item)
    {
        if (listBox == null)
            return;
        if (listBox.InvokeRequired)
            listBox.Invoke(new Action(() => listBox.Items.Add(item)));
        else
            listBox.Items.Add(item);
    }

    public static void RemoveItem(ListBox listBox, string item)
    {
        if (listBox == null)
            return;
        // Items.Remove drops the first item equal to the given string and does nothing if none
        // matches.
        if (listBox.InvokeRequired)
            listBox.Invoke(new Action(() => listBox.Items.Remove(item)));
        else
            listBox.Items.Remove(item);
    }

    public static void ClearList(ListBox listBox)
    {
        if (listBox == null)
            return;
        if (listBox.InvokeRequired)
            listBox.Invoke(new Action(() => listBox.Items.Clear()));
        else
            listBox.Items.Clear();
    }

    /// <summary>
    /// Returns an empty string when nothing is selected or the list is null.
    /// </summary>
    public static string GetSelectedItem(ListBox listBox) => listBox?.SelectedItem?.ToString() ?? "";

    public static List<string> GetItems(ListBox listBox)
    {
        var items = new List<string>();
        if (listBox == null)
            return items;
        // Copies each item's ToString into a new list, so later changes to the list box do not
        // alter the result.
        foreach (var item in listBox.Items)
            items.Add(item.ToString());
        return items;
    }

    /// <summary>
    /// Add a row to a ListView.
    /// </summary>
    public static void AddListItem(ListView listView, params string[] items)
    {
        if (listView == null || items == null || items.Length == 0)
            return;
        // The first string becomes the row's main text and the rest fill the following columns;
        // for example ("Sword", "3", "90") gives one row with two subitems.
        var lvi = new ListViewItem(items[0]);
        for (int i = 1; i < items.Length; i++)
            lvi.SubItems.Add(items[i]);
        if (listView.InvokeRequired)
            listView.Invoke(new Action(() => listView.Items.Add(lvi)));
        else
            listView.Items.Add(lvi);
    }

    /// <summary>
    /// Clear all rows from a ListView.
    /// </summary>
    public static void ClearListView(ListView listView)
    {
        if (listView == null)
            return;
        if (listView.InvokeRequired)
            listView.Invoke(new Action(() => listView.Items.Clear()));
        else
            listView.Items.Clear();
    }

    #endregion

    public void Dispose()
    {
        // Handler lists are cleared across the whole tree first, which drops the controls'
        // references to script callbacks; each step has its own try so one failure does not stop
        // the rest of teardown.
        try { ClearControlTreeEvents(_container); } catch { }
        try { DisposeContainerComponents(); } catch { }

        foreach (var control in _controls)
        {
            try { control.Dispose(); } catch { }
        }

        _controls.Clear();
        // The container goes last, after each tracked control has been disposed.
        _container.Dispose();
    }

    private static void ClearControlTreeEvents(Control root)
    {
        if (root == null)
            return;

        // Children are cleared before their parent, depth first, and a failure in one branch does
        // not stop its siblings.
        foreach (Control child in root.Controls)
        {
            try { ClearControlTreeEvents(child); } catch { }
        }

        ClearControlEvents(root);
    }

    private void DisposeContainerComponents()
    {
        // Only controls sited in a component container have one; for the others this block, and
        // the continue below, skip the work.
        var container = _container.Site?.Container;
        if (container != null)
        {
            foreach (IComponent component in container.Components)
            {
                // A component that is not a Control becomes null here, so ClearControlEvents
                // returns at once, but the component is still disposed on the next line.
                try { ClearControlEvents(component as Control); } catch { }
                try { component.Dispose(); } catch { }
            }
        }

        foreach (var control in _controls)
        {
            var childContainer = control.Site?.Container;
            if (childContainer == null)
                continue;

            foreach (IComponent component in childContainer.Components)
            {
                try { ClearControlEvents(component as Control); } catch { }
                try { component.Dispose(); } catch { }
            }
        }
    }

    private static void ClearControlEvents(Control control)
    {
        if (control == null)
            return;

        // Component keeps all its handlers in a private EventHandlerList field; disposing that
        // list and setting the field to null removes every subscribed handler at once. If the
        // field is not found, the control is left as it is.
        var eventsField = typeof(Component).GetField("events", BindingFlags.Instance | BindingFlags.NonPublic);
        if (eventsField == null)
            return;

        var handlerList = eventsField.GetValue(control) as EventHandlerList;
        handlerList?.Dispose();
        eventsField.SetValue(control, null);
    }

    private sealed class BufferedPanel : Panel
    {
        public BufferedPanel()
        {
            DoubleBuffered = true;
            // Painting happens entirely in WM_PAINT into an off-screen buffer, and the panel
            // repaints on resize, which cuts flicker while scrolling or resizing; UpdateStyles
            // applies the new styles.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            UpdateStyles();
        }
    }
}
