/*
 * Builds and applies the script recorder window's color theme, styles its buttons and step labels,
 * paints a line-number gutter beside the script box, and refreshes the status, count and
 * caret-position labels. Every styling method reads colors through CurrentTheme, which builds one
 * RecorderState on first use and caches it in recorderState, so all controls share one palette.
 * Step labels are marked with an EmptyMarker tag so ApplyThemeToControls and ResizeStepLabels can
 * find them among the buttons in choiceFlowPanel. WireEvents creates the fonts and timers that
 * OnCanvasPaint and StartUpdateTimer rely on, and DisposeTimersAndFonts releases them and sets the
 * fields to null.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace vBot.Views
{
    public partial class ScriptRecorder : Form
    {
        /// <summary>
        /// Returns a new RecorderState with all 21 theme colors set: the dark branch sets
        /// useCustomColors to true and the light branch sets it to false. Most colors come from
        /// FromTable, and a few are Color.White directly.
        /// </summary>
        private static RecorderState BuildTheme(bool useDarkColors)
        {
            // Passes each of the three arguments through ConstantDecoder.fda before building the
            // color. Color.FromArgb throws ArgumentException if any resulting value lies outside 0
            // to 255, so every call below depends on fda returning a valid channel value.
            static Color FromTable(int red, int green, int blue)
            {
                return Color.FromArgb(ConstantDecoder.fda(red), ConstantDecoder.fda(green), ConstantDecoder.fda(blue));
            }

            if (useDarkColors)
            {
                var dark = new RecorderState();
                dark.useCustomColors = true;
                dark.ThemeColor01 = FromTable(38, 38, 38);
                dark.ThemeColor02 = FromTable(38, 38, 38);
                dark.ThemeColor03 = FromTable(36, 36, 36);
                dark.ThemeColor04 = FromTable(91, 91, 91);
                dark.ThemeColor05 = FromTable(56, 56, 56);
                dark.ThemeColor06 = FromTable(182, 182, 182);
                dark.ThemeColor07 = FromTable(47, 47, 47);
                dark.ThemeColor08 = FromTable(249, 111, 115);
                dark.ThemeColor09 = Color.White;
                dark.ThemeColor10 = FromTable(153, 191, 223);
                dark.ThemeColor11 = FromTable(109, 250, 154);
                dark.ThemeColor12 = FromTable(0, 0, 0);
                dark.ThemeColor13 = FromTable(34, 34, 34);
                dark.ThemeColor14 = FromTable(51, 51, 51);
                dark.ThemeColor15 = FromTable(85, 85, 85);
                dark.ThemeColor16 = FromTable(95, 42, 48);
                dark.ThemeColor17 = FromTable(81, 81, 81);
                dark.ThemeColor18 = FromTable(153, 191, 223);
                dark.ThemeColor19 = FromTable(251, 186, 102);
                dark.ThemeColor20 = FromTable(118, 213, 44);
                dark.ThemeColor21 = FromTable(149, 149, 149);
                return dark;
            }

            var light = new RecorderState();
            light.useCustomColors = false;
            light.ThemeColor01 = FromTable(252, 253, 231);
            light.ThemeColor02 = Color.White;
            light.ThemeColor03 = FromTable(254, 246, 253);
            light.ThemeColor04 = FromTable(255, 256, 257);
            light.ThemeColor05 = FromTable(36, 7, 82);
            light.ThemeColor06 = FromTable(120, 127, 139);
            light.ThemeColor07 = FromTable(176, 184, 195);
            light.ThemeColor08 = FromTable(258, 95, 99);
            light.ThemeColor09 = Color.White;
            light.ThemeColor10 = FromTable(86, 139, 259);
            light.ThemeColor11 = FromTable(7, 164, 121);
            light.ThemeColor12 = Color.White;
            light.ThemeColor13 = FromTable(260, 261, 262);
            light.ThemeColor14 = Color.White;
            light.ThemeColor15 = Color.White;
            light.ThemeColor16 = FromTable(263, 28, 264);
            light.ThemeColor17 = FromTable(56, 220, 231);
            light.ThemeColor18 = FromTable(86, 125, 259);
            light.ThemeColor19 = FromTable(178, 135, 72);
            light.ThemeColor20 = FromTable(26, 149, 118);
            light.ThemeColor21 = FromTable(176, 184, 195);
            return light;
        }

        /// <summary>
        /// The ??= assignment calls BuildTheme only while recorderState is null. The IsDarkMode
        /// value read on first access decides the palette, and later changes to that setting have
        /// no effect until recorderState is cleared.
        /// </summary>
        private RecorderState CurrentTheme
        {
            get
            {
                return recorderState ??= BuildTheme(vBot.Core.Theming.VBotThemeManager.IsDarkMode);
            }
        }

        /// <summary>
        /// Adds a fixed-height, non-autosized label to choiceFlowPanel. The flow break puts the
        /// next control on a new row. The first label gets a smaller top margin than later ones,
        /// which keeps later labels visually apart from the group above them.
        /// </summary>
        private Label AddStepLabel(string text, bool first)
        {
            var label = new Label();
            label.Text = text;
            // The EmptyMarker tag is how ApplyThemeToControls and ResizeStepLabels tell these
            // labels apart from other labels in the panel.
            label.Tag = new EmptyMarker();
            label.AutoSize = false;
            label.Height = ConstantDecoder.fda(72);
            // Uses the same formula as ResizeStepLabels, so change both together. For example, a
            // 300-wide panel gives a 292-wide label unless the fda(147) floor is larger.
            label.Width = Math.Max(ConstantDecoder.fda(147), choiceFlowPanel.Size.Width - 8);
            label.Margin = new Padding(ConstantDecoder.fda(4), first ? ConstantDecoder.fda(4) : ConstantDecoder.fda(24), ConstantDecoder.fda(4), ConstantDecoder.fda(3));
            label.Font = new Font(StringTable.fcu(49362), ConstantDecoder.fdc(13), FontStyle.Bold, GraphicsUnit.Point);
            label.ForeColor = CurrentTheme.ThemeColor07;
            label.BackColor = Color.Transparent;
            label.TextAlign = ContentAlignment.MiddleLeft;
            choiceFlowPanel.Controls.Add(label);
            choiceFlowPanel.SetFlowBreak(label, true);
            return label;
        }

        /// <summary>
        /// Pushes the cached palette onto the form and its containers. Inner panels and labels
        /// mostly use ThemeColor03, header and editor panels ThemeColor02, and the script area
        /// ThemeColor12.
        /// </summary>
        private void ApplyLayout()
        {
            var c = CurrentTheme;

            BackColor = c.ThemeColor01;
            ForeColor = c.ThemeColor05;
            headerPanel.BackColor = c.ThemeColor02;
            splitContainer.BackColor = c.ThemeColor04;
            splitContainer.Panel1.BackColor = c.ThemeColor03;
            splitContainer.Panel2.BackColor = c.ThemeColor02;
            searchPanel.BackColor = c.ThemeColor03;
            hintLabel.BackColor = c.ThemeColor03;
            hintLabel.ForeColor = c.ThemeColor06;
            searchBox.BackColor = c.ThemeColor14;
            searchBox.ForeColor = c.ThemeColor05;
            choiceFlowPanel.BackColor = c.ThemeColor03;
            countLabel.BackColor = c.ThemeColor03;
            countLabel.ForeColor = c.ThemeColor07;
            editorPanel.BackColor = c.ThemeColor02;
            contentPanel.BackColor = c.ThemeColor03;
            titleLabel.BackColor = c.ThemeColor03;
            titleLabel.ForeColor = c.ThemeColor06;
            footerPanel.BackColor = c.ThemeColor03;
            leftLabel.BackColor = c.ThemeColor03;
            leftLabel.ForeColor = c.ThemeColor06;
            captionLabel.BackColor = c.ThemeColor03;
            captionLabel.ForeColor = c.ThemeColor06;
            commentPanel.BackColor = c.ThemeColor12;
            bottomPanel.BackColor = c.ThemeColor13;
            scriptBox.BackColor = c.ThemeColor12;
            scriptBox.ForeColor = c.ThemeColor05;

            // Invalidate(true) repaints child controls as well. The explicit invalidates that
            // follow matter most for bottomPanel, which is drawn by OnCanvasPaint and only shows
            // new colors when it repaints.
            Invalidate(true);
            PerformLayout();
            contentPanel.Invalidate();
            footerPanel.Invalidate();
            bottomPanel.Invalidate();
        }

        /// <summary>
        /// Chooses the text and colors of addButton from IsRecording, and of insertButton from
        /// IsPaused, as two separate decisions. Call it again whenever either flag or
        /// insertButton.Enabled changes, because the colors depend on all three.
        /// </summary>
        private void UpdateButtons()
        {
            var c = CurrentTheme;

            if (IsRecording)
            {
                addButton.Text = string.Format(StringTable.fcu(49178), SlotHolder160.Translate(StringTable.fcu(49271)));
                // Passing ThemeColor08 as the back color makes StyleButton use the Shade-derived
                // hover and pressed colors instead of ThemeColor16 and ThemeColor17.
                StyleButton(addButton, c.ThemeColor08, c.ThemeColor09, c.ThemeColor08);
            }
            else
            {
                addButton.Text = string.Format(StringTable.fcu(49266), SlotHolder160.Translate(StringTable.fcu(49478)));
                StyleButton(addButton, c.ThemeColor15, c.ThemeColor08, c.ThemeColor04);
            }

            if (IsPaused)
            {
                // In the paused state, insertButton uses the same format string and translated
                // text as addButton does while recording.
                insertButton.Text = string.Format(StringTable.fcu(49178), SlotHolder160.Translate(StringTable.fcu(49271)));
                StyleButton(insertButton, c.ThemeColor15, c.ThemeColor08, c.ThemeColor04);
            }
            else
            {
                insertButton.Text = StringTable.fcu(49472);
                // When the button is disabled this picks ThemeColor07. StyleButton would also
                // force ThemeColor07 for a disabled button.
                StyleButton(insertButton, c.ThemeColor15, insertButton.Enabled ? c.ThemeColor11 : c.ThemeColor07, c.ThemeColor04);
            }

            StyleButton(closeButton, c.ThemeColor15, c.ThemeColor05, c.ThemeColor04);
            StyleButton(clearSearchButton, c.ThemeColor15, c.ThemeColor05, c.ThemeColor04);
            Invalidate(true);
        }

        /// <summary>
        /// Applies a flat, one-pixel-bordered look. A disabled button always gets ThemeColor07 as
        /// its foreground, whatever foreColor is passed.
        /// </summary>
        private void StyleButton(Button button, Color backColor, Color foreColor, Color borderColor)
        {
            var c = CurrentTheme;

            button.FlatStyle = FlatStyle.Flat;
            button.TabStop = false;
            button.BackColor = backColor;
            button.ForeColor = button.Enabled ? foreColor : c.ThemeColor07;
            button.FlatAppearance.BorderSize = 1;
            button.FlatAppearance.BorderColor = borderColor;
            // When the back color equals ThemeColor08, hover and pressed colors are computed by
            // Shade from that color, using fdc(14) for hover and the negation of fdc(15) for
            // pressed. Any other back color gets the fixed ThemeColor16 and ThemeColor17.
            button.FlatAppearance.MouseOverBackColor = backColor == c.ThemeColor08
                ? Shade(c.ThemeColor08, (int)ConstantDecoder.fdc(14))
                : c.ThemeColor16;
            button.FlatAppearance.MouseDownBackColor = backColor == c.ThemeColor08
                ? Shade(c.ThemeColor08, -(int)ConstantDecoder.fdc(15))
                : c.ThemeColor17;
        }

        /// <summary>
        /// Restyles existing step controls after a theme change. Buttons go through
        /// StyleStepButton, labels tagged with EmptyMarker get new colors, and other controls are
        /// left as they are.
        /// </summary>
        private void ApplyThemeToControls()
        {
            var c = CurrentTheme;

            foreach (Control ctrl in choiceFlowPanel.Controls)
            {
                if (ctrl is Button button)
                {
                    StyleStepButton(button);
                    continue;
                }

                if (ctrl is Label label && label.Tag is EmptyMarker)
                {
                    label.ForeColor = c.ThemeColor07;
                    label.BackColor = Color.Transparent;
                }
            }
        }

        /// <summary>
        /// Gives step buttons the same flat look as StyleButton but with fixed colors. Unlike
        /// StyleButton, it does not check Enabled.
        /// </summary>
        private void StyleStepButton(Button button)
        {
            var c = CurrentTheme;

            button.FlatStyle = FlatStyle.Flat;
            button.TabStop = false;
            button.BackColor = c.ThemeColor15;
            button.ForeColor = c.ThemeColor05;
            button.FlatAppearance.BorderSize = 1;
            button.FlatAppearance.BorderColor = c.ThemeColor04;
            button.FlatAppearance.MouseOverBackColor = c.ThemeColor16;
            button.FlatAppearance.MouseDownBackColor = c.ThemeColor17;
        }

        /// <summary>
        /// Call once before the form paints or starts timers: OnCanvasPaint reads labelFont.Height,
        /// and StartUpdateTimer does nothing while refreshTimer is null. A second call would
        /// subscribe every handler again.
        /// </summary>
        private void WireEvents()
        {
            labelFont = new Font(StringTable.fcu(49679), ConstantDecoder.fdc(16), FontStyle.Regular, GraphicsUnit.Point);
            // The bold font is derived from whatever font scriptBox has at this moment.
            boldFont = new Font(scriptBox.Font, FontStyle.Bold);

            refreshTimer = new Timer { Interval = ConstantDecoder.fda(202) };
            refreshTimer.Tick += new EventHandler(OnFormClosing);

            pollTimer = new Timer { Interval = ConstantDecoder.fda(225) };
            pollTimer.Tick += new EventHandler(OnFormShown);

            bottomPanel.Paint += new PaintEventHandler(OnCanvasPaint);

            scriptBox.TextChanged += new EventHandler(OnKeyCommand);
            scriptBox.VScroll += new EventHandler(OnResizeRefresh);
            scriptBox.SelectionChanged += new EventHandler(OnClearScript);
            scriptBox.Resize += new EventHandler(OnLayoutRefresh);
            scriptBox.FontChanged += new EventHandler(OnFontChanged);
            choiceFlowPanel.Resize += new EventHandler(OnHelpRequested);
        }

        /// <summary>
        /// Applies the width formula from AddStepLabel to every tagged label, so labels track the
        /// panel width after it changes.
        /// </summary>
        private void ResizeStepLabels()
        {
            int width = Math.Max(ConstantDecoder.fda(147), choiceFlowPanel.Size.Width - 8);

            foreach (Control ctrl in choiceFlowPanel.Controls)
            {
                if (ctrl is Label label && label.Tag is EmptyMarker)
                {
                    label.Width = width;
                }
            }
        }

        /// <summary>
        /// Stops each timer before disposing it and sets each field to null. A repeated call
        /// therefore skips everything through the null-conditional calls, and StartUpdateTimer
        /// returns early afterwards.
        /// </summary>
        private void DisposeTimersAndFonts()
        {
            refreshTimer?.Stop();
            refreshTimer?.Dispose();
            refreshTimer = null;

            pollTimer?.Stop();
            pollTimer?.Dispose();
            pollTimer = null;

            labelFont?.Dispose();
            labelFont = null;

            boldFont?.Dispose();
            boldFont = null;
        }

        /// <summary>
        /// Draws the gutter by clearing it, drawing its right border, and then drawing a
        /// right-aligned number for each visible script line. The line holding the caret is drawn
        /// in ThemeColor08, and other lines in ThemeColor07.
        /// </summary>
        private void OnCanvasPaint(object sender, PaintEventArgs e)
        {
            var c = CurrentTheme;
            Graphics gfx = e.Graphics;
            gfx.Clear(c.ThemeColor13);

            using (var pen = new Pen(c.ThemeColor04))
            {
                gfx.DrawLine(pen, bottomPanel.Right - 1, 0, bottomPanel.Right - 1, bottomPanel.Bottom);
            }

            // The position queries below need a live window handle, so without one only the
            // background and border are drawn.
            if (scriptBox == null || scriptBox.IsDisposed || !scriptBox.IsHandleCreated)
            {
                return;
            }

            // Math.Max keeps an empty script box numbered 1.
            int lineCount = Math.Max(1, scriptBox.Lines.Length);
            // The character at client point (1,1) identifies the topmost visible line, so the
            // numbering follows scrolling.
            int firstLine = scriptBox.GetLineFromCharIndex(scriptBox.GetCharIndexFromPosition(new Point(1, 1)));
            int currentLine = scriptBox.GetLineFromCharIndex(scriptBox.SelectionStart);

            for (int line = firstLine; line < lineCount; line++)
            {
                int charIndex = scriptBox.GetFirstCharIndexFromLine(line);
                // GetFirstCharIndexFromLine returns -1 for a line past the end of the text, which
                // ends the loop.
                if (charIndex < 0)
                {
                    break;
                }

                Point position = scriptBox.GetPositionFromCharIndex(charIndex);
                // Stops once a line starts below the panel, so only visible lines are drawn.
                if (position.Y > bottomPanel.Bottom)
                {
                    break;
                }

                // The rectangle ends 7 pixels left of the panel's right edge, so right-aligned
                // numbers stop just short of the border line drawn above.
                var bounds = new Rectangle(0, position.Y, bottomPanel.Right - 7, labelFont.Height + ConstantDecoder.fda(4));
                TextRenderer.DrawText(gfx, (line + 1).ToString(), labelFont, bounds,
                    line == currentLine ? c.ThemeColor08 : c.ThemeColor07,
                    TextFormatFlags.Right | TextFormatFlags.NoPadding);
            }
        }

        /// <summary>
        /// Stop followed by Start restarts the countdown. A burst of calls therefore produces one
        /// Tick, one interval after the last call, and nothing happens once closing has begun.
        /// </summary>
        private void StartUpdateTimer()
        {
            if (isClosing || refreshTimer == null)
            {
                return;
            }

            refreshTimer.Stop();
            refreshTimer.Start();
        }

        /// <summary>
        /// Returns true only when every character is a digit or one of the three characters
        /// compared below, and at least one digit appears. An empty string, or one made only of
        /// those three characters, returns false.
        /// </summary>
        private static bool IsTimeText(string text)
        {
            bool hasDigit = false;
            string value = text;

            for (int index = 0; index < value.Length; index++)
            {
                char ch = value[index];
                if (char.IsDigit(ch))
                {
                    hasDigit = true;
                }
                else if (ch != ConstantDecoder.fda(85) && ch != ConstantDecoder.fda(58) && ch != ConstantDecoder.fda(84))
                {
                    return false;
                }
            }

            return hasDigit;
        }

        /// <summary>
        /// Shows recording, then paused, then idle, with that priority, and each message includes
        /// CommandCount. Only the recording text adds the time since lastUpdate, and that time
        /// advances only when this method is called again.
        /// </summary>
        private void UpdateStatusLabel()
        {
            if (statusLabel == null || statusLabel.IsDisposed)
            {
                return;
            }

            var c = CurrentTheme;
            int count = CommandCount;

            if (IsRecording)
            {
                TimeSpan elapsed = DateTime.Now - lastUpdate;
                statusLabel.Text = StringTable.fcu(50337)
                    + SlotHolder160.Translate(StringTable.fcu(50367))
                    + StringTable.fcu(50309)
                    + elapsed.ToString(StringTable.fcu(50307))
                    + StringTable.fcu(50316)
                    + count
                    + StringTable.fcu(50417);
                statusLabel.ForeColor = c.ThemeColor08;
                return;
            }

            if (IsPaused)
            {
                statusLabel.Text = StringTable.fcu(50426)
                    + SlotHolder160.Translate(StringTable.fcu(50373))
                    + StringTable.fcu(50316)
                    + count
                    + StringTable.fcu(50417);
                statusLabel.ForeColor = c.ThemeColor11;
                return;
            }

            statusLabel.Text = StringTable.fcu(50381)
                + SlotHolder160.Translate(StringTable.fcu(50376))
                + StringTable.fcu(50316)
                + count
                + StringTable.fcu(50417);
            statusLabel.ForeColor = c.ThemeColor06;
        }

        private void UpdateLineCountLabel()
        {
            if (leftLabel == null || leftLabel.IsDisposed)
            {
                return;
            }

            string[] lines = scriptBox.Lines;
            // The ??= stores the IsMoveCommand delegate in CommandSelectorCache.TextFilter on
            // first use and reuses it afterwards. An empty box has no lines, so moveCount is 0.
            int moveCount = lines.Count(CommandSelectorCache.TextFilter ??= CommandSelectorCache.Instance.IsMoveCommand);

            leftLabel.Text = CommandCount.ToString()
                + StringTable.fcu(50211)
                + moveCount
                + StringTable.fcu(50216);
            Invalidate(true);
        }

        private void UpdatePositionLabel()
        {
            if (captionLabel == null || captionLabel.IsDisposed)
            {
                return;
            }

            int line = scriptBox.GetLineFromCharIndex(scriptBox.SelectionStart);
            int column = scriptBox.SelectionStart - scriptBox.GetFirstCharIndexFromLine(line);

            captionLabel.Text = StringTable.fcu(50237)
                + (line + 1)
                + StringTable.fcu(50233)
                + (column + 1);
        }
    }
}
