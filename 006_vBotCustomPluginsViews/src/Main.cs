/*
 * Hosts the Custom Plugins view: a Scripts tab that lists the .csx files in the script engine's
 * folder with their load status, plus one tab per loaded script. A script's tab holds the panel it
 * created, or a fallback info page if it created none. GUI panel events and ScriptEngine status
 * changes feed into RequestRefresh, which uses a lock-guarded pair of flags to merge bursts of
 * requests into refresh passes on the UI thread. Buttons reload all scripts, load or reload the
 * selected one, or open the scripts folder. Handlers that may be raised off the UI thread marshal
 * themselves back with Invoke before touching controls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core.Theming;
using vBot.Scripting;
using vBot.Scripting.API;

namespace vBot.CustomPlugins.Views;

public class Main : UserControl
{
    private static Main? _instance;
    /// <summary>
    /// Lazily creates a single shared view on first access; later reads return the same instance.
    /// </summary>
    public static Main Instance => _instance ??= new Main();
    /// <summary>
    /// Static, so every instance that appends to the diagnostics log shares one lock.
    /// </summary>
    private static readonly object _logLock = new();
    /// <summary>
    /// Guards _reloadInProgress and _reloadRequested, which RequestRefresh may change from any
    /// thread while ProcessRefresh reads them on the UI thread.
    /// </summary>
    private readonly object _reloadLock = new();
    private TabControl? _tabs;
    private TabPage? _scriptsTab;
    private ListView? _scriptsList;
    private Button? _reloadButton;
    private Button? _loadButton;
    private Button? _debugButton;
    private Label? _statusLabel;

    // Internal state
    private bool _eventsSubscribed;
    /// <summary>
    /// True from the moment a refresh is queued with BeginInvoke until ProcessRefresh finds no
    /// request left. While it is set, new requests only raise _reloadRequested.
    /// </summary>
    private bool _reloadInProgress;
    /// <summary>
    /// Set by every RequestRefresh and cleared at the start of each ProcessRefresh pass; if it is
    /// set again by the end of a pass, ProcessRefresh loops once more.
    /// </summary>
    private bool _reloadRequested;

    /// <summary>
    /// While this is false, LogDiagnostics returns before collecting or writing anything.
    /// </summary>
    private static bool DiagnosticsEnabled => false;

    public Main()
    {
        InitializeComponent();
        // Done after InitializeComponent so the whole control is built before double buffering is
        // switched on through reflection.
        EnableDoubleBuffering(this);
    }

    /// <summary>
    /// Builds the tab control and the Scripts tab, then subscribes to the static GUI and
    /// ScriptEngine events. Dispose removes these subscriptions only when _eventsSubscribed is set.
    /// The RequestRefresh at the end normally runs before a window handle exists, so it only flags
    /// a request; OnHandleCreated queues the real refresh.
    /// </summary>
    private void InitializeComponent()
    {
        SuspendLayout();

        _tabs = new TabControl { Dock = DockStyle.Fill, Name = "tabs" };

        _scriptsTab = new TabPage("Scripts") { Name = "scriptsTab" };
        ApplyTabStyle(_scriptsTab);

        InitializeScriptsList();

        _tabs.TabPages.Add(_scriptsTab);
        EnableDoubleBuffering(_tabs);

        // Subscribe to panel events
        GUI.PanelCreated += OnPanelReady;
        GUI.PanelRemoved += OnPanelRemoved;
        _eventsSubscribed = true;
        ScriptEngine.Instance.ScriptStatusChanged += OnScriptStatusChanged;

        VBotThemeManager.Register(this);
        Controls.Add(_tabs);
        _tabs.SelectedIndexChanged += OnTabChanged;

        Text = "Custom Plugins";
        Size = new Size(800, 400);

        ResumeLayout(false);
        ApplyTheme();
        RequestRefresh();
    }

    /// <summary>
    /// Dark mode turns off UseVisualStyleBackColor so the explicit dark BackColor is drawn. Light
    /// mode restores the system control colours.
    /// </summary>
    private static void ApplyTabStyle(TabPage? tab)
    {
        if (tab == null)
            return;

        var isDark = VBotThemeManager.IsDarkMode;
        tab.Padding = Padding.Empty;
        tab.UseVisualStyleBackColor = !isDark;
        tab.BackColor = isDark ? VBotThemeManager.Dark.BackColor : SystemColors.Control;
        tab.ForeColor = isDark ? VBotThemeManager.Dark.ForeColor : SystemColors.ControlText;
    }

    /// <summary>
    /// Does nothing in light mode, so light colours come only from the controls' defaults and
    /// ApplyTabStyle. BackColor is set before the recursive pass and ForeColor after it.
    /// </summary>
    private void ApplyTheme()
    {
        if (!VBotThemeManager.IsDarkMode || IsDisposed)
            return;

        BackColor = VBotThemeManager.Dark.BackColor;
        ApplyThemeRecursive(this);
        ForeColor = VBotThemeManager.Dark.ForeColor;
    }

    /// <summary>
    /// Takes a snapshot of each control's children before recursing, so the loop walks a fixed
    /// array even if theming changes the collection. Disposed controls and their subtrees are
    /// skipped.
    /// </summary>
    private static void ApplyThemeRecursive(Control? control)
    {
        if (control == null || control.IsDisposed)
            return;

        VBotThemeManager.Apply(control);

        var children = control.Controls.Cast<Control>().ToArray();
        for (var i = 0; i < children.Length; i++)
            ApplyThemeRecursive(children[i]);
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        // RequestRefresh returns early without a handle because BeginInvoke needs one. A request
        // flagged before this point is picked up here.
        RequestRefresh();
    }

    /// <summary>
    /// Builds the Scripts tab: a top button strip, a three-column list whose columns are Script,
    /// Status and Path, a context menu, and a bottom status label.
    /// </summary>
    private void InitializeScriptsList()
    {
        // Controls panel at top
        var controlsPanel = new Panel
        {
            Dock = DockStyle.Top,
            Height = 36,
            Padding = new Padding(5)
        };

        // Reload button
        _reloadButton = new Button
        {
            Text = "Reload All",
            Location = new Point(5, 4),
            Size = new Size(100, 28),
            FlatStyle = FlatStyle.Flat,
            Name = "reloadButton"
        };
        _reloadButton.Click += OnReloadClicked;

        // Load button
        _loadButton = new Button
        {
            Text = "Edit Script",
            Location = new Point(110, 4),
            Size = new Size(90, 28),
            FlatStyle = FlatStyle.Flat,
            Name = "loadButton"
        };
        _loadButton.Click += OnLoadClicked;

        // Debug panel button
        _debugButton = new Button
        {
            Text = "Debug Panel",
            Location = new Point(210, 4),
            Size = new Size(110, 28),
            FlatStyle = FlatStyle.Flat,
            Name = "debugButton"
        };
        _debugButton.Click += OnDebugClicked;

        // The buttons sit at fixed pixel positions inside the 36-pixel strip rather than being
        // docked.
        controlsPanel.Controls.AddRange(new Control[] { _reloadButton, _loadButton, _debugButton });

        // Scripts list - docked to fill tab
        _scriptsList = new ListView
        {
            Dock = DockStyle.Fill,
            View = System.Windows.Forms.View.Details,
            FullRowSelect = true,
            GridLines = true
        };
        // The list is cleared and refilled on every UpdateStatus, which double buffering keeps
        // from flickering.
        EnableDoubleBuffering(_scriptsList);

        _scriptsList.Columns.Add("Script", 250);
        _scriptsList.Columns.Add("Status", 90);
        _scriptsList.Columns.Add("Path", 400);
        _scriptsList.DoubleClick += OnScriptDoubleClicked;

        // Reads sub-item index 2, the Path column. Rows UpdateStatus marks "Not Loaded" store an
        // empty path there, so they yield an empty string. Callers must check that a row is
        // selected first.
        string GetSelectedPath()
        {
            var subItems = _scriptsList!.SelectedItems[0].SubItems;
            return subItems.Count > 2 ? subItems[2].Text : string.Empty;
        }

        var contextMenu = new ContextMenuStrip();
        var openItem = new ToolStripMenuItem("Open");
        // Opens the selected script's file with the shell's default handler. Rows without a path
        // do nothing.
        openItem.Click += (sender, e) =>
        {
            if (_scriptsList.SelectedItems.Count == 0)
                return;

            var path = GetSelectedPath();
            if (!string.IsNullOrEmpty(path))
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        };
        contextMenu.Items.Add(openItem);
        // Cancelling the opening hides the menu when no row is selected. Otherwise Open is enabled
        // only for rows that carry a path.
        contextMenu.Opening += (sender, e) =>
        {
            if (_scriptsList.SelectedItems.Count == 0)
            {
                e.Cancel = true;
                return;
            }

            openItem.Enabled = !string.IsNullOrEmpty(GetSelectedPath());
        };
        _scriptsList.ContextMenuStrip = contextMenu;

        _statusLabel = new Label
        {
            Dock = DockStyle.Bottom,
            Height = 28,
            Text = "Scripts - Double-click to debug: " + Path.Combine(Application.StartupPath, "Scripts"),
            Padding = new Padding(5),
            Name = "statusLabel"
        };

        // WinForms lays out docked controls from the last added to the first, so the bottom label
        // and top strip take their space first and the Fill list, added first, gets what is left.
        _scriptsTab!.Controls.Add(_scriptsList);
        _scriptsTab.Controls.Add(controlsPanel);
        _scriptsTab.Controls.Add(_statusLabel);
    }

    // ---- Event handlers ----

    private void OnPanelReady(string tabName, ScriptPanel panel)
    {
        if (InvokeRequired)
        {
            Invoke(new Action(() => OnPanelReady(tabName, panel)));
            return;
        }

        var tab = _tabs!.TabPages.Cast<TabPage>().FirstOrDefault(t => t.Text == tabName);
        if (tab != null)
        {
            ApplyTabStyle(tab);
            tab.Controls.Clear();
            panel.Container.Dock = DockStyle.Fill;
            panel.Container.Margin = Padding.Empty;
            tab.Controls.Add(panel.Container);
            ApplyTheme();
        }
        else
        {
            var newTab = new TabPage(tabName);
            ApplyTabStyle(newTab);
            panel.Container.Dock = DockStyle.Fill;
            panel.Container.Margin = Padding.Empty;
            newTab.Controls.Add(panel.Container);

            _tabs.TabPages.Add(newTab);
            ApplyTheme();
        }

        LogDiagnostics("Panel ready: " + tabName);
    }

    private void OnScriptStatusChanged(ScriptInfo script)
    {
        // Each status change only sets the request flag, so a burst of changes produces one or two
        // refresh passes instead of one per event.
        RequestRefresh();
    }

    /// <summary>
    /// Queues ProcessRefresh on the UI thread unless a refresh is already queued or running, or no
    /// handle exists yet. In both cases the raised _reloadRequested flag carries the request
    /// forward.
    /// </summary>
    private void RequestRefresh()
    {
        if (IsDisposed)
            return;

        lock (_reloadLock)
        {
            _reloadRequested = true;

            // A scheduled refresh re-checks _reloadRequested before it finishes
            if (_reloadInProgress || !IsHandleCreated)
                return;

            _reloadInProgress = true;
        }

        try
        {
            BeginInvoke(new Action(ProcessRefresh));
        }
        catch (ObjectDisposedException)
        {
            // The control is gone, so the pending request is dropped.
            EndRefresh(false);
        }
        catch (InvalidOperationException)
        {
            // BeginInvoke failed, most often because no handle exists yet. The request is kept
            // pending so a later RequestRefresh, such as the one from OnHandleCreated, can still
            // act on it.
            EndRefresh(true);
        }
    }

    /// <summary>
    /// Runs on the UI thread and repeats passes until one ends with no new request. Example: three
    /// status events arriving during the first pass set _reloadRequested again, so exactly one more
    /// pass runs, and then the loop ends.
    /// </summary>
    private void ProcessRefresh()
    {
        if (IsDisposed)
        {
            EndRefresh(false);
            return;
        }

        while (true)
        {
            lock (_reloadLock)
            {
                // Cleared before the work, so any request made while UpdateStatus or
                // RefreshScriptTabs runs is seen by the check below.
                _reloadRequested = false;
            }

            UpdateStatus();
            RefreshScriptTabs();

            // Re-evaluate if another refresh was requested during this one
            lock (_reloadLock)
            {
                if (!_reloadRequested)
                {
                    // Cleared in the same lock as the final check, so a concurrent RequestRefresh
                    // either is seen here or finds the flag already false and queues a fresh
                    // refresh itself.
                    _reloadInProgress = false;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Resets the in-progress flag after a failed BeginInvoke. stillPending says whether the
    /// request should stay flagged.
    /// </summary>
    private void EndRefresh(bool stillPending)
    {
        lock (_reloadLock)
        {
            _reloadInProgress = false;
            _reloadRequested = stillPending;
        }
    }

    /// <summary>
    /// Removes and disposes the tab whose text equals the removed panel's name exactly. Calls from
    /// other threads are run on the UI thread.
    /// </summary>
    private void OnPanelRemoved(string tabName)
    {
        if (InvokeRequired)
        {
            Invoke(new Action(() => OnPanelRemoved(tabName)));
            return;
        }

        var tab = _tabs!.TabPages.Cast<TabPage>().FirstOrDefault(t => t.Text == tabName);
        // A script named "Scripts.csx" produces a tab name equal to the fixed tab's text.
        // FirstOrDefault finds the Scripts tab first, and this guard keeps it from being removed.
        if (tab != null && tab != _scriptsTab)
        {
            _tabs.TabPages.Remove(tab);
            DisposeTab(tab);
        }

        LogDiagnostics("Panel removed: " + tabName);
    }

    /// <summary>
    /// Brings the script tabs in line with the engine. Tabs are matched to names case-insensitively
    /// when deciding what to keep, but by exact text when deciding whether one exists. For each
    /// Loaded script without a tab, a new tab gets the script's panel if GUI.GetPanel finds one,
    /// otherwise an info page.
    /// </summary>
    private void RefreshScriptTabs()
    {
        if (InvokeRequired)
        {
            Invoke(new Action(RefreshScriptTabs));
            return;
        }

        if (_tabs == null || _tabs.IsDisposed)
            return;

        foreach (TabPage tab in _tabs.TabPages)
            ApplyTabStyle(tab);

        // Only scripts whose status is Loaded and that have a file name are kept. A missing engine
        // or script list becomes an empty list.
        var runningScripts = ScriptEngine.Instance?.GetLoadedScripts()?
                                 .Where(s => s != null && s.Status == ScriptStatus.Loaded && s.FileName != null)
                                 .ToList()
                             ?? new List<ScriptInfo>();

        var scriptNames = runningScripts
            .Select(s => Path.GetFileNameWithoutExtension(s.FileName))
            .Where(n => !string.IsNullOrEmpty(n))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // A tab survives if its name matches either set. Example: tab "Foo" stays while Foo.csx is
        // Loaded, or while any panel is titled "Foo" even after the script stops.
        var panelNames = GUI.GetAllPanels()
            .Select(p => p?.Title)
            .Where(n => !string.IsNullOrEmpty(n))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Remove tabs whose script and panel are both gone
        foreach (var tab in _tabs.TabPages.Cast<TabPage>()
                     .Where(t => t != null && t != _scriptsTab &&
                                 (string.IsNullOrEmpty(t.Text) ||
                                  !scriptNames.Contains(t.Text) && !panelNames.Contains(t.Text)))
                     .ToList())
        {
            _tabs.TabPages.Remove(tab);
            DisposeTab(tab);
        }

        foreach (var script in runningScripts)
        {
            // The tab name is the file name without its extension, so "Foo.csx" becomes the tab
            // "Foo".
            var tabName = Path.GetFileNameWithoutExtension(script.FileName);
            if (string.IsNullOrEmpty(tabName))
                continue;

            var panel = GUI.GetPanel(tabName);

            // Check if tab already exists for this script by name
            if (_tabs.TabPages.Cast<TabPage>().Any(t => t.Text == tabName))
                continue;

            var tab = new TabPage(tabName);
            ApplyTabStyle(tab);

            if (panel != null)
            {
                panel.Container.Dock = DockStyle.Fill;
                panel.Container.Margin = Padding.Empty;
                tab.Controls.Add(panel.Container);
            }
            else
            {
                BuildScriptInfoPanel(tab, script);
            }

            _tabs.TabPages.Add(tab);
            ApplyTheme();
        }

        ApplyTheme();
    }

    /// <summary>
    /// Fallback page for a Loaded script that has no panel. It shows the script's name, status and
    /// file, with Reload and View Code buttons. In the shown code it is reached only from
    /// RefreshScriptTabs, which passes only Loaded scripts, so the status label is drawn green
    /// there.
    /// </summary>
    private void BuildScriptInfoPanel(TabPage tab, ScriptInfo script)
    {
        var scriptName = Path.GetFileNameWithoutExtension(script.FileName);

        // Create panel for script content
        var panel = new Panel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(10)
        };

        // Add script name as header
        var nameLabel = new Label
        {
            Text = scriptName,
            Font = new Font(Font.FontFamily, 12f, FontStyle.Bold),
            Location = new Point(10, 10),
            AutoSize = true
        };

        var statusLabel = new Label
        {
            Text = $"Status: {script.Status}",
            Location = new Point(10, 45),
            AutoSize = true,
            ForeColor = script.Status == ScriptStatus.Loaded ? Color.Green : Color.Red
        };

        var fileLabel = new Label
        {
            Text = "File: " + script.FileName,
            Location = new Point(10, 70),
            AutoSize = true,
            ForeColor = Color.Gray
        };

        var noPanelLabel = new Label
        {
            Text = "This script has not created a panel.",
            Location = new Point(10, 100),
            AutoSize = true
        };

        var helpLabel = new Label
        {
            Text =
                "Supported panel helpers: PanelClear, PanelRemove, PanelSetPadding, PanelSetVisible, PanelContains, PanelSetTheme",
            Location = new Point(10, 125),
            Size = new Size(400, 60)
        };

        // Buttons
        var reloadBtn = new Button
        {
            Text = "Reload",
            Location = new Point(10, 195),
            Size = new Size(90, 28),
            FlatStyle = FlatStyle.Flat
        };
        var codeViewBtn = new Button
        {
            Text = "View Code",
            Location = new Point(110, 195),
            Size = new Size(90, 28),
            FlatStyle = FlatStyle.Flat
        };

        // Reloads this script by file name, then rebuilds the list and tabs directly. Failures are
        // shown in a message box rather than thrown out of the async handler.
        reloadBtn.Click += async (sender, e) =>
        {
            try
            {
                await ScriptEngine.Instance.ReloadScriptAsync(script.FileName);
                UpdateStatus();
                RefreshScriptTabs();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error reloading: " + ex.Message, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        };
        // Opens the script's FilePath in Notepad; any failure to start the process is ignored.
        codeViewBtn.Click += (sender, e) =>
        {
            try
            {
                // Try to open script in editor
                Process.Start("notepad.exe", script.FilePath);
            }
            catch { }
        };

        panel.Controls.AddRange(new Control[]
        {
            nameLabel, statusLabel, fileLabel, noPanelLabel, helpLabel, reloadBtn, codeViewBtn
        });
        tab.Controls.Add(panel);

        ApplyTheme();
    }

    /// <summary>
    /// Maps the list text, for example "Foo.csx", to the tab "Foo" and selects that tab if it
    /// exists. Otherwise, if the engine reports the script as Loaded, it rebuilds the tabs and
    /// selects the new one. Unloaded scripts do nothing.
    /// </summary>
    private void OnScriptDoubleClicked(object? sender, EventArgs e)
    {
        if (_scriptsList!.SelectedItems.Count == 0)
            return;

        var scriptName = _scriptsList.SelectedItems[0].Text;
        var tabName = Path.GetFileNameWithoutExtension(scriptName);

        var tab = _tabs!.TabPages.Cast<TabPage>().FirstOrDefault(t => t.Text == tabName);
        if (tab != null)
        {
            _tabs.SelectedTab = tab;
            return;
        }

        var script = ScriptEngine.Instance.GetScript(scriptName);
        if (script != null && script.Status == ScriptStatus.Loaded)
        {
            RefreshScriptTabs();
            tab = _tabs.TabPages.Cast<TabPage>().FirstOrDefault(t => t.Text == tabName);
            if (tab != null)
                _tabs.SelectedTab = tab;
        }
    }

    /// <summary>
    /// Rebuilds the list from the .csx files in the engine's scripts folder, sorted by file name
    /// case-insensitively. Each file is paired with a loaded script of the same file name. A
    /// missing or unset folder empties the list and reports the startup-path Scripts folder
    /// instead.
    /// </summary>
    private void UpdateStatus()
    {
        if (InvokeRequired)
        {
            Invoke(new Action(UpdateStatus));
            return;
        }

        if (_scriptsList == null || _scriptsList.IsDisposed || _statusLabel == null || _statusLabel.IsDisposed)
            return;

        var scriptsPath = ScriptEngine.Instance?.ScriptsDirectory;
        if (string.IsNullOrEmpty(scriptsPath) || !Directory.Exists(scriptsPath))
        {
            _statusLabel.Text = "Scripts folder not found: " + Path.Combine(Application.StartupPath, "Scripts");
            _scriptsList.BeginUpdate();
            try
            {
                _scriptsList.Items.Clear();
            }
            finally
            {
                _scriptsList.EndUpdate();
            }
            return;
        }

        var filePaths = Directory.GetFiles(scriptsPath, "*.csx")
            .OrderBy(p => Path.GetFileName(p), StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // Grouping first keeps ToDictionary from throwing when two loaded scripts share a name
        // that differs only in case. The last one wins. Keys include the extension, so a file
        // "Foo.csx" matches a script named "foo.csx".
        var scriptsByName = ScriptEngine.Instance!.GetLoadedScripts()
            .Where(s => s != null && !string.IsNullOrEmpty(s.FileName))
            .GroupBy(s => s.FileName, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.Last(), StringComparer.OrdinalIgnoreCase);

        // Unmatched files become gray "Not Loaded" rows with an empty path. Matched rows show
        // status and path: Loaded is green, errors and Stopped are red, Unloaded is dark orange.
        // Any other status keeps the default colour.
        var items = filePaths.Select(path =>
        {
            var key = Path.GetFileName(path);
            var item = new ListViewItem(key);

            if (scriptsByName.TryGetValue(key, out var info))
            {
                item.SubItems.Add(info.Status.ToString());
                item.SubItems.Add(info.FilePath ?? "");
                switch (info.Status)
                {
                    case ScriptStatus.Loaded:
                        item.ForeColor = Color.Green;
                        break;
                    case ScriptStatus.CompileError:
                    case ScriptStatus.RuntimeError:
                    case ScriptStatus.Stopped:
                        item.ForeColor = Color.Red;
                        break;
                    case ScriptStatus.Unloaded:
                        item.ForeColor = Color.DarkOrange;
                        break;
                }
            }
            else
            {
                item.SubItems.Add("Not Loaded");
                item.SubItems.Add("");
                item.ForeColor = Color.Gray;
            }

            return item;
        }).ToArray();

        _scriptsList.BeginUpdate();
        try
        {
            _scriptsList.Items.Clear();

            if (items.Length > 0)
                _scriptsList.Items.AddRange(items);
        }
        finally
        {
            _scriptsList.EndUpdate();
        }

        // Example: 5 .csx files with 3 matching engine entries, 2 of them Loaded, gives "Loaded 5
        // script file(s), running: 2".
        _statusLabel.Text = $"Loaded {filePaths.Length} script file(s), running: " +
                            $"{scriptsByName.Count(kv => kv.Value.Status == ScriptStatus.Loaded)}";

        ApplyTheme();
    }

    // ---- Button click handlers ----

    private async void OnReloadClicked(object? sender, EventArgs e)
    {
        LogDiagnostics("Reload All clicked");
        await ReloadAllAsync();
        LogDiagnostics("Reload All finished");
    }

    /// <summary>
    /// Uses the list text as the script's file name. It reloads the script if the engine already
    /// knows it, otherwise it loads the file from the scripts folder. Errors replace the status
    /// label text instead of propagating out of the async void handler.
    /// </summary>
    private async void OnLoadClicked(object? sender, EventArgs e)
    {
        if (_scriptsList!.SelectedItems.Count == 0)
        {
            MessageBox.Show("Select a script in the list first.", "Custom Plugins",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var scriptName = _scriptsList.SelectedItems[0].Text;
        _statusLabel!.Text = "Loading " + scriptName + "...";
        LogDiagnostics("Load " + scriptName + ": requested");
        LogDiagnostics("Load " + scriptName + ": before load", true);

        try
        {
            var scriptPath = Path.Combine(ScriptEngine.Instance.ScriptsDirectory, scriptName);
            if (ScriptEngine.Instance.GetScript(scriptName) != null)
                await ScriptEngine.Instance.ReloadScriptAsync(scriptName);
            else
                await ScriptEngine.Instance.LoadScriptAsync(scriptPath);

            UpdateStatus();
            RefreshScriptTabs();
            LogDiagnostics("Load " + scriptName + ": after load");

            // The pause only separates the "after load" and "after delay" diagnostic snapshots.
            await Task.Delay(1000);

            LogDiagnostics("Load " + scriptName + ": after delay");
            LogDiagnostics("Load " + scriptName + ": after delay", true);
        }
        catch (Exception ex)
        {
            _statusLabel.Text = "Failed to load " + scriptName + ": " + ex.Message;
        }
    }

    private void OnDebugClicked(object? sender, EventArgs e)
    {
        var folderPath = Path.Combine(Application.StartupPath, "Scripts");
        if (!Directory.Exists(folderPath))
        {
            // The folder is created under the startup path, so the shell always receives an
            // existing folder.
            Directory.CreateDirectory(folderPath);
        }

        Process.Start(new ProcessStartInfo(folderPath) { UseShellExecute = true });
    }

    /// <summary>
    /// Unloads engine scripts whose files are gone, restarts scripts in an error, Stopped or
    /// Unloaded state, and loads new files. Scripts already Loaded are left as they are. Each
    /// script's failure is written to the status label and the loop moves on. The completion
    /// message and then UpdateStatus overwrite those texts at the end.
    /// </summary>
    private async Task ReloadAllAsync()
    {
        if (InvokeRequired)
        {
            // Off the UI thread, Invoke runs this method there and returns its Task, which is
            // awaited so the caller still waits for the whole reload.
            await (Task)Invoke(new Func<Task>(ReloadAllAsync));
            return;
        }

        try
        {
            _statusLabel!.Text = "Reloading all scripts (async)...";
            LogDiagnostics("Reload: start");

            var scriptsPath = ScriptEngine.Instance?.ScriptsDirectory;
            if (string.IsNullOrEmpty(scriptsPath))
            {
                _statusLabel.Text = "Reload blocked — no script path configured";
                return;
            }

            if (!Directory.Exists(scriptsPath))
                Directory.CreateDirectory(scriptsPath);

            var filePaths = Directory.GetFiles(scriptsPath, "*.csx");
            // Keys are the engine's file names compared case-insensitively, so they match
            // Path.GetFileName of the files found on disk.
            var existingScripts = ScriptEngine.Instance!.GetLoadedScripts()
                .ToDictionary(s => s.FileName, StringComparer.OrdinalIgnoreCase);

            // Get current directory file names
            var existingFileNames = new HashSet<string>(
                filePaths.Select(p => Path.GetFileName(p)), StringComparer.OrdinalIgnoreCase);

            // Unload all scripts that are no longer present
            foreach (var nameToRemove in existingScripts.Keys.Where(n => !existingFileNames.Contains(n)).ToList())
            {
                try
                {
                    ScriptEngine.Instance.UnloadScript(nameToRemove);
                }
                catch (Exception ex)
                {
                    _statusLabel.Text = "Reload: failed to unload " + nameToRemove + ": " + ex.Message;
                }
            }

            foreach (var filePath in filePaths)
            {
                var scriptName = Path.GetFileName(filePath);
                if (existingScripts.TryGetValue(scriptName, out var script))
                {
                    if (script.Status is ScriptStatus.CompileError or ScriptStatus.RuntimeError ||
                        script.Status == ScriptStatus.Stopped ||
                        script.Status == ScriptStatus.Unloaded)
                    {
                        try
                        {
                            await ScriptEngine.Instance.ReloadScriptAsync(scriptName);
                        }
                        catch (Exception ex)
                        {
                            _statusLabel.Text = "Reload: failed to restart " + scriptName + ": " + ex.Message;
                        }
                    }
                    continue;
                }

                try
                {
                    await ScriptEngine.Instance.LoadScriptAsync(filePath);
                }
                catch (Exception ex)
                {
                    _statusLabel.Text = "Reload: failed to reload " + scriptName + ": " + ex.Message;
                }
            }

            _statusLabel.Text = $"Reload complete — {filePaths.Length} script file(s)";
            UpdateStatus();
            RefreshScriptTabs();
            LogDiagnostics("Reload complete");
        }
        catch (Exception ex)
        {
            _statusLabel!.Text = "Reload failed: " + ex.Message;
        }
    }

    private void OnTabChanged(object? sender, EventArgs e)
    {
        ApplyTheme();
    }

    // ---- Helpers ----

    private static void EnableDoubleBuffering(Control control)
    {
        var property = typeof(Control).GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance);
        if (property == null)
            return;

        property.SetValue(control, true, null);
    }

    /// <summary>
    /// Writes a one-line snapshot of memory, script, panel, tab, control and assembly counts to the
    /// debug output and Logs\diagnostics.log. With collectGarbage, a collect, finalizer wait and
    /// second collect run first, so objects freed by finalizers are also reclaimed before memory is
    /// read. Any failure is reported to the debug output only.
    /// </summary>
    private void LogDiagnostics(string message, bool collectGarbage = false)
    {
        if (!DiagnosticsEnabled)
            return;

        try
        {
            if (collectGarbage)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }

            var process = Process.GetCurrentProcess();
            process.Refresh();

            var scriptCount = ScriptEngine.Instance?.GetLoadedScripts()?.Count() ?? 0;
            var runningCount = ScriptEngine.Instance?.GetLoadedScripts()?
                .Count(s => s.Status == ScriptStatus.Loaded) ?? 0;
            var panels = GUI.GetAllPanels();
            var panelCount = panels == null ? 0 : panels.Count();
            var threadId = Environment.CurrentManagedThreadId;
            var topPanels = string.Join(", ",
                ScriptPanel.GetTopControlCounts(5).Select(t => $"{t.Item1}:{t.Item2}"));

            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            var dynamicAssemblies = assemblies.Count(a => a.IsDynamic);
            var codeAnalysisAssemblies = assemblies.Count(a =>
                a.FullName != null &&
                a.FullName.StartsWith("Microsoft.CodeAnalysis", StringComparison.OrdinalIgnoreCase));

            // 1048576 is 1024 × 1024, turning byte counts into megabytes; for example 52428800
            // bytes logs as 50.0MB.
            var workingSetMb = process.WorkingSet64 / 1048576.0;
            var privateMb = process.PrivateMemorySize64 / 1048576.0;
            var managedMb = GC.GetTotalMemory(false) / 1048576.0;
            var controlCount = CountControls(this);
            var tabCount = _tabs == null ? 0 : _tabs.TabPages.Count;

            var line = $"[{DateTime.Now:HH:mm:ss.fff}] {message} gc={collectGarbage} " +
                       $"ws={workingSetMb:F1}MB private={privateMb:F1}MB managed={managedMb:F1}MB " +
                       $"scripts={scriptCount} running={runningCount} panels={panelCount} tabs={tabCount} " +
                       $"controls={controlCount} thread={threadId} dynamicAsm={dynamicAssemblies} " +
                       $"codeAnalysisAsm={codeAnalysisAssemblies} top=[{topPanels}]";

            Debug.WriteLine(line);
            AppendToLogFile("diagnostics.log", line);
        }
        catch (Exception ex)
        {
            Debug.WriteLine("[Diagnostics] " + message + " failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Counts the control itself plus every descendant. A bare control gives 1, and a tab with one
    /// panel holding two labels gives 4.
    /// </summary>
    private static int CountControls(Control? control)
    {
        if (control == null)
            return 0;

        var count = 1;
        foreach (Control child in control.Controls)
            count += CountControls(child);

        return count;
    }

    /// <summary>
    /// The GUI and ScriptEngine events are static or on a shared singleton, so they keep this
    /// control reachable and keep calling its handlers until they are removed here.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && _eventsSubscribed)
        {
            GUI.PanelCreated -= OnPanelReady;
            GUI.PanelRemoved -= OnPanelRemoved;
            ScriptEngine.Instance.ScriptStatusChanged -= OnScriptStatusChanged;
            _eventsSubscribed = false;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Copies the child controls to a list, then removes and disposes each one before disposing the
    /// tab itself. Exceptions from either stage are swallowed, so a failure in the first stage
    /// still lets the tab be disposed.
    /// </summary>
    private static void DisposeTab(TabPage? tab)
    {
        if (tab == null)
            return;

        try
        {
            foreach (var control in tab.Controls.Cast<Control>().ToList())
            {
                tab.Controls.Remove(control);
                control.Dispose();
            }
        }
        catch { }

        try
        {
            tab.Dispose();
        }
        catch { }
    }

    /// <summary>
    /// Appends the text to a file in the Logs folder. If the base directory is itself named Logs,
    /// that folder is used; otherwise Logs is created under it. Example: base "C:\app\" trims to
    /// "C:\app", which gives "C:\app\Logs\diagnostics.log". Write failures are ignored.
    /// </summary>
    private static void AppendToLogFile(string fileName, string text)
    {
        try
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var logDirectory = string.Equals(Path.GetFileName(baseDirectory), "Logs", StringComparison.OrdinalIgnoreCase)
                ? baseDirectory
                : Path.Combine(baseDirectory, "Logs");
            Directory.CreateDirectory(logDirectory);
            var logFile = Path.Combine(logDirectory, fileName);

            lock (_logLock)
            {
                File.AppendAllText(logFile, text + Environment.NewLine);
            }
        }
        catch { }
    }
}
