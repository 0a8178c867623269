/*
 * Paints WinForms windows and controls in a fixed dark palette, turning native theming off and
 * owner-drawing the parts the framework does not recolour. Callers enter through ApplyDark,
 * ApplyIfDark or ApplyIfDarkChrome. ApplyDarkRecursive walks the control tree,
 * ApplyDarkToSingleControl picks a treatment per control type, and a ControlAdded hook sends
 * children added later down the same path. Per-control state lives in static
 * ConditionalWeakTables: an epoch number that stops repeat theming until InvalidateThemingCache
 * bumps it, and NativeWindow subclasses that intercept paint and notification messages for tab
 * controls, combo boxes, list views and list-view headers. Paint and draw handlers read the Dark
 * palette directly and check IsDarkMode, which rereads configuration on every access.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace vBot.Core.Theming
{
    public static partial class VBotThemeManager
    {
        public const string ModeConfigKey = "vBot.Theme.Mode";
        /// <summary>
        /// The only palette defined here; CurrentPalette and every paint handler use it, so
        /// changing a colour here changes all themed controls. All colours are opaque; PrimaryText
        /// is the named colour Gainsboro.
        /// </summary>
        public static readonly VBotThemePalette Dark = new VBotThemePalette
        {
            WindowBackground = Color.FromArgb(32, 32, 32),
            PanelBackground = Color.FromArgb(32, 32, 32),
            InputBackground = Color.FromArgb(24, 24, 24),
            MenuBackground = Color.FromArgb(38, 38, 38),
            CardSurface = Color.FromArgb(30, 30, 30),
            ButtonBackground = Color.FromArgb(50, 50, 50),
            SelectionBackground = Color.FromArgb(42, 42, 42),
            Surface = Color.FromArgb(45, 45, 45),
            Border = Color.FromArgb(90, 90, 90),
            BorderStrong = Color.FromArgb(110, 110, 110),
            MutedText = Color.FromArgb(150, 150, 150),
            DangerText = Color.FromArgb(220, 90, 90),
            SuccessText = Color.FromArgb(60, 150, 120),
            PrimaryText = Color.Gainsboro,
            GlassAccent = Color.FromArgb(75, 160, 230),
            IsDarkTheme = true,
        };

        /// <summary>
        /// DWM window-attribute identifiers passed to DwmSetWindowAttribute when colouring a form's
        /// title bar; the border, caption and text identifiers follow below.
        /// </summary>
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;
        /// <summary>
        /// Forms that already carry the title-bar HandleCreated and Disposed handlers; Add
        /// returning false is what stops those handlers being attached twice. A form leaves the set
        /// on Disposed, so the set holds a strong reference to each form until then.
        /// </summary>
        private static readonly HashSet<Form> _darkTitleBarForms = new HashSet<Form>();
        private const int DWMWA_BORDER_COLOR = 34;
        private const int DWMWA_CAPTION_COLOR = 35;
        private const int DWMWA_TEXT_COLOR = 36;
        /// <summary>
        /// Window-message and list-view message identifiers used by the NativeWindow hooks and
        /// SendMessage calls below; for WM_ERASEBKGND the device context arrives in WParam.
        /// </summary>
        private const int TCM_ADJUSTRECT = 0x1328;
        private const int LVM_GETHEADER = 0x101F;
        private const int LVM_SETGROUPMETRICS = 0x109B;
        private const uint LVGMF_TEXTCOLOR = 0x00000004;
        private const int WM_PAINT = 15;
        private const int WM_ERASEBKGND = 20;
        /// <summary>
        /// One hook object per control. ConditionalWeakTable holds its keys weakly, so an entry
        /// goes away with its control instead of keeping it alive, and TryGetValue before Add
        /// prevents a second hook when a control is themed again.
        /// </summary>
        private static readonly ConditionalWeakTable<Control, BorderlessTabNativeWindow> BorderlessTabHooks = new ConditionalWeakTable<Control, BorderlessTabNativeWindow>();
        private static readonly ConditionalWeakTable<Control, DarkComboBoxNativeWindow> DarkComboBoxHooks = new ConditionalWeakTable<Control, DarkComboBoxNativeWindow>();
        private static readonly ConditionalWeakTable<Control, DarkListViewNativeWindow> DarkListViewHooks = new ConditionalWeakTable<Control, DarkListViewNativeWindow>();
        private static readonly ConditionalWeakTable<Control, DarkListViewHeaderNativeWindow> DarkListViewHeaderHooks = new ConditionalWeakTable<Control, DarkListViewHeaderNativeWindow>();
        /// <summary>
        /// Global theming generation. A control counts as themed only while its stored epoch equals
        /// this value, so incrementing it makes every control eligible again on the next pass.
        /// </summary>
        private static int _themingEpoch;
        /// <summary>
        /// Per-control epoch written by MarkThemed; BoxedInt lets the stored value be changed in
        /// place, since ConditionalWeakTable.Add throws for a key that already exists.
        /// </summary>
        private static readonly ConditionalWeakTable<Control, BoxedInt> ThemedEpochs = new ConditionalWeakTable<Control, BoxedInt>();

        /// <summary>
        /// Sets one DWM attribute on a window; the value is passed by reference with its byte size.
        /// Every caller here ignores the returned HRESULT.
        /// </summary>
        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        /// <summary>
        /// Sets or clears the visual-style theme of one window: empty strings turn visual styles
        /// off, while a class name such as DarkMode_Explorer selects that theme.
        /// </summary>
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);

        /// <summary>
        /// Plain overload used for LVM_GETHEADER, where both parameters are zero and the result is
        /// the header window handle.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Overload that marshals a ListViewGroupMetrics by reference for LVM_SETGROUPMETRICS.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref ListViewGroupMetrics lParam);

        /// <summary>
        /// Rereads configuration on every get; the mode is not cached.
        /// </summary>
        public static VBotThemeMode CurrentMode
        {
            get { return GetConfiguredMode(); }
        }

        public static bool IsDarkMode
        {
            get { return CurrentMode == VBotThemeMode.Dark; }
        }

        /// <summary>
        /// Returns Dark whatever the configured mode is.
        /// </summary>
        public static VBotThemePalette CurrentPalette
        {
            get { return Dark; }
        }

        /// <summary>
        /// Interlocked keeps the increment atomic; IsAlreadyThemed and MarkThemed read the field
        /// plainly.
        /// </summary>
        public static void InvalidateThemingCache()
        {
            System.Threading.Interlocked.Increment(ref _themingEpoch);
        }

        /// <summary>
        /// True only when the control has an entry and that entry matches the current epoch.
        /// Example: a control marked at epoch 3, with the cache since invalidated to 4, returns
        /// false and is themed again.
        /// </summary>
        private static bool IsAlreadyThemed(Control control)
        {
            BoxedInt epoch;
            return ThemedEpochs.TryGetValue(control, out epoch) && epoch.Value == _themingEpoch;
        }

        /// <summary>
        /// Updates the existing box in place or adds a new one; calling Add for a key already
        /// present would throw, hence the TryGetValue branch.
        /// </summary>
        private static void MarkThemed(Control control)
        {
            BoxedInt epoch;
            if (ThemedEpochs.TryGetValue(control, out epoch))
                epoch.Value = _themingEpoch;
            else
                ThemedEpochs.Add(control, new BoxedInt { Value = _themingEpoch });
        }

        /// <summary>
        /// "DarkMode" or "Dark" in any letter case selects Dark; every other value, including null
        /// or "LightMode", selects Light. "DarkMode" is passed as the second argument of Get.
        /// </summary>
        public static VBotThemeMode GetConfiguredMode()
        {
            string configuredMode = GlobalConfig.Get<string>("AppTheme", "DarkMode");
            return string.Equals(configuredMode, "DarkMode", StringComparison.OrdinalIgnoreCase) || string.Equals(configuredMode, "Dark", StringComparison.OrdinalIgnoreCase)
                       ? VBotThemeMode.Dark
                       : VBotThemeMode.Light;
        }

        /// <summary>
        /// The mode is stored first and the epoch bumped before ThemeForms is called, so controls
        /// themed earlier are no longer skipped by the epoch check during that pass.
        /// </summary>
        public static void SetConfiguredMode(VBotThemeMode mode)
        {
            GlobalConfig.Set<string>("AppTheme", mode == VBotThemeMode.Dark ? "DarkMode" : "LightMode");

            GlobalConfig.Set<bool>("ForceBarsRefresh", false);
            InvalidateThemingCache();
            ThemeForms();
        }

        /// <summary>
        /// Dark-mode-gated entry point for a whole control tree; in light mode it does nothing, and
        /// it never undoes earlier dark styling.
        /// </summary>
        public static void ApplyIfDark(Control control)
        {
            if (!IsDarkMode || control == null || control.IsDisposed)
                return;

            ApplyDark(control);
        }

        /// <summary>
        /// Themes whatever the configured mode is. A fresh visited set per call means cycle
        /// protection lasts only for this walk; the epoch check is what stops repeated work across
        /// calls.
        /// </summary>
        public static void ApplyDark(Control control)
        {
            if (control == null || control.IsDisposed)
                return;

            var visited = new HashSet<Control>();
            ApplyDarkRecursive(control, Dark, visited);
        }

        /// <summary>
        /// Applies the per-type treatment to this control alone: no walk into children and no epoch
        /// mark, so a later ApplyDark still processes it. Exceptions are swallowed.
        /// </summary>
        public static void ApplyIfDarkChrome(Control control)
        {
            if (!IsDarkMode || control == null || control.IsDisposed)
                return;

            try
            {
                ApplyDarkToSingleControl(control, Dark);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the dark title-bar attributes now if the form has a window handle, and again on
        /// every later handle creation, because DWM attributes belong to the native window and do
        /// not carry over to a re-created handle.
        /// </summary>
        public static void ApplyDarkTitleBar(Form form)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return; // dwmapi/uxtheme exist only on Windows
            if (form == null || form.IsDisposed)
                return;

            // Checks IsDarkMode when it runs, not when it was registered, so a handle created
            // after switching to light mode gets no dark attributes. Caption and border both use
            // WindowBackground so the frame blends with the client area.
            void ApplyTitleBarColors()
            {
                if (!IsDarkMode || form.IsDisposed)
                    return;

                // A value of 1 turns immersive dark mode on for the caption buttons and frame.
                int enabled = 1;
                DwmSetWindowAttribute(form.Handle, DWMWA_USE_IMMERSIVE_DARK_MODE, ref enabled, sizeof(int));

                int caption = ToColorRef(Dark.WindowBackground);
                DwmSetWindowAttribute(form.Handle, DWMWA_CAPTION_COLOR, ref caption, sizeof(int));

                int text = ToColorRef(Dark.PrimaryText);
                DwmSetWindowAttribute(form.Handle, DWMWA_TEXT_COLOR, ref text, sizeof(int));

                int border = ToColorRef(Dark.WindowBackground);
                DwmSetWindowAttribute(form.Handle, DWMWA_BORDER_COLOR, ref border, sizeof(int));
            }

            try
            {
                // The handlers are attached only the first time a form is seen; later calls fall
                // through to the immediate apply.
                if (_darkTitleBarForms.Add(form))
                {
                    form.HandleCreated += (sender, e) => ApplyTitleBarColors();
                    form.Disposed += (sender, e) => _darkTitleBarForms.Remove(form);
                }

                // Reading form.Handle without a handle would create one; waiting for HandleCreated
                // avoids forcing creation here.
                if (form.IsHandleCreated)
                {
                    ApplyTitleBarColors();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Packs a Color into a Win32 COLORREF (0x00BBGGRR), dropping alpha. Example: GlassAccent
        /// (75,160,230) gives 75 | 160&lt;&lt;8 | 230&lt;&lt;16 = 15114315.
        /// </summary>
        private static int ToColorRef(Color color)
        {
            return color.R | (color.G << 8) | (color.B << 16);
        }

        /// <summary>
        /// Depth-first walk that themes a parent before its children. The visited set stops a
        /// control being processed twice in one walk. The epoch check skips controls themed since
        /// the last invalidation, and when it returns early the whole subtree below is skipped as
        /// well.
        /// </summary>
        private static void ApplyDarkRecursive(Control control, VBotThemePalette theme, HashSet<Control> visited)
        {
            if (control == null || control.IsDisposed || !visited.Add(control))
                return;

            if (IsAlreadyThemed(control))
                return;

            // A failure while styling one control is swallowed so the walk goes on; the control is
            // still marked themed and is not retried until the epoch changes.
            try
            {
                ApplyDarkToSingleControl(control, theme);
            }
            catch
            {
            }
            MarkThemed(control);

            // Children are copied to an array first because theming can add or remove controls,
            // which would break enumeration of the live collection; if reading the collection
            // throws, this branch of the tree is abandoned.
            Control[] children;
            try
            {
                children = control.Controls.Cast<Control>().ToArray();
            }
            catch
            {
                return;
            }

            foreach (Control child in children)
            {
                ApplyDarkRecursive(child, theme, visited);
            }
        }

        /// <summary>
        /// Visual styles are switched off first so the colours set below are not overridden by the
        /// native theme. Some branches then apply the DarkMode_Explorer theme, which wins because
        /// it is set later, or its HandleCreated handler is subscribed later and so runs later.
        /// Branch order matters where types inherit: TabPage comes before Panel, LinkLabel before
        /// Label, and MenuStrip, StatusStrip and ContextMenuStrip before ToolStrip.
        /// </summary>
        private static void ApplyDarkToSingleControl(Control control, VBotThemePalette theme)
        {
            DisableVisualStyles(control);

            if (control is Form form)
            {
                form.BackColor = theme.WindowBackground;
                form.ForeColor = theme.PrimaryText;
                ApplyDarkTitleBar(form);
            }
            else if (control is SplitContainer split)
            {
                // The container's own BackColor shows only in the splitter gap, so the Border
                // colour is used there while both panels get the panel background.
                split.BackColor = theme.Border;
                split.Panel1.BackColor = theme.PanelBackground;
                split.Panel2.BackColor = theme.PanelBackground;
                split.Panel1.ForeColor = theme.PrimaryText;
                split.Panel2.ForeColor = theme.PrimaryText;
                split.ForeColor = theme.PrimaryText;
            }
            else if (control is TabControl tabControl)
            {
                tabControl.BackColor = theme.PanelBackground;
                tabControl.ForeColor = theme.PrimaryText;
                // Flat buttons plus owner drawing let TabControl_DrawItem paint each header, and
                // MakeTabControlBorderless repaints the whole strip after every native paint. The
                // -= before += keeps exactly one subscription however often the control is themed.
                tabControl.Appearance = TabAppearance.FlatButtons;
                tabControl.DrawMode = TabDrawMode.OwnerDrawFixed;
                tabControl.DrawItem -= TabControl_DrawItem;
                tabControl.DrawItem += TabControl_DrawItem;
                EnableUserPaint(tabControl);
                MakeTabControlBorderless(tabControl);
                TrySetExplorerTheme(tabControl);
            }
            else if (control is TabPage page)
            {
                // UseVisualStyleBackColor has to be false, or the page paints the visual-style
                // background and ignores BackColor.
                page.UseVisualStyleBackColor = false;
                page.BackColor = theme.PanelBackground;
                page.ForeColor = theme.PrimaryText;
                EnableDoubleBuffering(page);
            }
            else if (control is Button button)
            {
                ApplyButton(button, theme);
            }
            else if (control is TextBox textBox)
            {
                textBox.BackColor = theme.InputBackground;
                // Disabled inputs get MutedText. The colour is fixed at theming time, so a later
                // change to Enabled shows only after the control is themed again; only buttons
                // re-theme on EnabledChanged.
                textBox.ForeColor = textBox.Enabled ? theme.PrimaryText : theme.MutedText;
                textBox.BorderStyle = BorderStyle.FixedSingle;
                EnableDoubleBuffering(textBox);
            }
            else if (control is RichTextBox richTextBox)
            {
                richTextBox.BackColor = theme.InputBackground;
                richTextBox.ForeColor = richTextBox.Enabled ? theme.PrimaryText : theme.MutedText;
                richTextBox.BorderStyle = BorderStyle.None;
                EnableDoubleBuffering(richTextBox);
            }
            else if (control is ComboBox comboBox)
            {
                comboBox.BackColor = theme.InputBackground;
                comboBox.ForeColor = comboBox.Enabled ? theme.PrimaryText : theme.MutedText;
                comboBox.FlatStyle = FlatStyle.Flat;
                ApplyDarkComboBox(comboBox, theme);
            }
            else if (control is ListBox listBox)
            {
                listBox.BackColor = theme.InputBackground;
                listBox.ForeColor = listBox.Enabled ? theme.PrimaryText : theme.MutedText;
                EnableDoubleBuffering(listBox);
            }
            else if (control is ListView listView)
            {
                ApplyDarkListView(listView, theme);
            }
            else if (control is TreeView treeView)
            {
                // TreeView uses Surface (45,45,45) instead of InputBackground (24,24,24), so it
                // reads a little lighter than text inputs.
                treeView.BackColor = theme.Surface;
                treeView.ForeColor = theme.PrimaryText;
                treeView.BorderStyle = BorderStyle.None;
                EnableUserPaint(treeView);
                TrySetExplorerTheme(treeView);
            }
            else if (control is DataGridView dataGridView)
            {
                ApplyDarkDataGridView(dataGridView, theme);
                EnableDoubleBuffering(dataGridView);
            }
            else if (control is PropertyGrid propertyGrid)
            {
                ApplyPropertyGrid(propertyGrid, theme);
                EnableDoubleBuffering(propertyGrid);
            }
            else if (control is NumericUpDown numericUpDown)
            {
                numericUpDown.BackColor = theme.InputBackground;
                numericUpDown.ForeColor = numericUpDown.Enabled ? theme.PrimaryText : theme.MutedText;
                EnableDoubleBuffering(numericUpDown);
            }
            else if (control is ProgressBar progressBar)
            {
                progressBar.BackColor = theme.InputBackground;
                progressBar.ForeColor = theme.GlassAccent;
                ApplyDarkScrollbars(progressBar);
            }
            else if (control is DateTimePicker dateTimePicker)
            {
                // Only the drop-down calendar colours change here; a DateTimePicker never reaches
                // the generic BackColor/ForeColor branch.
                dateTimePicker.CalendarMonthBackground = theme.InputBackground;
                dateTimePicker.CalendarForeColor = theme.PrimaryText;
                dateTimePicker.CalendarTitleBackColor = theme.MenuBackground;
                dateTimePicker.CalendarTitleForeColor = theme.PrimaryText;
            }
            else if (control is CheckBox checkBox)
            {
                ApplyToggleControl(checkBox, theme);
            }
            else if (control is RadioButton radioButton)
            {
                ApplyToggleControl(radioButton, theme);
            }
            else if (control is LinkLabel linkLabel)
            {
                // LinkLabel derives from Label, so it must be tested first. Links keep the accent
                // colour whether visited or not, and turn PrimaryText while being clicked.
                linkLabel.BackColor = theme.PanelBackground;
                linkLabel.ForeColor = theme.GlassAccent;
                linkLabel.LinkColor = theme.GlassAccent;
                linkLabel.VisitedLinkColor = theme.GlassAccent;
                linkLabel.ActiveLinkColor = theme.PrimaryText;
            }
            else if (control is Label label)
            {
                // Enabled labels keep meaningful designer colours (greens, reds, blues) through
                // AdjustForeground; disabled labels are forced to MutedText.
                label.BackColor = theme.PanelBackground;
                if (!label.Enabled)
                {
                    label.UseMnemonic = true;
                    label.ForeColor = theme.MutedText;
                }
                else
                {
                    label.ForeColor = AdjustForeground(label.ForeColor, theme);
                }
            }
            else if (control is GroupBox groupBox)
            {
                groupBox.BackColor = theme.PanelBackground;
                groupBox.ForeColor = theme.PrimaryText;
                // This Paint handler replaces the default frame with one drawn in the palette's
                // Border colour.
                groupBox.Paint -= GroupBox_Paint;
                groupBox.Paint += GroupBox_Paint;
            }
            else if (control is MenuStrip menuStrip)
            {
                // The strip types share one treatment; the plain ToolStrip test comes last because
                // the other three derive from it.
                ApplyToolStrip(menuStrip, theme);
            }
            else if (control is StatusStrip statusStrip)
            {
                ApplyToolStrip(statusStrip, theme);
            }
            else if (control is ContextMenuStrip contextMenuStrip)
            {
                ApplyToolStrip(contextMenuStrip, theme);
            }
            else if (control is ToolStrip toolStrip)
            {
                ApplyToolStrip(toolStrip, theme);
            }
            else if (control is PictureBox pictureBox)
            {
                pictureBox.BackColor = theme.PanelBackground;
            }
            else if (control is Panel panel)
            {
                // Layout panels such as FlowLayoutPanel land here too; TabPage never does, because
                // its branch comes first.
                panel.BackColor = theme.PanelBackground;
                panel.ForeColor = theme.PrimaryText;
                EnableDoubleBuffering(panel);
            }
            else if (control is UserControl)
            {
                // Reached only when no more specific type matched above.
                control.BackColor = theme.PanelBackground;
                control.ForeColor = theme.PrimaryText;
                EnableDoubleBuffering(control);
            }
            else if (control is ScrollBar)
            {
                // Scroll bars keep native drawing, under the dark Explorer theme, instead of
                // having colour properties set.
                TrySetExplorerTheme(control);
            }
            else
            {
                // Any other control type gets the panel colours.
                control.BackColor = theme.PanelBackground;
                control.ForeColor = theme.PrimaryText;
            }

            // Every themed control, container or not, listens for ControlAdded, so children added
            // later are themed too.
            HookDarkControlEvents(control);
        }

        private static void HookDarkControlEvents(Control control)
        {
            if (control == null || control.IsDisposed)
                return;

            // The -= then += pair makes the subscription idempotent.
            control.ControlAdded -= Control_ControlAdded;
            control.ControlAdded += Control_ControlAdded;
        }

        /// <summary>
        /// Called by ApplyToggleControl before it resubscribes the Paint handler;
        /// ApplyDarkToSingleControl re-adds ControlAdded at its end, so a toggle ends up with one
        /// of each handler.
        /// </summary>
        private static void UnhookDarkControlEvents(Control control)
        {
            if (control == null || control.IsDisposed)
                return;

            control.ControlAdded -= Control_ControlAdded;
            CheckBox checkBox = control as CheckBox;
            if (checkBox != null)
            {
                checkBox.Paint -= ToggleButton_Paint;
            }
            RadioButton radioButton = control as RadioButton;
            if (radioButton != null)
            {
                radioButton.Paint -= ToggleButton_Paint;
            }
        }

        /// <summary>
        /// Runs ApplyDark on the new child and its subtree. Exceptions are swallowed so a theming
        /// error does not propagate out of the ControlAdded event, and the epoch check lets an
        /// already-themed child pass through cheaply.
        /// </summary>
        private static void Control_ControlAdded(object sender, ControlEventArgs e)
        {
            if (!IsDarkMode || e.Control == null || e.Control.IsDisposed)
                return;

            try
            {
                ApplyDark(e.Control);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A button whose BackColor already looks meaningful (red, green or blue) keeps it, with
        /// white text and lighter and darker hover and press shades; any other button gets the
        /// neutral button colours. Example: BackColor (200,50,50) counts as semantic, so hover uses
        /// ControlPaint.Light of it.
        /// </summary>
        private static void ApplyButton(Button button, VBotThemePalette theme)
        {
            // Computed before any assignment because BackColor is replaced below. Once replaced
            // with ButtonBackground (50,50,50), later calls classify the button as not semantic as
            // well.
            bool isSemantic = IsSemanticBackColor(button.BackColor);
            button.FlatStyle = FlatStyle.Flat;
            button.UseVisualStyleBackColor = false;
            button.BackColor = isSemantic ? button.BackColor : theme.ButtonBackground;
            button.ForeColor = button.Enabled ? (isSemantic ? Color.White : theme.PrimaryText) : theme.MutedText;
            button.FlatAppearance.BorderColor = isSemantic ? button.BackColor : theme.BorderStrong;
            button.FlatAppearance.MouseDownBackColor = isSemantic ? ControlPaint.Dark(button.BackColor) : Color.FromArgb(60, 60, 60);
            button.FlatAppearance.MouseOverBackColor = isSemantic ? ControlPaint.Light(button.BackColor) : Color.FromArgb(44, 44, 44);

            // Re-runs on EnabledChanged so the text switches between PrimaryText and MutedText.
            button.EnabledChanged -= Button_EnabledChanged;
            button.EnabledChanged += Button_EnabledChanged;
        }

        /// <summary>
        /// Flattens a CheckBox or RadioButton to the panel colour with no border and no hover
        /// change, then relies on ToggleButton_Paint to draw the glyph and text over the whole
        /// client area. Sizing happens first so the custom glyph and the text have room.
        /// </summary>
        private static void ApplyToggleControl(ButtonBase toggle, VBotThemePalette theme)
        {
            if (toggle == null || toggle.IsDisposed)
                return;

            EnsureToggleMinimumSize(toggle);
            toggle.FlatStyle = FlatStyle.Flat;
            toggle.BackColor = theme.PanelBackground;
            toggle.ForeColor = toggle.Enabled ? AdjustForeground(toggle.ForeColor, theme) : theme.MutedText;
            toggle.UseVisualStyleBackColor = false;
            toggle.FlatAppearance.BorderSize = 0;
            toggle.FlatAppearance.BorderColor = theme.PanelBackground;
            toggle.FlatAppearance.CheckedBackColor = theme.PanelBackground;
            toggle.FlatAppearance.MouseDownBackColor = theme.PanelBackground;
            toggle.FlatAppearance.MouseOverBackColor = theme.PanelBackground;
            // Clears earlier handlers so the Paint handler below ends up attached once.
            UnhookDarkControlEvents(toggle);

            var checkbox = toggle as CheckBox;
            if (checkbox != null)
            {
                checkbox.Paint -= ToggleButton_Paint;
                checkbox.Paint += ToggleButton_Paint;
            }
            else
            {
                var radioButton = toggle as RadioButton;
                if (radioButton != null)
                {
                    radioButton.Paint -= ToggleButton_Paint;
                    radioButton.Paint += ToggleButton_Paint;
                }
            }
            toggle.Invalidate();
        }

        /// <summary>
        /// Checks IsDarkMode when the event fires, so in light mode a button keeps whatever colours
        /// it was left with.
        /// </summary>
        private static void Button_EnabledChanged(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if (button != null && IsDarkMode)
                ApplyButton(button, Dark);
        }

        /// <summary>
        /// Only DropDownList combos with Normal draw mode are switched to owner drawing; editable
        /// styles, and combos a caller already owner-draws, keep their own item painting. Every
        /// combo gets a DarkComboBoxNativeWindow, which repaints the closed box after native
        /// painting.
        /// </summary>
        private static void ApplyDarkComboBox(ComboBox comboBox, VBotThemePalette theme)
        {
            if (comboBox == null || comboBox.IsDisposed)
                return;

            if (comboBox.DropDownStyle == ComboBoxStyle.DropDownList)
            {
                if (comboBox.DrawMode == DrawMode.Normal)
                {
                    comboBox.DrawMode = DrawMode.OwnerDrawFixed;
                    comboBox.DrawItem -= ComboBox_DrawItem;
                    comboBox.DrawItem += ComboBox_DrawItem;
                }
            }

            DarkComboBoxNativeWindow hookedComboBox;
            if (!DarkComboBoxHooks.TryGetValue(comboBox, out hookedComboBox))
                DarkComboBoxHooks.Add(comboBox, new DarkComboBoxNativeWindow(comboBox));

            ApplyDarkScrollbars(comboBox);
            comboBox.Invalidate();
        }

        /// <summary>
        /// SetWindowTheme with empty strings removes the visual style from this window. Without a
        /// handle the call is deferred to HandleCreated, and that handler runs again on any later
        /// handle re-creation.
        /// </summary>
        private static void DisableVisualStyles(Control control)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return; // dwmapi/uxtheme exist only on Windows
            try
            {
                if (control == null || control.IsDisposed)
                    return;

                if (control.IsHandleCreated)
                {
                    SetWindowTheme(control.Handle, string.Empty, string.Empty);
                }
                else
                {
                    control.HandleCreated += (sender, e) => SetWindowTheme(control.Handle, string.Empty, string.Empty);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// DoubleBuffered is protected on Control, so it is set through reflection; if the property
        /// is not found or setting it throws, the control is left as it was.
        /// </summary>
        private static void EnableDoubleBuffering(Control control)
        {
            try
            {
                if (control == null || control.IsDisposed)
                    return;

                PropertyInfo prop = typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
                if (prop == null)
                    return;

                prop.SetValue(control, true, null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// BeginUpdate and EndUpdate bracket the changes so the list redraws once, and EndUpdate
        /// sits in finally so a failure part way through never leaves drawing suspended. Owner
        /// drawing and the header hook apply only in Details view; the custom-draw hook and group
        /// colours apply in every view.
        /// </summary>
        private static void ApplyDarkListView(ListView listView, VBotThemePalette theme)
        {
            if (listView == null || listView.IsDisposed)
                return;

            try
            {
                listView.BeginUpdate();
                listView.BackColor = theme.InputBackground;
                listView.ForeColor = theme.PrimaryText;
                listView.BorderStyle = BorderStyle.None;
                listView.FullRowSelect = true;
                EnableUserPaint(listView);
                // Grid lines are turned off because ListView_DrawSubItem draws its own cell
                // borders.
                if (listView.View == View.Details)
                {
                    listView.OwnerDraw = true;
                    listView.GridLines = false;
                    listView.DrawColumnHeader -= ListView_DrawColumnHeader;
                    listView.DrawColumnHeader += ListView_DrawColumnHeader;
                    listView.DrawItem -= ListView_DrawItem;
                    listView.DrawItem += ListView_DrawItem;
                    listView.DrawSubItem -= ListView_DrawSubItem;
                    listView.DrawSubItem += ListView_DrawSubItem;
                    // One header hook per list view, keyed on the list view because the header
                    // window is found only through LVM_GETHEADER.
                    if (!DarkListViewHeaderHooks.TryGetValue(listView, out DarkListViewHeaderNativeWindow hookedHeader))
                        DarkListViewHeaderHooks.Add(listView, new DarkListViewHeaderNativeWindow(listView));
                }

                if (!DarkListViewHooks.TryGetValue(listView, out DarkListViewNativeWindow hookedListView))
                    DarkListViewHooks.Add(listView, new DarkListViewNativeWindow(listView));

                TrySetExplorerTheme(listView);
                // Group metrics are native window state, so they are sent again on each handle
                // creation as well as now.
                listView.HandleCreated -= ListView_HandleCreatedApplyGroupMetrics;
                listView.HandleCreated += ListView_HandleCreatedApplyGroupMetrics;
                ApplyDarkListViewGroupMetrics(listView, theme);
            }
            finally
            {
                try
                {
                    listView.EndUpdate();
                    listView.Invalidate();
                }
                catch
                {
                }
            }
        }

        private static void ApplyPropertyGrid(PropertyGrid propertyGrid, VBotThemePalette theme)
        {
            // Sets the grid, category, help-pane and commands-pane colours so each area of the
            // grid follows the palette.
            propertyGrid.BackColor = theme.PanelBackground;
            propertyGrid.ForeColor = theme.PrimaryText;
            propertyGrid.LineColor = theme.Border;
            propertyGrid.ViewBackColor = theme.InputBackground;
            propertyGrid.ViewForeColor = theme.PrimaryText;
            propertyGrid.CategoryForeColor = theme.PrimaryText;
            propertyGrid.HelpBackColor = theme.PanelBackground;
            propertyGrid.HelpForeColor = theme.PrimaryText;
            propertyGrid.CommandsBackColor = theme.PanelBackground;
            propertyGrid.CommandsForeColor = theme.PrimaryText;
            EnableUserPaint(propertyGrid);
        }

        /// <summary>
        /// Sets the strip colours, a new DarkToolStripRenderer built from the same palette, and
        /// explicit item colours down through nested menus.
        /// </summary>
        private static void ApplyToolStrip(ToolStrip toolStrip, VBotThemePalette theme)
        {
            toolStrip.BackColor = theme.MenuBackground;
            toolStrip.ForeColor = theme.PrimaryText;
            toolStrip.RenderMode = ToolStripRenderMode.Professional;
            toolStrip.Renderer = new DarkToolStripRenderer(theme);
            ApplyToolStripItems(toolStrip.Items, theme);
        }

        /// <summary>
        /// Recurses only into the drop-downs of ToolStripMenuItem; sub-items under other drop-down
        /// item types are not visited.
        /// </summary>
        private static void ApplyToolStripItems(ToolStripItemCollection items, VBotThemePalette theme)
        {
            foreach (ToolStripItem item in items)
            {
                item.BackColor = theme.MenuBackground;
                item.ForeColor = theme.PrimaryText;
                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                if (menuItem != null && menuItem.HasDropDownItems)
                {
                    ApplyToolStripItems(menuItem.DropDownItems, theme);
                }
            }
        }

        /// <summary>
        /// Maps a designer foreground onto the palette in a fixed order where the first match wins:
        /// empty, transparent, black-like and grey-like colours go to text or muted, green and red
        /// families to success or danger, blue to accent, then dim near-greys and very dark colours
        /// to PrimaryText; other colours pass through. Example: (0,160,60) is not close to Green or
        /// DarkGreen but passes G&gt;100, R&lt;90, B&lt;90, so it becomes SuccessText.
        /// </summary>
        private static Color AdjustForeground(Color original, VBotThemePalette theme)
        {
            if (original == Color.Empty || original == Color.Transparent)
                return theme.PrimaryText;

            if (IsColorClose(original, Color.Black) || IsColorClose(original, SystemColors.ControlText))
                return theme.PrimaryText;

            if (IsColorClose(original, Color.Gray) || IsColorClose(original, SystemColors.GrayText))
                return theme.MutedText;

            if (IsColorClose(original, Color.Green) || IsColorClose(original, Color.DarkGreen))
                return theme.SuccessText;

            if (IsColorClose(original, Color.Red) || IsColorClose(original, Color.DarkRed))
                return theme.DangerText;

            // These broader range tests catch shades the closeness checks missed; they come after
            // the named checks, so exact greys are already handled.
            if (original.G > 100 && original.R < 90 && original.B < 90)
                return theme.SuccessText;

            if (original.R > 120 && original.G < 100 && original.B < 100)
                return theme.DangerText;

            if (IsColorClose(original, Color.Blue) || IsColorClose(original, SystemColors.HotTrack))
                return theme.GlassAccent;

            // spread is the largest gap between any two channels, so a low value means a
            // near-grey. Example: (70,70,80) has spread 10 and brightness (80+70)/510 ≈ 0.29, so
            // it becomes PrimaryText.
            int spread = Math.Max(Math.Abs(original.R - original.G), Math.Max(Math.Abs(original.R - original.B), Math.Abs(original.G - original.B)));
            if (spread <= 28 && original.GetBrightness() < 0.55f)
                return theme.PrimaryText;

            if (original.GetBrightness() < 0.25f)
                return theme.PrimaryText;

            return original;
        }

        /// <summary>
        /// Light item backgrounds are replaced on dark rows: empty, white, window- or
        /// control-coloured, or brighter than 0.3 all become InputBackground, while dark custom
        /// colours survive. Example: (40,60,40) has brightness (60+40)/510 ≈ 0.2 and is kept;
        /// LightYellow is replaced.
        /// </summary>
        private static Color AdjustListViewBackColor(Color original, VBotThemePalette theme)
        {
            if (original == Color.Empty || original == Color.Transparent)
                return theme.InputBackground;

            if (IsColorClose(original, Color.White) || IsColorClose(original, SystemColors.Window) || IsColorClose(original, SystemColors.Control))
                return theme.InputBackground;

            if (original.GetBrightness() > 0.3f)
                return theme.InputBackground;

            return original;
        }

        /// <summary>
        /// Treats a colour as meaningful when it is reddish, greenish or bluish and not a default
        /// surface colour. Examples: (200,50,50) is true by the red test; (40,167,69) is true since
        /// G&gt;120 and R&lt;120; (0,120,215) is true since B&gt;130 and R&lt;130;
        /// SystemColors.Control is false.
        /// </summary>
        private static bool IsSemanticBackColor(Color color)
        {
            if (color == Color.Empty || color == Color.Transparent)
                return false;

            if (IsColorClose(color, Color.White) || IsColorClose(color, SystemColors.Control) || IsColorClose(color, SystemColors.Window))
                return false;

            if (color.R > 150 && color.G < 120 && color.B < 130)
                return true;

            if (color.G > 120 && color.R < 120)
                return true;

            return color.B > 130 && color.R < 130;
        }

        /// <summary>
        /// Per-channel tolerance of 8, ignoring alpha. Example: (10,128,0) against Green (0,128,0)
        /// differs by 10 in red, so it is not close.
        /// </summary>
        private static bool IsColorClose(Color a, Color b)
        {
            return Math.Abs(a.R - b.R) <= 8 && Math.Abs(a.G - b.G) <= 8 && Math.Abs(a.B - b.B) <= 8;
        }

        /// <summary>
        /// Controls with their own native scroll bars get the dark Explorer theme directly; any
        /// other ScrollableControl gets it only when AutoScroll is on; every other control is left
        /// alone.
        /// </summary>
        private static void ApplyDarkScrollbars(Control control)
        {
            if (control == null || control.IsDisposed)
                return;

            if (control is TextBoxBase || control is ListBox || control is ListView || control is TreeView || control is DataGridView || control is PropertyGrid || control is NumericUpDown)
            {
                TrySetExplorerTheme(control);
                return;
            }

            ScrollableControl scrollable = control as ScrollableControl;
            if (scrollable != null && scrollable.AutoScroll)
            {
                TrySetExplorerTheme(scrollable);
            }
        }

        /// <summary>
        /// Turns on OptimizedDoubleBuffer and AllPaintingInWmPaint through the protected SetStyle,
        /// then calls UpdateStyles so the change takes effect; the UserPaint style itself is not
        /// set. Missing methods and exceptions are ignored.
        /// </summary>
        private static void EnableUserPaint(Control control)
        {
            try
            {
                MethodInfo setStyle = typeof(Control).GetMethod("SetStyle", BindingFlags.NonPublic | BindingFlags.Instance);
                setStyle?.Invoke(control, new object[] { ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true });

                MethodInfo updateStyles = typeof(Control).GetMethod("UpdateStyles", BindingFlags.NonPublic | BindingFlags.Instance);
                updateStyles?.Invoke(control, Array.Empty<object>());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies the dark Explorer theme now, or when the handle is created. Because
        /// ApplyDarkToSingleControl calls it after DisableVisualStyles for the same control, this
        /// is the theme that stays.
        /// </summary>
        private static void TrySetExplorerTheme(Control control)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return; // dwmapi/uxtheme exist only on Windows
            try
            {
                if (control.IsHandleCreated)
                {
                    SetWindowTheme(control.Handle, "DarkMode_Explorer", null);
                }
                else
                {
                    control.HandleCreated += (sender, e) => SetWindowTheme(control.Handle, "DarkMode_Explorer", null);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws the whole toggle itself: it fills the client area, then a rounded box or a circle,
        /// the check mark, dot or indeterminate bar, the text, and the focus rectangle. It checks
        /// IsDarkMode on every paint, so in light mode the framework drawing is left as it is.
        /// </summary>
        private static void ToggleButton_Paint(object sender, PaintEventArgs e)
        {
            if (!IsDarkMode)
                return;

            var toggle = sender as ButtonBase;
            if (toggle == null || toggle.IsDisposed)
                return;

            VBotThemePalette theme = Dark;
            Color textColor = toggle.Enabled ? AdjustForeground(toggle.ForeColor, theme) : theme.MutedText;
            Color borderColor = toggle.Enabled ? theme.BorderStrong : Color.FromArgb(75, 75, 75);
            Color boxBackgroundColor = toggle.Enabled ? theme.InputBackground : Color.FromArgb(36, 36, 36);
            // A transparent BackColor (alpha 0) is replaced by the panel colour so the fill covers
            // the framework drawing.
            Color backgroundColor = toggle.BackColor.A == 0 ? theme.PanelBackground : toggle.BackColor;
            bool hasText = HasToggleText(toggle);
            int glyphSize = GetToggleGlyphSize(toggle, e.Graphics);

            // The glyph is centred when there is no text, otherwise placed 2 px in from the side
            // given by CheckAlign. Example: a 100×20 client with a 16 px glyph, left aligned,
            // gives glyph (2,2,16,16) and text from x=22 with width 100-18-6=76; right aligned
            // puts the glyph at x=82 and gives the text width 78.
            int glyphLeft;
            if (!hasText)
                glyphLeft = Math.Max(0, (toggle.ClientSize.Width - glyphSize) / 2);
            else if (!IsToggleGlyphRightAligned(toggle))
                glyphLeft = 2;
            else
                glyphLeft = Math.Max(2, toggle.ClientSize.Width - glyphSize - 2);

            int glyphTop = Math.Max(0, (toggle.ClientSize.Height - glyphSize) / 2);
            var glyph = new Rectangle(glyphLeft, glyphTop, glyphSize, glyphSize);

            Rectangle textBounds = IsToggleGlyphRightAligned(toggle)
                ? new Rectangle(0, 0, Math.Max(0, glyph.X - 4), toggle.ClientSize.Height)
                : new Rectangle(glyph.Right + 4, 0, Math.Max(0, toggle.ClientSize.Width - glyph.Right - 6), toggle.ClientSize.Height);

            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.None;
            using (var background = new SolidBrush(backgroundColor))
            {
                g.FillRectangle(background, toggle.ClientRectangle);
            }

            var checkBox = toggle as CheckBox;
            if (checkBox != null)
            {
                // One pixel comes off width and height so the 1 px border pen stays inside the
                // glyph rectangle.
                var cboxRect = new Rectangle(glyph.X, glyph.Y, glyph.Width - 1, glyph.Height - 1);
                g.SmoothingMode = SmoothingMode.AntiAlias;

                using (var path = CreateRoundedRectanglePath(cboxRect, 2))
                using (var fillBrush = new SolidBrush(boxBackgroundColor))
                using (var pen = new Pen(borderColor, 1.0f))
                {
                    g.FillPath(fillBrush, path);
                    g.DrawPath(pen, path);
                }

                g.SmoothingMode = SmoothingMode.None;

                if (checkBox.CheckState == CheckState.Checked)
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    using (var checkPen = new Pen(theme.SuccessText, 2.0f))
                    {
                        checkPen.StartCap = LineCap.Round;
                        checkPen.EndCap = LineCap.Round;
                        // The check-mark points are fractions of the glyph, so the mark scales
                        // with it: for a 16 px glyph at (2,2) they are (6,10.8), (9.2,13.68) and
                        // (14,7.28).
                        g.DrawLines(checkPen, new PointF[]
                        {
                            new PointF(glyph.X + (glyph.Width * 0.25f), glyph.Y + (glyph.Height * 0.55f)),
                            new PointF(glyph.X + (glyph.Width * 0.45f), glyph.Y + (glyph.Height * 0.73f)),
                            new PointF(glyph.X + (glyph.Width * 0.75f), glyph.Y + (glyph.Height * 0.33f)),
                        });
                    }
                }

                if (checkBox.CheckState == CheckState.Indeterminate)
                {
                    // The indeterminate state shows as a bar inset 3 px horizontally and 4 px
                    // vertically from the box.
                    var indeterminateRect = Rectangle.Inflate(cboxRect, -3, -4);
                    using (var checkBrush = new SolidBrush(theme.SuccessText))
                    {
                        g.FillRectangle(checkBrush, indeterminateRect);
                    }
                }
            }
            else
            {
                var radioButton = toggle as RadioButton;
                if (radioButton != null)
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    using (var fillBrush = new SolidBrush(boxBackgroundColor))
                    using (var pen = new Pen(borderColor, 1.5f))
                    {
                        g.FillEllipse(fillBrush, glyph);
                        g.DrawEllipse(pen, glyph);
                        if (radioButton.Checked)
                        {
                            // The dot is inset 4 px on each side, so a 16 px circle gets an 8 px
                            // dot.
                            var bounds = Rectangle.Inflate(glyph, -4, -4);
                            using (var dotBrush = new SolidBrush(theme.SuccessText))
                            {
                                g.FillEllipse(dotBrush, bounds);
                            }
                        }
                    }
                }
            }

            if (hasText)
            {
                TextRenderer.DrawText(g, toggle.Text, toggle.Font, textBounds, textColor, GetToggleTextFormatFlags(toggle));
            }

            // The focus rectangle follows textBounds and is drawn only while that area, shrunk by
            // 1 px horizontally and 3 px vertically, still has positive size.
            if (toggle.Focused)
            {
                var focusRect = Rectangle.Inflate(textBounds, -1, -3);
                if (focusRect.Width > 0 && focusRect.Height > 0)
                {
                    ControlPaint.DrawFocusRectangle(g, focusRect, textColor, backgroundColor);
                }
            }
        }

        /// <summary>
        /// Picks a glyph size within bounds set by the client size: about 20% larger than the
        /// native check or radio glyph when the renderer reports one, otherwise client height minus
        /// 8. Example: a 100×20 client with text gives size 18, maximum 16 and minimum 12; a native
        /// width of 13 gives ceil(15.6)=16, so 16; the fallback gives max(12, min(16,12)) = 12.
        /// Without text, a 16×16 client gives maximum 14 and minimum 10.
        /// </summary>
        private static int GetToggleGlyphSize(ButtonBase toggle, Graphics graphics)
        {
            var hasText = HasToggleText(toggle);
            int preferred = 8;
            int size = Math.Max(preferred, Math.Min(toggle.ClientSize.Width, toggle.ClientSize.Height) - 2);
            int maximum = hasText ? Math.Min(16, Math.Max(12, size)) : Math.Min(16, size);
            int minimum = hasText ? Math.Min(12, maximum) : Math.Min(10, maximum);

            try
            {
                Size native;
                if (toggle is CheckBox)
                    native = CheckBoxRenderer.GetGlyphSize(graphics, CheckBoxState.UncheckedNormal);
                else if (toggle is RadioButton)
                    native = RadioButtonRenderer.GetGlyphSize(graphics, RadioButtonState.UncheckedNormal);
                else
                    native = Size.Empty;

                if (!native.IsEmpty)
                    return Math.Max(minimum, Math.Min(maximum, (int)Math.Ceiling(native.Width * 1.2f)));
            }
            catch
            {
            }

            return Math.Max(minimum, Math.Min(maximum, toggle.ClientSize.Height - 8));
        }

        /// <summary>
        /// Grows a toggle with text to fit that text plus 22 px, and to at least 20 px high; the
        /// width changes only when AutoSize is on. Example: text measuring 60×15 gives a preferred
        /// 82×20. A toggle without text is left alone, except that a zero-width one at most 20 px
        /// high is set to Size.Empty. If measuring throws, only the 20 px minimum height is
        /// enforced.
        /// </summary>
        private static void EnsureToggleMinimumSize(ButtonBase toggle)
        {
            if (!HasToggleText(toggle))
            {
                if (toggle.Size.Width == 0 && toggle.Size.Height <= 20)
                {
                    toggle.Size = Size.Empty;
                }

                return;
            }

            try
            {
                var textSize = TextRenderer.MeasureText(toggle.Text, toggle.Font, Size.Empty, TextFormatFlags.SingleLine);
                int preferredWidth = textSize.Width + 22;
                int preferredHeight = Math.Max(20, textSize.Height + 4);
                int width = toggle.AutoSize ? Math.Max(toggle.Size.Width, preferredWidth) : toggle.Size.Width;
                toggle.Size = new Size(width, Math.Max(toggle.Size.Height, preferredHeight));
            }
            catch
            {
                toggle.Size = new Size(toggle.Size.Width, Math.Max(toggle.Size.Height, 20));
            }
        }

        private static bool HasToggleText(ButtonBase toggle)
        {
            // Null-tolerant: a null toggle counts as having no text.
            return !string.IsNullOrEmpty(toggle != null ? toggle.Text : null);
        }

        private static TextFormatFlags GetToggleTextFormatFlags(ButtonBase toggle)
        {
            // NoPrefix draws '&' literally instead of as a mnemonic underline. Alignment follows
            // the glyph side so the text sits away from it, and RightToLeft controls also get
            // right-to-left reading order.
            var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
            if (IsToggleGlyphRightAligned(toggle))
            {
                flags |= TextFormatFlags.Right;
            }
            else
            {
                flags |= TextFormatFlags.Left;
            }

            if (toggle.RightToLeft == RightToLeft.Yes)
            {
                flags |= TextFormatFlags.RightToLeft;
            }

            return flags;
        }

        /// <summary>
        /// Any alignment on the right edge counts; top, middle and bottom are not told apart
        /// because ToggleButton_Paint always centres the glyph vertically.
        /// </summary>
        private static bool IsToggleGlyphRightAligned(ButtonBase toggle)
        {
            var contentAlign = toggle is CheckBox checkBox
                ? checkBox.CheckAlign
                : toggle is RadioButton radioButton
                    ? radioButton.CheckAlign
                    : System.Drawing.ContentAlignment.MiddleLeft;

            switch (contentAlign)
            {
                case System.Drawing.ContentAlignment.TopRight:
                case System.Drawing.ContentAlignment.MiddleRight:
                case System.Drawing.ContentAlignment.BottomRight:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// The radius argument is doubled into the arc size and clamped between 2 and the shorter
        /// side. Example: radius 2 on a 13×13 box gives 4 px arcs. Corners are added clockwise from
        /// the top-left, GraphicsPath joins consecutive arcs with straight edges, and CloseFigure
        /// joins the last arc to the first. The caller owns and disposes the returned path.
        /// </summary>
        private static GraphicsPath CreateRoundedRectanglePath(Rectangle bounds, int radius)
        {
            var path = new GraphicsPath();
            radius = Math.Max(2, Math.Min(radius * 2, Math.Min(bounds.Width, bounds.Height)));
            var arc = new Rectangle(bounds.Location, new Size(radius, radius));

            path.AddArc(arc, 180, 90);
            arc.X = bounds.Right - radius;
            path.AddArc(arc, 270, 90);
            arc.Y = bounds.Bottom - radius;
            path.AddArc(arc, 0, 90);
            arc.X = bounds.X;
            path.AddArc(arc, 90, 90);

            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Installs one BorderlessTabNativeWindow per tab control and removes the header padding;
        /// Invalidate(true) repaints the control and its pages.
        /// </summary>
        private static void MakeTabControlBorderless(TabControl tabControl)
        {
            try
            {
                if (tabControl == null || tabControl.IsDisposed)
                    return;

                BorderlessTabNativeWindow hookedTabControl;
                if (!BorderlessTabHooks.TryGetValue(tabControl, out hookedTabControl))
                    BorderlessTabHooks.Add(tabControl, new BorderlessTabNativeWindow(tabControl));

                tabControl.Padding = new Point(0, 0);
                tabControl.Invalidate(true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shared by the DrawItem handler and the strip repaint after each native paint. The fill
        /// extends 2 px beyond the rectangle GetTabRect reports on every side, while the text is
        /// centred and ellipsised inside the unenlarged bounds. Selected tabs get the button shade
        /// and primary text, the rest the menu shade and muted text.
        /// </summary>
        private static void DrawDarkTabHeader(Graphics graphics, TabControl tabControl, int index, bool selected)
        {
            if (index < 0 || index >= tabControl.TabPages.Count)
                return;

            Rectangle bounds = tabControl.GetTabRect(index);
            if (bounds.Width <= 0 || bounds.Height <= 0)
                return;

            VBotThemePalette theme = Dark;
            using (var brush = new SolidBrush(selected ? theme.ButtonBackground : theme.MenuBackground))
            {
                Rectangle fill = bounds;
                fill.Inflate(2, 2);
                graphics.FillRectangle(brush, fill);
                TextRenderer.DrawText(
                    graphics,
                    tabControl.TabPages[index].Text,
                    tabControl.Font,
                    bounds,
                    selected ? theme.PrimaryText : theme.MutedText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }

        private static void TabControl_DrawItem(object sender, DrawItemEventArgs e)
        {
            var tabControl = sender as TabControl;
            if (tabControl == null)
                return;

            if (e.Index < 0 || e.Index >= tabControl.TabPages.Count)
                return;

            // The selection comes from the draw state of this item, not from SelectedIndex.
            bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
            DrawDarkTabHeader(e.Graphics, tabControl, e.Index, selected);
        }

        /// <summary>
        /// Selected rows use SelectionBackground and all text is inset 3 px on each side. An index
        /// outside Items, such as -1, falls back to drawing comboBox.Text.
        /// </summary>
        private static void ComboBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox == null)
                return;

            var theme = Dark;
            var backgroundColor = ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                ? theme.SelectionBackground
                : theme.InputBackground;
            var foregroundColor = comboBox.Enabled ? theme.PrimaryText : theme.MutedText;

            string text = (e.Index >= 0 && e.Index < comboBox.Items.Count)
                ? comboBox.GetItemText(comboBox.Items[e.Index])
                : comboBox.Text;

            using (var bgBrush = new SolidBrush(backgroundColor))
            {
                e.Graphics.FillRectangle(bgBrush, e.Bounds);

                var bounds = e.Bounds;
                var textBounds = new Rectangle(bounds.X + 3, bounds.Y, Math.Max(1, bounds.Width - 6), bounds.Height);
                TextRenderer.DrawText(e.Graphics, text, comboBox.Font, textBounds, foregroundColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }

        /// <summary>
        /// Fills the header cell in CardSurface and draws its bottom and right edges, so
        /// neighbouring cells share a single 1 px divider; the text is inset 6 px from the left.
        /// </summary>
        private static void ListView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            var palette = Dark;
            using (var background = new SolidBrush(palette.CardSurface))
            using (var linePen = new Pen(palette.BorderStrong))
            {
                e.Graphics.FillRectangle(background, e.Bounds);
                e.Graphics.DrawLine(linePen, e.Bounds.X, e.Bounds.Bottom - 1, e.Bounds.Right, e.Bounds.Bottom - 1);
                e.Graphics.DrawLine(linePen, e.Bounds.Right - 1, e.Bounds.Y, e.Bounds.Right - 1, e.Bounds.Bottom);

                var bounds = e.Bounds;
                var textBounds = new Rectangle(bounds.X + 6, bounds.Y, Math.Max(1, bounds.Width - 10), bounds.Height);
                var text = e.Header?.Text ?? string.Empty;
                TextRenderer.DrawText(e.Graphics, text, e.Font, textBounds, palette.PrimaryText, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }

        /// <summary>
        /// In Details view this handler draws nothing and leaves every cell, column 0 included, to
        /// ListView_DrawSubItem. Outside Details view, when owner drawing is on, it paints the item
        /// background, image and text.
        /// </summary>
        private static void ListView_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            var listView = sender as ListView;
            if (listView != null && listView.View == View.Details)
                return;
            listView = sender as ListView;
            if (listView == null)
                return;

            var theme = Dark;
            var isSelected = e.Item.Selected;
            // The selection colour wins over the item's own BackColor; otherwise a light item
            // colour is remapped by AdjustListViewBackColor.
            var backgroundColor = isSelected
                ? theme.SelectionBackground
                : AdjustListViewBackColor(e.Item.BackColor, theme);

            using (var bgBrush = new SolidBrush(backgroundColor))
            {
                e.Graphics.FillRectangle(bgBrush, e.Bounds);

                var contentX = e.Bounds.X + 6;
                Image image;
                if (TryGetListViewItemImage(listView, e.Item, out image))
                {
                    contentX = DrawListViewItemImage(e.Graphics, image, e.Bounds, 4);
                }

                var textBounds = new Rectangle(contentX, e.Bounds.Y, Math.Max(1, e.Bounds.Right - contentX - 4), e.Bounds.Height);
                var foregroundColor = isSelected
                    ? theme.PrimaryText
                    : AdjustForeground(e.Item.ForeColor, theme);

                TextRenderer.DrawText(e.Graphics, e.Item.Text, e.Item.Font, textBounds, foregroundColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }

        /// <summary>
        /// Paints one cell. Column 0 always uses the item's style; later columns use the sub-item's
        /// own colours only when UseItemStyleForSubItems is false. Each cell draws its right and
        /// bottom border lines, which is why grid lines are turned off. Column 0 draws the check
        /// box and then the image before the text, each moving contentX further right.
        /// </summary>
        private static void ListView_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            var lv = sender as ListView;
            if (lv == null)
                return;

            var palette = Dark;
            bool isSelected = e.Item.Selected;
            bool useSubItemStyle = !e.Item.UseItemStyleForSubItems && e.ColumnIndex != 0;
            var backColor = useSubItemStyle ? e.SubItem.BackColor : e.Item.BackColor;
            var foreColor = useSubItemStyle ? e.SubItem.ForeColor : e.Item.ForeColor;

            using (var backBrush = new SolidBrush(isSelected ? palette.SelectionBackground : AdjustListViewBackColor(backColor, palette)))
            using (var borderPen = new Pen(palette.BorderStrong))
            {
                e.Graphics.FillRectangle(backBrush, e.Bounds);
                e.Graphics.DrawLine(borderPen, e.Bounds.Right - 1, e.Bounds.Y, e.Bounds.Right - 1, e.Bounds.Bottom);
                e.Graphics.DrawLine(borderPen, e.Bounds.X, e.Bounds.Bottom - 1, e.Bounds.Right, e.Bounds.Bottom - 1);

                var contentX = e.Bounds.X + 6;
                if (e.ColumnIndex == 0 && lv.CheckBoxes)
                {
                    contentX = DrawListViewItemCheckBox(e.Graphics, e.Bounds, e.Item.Checked, lv.Enabled);
                }

                if (e.ColumnIndex == 0)
                {
                    Image image;
                    if (TryGetListViewItemImage(lv, e.Item, out image))
                    {
                        // The image starts where the check box ended. Example: a 17 px row gives
                        // an 11 px box from X+4 to X+15, so contentX is X+21 and the image is
                        // drawn 21 px in; with no check box the padding is max(4,6)=6.
                        int leftPadding = Math.Max(4, contentX - e.Bounds.X);
                        contentX = DrawListViewItemImage(e.Graphics, image, e.Bounds, leftPadding);
                    }
                }

                var textBounds = new Rectangle(contentX, e.Bounds.Y, Math.Max(1, e.Bounds.Right - contentX - 4), e.Bounds.Height);
                var foreBrushColor = isSelected
                    ? palette.PrimaryText
                    : AdjustForeground(foreColor, palette);

                TextRenderer.DrawText(e.Graphics, e.SubItem.Text, lv.Font, textBounds, foreBrushColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }

        /// <summary>
        /// The small image list is preferred over the large one, and within it an ImageKey that
        /// exists wins over ImageIndex. Returns false for no list, no match, a lookup error, or an
        /// image with zero width or height.
        /// </summary>
        private static bool TryGetListViewItemImage(ListView listView, ListViewItem item, out Image image)
        {
            image = null;
            if (listView == null || item == null)
                return false;

            ImageList imageList = listView.SmallImageList;
            if (imageList == null)
                imageList = listView.LargeImageList;
            if (imageList == null)
                return false;

            try
            {
                if (!String.IsNullOrEmpty(item.ImageKey) && imageList.Images.ContainsKey(item.ImageKey))
                    image = imageList.Images[item.ImageKey];
                else if (item.ImageIndex >= 0 && item.ImageIndex < imageList.Images.Count)
                    image = imageList.Images[item.ImageIndex];
            }
            catch
            {
                image = null;
            }

            return image != null && image.Width > 0 && image.Height > 0;
        }

        /// <summary>
        /// Draws a custom check box 4 px in from the left and vertically centred, with a side
        /// between 10 and 14 px, and returns the x where the following content starts. Example: row
        /// height 17 gives side 11, a box from X+4 to X+15, and a return of X+21. The caller's
        /// smoothing mode is restored after each shape.
        /// </summary>
        private static int DrawListViewItemCheckBox(Graphics graphics, Rectangle bounds, bool isChecked, bool enabled)
        {
            var palette = Dark;
            int size = Math.Min(14, Math.Max(10, bounds.Height - 6));
            var box = new Rectangle(bounds.X + 4, bounds.Y + Math.Max(0, (bounds.Height - size) / 2), size, size);

            using (var background = new SolidBrush(enabled ? palette.InputBackground : Color.FromArgb(36, 36, 36)))
            using (var border = new Pen(enabled ? palette.BorderStrong : Color.FromArgb(75, 75, 75), 1.0f))
            {
                var mode = graphics.SmoothingMode;
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                using (var path = CreateRoundedRectanglePath(box, 2))
                {
                    graphics.FillPath(background, path);
                    graphics.DrawPath(border, path);
                }

                graphics.SmoothingMode = mode;

                if (isChecked)
                {
                    var checkMode = graphics.SmoothingMode;
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    using (var pen = new Pen(enabled ? palette.SuccessText : palette.MutedText, 1.7f))
                    {
                        pen.StartCap = LineCap.Round;
                        pen.EndCap = LineCap.Round;
                        var x = box.X;
                        var y = box.Y;
                        graphics.DrawLines(pen, new[]
                        {
                            new PointF(x + (box.Width * 0.25f), y + (box.Height * 0.55f)),
                            new PointF(x + (box.Width * 0.45f), y + (box.Height * 0.73f)),
                            new PointF(x + (box.Width * 0.75f), y + (box.Height * 0.33f)),
                        });
                        graphics.SmoothingMode = checkMode;
                    }
                }

                return box.Right + 6;
            }
        }

        /// <summary>
        /// Fits the image 2 px inside the row's top and bottom, never enlarging it and keeping its
        /// aspect ratio, and uses nearest-neighbour sampling. Example: a 16×16 image in a 17 px row
        /// is drawn at 13×13. Returns the right edge plus 6 px; the previous interpolation and
        /// pixel-offset modes are restored.
        /// </summary>
        private static int DrawListViewItemImage(Graphics graphics, Image image, Rectangle bounds, int leftPadding = 4)
        {
            int maxSize = Math.Max(1, bounds.Height - 4);
            int height = Math.Min(image.Height, maxSize);
            int width = Math.Max(1, image.Width * height / Math.Max(1, image.Height));

            var imageBounds = new Rectangle(bounds.X + leftPadding, bounds.Y + Math.Max(0, (bounds.Height - height) / 2), width, height);
            var interpolationMode = graphics.InterpolationMode;
            var pixelOffset = graphics.PixelOffsetMode;
            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            graphics.PixelOffsetMode = PixelOffsetMode.Half;
            graphics.DrawImage(image, imageBounds);
            graphics.InterpolationMode = interpolationMode;
            graphics.PixelOffsetMode = pixelOffset;

            return imageBounds.Right + 6;
        }

        /// <summary>
        /// Subscribed once per list view through the -=/+= pair; re-sends the group colours
        /// whenever a new handle is created.
        /// </summary>
        private static void ListView_HandleCreatedApplyGroupMetrics(object sender, EventArgs e)
        {
            var listView = sender as ListView;
            if (listView != null)
                ApplyDarkListViewGroupMetrics(listView, Dark);
        }

        /// <summary>
        /// Sends LVM_SETGROUPMETRICS with only the text-colour mask, colouring group header and
        /// footer text in SuccessText. It needs a live handle and at least one group, otherwise it
        /// does nothing; the HandleCreated hook covers a handle created later. cbSize is set to the
        /// marshalled struct size, as the message requires.
        /// </summary>
        private static void ApplyDarkListViewGroupMetrics(ListView listView, VBotThemePalette theme)
        {
            if (listView == null || listView.IsDisposed || !listView.IsHandleCreated)
                return;

            try
            {
                int header = ToColorRef(theme.SuccessText);
                if (listView.Groups.Count <= 0)
                    return;

                ListViewGroupMetrics metrics = default;
                metrics.cbSize = (uint)Marshal.SizeOf<ListViewGroupMetrics>();
                metrics.mask = LVGMF_TEXTCOLOR;
                metrics.crHeader = header;
                metrics.crFooter = header;
                SendMessage(listView.Handle, LVM_SETGROUPMETRICS, IntPtr.Zero, ref metrics);
                listView.Invalidate();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Replaces the default group-box painting: clears to BackColor, then draws a 1 px frame
        /// whose top edge runs at y=10 and breaks behind the caption. Example: a caption measuring
        /// 40 px gives a top line from 0 to 5 and from 51 to the right edge, with the text drawn at
        /// x=8 in a 20 px band. With no caption the frame is a full rectangle starting at y=10.
        /// </summary>
        private static void GroupBox_Paint(object sender, PaintEventArgs e)
        {
            var box = sender as GroupBox;
            if (box == null)
                return;

            VBotThemePalette theme = Dark;
            e.Graphics.Clear(box.BackColor);

            using (var borderPen = new Pen(theme.Border))
            {
                if (string.IsNullOrEmpty(box.Text))
                {
                    e.Graphics.DrawRectangle(borderPen, new Rectangle(0, 10, box.Width - 1, box.Height - 11));
                    return;
                }

                var textFlags = TextFormatFlags.Left | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis;
                Size textSize = TextRenderer.MeasureText(e.Graphics, box.Text, box.Font, new Size(Math.Max(1, box.Width - 16), 20), textFlags);

                var textRect = new Rectangle(8, 0, Math.Max(1, box.Width - 16), 20);
                TextRenderer.DrawText(e.Graphics, box.Text, box.Font, textRect, box.ForeColor, textFlags);

                int notchLeft = 5;
                int notchRight = 8 + textSize.Width + 3;

                if (notchLeft > 0)
                {
                    e.Graphics.DrawLine(borderPen, 0, 10, notchLeft, 10);
                }
                if (notchRight < box.Width - 1)
                {
                    e.Graphics.DrawLine(borderPen, notchRight, 10, box.Width - 1, 10);
                }

                e.Graphics.DrawLine(borderPen, 0, 10, 0, box.Height - 1);
                e.Graphics.DrawLine(borderPen, 0, box.Height - 1, box.Width - 1, box.Height - 1);
                e.Graphics.DrawLine(borderPen, box.Width - 1, 10, box.Width - 1, box.Height - 1);
            }
        }

        /// <summary>
        /// Mutable holder for a control's epoch, so MarkThemed can change the value stored in the
        /// ConditionalWeakTable in place.
        /// </summary>
        private sealed class BoxedInt
        {
            public int Value;
        }

        /// <summary>
        /// Subclasses a TabControl window to fill its background with the panel colour on erase,
        /// repaint the header strip dark after every native paint, and widen the rectangle from
        /// TCM_ADJUSTRECT by 4 px per side. It follows the control across handle re-creation
        /// through HandleCreated and lets go on HandleDestroyed or Disposed.
        /// </summary>
        private sealed class BorderlessTabNativeWindow : NativeWindow
        {
            private readonly TabControl _tabControl;

            /// <summary>
            /// Events are subscribed before the first attach, so a handle created later is still
            /// picked up; a handle that already exists is attached at once.
            /// </summary>
            public BorderlessTabNativeWindow(TabControl tabControl)
            {
                _tabControl = tabControl;
                tabControl.HandleCreated += Control_HandleCreated;
                tabControl.HandleDestroyed += Control_HandleDestroyed;
                tabControl.Disposed += Control_Disposed;
                AssignCurrentHandle();
            }

            protected override void WndProc(ref Message message)
            {
                // WParam is the device context to erase; returning 1 tells Windows the background
                // is done, so the default erase is skipped. If drawing throws, the message falls
                // through to the default handling.
                if (message.Msg == WM_ERASEBKGND && message.WParam != IntPtr.Zero && _tabControl != null && !_tabControl.IsDisposed)
                {
                    try
                    {
                        using (var graphics = Graphics.FromHdc(message.WParam))
                        using (var brush = new SolidBrush(Dark.PanelBackground))
                        {
                            graphics.FillRectangle(brush, _tabControl.ClientRectangle);
                            message.Result = (IntPtr)1;
                            return;
                        }
                    }
                    catch
                    {
                    }
                }

                // The flag is captured before base.WndProc runs: the native handler computes the
                // rectangle first, and the enlargement is applied to its result. Returning right
                // after means the strip repaint runs only for WM_PAINT.
                bool adjustRectangle = message.Msg == TCM_ADJUSTRECT && message.LParam != IntPtr.Zero;
                base.WndProc(ref message);
                if (adjustRectangle)
                {
                    AdjustDisplayRectangle(message.LParam);
                    return;
                }

                // Painting after the native WM_PAINT covers whatever the native control drew in
                // the strip.
                if (message.Msg == WM_PAINT)
                {
                    PaintDarkTabStrip(_tabControl);
                }
            }

            /// <summary>
            /// Paints through a new Graphics on the control: it fills the strip area with the panel
            /// colour, draws unselected tabs first and the selected tab last, so the selected tab's
            /// enlarged fill lies on top of its neighbours.
            /// </summary>
            private static void PaintDarkTabStrip(TabControl tabControl)
            {
                if (tabControl == null || tabControl.IsDisposed || !tabControl.IsHandleCreated || tabControl.TabPages.Count == 0)
                    return;

                try
                {
                    using (var graphics = tabControl.CreateGraphics())
                    {
                        Rectangle bounds = GetTabStripBounds(tabControl);
                        if (bounds.Width <= 0 || bounds.Height <= 0)
                            return;

                        using (var brush = new SolidBrush(Dark.PanelBackground))
                        {
                            graphics.FillRectangle(brush, bounds);
                            for (int index = 0; index < tabControl.TabPages.Count; index++)
                            {
                                if (index != tabControl.SelectedIndex)
                                {
                                    DrawDarkTabHeader(graphics, tabControl, index, false);
                                }
                            }

                            if (tabControl.SelectedIndex >= 0 && tabControl.SelectedIndex < tabControl.TabPages.Count)
                            {
                                DrawDarkTabHeader(graphics, tabControl, tabControl.SelectedIndex, true);
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Unions every tab rectangle, grows the union by 3 px, then stretches it across the
            /// control's full width or height on the tab side. Example: top-aligned tabs spanning y
            /// 2..22 give a strip bottom of 25, so the result is (0, 0, Width, min(Height, 25)).
            /// </summary>
            private static Rectangle GetTabStripBounds(TabControl tabControl)
            {
                Rectangle strip = Rectangle.Empty;
                for (int index = 0; index < tabControl.TabPages.Count; index++)
                {
                    Rectangle tab = tabControl.GetTabRect(index);
                    strip = strip == Rectangle.Empty ? tab : Rectangle.Union(strip, tab);
                }

                strip.Inflate(3, 3);

                switch (tabControl.Alignment)
                {
                    case TabAlignment.Bottom:
                        return new Rectangle(0, Math.Max(0, strip.Y), tabControl.Width, Math.Min(tabControl.Height, tabControl.Height - strip.Y));
                    case TabAlignment.Left:
                        return new Rectangle(0, 0, Math.Min(tabControl.Width, strip.Right), tabControl.Height);
                    case TabAlignment.Right:
                        return new Rectangle(Math.Max(0, strip.X), 0, Math.Min(tabControl.Width, tabControl.Width - strip.X), tabControl.Height);
                    default:
                        return new Rectangle(0, 0, tabControl.Width, Math.Min(tabControl.Height, strip.Bottom));
                }
            }

            /// <summary>
            /// Reads the RECT the native handler left at LParam, grows it by 4 px on each side and
            /// writes it back in place.
            /// </summary>
            private static void AdjustDisplayRectangle(IntPtr rectanglePointer)
            {
                try
                {
                    NativeRectangle rectangle = Marshal.PtrToStructure<NativeRectangle>(rectanglePointer);
                    rectangle.Left -= 4;
                    rectangle.Top -= 4;
                    rectangle.Right += 4;
                    rectangle.Bottom += 4;
                    Marshal.StructureToPtr(rectangle, rectanglePointer, false);
                }
                catch
                {
                }
            }

            private void Control_HandleCreated(object sender, EventArgs e)
            {
                AssignCurrentHandle();
            }

            private void Control_HandleDestroyed(object sender, EventArgs e)
            {
                try
                {
                    ReleaseHandle();
                }
                catch
                {
                }
            }

            private void Control_Disposed(object sender, EventArgs e)
            {
                try
                {
                    ReleaseHandle();
                }
                catch
                {
                }
            }

            /// <summary>
            /// No-op without a handle or when this handle is already attached; otherwise any
            /// earlier handle is released before the current one is assigned, so after re-creation
            /// the hook moves to the new window. Errors are swallowed.
            /// </summary>
            private void AssignCurrentHandle()
            {
                try
                {
                    if (!_tabControl.IsHandleCreated)
                        return;

                    if (Handle == _tabControl.Handle)
                        return;

                    if (Handle != IntPtr.Zero)
                        ReleaseHandle();

                    AssignHandle(_tabControl.Handle);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Must keep the Win32 RECT field order, since it is marshalled to and from native
            /// memory.
            /// </summary>
            private struct NativeRectangle
            {
                public int Left;
                public int Top;
                public int Right;
                public int Bottom;
            }
        }

        /// <summary>
        /// Subclasses a ComboBox window: suppresses background erasing and, after each native
        /// paint, redraws the closed box as a flat dark frame with its text and a drop-down arrow.
        /// Changes to enabled state and focus invalidate the control so the text colour and the
        /// focused border are repainted.
        /// </summary>
        private sealed class DarkComboBoxNativeWindow : NativeWindow
        {
            private readonly ComboBox _comboBox;

            public DarkComboBoxNativeWindow(ComboBox comboBox)
            {
                _comboBox = comboBox;
                comboBox.HandleCreated += Control_HandleCreated;
                comboBox.HandleDestroyed += Control_HandleDestroyed;
                comboBox.Disposed += Control_Disposed;
                comboBox.EnabledChanged += Control_StateChanged;
                comboBox.GotFocus += Control_StateChanged;
                comboBox.LostFocus += Control_StateChanged;
                AssignCurrentHandle();
            }

            protected override void WndProc(ref Message message)
            {
                // Returning 1 without drawing tells Windows the background is erased;
                // PaintDarkComboBoxChrome covers the whole control after WM_PAINT.
                if (message.Msg == WM_ERASEBKGND)
                {
                    message.Result = (IntPtr)1;
                    return;
                }

                base.WndProc(ref message);
                if (message.Msg == WM_PAINT)
                {
                    PaintDarkComboBoxChrome(_comboBox);
                }
            }

            /// <summary>
            /// Draws over the entire control with CreateGraphics after the native paint. The button
            /// width is the larger of 18 and the scroll-bar width plus 2. Example: a 120×21 control
            /// with a 17 px scroll bar gives a 19 px button at x=101 drawn 18 px wide, a text area
            /// from x=4 that is 94 px wide, and an arrow triangle 8 px wide and 5 px tall centred
            /// in the button.
            /// </summary>
            private static void PaintDarkComboBoxChrome(ComboBox comboBox)
            {
                if (comboBox == null || comboBox.IsDisposed || !comboBox.IsHandleCreated || comboBox.Width <= 0 || comboBox.Height <= 0)
                    return;

                try
                {
                    using (var graphics = comboBox.CreateGraphics())
                    {
                        VBotThemePalette theme = Dark;
                        int buttonWidth = Math.Max(18, SystemInformation.VerticalScrollBarWidth + 2);
                        var bounds = new Rectangle(0, 0, comboBox.Width - 1, comboBox.Height - 1);
                        var buttonBounds = new Rectangle(Math.Max(0, comboBox.Width - buttonWidth), 1, Math.Min(buttonWidth - 1, comboBox.Width), Math.Max(1, comboBox.Height - 2));
                        var textBounds = new Rectangle(4, 1, Math.Max(1, comboBox.Width - buttonWidth - 7), Math.Max(1, comboBox.Height - 2));

                        using (var backgroundBrush = new SolidBrush(theme.InputBackground))
                        using (var buttonBrush = new SolidBrush(comboBox.Enabled ? theme.ButtonBackground : theme.InputBackground))
                        using (var borderPen = new Pen(comboBox.Focused ? theme.BorderStrong : theme.Border))
                        {
                            graphics.FillRectangle(backgroundBrush, bounds);
                            graphics.FillRectangle(buttonBrush, buttonBounds);
                            graphics.DrawRectangle(borderPen, bounds);
                            string text = comboBox.Text;
                            TextRenderer.DrawText(graphics, text, comboBox.Font, textBounds, comboBox.Enabled ? theme.PrimaryText : theme.MutedText, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);

                            int arrowX = buttonBounds.X + buttonBounds.Width / 2;
                            int arrowY = buttonBounds.Y + buttonBounds.Height / 2;
                            using (var arrowBrush = new SolidBrush(comboBox.Enabled ? theme.PrimaryText : theme.MutedText))
                            {
                                Point[] arrow =
                                {
                                    new Point(arrowX - 4, arrowY - 2),
                                    new Point(arrowX + 4, arrowY - 2),
                                    new Point(arrowX, arrowY + 3),
                                };
                                graphics.FillPolygon(arrowBrush, arrow);
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            private void Control_HandleCreated(object sender, EventArgs e)
            {
                AssignCurrentHandle();
            }

            private void Control_HandleDestroyed(object sender, EventArgs e)
            {
                try
                {
                    ReleaseHandle();
                }
                catch
                {
                }
            }

            private void Control_Disposed(object sender, EventArgs e)
            {
                try
                {
                    ReleaseHandle();
                }
                catch
                {
                }
            }

            /// <summary>
            /// Invalidate leads to a WM_PAINT, after which the chrome is redrawn with the new
            /// enabled and focus colours.
            /// </summary>
            private void Control_StateChanged(object sender, EventArgs e)
            {
                try
                {
                    _comboBox.Invalidate();
                }
                catch
                {
                }
            }

            private void AssignCurrentHandle()
            {
                try
                {
                    if (!_comboBox.IsHandleCreated)
                        return;

                    if (Handle == _comboBox.Handle)
                        return;

                    if (Handle != IntPtr.Zero)
                        ReleaseHandle();

                    AssignHandle(_comboBox.Handle);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Subclasses a ListView to answer its reflected custom-draw notifications: it asks for
        /// per-item notifications and, for group items, substitutes palette colours for the text,
        /// text background and face. Every other message, and any that fails to parse, goes to the
        /// default handler.
        /// </summary>
        private sealed class DarkListViewNativeWindow : NativeWindow
        {
            /// <summary>
            /// WM_REFLECT_NOTIFY is WM_REFLECT plus WM_NOTIFY (8192 + 78 = 8270), the form in which
            /// WinForms hands a control's own notifications back to it. CDDS_ITEMPREPAINT is the
            /// item flag 0x10000 combined with CDDS_PREPAINT.
            /// </summary>
            private const int WM_NOTIFY = 78;
            private const int WM_REFLECT = 8192;
            private const int WM_REFLECT_NOTIFY = 8270;
            private const int NM_CUSTOMDRAW = -12;
            private const int CDDS_PREPAINT = 1;
            private const int CDDS_ITEMPREPAINT = 65537;
            private const int CDRF_NEWFONT = 2;
            private const int CDRF_NOTIFYITEMDRAW = 32;
            private const uint LVCDI_GROUP = 1u;
            private readonly ListView _listView;

            public DarkListViewNativeWindow(ListView listView)
            {
                _listView = listView;
                listView.HandleCreated += Control_HandleCreated;
                listView.HandleDestroyed += Control_HandleDestroyed;
                listView.Disposed += Control_Disposed;
                AssignCurrentHandle();
            }

            protected override void WndProc(ref Message message)
            {
                if (message.Msg == WM_REFLECT_NOTIFY && message.LParam != IntPtr.Zero)
                {
                    try
                    {
                        // The small shared header is read first to check the notification code
                        // before the larger custom-draw structure is marshalled.
                        if (Marshal.PtrToStructure<NmHeader>(message.LParam).code == NM_CUSTOMDRAW)
                        {
                            NmListViewCustomDraw customDraw = Marshal.PtrToStructure<NmListViewCustomDraw>(message.LParam);
                            // Answering the prepaint stage with CDRF_NOTIFYITEMDRAW is what makes
                            // the per-item stages arrive.
                            if (customDraw.nmcd.dwDrawStage == CDDS_PREPAINT)
                            {
                                message.Result = (IntPtr)CDRF_NOTIFYITEMDRAW;
                                return;
                            }

                            // Only group items are changed; other items pass on to the framework
                            // and the owner-draw handlers. The colours are written back into the
                            // native structure, and CDRF_NEWFONT tells the control to use the
                            // changed values.
                            if (customDraw.nmcd.dwDrawStage == CDDS_ITEMPREPAINT && customDraw.dwItemType == LVCDI_GROUP)
                            {
                                VBotThemePalette theme = Dark;
                                customDraw.clrText = ToColorRef(theme.SuccessText);
                                customDraw.clrTextBk = ToColorRef(theme.InputBackground);
                                customDraw.clrFace = ToColorRef(theme.PanelBackground);
                                Marshal.StructureToPtr(customDraw, message.LParam, false);
                                message.Result = (IntPtr)CDRF_NEWFONT;
                                return;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                base.WndProc(ref message);
            }

            private void Control_HandleCreated(object sender, EventArgs e)
            {
                AssignCurrentHandle();
            }

            private void Control_HandleDestroyed(object sender, EventArgs e)
            {
                ReleaseCurrentHandle();
            }

            private void Control_Disposed(object sender, EventArgs e)
            {
                ReleaseCurrentHandle();
            }

            /// <summary>
            /// Skips when the list view has no live handle or this handle is already attached;
            /// otherwise any earlier handle is released first, so a re-created list view window is
            /// followed.
            /// </summary>
            private void AssignCurrentHandle()
            {
                try
                {
                    if (_listView == null || _listView.IsDisposed || !_listView.IsHandleCreated)
                        return;

                    if (Handle == _listView.Handle)
                        return;

                    ReleaseCurrentHandle();
                    AssignHandle(_listView.Handle);
                }
                catch
                {
                }
            }

            private void ReleaseCurrentHandle()
            {
                try
                {
                    if (Handle != IntPtr.Zero)
                        ReleaseHandle();
                }
                catch
                {
                }
            }

            private struct NativeRectangle
            {
                public int Left;
                public int Top;
                public int Right;
                public int Bottom;
            }

            /// <summary>
            /// These structs mirror the native NMCUSTOMDRAW, NMHDR and NMLVCUSTOMDRAW layouts;
            /// field order and types must match for PtrToStructure and StructureToPtr to use the
            /// right offsets.
            /// </summary>
            private struct NmCustomDraw
            {
                public IntPtr hwndFrom;
                public IntPtr idFrom;
                public int code;
                public int dwDrawStage;
                public IntPtr hdc;
                public NativeRectangle rc;
                public IntPtr dwItemSpec;
                public uint uItemState;
                public IntPtr lItemlParam;
            }

            private struct NmHeader
            {
                public IntPtr hwndFrom;
                public IntPtr idFrom;
                public int code;
            }

            private struct NmListViewCustomDraw
            {
                public NmCustomDraw nmcd;
                public int clrText;
                public int clrTextBk;
                public int iSubItem;
                public uint dwItemType;
                public int clrFace;
                public int iIconEffect;
                public int iIconPhase;
                public int iPartId;
                public int iStateId;
                public NativeRectangle rcText;
                public uint uAlign;
            }
        }

        /// <summary>
        /// Subclasses the header window of a ListView, found with LVM_GETHEADER. On erase it fills
        /// the whole header with CardSurface; after each native paint it fills the area to the
        /// right of the last column so that area matches the owner-drawn column headers.
        /// </summary>
        private sealed class DarkListViewHeaderNativeWindow : NativeWindow
        {
            private readonly ListView _listView;

            [DllImport("user32.dll")]
            private static extern bool GetClientRect(IntPtr hWnd, out HeaderRectangle rectangle);

            public DarkListViewHeaderNativeWindow(ListView listView)
            {
                _listView = listView;
                listView.HandleCreated += Control_HandleCreated;
                listView.HandleDestroyed += Control_HandleDestroyed;
                listView.Disposed += Control_Disposed;
                listView.ColumnWidthChanged += Control_ColumnWidthChanged;
                AttachHeaderHandle();
            }

            protected override void WndProc(ref Message message)
            {
                // WParam is the device context; filling it and returning 1 replaces the default
                // erase.
                if (message.Msg == WM_ERASEBKGND && message.WParam != IntPtr.Zero)
                {
                    using (var graphics = Graphics.FromHdc(message.WParam))
                    {
                        PaintFullHeader(graphics);
                        message.Result = (IntPtr)1;
                    }
                    return;
                }

                base.WndProc(ref message);
                if (message.Msg == WM_PAINT)
                {
                    PaintHeaderOverflow();
                }
            }

            private void PaintHeaderOverflow()
            {
                if (Handle == IntPtr.Zero || _listView == null || _listView.IsDisposed)
                    return;

                try
                {
                    using (var graphics = Graphics.FromHwnd(Handle))
                    {
                        PaintHeaderOverflow(graphics);
                    }
                }
                catch
                {
                }
            }

            private void PaintFullHeader(Graphics graphics)
            {
                try
                {
                    if (graphics == null || Handle == IntPtr.Zero)
                        return;

                    HeaderRectangle client;
                    GetClientRect(Handle, out client);
                    using (var brush = new SolidBrush(Dark.CardSurface))
                    {
                        graphics.FillRectangle(brush, 0, 0, client.Right, client.Bottom);
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Sums the column widths and fills from there to the header's right edge, with a
            /// bottom line like the one ListView_DrawColumnHeader draws. Example: columns of 100
            /// and 150 in a 400 px header fill x 250 to 400. Nothing is drawn when the columns
            /// already reach or pass the edge.
            /// </summary>
            private void PaintHeaderOverflow(Graphics graphics)
            {
                if (graphics == null || _listView == null || _listView.IsDisposed || Handle == IntPtr.Zero)
                    return;

                HeaderRectangle client;
                GetClientRect(Handle, out client);
                int columnsWidth = 0;
                foreach (ColumnHeader column in _listView.Columns)
                {
                    columnsWidth += column.Width;
                }

                if (columnsWidth >= client.Right)
                    return;

                using (var brush = new SolidBrush(Dark.CardSurface))
                using (var pen = new Pen(Dark.BorderStrong))
                {
                    graphics.FillRectangle(brush, columnsWidth, 0, client.Right - columnsWidth, client.Bottom);
                    graphics.DrawLine(pen, columnsWidth, client.Bottom - 1, client.Right, client.Bottom - 1);
                }
            }

            private void Control_HandleCreated(object sender, EventArgs e)
            {
                AttachHeaderHandle();
            }

            private void Control_HandleDestroyed(object sender, EventArgs e)
            {
                ReleaseHeaderHandle();
            }

            private void Control_Disposed(object sender, EventArgs e)
            {
                ReleaseHeaderHandle();
            }

            /// <summary>
            /// Invalidates the list view so it repaints after the end of the column area has moved.
            /// </summary>
            private void Control_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
            {
                try
                {
                    _listView.Invalidate();
                }
                catch
                {
                }
            }

            /// <summary>
            /// Asks the list view for its header handle; nothing happens without a list view handle
            /// or a header. A header already attached is kept; a different one replaces it after
            /// the old one is released.
            /// </summary>
            private void AttachHeaderHandle()
            {
                try
                {
                    if (_listView == null || _listView.IsDisposed || !_listView.IsHandleCreated)
                        return;

                    IntPtr header = SendMessage(_listView.Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
                    if (header == IntPtr.Zero)
                        return;

                    if (header == Handle)
                        return;

                    ReleaseHeaderHandle();
                    AssignHandle(header);
                }
                catch
                {
                }
            }

            private void ReleaseHeaderHandle()
            {
                try
                {
                    if (Handle != IntPtr.Zero)
                        ReleaseHandle();
                }
                catch
                {
                }
            }

            private struct HeaderRectangle
            {
                public int Left;
                public int Top;
                public int Right;
                public int Bottom;
            }
        }

        /// <summary>
        /// Flat menu colours: every gradient's begin, middle and end use one colour, so menu
        /// strips, drop-downs, the image margin and pressed items show no gradient, and the hover
        /// highlight and its border are fixed dark greys. Colours not overridden here come from
        /// ProfessionalColorTable.
        /// </summary>
        private sealed class DarkColorTable : ProfessionalColorTable
        {
            private readonly VBotThemePalette _theme;

            public DarkColorTable(VBotThemePalette theme)
            {
                _theme = theme;
            }

            public override Color MenuStripGradientBegin
            {
                get { return _theme.MenuBackground; }
            }

            public override Color MenuStripGradientEnd
            {
                get { return _theme.MenuBackground; }
            }

            public override Color ToolStripDropDownBackground
            {
                get { return _theme.MenuBackground; }
            }

            public override Color ImageMarginGradientBegin
            {
                get { return _theme.MenuBackground; }
            }

            public override Color ImageMarginGradientMiddle
            {
                get { return _theme.MenuBackground; }
            }

            public override Color ImageMarginGradientEnd
            {
                get { return _theme.MenuBackground; }
            }

            public override Color MenuItemSelected
            {
                get { return Color.FromArgb(52, 52, 52); }
            }

            public override Color MenuItemBorder
            {
                get { return Color.FromArgb(64, 64, 64); }
            }

            public override Color MenuItemSelectedGradientBegin
            {
                get { return Color.FromArgb(52, 52, 52); }
            }

            public override Color MenuItemSelectedGradientEnd
            {
                get { return Color.FromArgb(52, 52, 52); }
            }

            public override Color MenuItemPressedGradientBegin
            {
                get { return _theme.MenuBackground; }
            }

            public override Color MenuItemPressedGradientMiddle
            {
                get { return _theme.MenuBackground; }
            }

            public override Color MenuItemPressedGradientEnd
            {
                get { return _theme.MenuBackground; }
            }
        }

        /// <summary>
        /// Takes its colours from DarkColorTable and changes only the border: a StatusStrip gets a
        /// single Border-coloured line along its top edge instead of the default border, and every
        /// other strip keeps the base border drawing.
        /// </summary>
        private sealed class DarkToolStripRenderer : ToolStripProfessionalRenderer
        {
            private readonly VBotThemePalette _theme;

            public DarkToolStripRenderer(VBotThemePalette theme) : base(new DarkColorTable(theme))
            {
                _theme = theme;
            }

            protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
            {
                if (e.ToolStrip is StatusStrip)
                {
                    using (var pen = new Pen(_theme.Border))
                    {
                        e.Graphics.DrawLine(pen, 0, 0, e.ToolStrip.Width, 0);
                    }
                }
                else
                {
                    base.OnRenderToolStripBorder(e);
                }
            }
        }

        /// <summary>
        /// Mirrors the native LVGROUPMETRICS layout; field order must match because it is passed by
        /// reference to SendMessage. Only cbSize, mask, crHeader and crFooter are set here; the
        /// rest stay zero.
        /// </summary>
        private struct ListViewGroupMetrics
        {
            public uint cbSize;
            public uint mask;
            public uint Left;
            public uint Top;
            public uint Right;
            public uint Bottom;
            public int crLeft;
            public int crTop;
            public int crRight;
            public int crBottom;
            public int crHeader;
            public int crFooter;
        }
    }
}
