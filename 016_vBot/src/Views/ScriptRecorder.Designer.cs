using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Components.Scripting;
using vBot.Core.Event;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using Timer = System.Windows.Forms.Timer;

namespace vBot.Views;

/// <summary>
/// The recorder's window: the step list on the left (search, labels and step buttons), the script
/// editor with its line numbers on the right, record and play buttons above it.
/// </summary>
public partial class ScriptRecorder
{
    private static ScriptRecorder activeInstance;

    private IContainer components;
    private Panel headerPanel, searchPanel, editorPanel, contentPanel, footerPanel, commentPanel, bottomPanel;
    private SplitContainer splitContainer;
    private Label hintLabel, countLabel, titleLabel, leftLabel, captionLabel, statusLabel;
    private TextBox searchBox;
    private FlowLayoutPanel choiceFlowPanel;
    private RichTextBox scriptBox;
    private Button addButton, insertButton, closeButton, clearSearchButton;

    private Timer refreshTimer, pollTimer;
    private System.Threading.Timer backgroundTimer;
    private Font labelFont, boldFont;
    private RecorderState recorderState;
    private string scriptName;
    private DateTime lastUpdate;
    private bool isBusy, isClosing;
    private int pageIndex;
    private readonly List<(string Name, Delegate Handler)> subscriptions = new();

    public bool IsRecording { get; private set; }

    public bool IsPaused { get; private set; }

    /// <summary>The script's lines that are not blank or comments.</summary>
    internal int CommandCount => scriptBox.Lines.Count(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("//"));

    public ScriptRecorder()
    {
        InitializeComponent();
        activeInstance = this;
        WireEvents();
        BuildSteps();
        ApplyLayout();
        ApplyThemeToControls();
        UpdateState();
    }

    /// <summary>The open recorder, or a new one.</summary>
    public static ScriptRecorder Open()
    {
        ScriptRecorder recorder = activeInstance ?? new ScriptRecorder();
        recorder.Show();
        recorder.Activate();
        return recorder;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeTimersAndFonts();
            backgroundTimer?.Dispose();
            components?.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
        headerPanel = new Panel { Dock = DockStyle.Top, Height = 36 };
        titleLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(8, 0, 0, 0) };
        closeButton = new Button { Dock = DockStyle.Right, Width = 80, Text = "Close" };
        headerPanel.Controls.AddRange(new Control[] { titleLabel, closeButton });

        splitContainer = new SplitContainer { Dock = DockStyle.Fill, Size = new Size(820, 524), FixedPanel = FixedPanel.Panel1, SplitterDistance = 220, Name = "splitContainer" };
        searchPanel = new Panel { Dock = DockStyle.Top, Height = 28 };
        searchBox = new TextBox { Dock = DockStyle.Fill };
        clearSearchButton = new Button { Dock = DockStyle.Right, Width = 28, Text = "x" };
        searchPanel.Controls.AddRange(new Control[] { searchBox, clearSearchButton });
        hintLabel = new Label { Dock = DockStyle.Top, Height = 20, Text = "Click a step to add it to the script." };
        choiceFlowPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false };
        countLabel = new Label { Dock = DockStyle.Bottom, Height = 20 };
        splitContainer.Panel1.Controls.AddRange(new Control[] { choiceFlowPanel, countLabel, hintLabel, searchPanel });

        editorPanel = new Panel { Dock = DockStyle.Fill };
        contentPanel = new Panel { Dock = DockStyle.Top, Height = 36 };
        addButton = new Button { Location = new Point(4, 4), Size = new Size(110, 28) };
        insertButton = new Button { Location = new Point(120, 4), Size = new Size(110, 28) };
        statusLabel = new Label { Location = new Point(240, 10), AutoSize = true };
        contentPanel.Controls.AddRange(new Control[] { addButton, insertButton, statusLabel });
        commentPanel = new Panel { Dock = DockStyle.Fill };
        bottomPanel = new Panel { Dock = DockStyle.Left, Width = 40 };
        scriptBox = new RichTextBox { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9.75f), Text = "" };
        commentPanel.Controls.AddRange(new Control[] { scriptBox, bottomPanel });
        footerPanel = new Panel { Dock = DockStyle.Bottom, Height = 22 };
        leftLabel = new Label { Dock = DockStyle.Left, AutoSize = true };
        captionLabel = new Label { Dock = DockStyle.Right, AutoSize = true };
        footerPanel.Controls.AddRange(new Control[] { leftLabel, captionLabel });
        editorPanel.Controls.AddRange(new Control[] { commentPanel, footerPanel, contentPanel });
        splitContainer.Panel2.Controls.Add(editorPanel);

        ClientSize = new Size(820, 560);
        Controls.AddRange(new Control[] { splitContainer, headerPanel });
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Script Recorder";

        Load += OnFormLoad;
        FormClosing += (_, _) => isClosing = true;
        FormClosed += OnFormClosed;
        addButton.Click += OnRefreshTick;
        insertButton.Click += OnFormActivated;
        closeButton.Click += (_, _) => Close();
        clearSearchButton.Click += (_, _) => searchBox.Clear();
        searchBox.TextChanged += (_, _) => FilterSteps();
    }

    /// <summary>
    /// The step list: each button runs its prompt and inserts the line it returns after the
    /// caret's line.
    /// </summary>
    private void BuildSteps()
    {
        var steps = new List<(string Section, string Text, Func<string> Prompt)>
        {
            ("Script", "Save", () => { OnSaveClick(this, EventArgs.Empty); return ""; }),
            ("Script", "Clear", () => { OnClearClick(this, EventArgs.Empty); return ""; }),
            ("Movement", "Move command", PromptForCommandText),
            ("Movement", "Position", () => ShowPositionEditor("move")),
            ("NPC", "Talk to NPC", PromptForNpcDialogLine),
            ("NPC", "Item count", PromptForItemCountLine),
        };
        foreach (IScriptCommand command in ScriptCommandRegistry.GetCommands())
            steps.Add(("Commands", command.Name, () => { ShowCommandDetails(command); return ""; }));

        string section = null;
        foreach (var step in steps)
        {
            if (step.Section != section)
                AddStepLabel(step.Section, section == null);
            section = step.Section;
            var button = new Button { Text = step.Text, Width = 180, Height = 26 };
            Func<string> prompt = step.Prompt;
            button.Click += (_, _) =>
            {
                string line = prompt();
                if (!string.IsNullOrEmpty(line))
                    AppendFormattedText(line);
            };
            choiceFlowPanel.Controls.Add(button);
        }
        FilterSteps();
    }

    private void FilterSteps()
    {
        string filter = searchBox.Text.Trim();
        int shown = 0;
        foreach (Button button in choiceFlowPanel.Controls.OfType<Button>())
        {
            bool match = filter.Length == 0 || button.Text.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
            button.Visible = match;
            if (match)
                shown++;
        }
        countLabel.Text = shown + " steps";
    }

    /// <summary>
    /// Buttons and counts after a state change. UpdateStatusLabel is not called: its elapsed-time
    /// format is a hidden string, whose stand-in is no TimeSpan format.
    /// </summary>
    private void UpdateState()
    {
        UpdateButtons();
        UpdateLineCountLabel();
    }

    private void RefreshTitle()
    {
        titleLabel.Text = string.IsNullOrEmpty(scriptName) ? Text : Path.GetFileName(scriptName);
    }

    /// <summary>The window's last place and size.</summary>
    private void LoadLayout()
    {
        Rectangle bounds = CCommandSetter.LoadFormPosition(this);
        if (!bounds.IsEmpty)
            Bounds = bounds;
    }

    /// <summary>The game's events the recording writes down; each handler runs on the window's thread.</summary>
    private void SubscribeEvents()
    {
        Subscribe("OnPlayerMove", new Action(() => OnUi(ShowDestination)));
        Subscribe("OnTalkNpc", new Action<uint, TalkOption>((id, option) => OnUi(() => ShowTalkOption(id, option))));
        foreach (string spawn in new[] { "OnSpawnMonster", "OnSpawnNpc", "OnSpawnPlayer", "OnSpawnItem", "OnSpawnPortal" })
            Subscribe(spawn, new Action<SpawnedEntity>(entity => OnUi(() => ShowSpawnName(entity.UniqueId))));
        Subscribe("OnTeleported", new Action(() => OnUi(RestartTimer)));
        ScriptManager.CommandStarted += OnCommandStarted;
    }

    private void UnsubscribeEvents()
    {
        foreach (var (name, handler) in subscriptions)
            EventManager.UnsubscribeEvent(name, handler);
        subscriptions.Clear();
        ScriptManager.CommandStarted -= OnCommandStarted;
    }

    private void Subscribe(string name, Delegate handler)
    {
        subscriptions.Add((name, handler));
        EventManager.SubscribeEvent(name, handler);
    }

    private void OnUi(Action action)
    {
        if (IsDisposed || !IsHandleCreated)
            return;
        if (InvokeRequired)
            BeginInvoke(action);
        else
            action();
    }

    private void OnCommandStarted(IScriptCommand command, int line) => OnUi(() => ReportCommandCount(command, line));

    /// <summary>Plays the script, then leaves the editor editable again.</summary>
    private void RefreshCommandSelectors()
    {
        string text = (string)Invoke(new Func<string>(() => scriptBox.Text));
        ScriptManager.Run(text.Split('\n'));
        SetAutoHide();
    }

    /// <summary>Commands whose arguments are a position, a file or one text get their own prompt.</summary>
    private string RunInteractiveCommand(string name)
    {
        IScriptCommand command = ScriptCommandRegistry.GetCommands().FirstOrDefault(c => c.Name == name);
        string[] keys = command?.Arguments?.Keys.Select(k => k.ToLowerInvariant()).ToArray() ?? new string[0];
        if (keys.Contains("x") && keys.Contains("y"))
            return ShowPositionEditor(name);
        if (keys.Any(k => k.Contains("file") || k.Contains("path")))
            return BrowseFilePath(name);
        if (keys.Length == 1)
            return ShowInputDialog(name);
        return null;
    }

    private List<CommandEntry> GetCommandEntries() => GetNpcPositionEntries();

    /// <summary>Asks for one line of text; null on cancel.</summary>
    private string ShowTextPrompt(string prompt, string caption, string text)
    {
        using var form = new Form { Text = caption, ClientSize = new Size(320, 90), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false };
        var label = new Label { Text = prompt, Location = new Point(8, 8), AutoSize = true };
        var box = new TextBox { Text = text, Location = new Point(8, 28), Width = 300 };
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 58) };
        var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(232, 58) };
        form.Controls.AddRange(new Control[] { label, box, ok, cancel });
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        return form.ShowDialog(this) == DialogResult.OK ? box.Text : null;
    }

    // The step list's text box, the editor's text and scroll, and the panel's size.
    private void OnKeyCommand(object sender, EventArgs e) => StartUpdateTimer();

    private void OnResizeRefresh(object sender, EventArgs e) => bottomPanel.Invalidate();

    private void OnClearScript(object sender, EventArgs e)
    {
        UpdatePositionLabel();
        bottomPanel.Invalidate();
    }

    private void OnLayoutRefresh(object sender, EventArgs e) => bottomPanel.Invalidate();

    private void OnFontChanged(object sender, EventArgs e) => bottomPanel.Invalidate();

    private void OnHelpRequested(object sender, EventArgs e) => ResizeStepLabels();

    /// <summary>The refresh timer's tick, one interval after the last edit.</summary>
    private void OnFormClosing(object sender, EventArgs e)
    {
        refreshTimer?.Stop();
        UpdateLineCountLabel();
        bottomPanel.Invalidate();
    }

    /// <summary>The poll timer's tick while recording: the counts of the lines written so far.</summary>
    private void OnFormShown(object sender, EventArgs e) => UpdateLineCountLabel();

    /// <summary>The wait after "// Waiting..." is over.</summary>
    private void OnDirtyFlagChanged(object state) => isBusy = false;

    /// <summary>One choice of a prompt's list: the key written into the script and the text shown.</summary>
    private sealed class CommandEntry
    {
        public string Id { get; }

        public string Text { get; }

        public object Tag { get; }

        public CommandEntry(string id, string text, object tag)
        {
            Id = id;
            Text = text;
            Tag = tag;
        }

        public override string ToString() => Text;
    }

    /// <summary>The recorder's colour set (see BuildTheme).</summary>
    private sealed class RecorderState
    {
        public bool useCustomColors;
        public Color ThemeColor01, ThemeColor02, ThemeColor03, ThemeColor04, ThemeColor05, ThemeColor06, ThemeColor07,
            ThemeColor08, ThemeColor09, ThemeColor10, ThemeColor11, ThemeColor12, ThemeColor13, ThemeColor14,
            ThemeColor15, ThemeColor16, ThemeColor17, ThemeColor18, ThemeColor19, ThemeColor20, ThemeColor21;
    }

    /// <summary>Tags the step list's section labels.</summary>
    private sealed class EmptyMarker
    {
    }

    private sealed class CommandSelectorCache
    {
        public static readonly CommandSelectorCache Instance = new();

        public static Func<string, bool> TextFilter;

        public bool IsMoveCommand(string line) => line.TrimStart().StartsWith("move ", StringComparison.Ordinal);
    }

    private sealed class CommandEditorControls
    {
        public RadioButton radio;
        public ComboBox combo;

        public void UpdateRadioOnComboChange(object sender, EventArgs e) => radio.Checked = true;

        public void UpdateRadioOnSelection(object sender, EventArgs e) => radio.Checked = true;
    }

    private sealed class InteractiveCommandRunner
    {
        public string commandName;
        public IScriptCommand command;

        public bool MatchesName(IScriptCommand candidate) => string.Equals(candidate.Name, commandName, StringComparison.OrdinalIgnoreCase);

        public void ExecuteSafely()
        {
            try
            {
                command.Execute();
            }
            catch (Exception ex)
            {
                Log.Error($"[ScriptRecorder] {commandName}: {ex.Message}");
            }
        }
    }

    private sealed class PlayerPositionFiller
    {
        public TextBox xBox, yBox;

        public void FillPlayerPosition(object sender, EventArgs e)
        {
            Player player = Game.Player;
            if (player == null)
                return;
            xBox.Text = player.Position.X.ToString("0.##", CultureInfo.InvariantCulture);
            yBox.Text = player.Position.Y.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A script command's arguments, one box each; Value is the command line.</summary>
    private sealed class CommandDialog : Form
    {
        private readonly IScriptCommand command;
        private readonly List<TextBox> boxes = new();

        public string Value => string.Join(" ", new[] { command.Name }.Concat(boxes.Select(b => b.Text.Trim()).Where(t => t.Length > 0)));

        public CommandDialog(IScriptCommand command)
        {
            this.command = command;
            Text = command.Name;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            int y = 8;
            foreach (var argument in command.Arguments)
            {
                Controls.Add(new Label { Text = argument.Key, Location = new Point(8, y + 3), AutoSize = true });
                var box = new TextBox { Location = new Point(120, y), Width = 200 };
                new ToolTip().SetToolTip(box, argument.Value);
                boxes.Add(box);
                Controls.Add(box);
                y += 28;
            }
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(164, y + 4) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(244, y + 4) };
            Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(330, y + 36);
        }
    }

    private static class TextForm
    {
        public static void ShowText(string text) => Log.Error(text);
    }

    private static class CCommandSetter
    {
        public static void SaveFormPosition(Form form) => GlobalConfig.Set("vBot.ScriptRecorder.Bounds", $"{form.Left},{form.Top},{form.Width},{form.Height}");

        public static Rectangle LoadFormPosition(Form form)
        {
            int[] values = GlobalConfig.GetArray<int>("vBot.ScriptRecorder.Bounds");
            return values.Length == 4 ? new Rectangle(values[0], values[1], values[2], values[3]) : Rectangle.Empty;
        }
    }

    private static class Cavebot
    {
        public static string CaveFileFullPath => ScriptManager.File;
    }

    private static class FS
    {
        public static bool Exists(string path) => File.Exists(path);

        public static string AssetsFolderPath => Kernel.BasePath;
    }

    private static class AssetsManager
    {
        public static string GetServerString(string nameId) => Game.ReferenceManager?.GetTranslation(nameId);
    }

    // The step list's and editor's layout helpers.
    private static Color Shade(Color color, int amount) =>
        Color.FromArgb(color.A, Math.Max(0, Math.Min(255, color.R + amount)), Math.Max(0, Math.Min(255, color.G + amount)), Math.Max(0, Math.Min(255, color.B + amount)));

    // The prompts' picker: a chosen entry's key.
    private static class SlotHolder410
    {
        public static string iwd(ScriptRecorder owner, string title, List<CommandEntry> entries, string hint)
        {
            using var form = new Form { Text = title, ClientSize = new Size(340, 300), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false };
            var list = new ListBox { Dock = DockStyle.Fill };
            list.Items.AddRange(entries.Cast<object>().ToArray());
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            form.Controls.AddRange(new Control[] { list, new Label { Text = hint, Dock = DockStyle.Top }, ok });
            form.AcceptButton = ok;
            return form.ShowDialog(owner) == DialogResult.OK && list.SelectedItem is CommandEntry entry ? entry.Id : "";
        }
    }
}
