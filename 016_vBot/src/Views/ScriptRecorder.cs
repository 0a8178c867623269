/*
 * Records player actions as script lines in an editable text box and also drives playback of that
 * text. Game-event handlers append a line or a `//` comment only while IsRecording is true, and
 * some of them first move themselves onto the UI thread. OnRefreshTick switches between
 * StartRecording2 and StopRecording, which start or stop pollTimer and lock or unlock
 * insertButton. OnFormActivated starts or stops the script run through ScriptManager. While that
 * run is active, ReportCommandCount highlights the current line. Saving writes the box text either
 * to the known scriptName or to a file picked in a dialog.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Components;
using vBot.Core.Components.Scripting;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using vBot.Views.Dialog;

namespace vBot.Views;

public partial class ScriptRecorder : Form
{
    /// <summary>
    /// Recorded entries end with a newline, so the extra newline here leaves a blank line between
    /// commands. For example, "move 1 2 3\r\n" becomes "move 1 2 3\r\n\r\njump\r\n". No extra
    /// newline is added when the box is empty or ends with the placeholder text or "~~~".
    /// </summary>
    private void UpdateScriptPreview(string commandName)
    {
        if (!IsRecording)
            return;

        if (InvokeRequired)
        {
            // Invoke blocks until the re-entered call has run on the UI thread, where
            // InvokeRequired is false.
            Invoke(new Action(() =>
            {
                UpdateScriptPreview(commandName);
            }));
            return;
        }

        var tempValue = scriptBox.Text;
        if (tempValue.Length > 0)
        {
            if (!tempValue.EndsWith("Waiting for commands..."))
                if (!tempValue.EndsWith(@"~~~"))
                {
                    scriptBox.AppendText(Environment.NewLine);
                }
        }

        scriptBox.AppendText(commandName + Environment.NewLine);
    }

    private void SetScriptName(string content, string name)
    {
        // This assignment happens before marshaling, so scriptName is set on the calling thread
        // and set again by the re-entered call.
        scriptName = name;

        if (InvokeRequired)
        {
            Invoke(new Action(() =>
            {
                SetScriptName(content, name);
            }));
            return;
        }

        // Recording is stopped first so that recorder handlers cannot append to the script being
        // loaded.
        if (IsRecording)
            StopRecording();

        scriptBox.Text = content;
        Text = "Script Recorder - " + Path.GetFileName(name);
    }

    private void HighlightLine(int lineIndex, Color color)
    {
        // Every character goes back to the default colour before the bounds checks, so an
        // out-of-range index still clears the previous highlight.
        scriptBox.SelectAll();
        scriptBox.SelectionColor = scriptBox.ForeColor;
        var tempCommandsInList = scriptBox.Lines;

        if (lineIndex < 0)
            return;

        if (lineIndex > (tempCommandsInList.Length - 1))
            return;

        // The selection starts at the line's first character offset and spans the text of that
        // line from Lines, which excludes the line break.
        var index = scriptBox.GetFirstCharIndexFromLine(lineIndex);
        var length = tempCommandsInList[lineIndex].Length;

        scriptBox.Select(index, length);
        scriptBox.SelectionColor = color;
    }

    private void SetAutoHide(bool autoHide = false)
    {
        // The disposed check runs before marshaling so that BeginInvoke is never queued on a
        // destroyed form. BeginInvoke returns without waiting for the UI thread.
        if (IsDisposed)
            return;

        if (InvokeRequired)
        {
            BeginInvoke(new Action(() =>
            {
                SetAutoHide(autoHide);
            }));
            return;
        }

        // Leaves the paused playback state and makes the script editable again.
        IsPaused = false;
        UpdateState();
        scriptBox.ReadOnly = false;
    }

    private void ShowTalkOption(uint globalId, TalkOption option)
    {
        if (!IsRecording)
            return;
        SpawnedBionic entity;
        // Ids unknown to SpawnManager are skipped silently, as in the other spawn handlers.
        if (!SpawnManager.TryGetEntity(globalId, out entity))
            return;

        // Only Store and Teleport options produce a line: Store writes the reference CodeName, and
        // Teleport writes GetRealName(false). Every other option is ignored.
        if (option == TalkOption.Store)
        {
            scriptBox.AppendText($"// Talk to store: {((RefObjCommon)entity.ReferenceObject).CodeName}{Environment.NewLine}");
            return;
        }

        if (option != TalkOption.Teleport)
            return;

        scriptBox.AppendText($"// Talk to: {entity.ReferenceObject.GetRealName(false)}{Environment.NewLine}");
    }

    private void ShowSpawnName(uint globalId)
    {
        if (!IsRecording)
            return;
        SpawnedBionic entity;
        if (!SpawnManager.TryGetEntity(globalId, out entity))
            return;
        scriptBox.AppendText($"// Spawned bionic: {((RefObjCommon) entity.ReferenceObject).CodeName}{Environment.NewLine}");
    }

    private void ShowSpawnEvent(uint globalId, byte hpPercent, byte mpPercent)
    {
        if (!IsRecording)
            return;
        SpawnedBionic entity;
        if (!SpawnManager.TryGetEntity(globalId, out entity))
            return;
        // The hpPercent and mpPercent arguments are not written; only the entity's CodeName is
        // logged.
        scriptBox.AppendText($"// Received status update packet, bionic: {((RefObjCommon) entity.ReferenceObject).CodeName}.{Environment.NewLine}");
    }

    private void ReportCommandCount(IScriptCommand command, int index)
    {
        if (IsDisposed)
            return;

        if (!ScriptManager.Running)
            return;

        // index is used as a zero-based line number. With 3 lines and index 3 this check passes,
        // but HighlightLine then returns after clearing the colours, so nothing is highlighted.
        if (scriptBox.Text.Split('\n', StringSplitOptions.None).Length >= index)
            HighlightLine(index, Color.LimeGreen);
    }

    private void ShowDestination()
    {
        if (!IsRecording)
            return;

        // While a vehicle is active, the vehicle's movement is recorded instead of the player's.
        PlayerMovement movement = Game.Player.Movement;
        if (Game.Player.HasActiveVehicle)
            movement = Game.Player.Vehicle.Bionic.Movement;

        if (!movement.HasDestination)
            return;

        var destination = movement.Destination;
        string line;

        // In dungeons the command holds offsets within a region plus the region X/Y (five
        // numbers); elsewhere it holds world X/Y and ZOffset (three numbers). InvariantCulture
        // writes decimals with '.' whatever the system locale is.
        if (Game.Player.IsInDungeon || destination.Region.IsDungeon)
        {
            line = string.Format(CultureInfo.InvariantCulture, "move {0} {1} {2} {3} {4}",
                destination.XOffset,
                destination.YOffset,
                destination.ZOffset,
                destination.Region.X,
                destination.Region.Y);
        }
        else
        {
            line = string.Format(CultureInfo.InvariantCulture, "move {0} {1} {2}",
                destination.X,
                destination.Y,
                destination.ZOffset);
        }

        scriptBox.AppendText(line + Environment.NewLine);
    }

    private void LogMessage(uint senderId, string message)
    {
        if (!IsRecording)
            return;

        // Setting isBusy marks that recorded activity is happening.
        isBusy = true;
        scriptBox.AppendText($"// Message: {message} (sender: {senderId}){Environment.NewLine}");
    }

    private void ShowStatusMessage()
    {
        if (!IsRecording)
            return;
        scriptBox.AppendText($"// Received status message.{Environment.NewLine}");
    }

    private void ResolveBionicFromFirstSet(byte slot, byte state, ushort buffId, uint globalId)
    {
        SpawnedBionic entity;
        SpawnManager.TryGetEntity(globalId, out entity);
    }

    private void ResolveBionicFromSecondSet(byte slot, ushort buffId, uint globalId)
    {
        SpawnedBionic entity;
        SpawnManager.TryGetEntity(globalId, out entity);
    }

    private void ResolveBionicFromThirdSet(byte groupSlot, byte groupId, ushort skillId, uint globalId)
    {
        SpawnedBionic entity;
        SpawnManager.TryGetEntity(globalId, out entity);
    }

    private void ResolveBionicFromFourthSet(byte slot, ushort skillId, uint globalId)
    {
        SpawnedBionic entity;
        SpawnManager.TryGetEntity(globalId, out entity);
    }

    private void RestartTimer()
    {
        if (!IsRecording)
            return;

        isBusy = true;
        scriptBox.AppendText($"// Waiting...{Environment.NewLine}");

        // Each call replaces the pending timer, so a burst of calls leaves only one
        // OnDirtyFlagChanged callback, 1000 ms after the last call. The period of -1 makes it fire
        // once.
        backgroundTimer?.Dispose();
        backgroundTimer = new System.Threading.Timer(OnDirtyFlagChanged, null, 1000, -1);
    }

    private void OnRefreshTick(object sender, EventArgs e)
    {
        // The recording toggle is ignored while a script is running.
        if (ScriptManager.Running)
            return;

        if (IsRecording)
        {
            StopRecording();
            return;
        }

        StartRecording2();
    }

    private void StartRecording2()
    {
        IsRecording = true;
        // lastUpdate marks when this recording started.
        lastUpdate = DateTime.Now;

        pollTimer?.Start();

        // Manual insertion is disabled while recording and re-enabled by StopRecording.
        insertButton.Enabled = false;
        UpdateState();
    }

    private void StopRecording()
    {
        IsRecording = false;

        pollTimer?.Stop();

        insertButton.Enabled = true;
        UpdateState();
    }

    private void OnClearClick(object sender, EventArgs e)
    {
        if (MessageBox.Show("Do you want to clear the recorded script?", "Clear script", MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) != DialogResult.Yes)
            return;

        scriptBox.Clear();
        // Clearing scriptName makes the next save open the file dialog instead of overwriting the
        // previous file.
        scriptName = null;
        Text = "Script Recorder";
    }

    private void OnSaveClick(object sender, EventArgs e)
    {
        // Empty text is never saved.
        if (string.IsNullOrEmpty(scriptBox.Text))
            return;

        // When a name is already known, that file is overwritten without a prompt, and any write
        // error is shown in both a text window and a message box.
        if (!string.IsNullOrEmpty(scriptName))
        {
            try
            {
                File.WriteAllText(scriptName, scriptBox.Text);
                Log.Notify($"Script saved to: {scriptName}");
                // pageIndex is what gets logged as the command count.
                Log.Debug(string.Format("Recording {0} commands. Done! ({1})", pageIndex, scriptName));
            }
            catch (Exception ex)
            {
                TextForm.ShowText($"File save error: {ex.Message}");
                MessageBox.Show($"File save error: {ex.Message}", "Error!", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }

            return;
        }

        SaveFileDialog dlg = new SaveFileDialog();

        // The dialog suggests .lua files in the configured script directory.
        dlg.Filter = "Script Files|*.lua|All Files|*.*";
        dlg.DefaultExt = "lua";
        dlg.InitialDirectory = Core.Options.GetScriptDirectory();

        SaveFileDialog fileDialog = dlg;

        try
        {
            if (fileDialog.ShowDialog(this) != DialogResult.OK)
                return;

            try
            {
                File.WriteAllText(fileDialog.FileName, scriptBox.Text);
                Log.Notify($"Script saved to: {fileDialog.FileName}");
                Log.Debug(string.Format("Recording {0} commands. Done! ({1})", pageIndex, fileDialog.FileName));
            }
            catch (Exception ex)
            {
                TextForm.ShowText($"File save error: {ex.Message}");
                MessageBox.Show($"File save error: {ex.Message}", "Error!", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
        finally
        {
            // The finally block disposes the dialog on every path, including a cancelled dialog.
            if (fileDialog != null)
                fileDialog.Dispose();
        }
    }

    private void OnFormClosed(object sender, FormClosedEventArgs e)
    {
        CCommandSetter.SaveFormPosition(this);

        IsRecording = false;
        IsPaused = false;

        // Unsubscribing here stops game events from reaching a closed form.
        UnsubscribeEvents();

        // The static instance reference is cleared only if it still points to this form.
        if (activeInstance == this)
            activeInstance = null;
    }

    private void OnFormActivated(object sender, EventArgs e)
    {
        // Acts as a play/stop toggle and does nothing while recording or when the box is empty.
        if (IsRecording || string.IsNullOrEmpty(scriptBox.Text))
            return;

        if (IsPaused)
        {
            // IsPaused true means a run was started here, so this call stops it and unlocks
            // editing.
            ScriptManager.Stop(false);
            scriptBox.ReadOnly = false;
            IsPaused = false;
            UpdateState();
            return;
        }

        if (ScriptManager.Running)
            return;

        Log.Debug("Starting the recorded script...");
        // RefreshCommandSelectors runs on the thread pool. The box becomes read-only so the text
        // cannot change while it runs.
        Task.Run(RefreshCommandSelectors);

        scriptBox.ReadOnly = true;
        IsPaused = true;
        UpdateState();
    }

    private void OnFormLoad(object sender, EventArgs e)
    {
        this.Icon = Properties.Resources.botIcon;

        // The saved layout is loaded before events are subscribed, and the title is refreshed
        // last.
        LoadLayout();
        SubscribeEvents();
        RefreshTitle();
    }

    private void OnLegendClick(object sender, EventArgs e)
    {
    }

    private void OnLegendShown(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Inserts text as a new line after the line that holds the caret. For example, with "a\nb" and
    /// the caret at 0, the first '\n' is at 1, so the text goes in at 2: "a\n" + text + NewLine +
    /// "b". With no newline after the caret, the text is added at the end and gets a leading
    /// NewLine if the last character isn't '\n'.
    /// </summary>
    private void AppendFormattedText(string text)
    {
        var currentText = scriptBox.Text;
        var position = 0;
        string insertText;

        if (currentText.Length > 0)
        {
            var lineEnd = currentText.IndexOf('\n', scriptBox.SelectionStart);
            if (lineEnd >= 0)
            {
                position = lineEnd + 1;
                insertText = text + Environment.NewLine;
            }
            else
            {
                position = currentText.Length;
                insertText = currentText[currentText.Length - 1] != '\n'
                    ? Environment.NewLine + text + Environment.NewLine
                    : text + Environment.NewLine;
            }
        }
        else
        {
            insertText = text + Environment.NewLine;
        }

        // A zero-length selection at position makes SelectedText insert the text without replacing
        // anything.
        scriptBox.SelectionStart = position;
        scriptBox.SelectionLength = 0;
        scriptBox.SelectedText = insertText;
    }

    private void ClearPendingText()
    {
    }

    private void ShowCommandDetails(IScriptCommand command)
    {
        if (command == null)
            return;

        // A command with no arguments is inserted by name alone.
        if (command.Arguments == null || command.Arguments.Count == 0)
        {
            AppendFormattedText(command.Name);
            return;
        }

        // A null result means the command has no interactive handler, so the code falls through to
        // the dialog. An empty string means it was handled but there is nothing to insert.
        var interactiveText = RunInteractiveCommand(command.Name);
        if (interactiveText != null)
        {
            if (interactiveText.Length > 0)
                AppendFormattedText(interactiveText);
            return;
        }

        var dialog = new CommandDialog(command);
        // The dialog's value is inserted only when the user confirms with OK.
        if (dialog.ShowDialog() == DialogResult.OK)
            AppendFormattedText(dialog.Value);
    }
}
