/*
 * Collects log entries from Logger callbacks, stamps them with time and level, and buffers them in
 * two concurrent queues: one for display and one for per-player text files. A 100 ms WinForms
 * timer drains the display queue into the rich text box on the UI thread, trims old lines once the
 * count passes a cap, then hands the file queue to a thread-pool task. Entries may be queued from
 * any thread, while the box's text changes only in the tick handler and the clear path.
 * InstanceHolder keeps a single live Main and rebuilds it after disposal.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core.Objects;
using System.Collections.Concurrent;
using vBot.Core;
using vBot.Core.Controls;

namespace vBot.Log.Views
{
    [ToolboxItem(false)]
    public class Main : DoubleBufferedControl
    {
        /// <summary>
        /// When the shown line count passes 500, enough lines are cut to leave 250 below the cap.
        /// For example, 520 lines lose 270 and 250 remain, so trimming runs in large, infrequent
        /// blocks.
        /// </summary>
        private const int MaxLines = 500;
        private const int LinesRemovedAtOnce = 250;

        /// <summary>
        /// Filled by QueueFormattedEntry on any thread and drained only by RefreshLog on the UI
        /// thread; each item already ends with a newline.
        /// </summary>
        private readonly ConcurrentQueue<string> _pendingLines = new ConcurrentQueue<string>();
        /// <summary>
        /// Pairs of a formatted line and its target path, drained in queue order by
        /// WriteQueuedLines on a background task.
        /// </summary>
        private readonly ConcurrentQueue<(string text, string fileName)> _linesToSave = new ConcurrentQueue<(string, string)>();
        private System.Windows.Forms.Timer processTimer;
        /// <summary>
        /// Static, so every Main instance and every overlapping write task share it for directory
        /// creation and appends.
        /// </summary>
        private static readonly object FileLock;
        /// <summary>
        /// Running estimate of lines in the box; it is recounted from the control before trimming
        /// and reset to zero by ClearRichTextBox.
        /// </summary>
        private int loggedLineCount;
        private static readonly string LogFolder;
        private IContainer components;
        private RichTextBox richTextBoxLog;

        public Main()
        {
            InitializeComponent();
            Logger.Initialize();

            // A WinForms timer raises Tick on the UI thread, so the handler may touch the control
            // directly. The 100 ms interval batches bursts of entries into one append.
            processTimer = new System.Windows.Forms.Timer { Interval = 100 };
            processTimer.Tick += new EventHandler(ProcessTimer_Tick);
            processTimer.Start();

            // Both handlers feed the same queues: the first takes an explicit category, and the
            // second infers one from the text.
            Logger.Register("Log", new Action<string, LogLevel, LogCategory>(QueueFormattedEntry));
            Logger.Register("Log", new Action<string, LogLevel>(Log));
            Logger.RegisterClear("LogClear", new Action(ClearLog));
        }

        static Main()
        {
            FileLock = new object();
            // If no directory can be derived, Path.Combine with an empty base yields the relative
            // "Logs", which resolves against the current directory.
            var baseFolder = Path.GetDirectoryName(Application.ExecutablePath);
            if (baseFolder == null)
                baseFolder = string.Empty;
            LogFolder = Path.Combine(baseFolder, "Logs");
        }

        private void ProcessTimer_Tick(object sender, EventArgs e)
        {
            RefreshLog();
            // Display runs first on the UI thread; file writing only starts a task, so disk I/O
            // stays off the UI thread.
            SaveQueuedLogs();
        }

        #region + Control Refresh

        private void RefreshLog()
        {
            if (_pendingLines.IsEmpty)
                return;

            var buffer = new StringBuilder();
            var addedLines = 0;
            // At most 2000 entries are taken per tick so a flood cannot stall the UI thread; the
            // rest wait for the next tick.
            for (var i = 0; i < 2000; i++)
            {
                if (!_pendingLines.TryDequeue(out var line))
                    break;

                buffer.Append(line);
                // Every entry ends with a newline, so CountLines reports two for it. The total is
                // only an estimate, which is why it is recounted from the control before trimming.
                addedLines += CountLines(line);
            }

            if (buffer.Length == 0)
                return;

            try
            {
                richTextBoxLog.AppendText(buffer.ToString());
                loggedLineCount += addedLines;

                if (loggedLineCount > MaxLines)
                {
                    // A trailing newline leaves an empty last element in Lines that is not a real
                    // line, hence the decrement.
                    var lines = richTextBoxLog.Lines;
                    loggedLineCount = lines.Length;
                    if (loggedLineCount > 0 && lines[lines.Length - 1].Length == 0)
                        loggedLineCount--;

                    if (loggedLineCount > MaxLines)
                    {
                        // Example: with 620 real lines, 620 - 500 + 250 = 370 lines are removed,
                        // leaving 250.
                        var linesToRemove = loggedLineCount - MaxLines + LinesRemovedAtOnce;
                        var charCount = 0;
                        // The control keeps each line break as a single '\n'.
                        for (var i = 0; i < linesToRemove && i < lines.Length; i++)
                            charCount += lines[i].Length + 1;

                        // ReadOnly is lifted only for the deletion and restored immediately
                        // afterward.
                        var wasReadOnly = richTextBoxLog.ReadOnly;
                        if (wasReadOnly)
                            richTextBoxLog.ReadOnly = false;
                        // Math.Min keeps the selection inside the text when the last counted line
                        // has no trailing break.
                        richTextBoxLog.Select(0, Math.Min(charCount, richTextBoxLog.TextLength));
                        richTextBoxLog.SelectedText = string.Empty;
                        if (wasReadOnly)
                            richTextBoxLog.ReadOnly = true;

                        loggedLineCount -= linesToRemove;
                    }
                }

                // ScrollToCaret needs a window handle, so it is skipped until the control has one.
                if (richTextBoxLog.IsHandleCreated)
                    richTextBoxLog.ScrollToCaret();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Counts "\r\n", a lone "\r" and a lone "\n" each as one break, plus one. For example,
        /// "a\r\nb" gives 2, "a\n" gives 2, and null or empty gives 1.
        /// </summary>
        private static int CountLines(string text)
        {
            if (string.IsNullOrEmpty(text))
                return 1;

            var count = 1;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r')
                {
                    count++;
                    if (i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                }
                else if (text[i] == '\n')
                {
                    count++;
                }
            }

            return count;
        }

        #endregion

        #region + Save Logs

        private void SaveQueuedLogs()
        {
            if (_linesToSave.IsEmpty)
                return;

            // A tick can start a task while an earlier one is still draining. Both take from the
            // same queue, and FileLock keeps their appends from running at once.
            Task.Run(new Action(WriteQueuedLines));
        }

        /// <summary>
        /// Creates the file's folder if it is missing, then appends. Any exception is swallowed, so
        /// that block of text is dropped.
        /// </summary>
        private static void AppendToFile(string fileName, string text)
        {
            try
            {
                lock (FileLock)
                {
                    var fileFolder = Path.GetDirectoryName(fileName);
                    if (!string.IsNullOrEmpty(fileFolder) && !Directory.Exists(fileFolder))
                        Directory.CreateDirectory(fileFolder);

                    File.AppendAllText(fileName, text);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Merges consecutive entries for the same file into one append. For example, the queue A,
        /// A, B, A gives three appends: two lines to A, one to B, then one more to A.
        /// </summary>
        private void WriteQueuedLines()
        {
            var buffer = new StringBuilder();
            string currentFile = null;
            while (_linesToSave.TryDequeue(out var entry))
            {
                if (currentFile == null)
                    currentFile = entry.fileName;

                if (string.Equals(entry.fileName, currentFile))
                {
                    buffer.Append(entry.text);
                }
                else
                {
                    AppendToFile(currentFile, buffer.ToString());
                    buffer.Clear();
                    currentFile = entry.fileName;
                    buffer.Append(entry.text);
                }
            }

            // Flushes the final group, which the loop never writes itself.
            if (buffer.Length > 0 && currentFile != null)
                AppendToFile(currentFile, buffer.ToString());
        }

        #endregion

        #region + Global Functions

        /// <summary>
        /// The category is inferred from the text, and the level defaults to Information.
        /// </summary>
        public void Log(string text, LogLevel level = LogLevel.Information)
        {
            var category = DetectCategory(text);
            QueueFormattedEntry(text, level, category);
        }

        public void QueueFormattedEntry(string text, LogLevel level, LogCategory category)
        {
            // Disabled categories are dropped before either queue sees them, so they are neither
            // shown nor saved.
            if (!IsCategoryEnabled(category))
                return;

            // Only Warning and Error get their own tags; every other level is written as INFO.
            var typeName = level == LogLevel.Warning ? "WARNING" :
                level == LogLevel.Error ? "ERROR" : "INFO";

            var line = $"[{DateTime.Now:HH:mm:ss}] [{typeName}] {text}{Environment.NewLine}";
            _pendingLines.Enqueue(line);

            if (!LogSettings.SaveToFile)
                return;

            // The file is chosen when the entry is queued, from the current player's name. A null
            // player or a blank name gives "Unknown.txt", and invalid file-name characters become
            // '_'.
            var player = Game.Player;
            var name = player?.Name;

            if (string.IsNullOrWhiteSpace(name))
                name = "Unknown";

            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');

            var fileName = Path.Combine(LogFolder, name + ".txt");
            _linesToSave.Enqueue((line, fileName));
        }

        private static bool IsCategoryEnabled(LogCategory category)
        {
            return LogSettings.IsEnabled(category);
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins. Has matches anywhere, ignoring
        /// case, and Starts tests the trimmed start. So "cast failed" becomes Spells before
        /// "failed" can reach System, and "Target creature" becomes Targeting.
        /// </summary>
        private static LogCategory DetectCategory(string text)
        {
            if (string.IsNullOrEmpty(text))
                return LogCategory.General;

            var logContent = text.Trim();

            bool Has(string value) => logContent.Contains(value, StringComparison.OrdinalIgnoreCase);
            bool Starts(string value) => logContent.StartsWith(value, StringComparison.OrdinalIgnoreCase);

            if (Has("cavebot") || Has("waypoint") || Has("label") || Has("goto"))
                return LogCategory.Cavebot;

            if (Starts("target") || Starts("attack") || Starts("chase") || Has("targeting") || Has("creature"))
                return LogCategory.Targeting;

            if (Starts("loot") || Starts("open") || Starts("corpse") || Has("looting"))
                return LogCategory.Looting;

            if (Starts("heal") || Has("healing") || Has("potion"))
                return LogCategory.Healing;

            if (Starts("spell") || Starts("cast") || Starts("rune") || Has("mana"))
                return LogCategory.Spells;

            if (Starts("deposit") || Has("depot") || Has("stash") || Has("bank") || Has("withdraw"))
                return LogCategory.Depositing;

            if (Has("buy") || Has("sell") || Has("npc"))
                return LogCategory.Trading;

            if (Has("party") || Has("leader"))
                return LogCategory.Party;

            if (Has("alarm") || Has("player on screen") || Has("private message") || Has("danger"))
                return LogCategory.Alarms;

            if (Starts("script") || Starts("lua") || Has("macro"))
                return LogCategory.Scripts;

            if (Starts("refill") || Starts("supply") || Starts("supplies") || Has("capacity"))
                return LogCategory.Refill;

            // A server message counts as Connection only if it mentions both "server" and "save".
            if (Has("reconnect") || Has("login") || Has("logout") ||
                (Has("server") && Has("save")) ||
                Has("disconnected") || Has("kicked") || Has("connection"))
                return LogCategory.Connection;

            if (Has("error") || Has("exception") || Has("failed") || Has("loaded") || Has("saved") ||
                Has("settings") || Has("profile") || Has("config") || Has("plugin") ||
                Has("started") || Has("stopped"))
                return LogCategory.System;

            return LogCategory.General;
        }

        #endregion

        #region + Actions

        internal void OnLoaded(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Pending display lines are discarded first so they cannot reappear after the clear;
        /// queued file lines are kept. Invoke marshals the reset to the UI thread and blocks the
        /// caller until it finishes.
        /// </summary>
        private void ClearLog()
        {
            while (_pendingLines.TryDequeue(out _)) { }

            if (InvokeRequired)
            {
                Invoke(new Action(ClearRichTextBox));
                return;
            }

            ClearRichTextBox();
        }

        private void ClearRichTextBox()
        {
            var wasReadOnly = richTextBoxLog.ReadOnly;
            if (wasReadOnly)
                richTextBoxLog.ReadOnly = false;

            richTextBoxLog.Text = string.Empty;

            if (wasReadOnly)
                richTextBoxLog.ReadOnly = true;

            // Zeroing the estimate keeps the next trim's arithmetic in step with the now-empty
            // box.
            loggedLineCount = 0;
        }

        #endregion

        #region + Setup

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a single borderless, read-only rich text box that fills the panel.
        /// </summary>
        private void InitializeComponent()
        {
            richTextBoxLog = new RichTextBox();
            SuspendLayout();
            richTextBoxLog.BorderStyle = BorderStyle.None;
            richTextBoxLog.Dock = DockStyle.Fill;
            richTextBoxLog.Location = new Point(0, 0);
            richTextBoxLog.Name = "OpenSansRegular";
            richTextBoxLog.ReadOnly = true;
            richTextBoxLog.Size = new Size(719, 148);
            richTextBoxLog.TabIndex = 1;
            richTextBoxLog.Text = "";
            Controls.Add(richTextBoxLog);
            Name = "LogPanel";
            Size = new Size(719, 170);
            BackColor = SystemColors.Control;
            ResumeLayout(false);
        }

        #endregion
    }

    /// <summary>
    /// Creates Main lazily on first access and again after disposal, so the plugin's View always
    /// returns an undisposed control. The check and creation are not locked.
    /// </summary>
    internal class InstanceHolder
    {
        private static Main instance;

        public static Main Instance
        {
            get
            {
                if (instance == null || instance.IsDisposed)
                    instance = new Main();
                return instance;
            }
        }
    }
}
