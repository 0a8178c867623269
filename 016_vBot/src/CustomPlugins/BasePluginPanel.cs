/*
 * Base UserControl for plugin panels shown in tabs. The constructor applies theme colors and a
 * font, and derived panels build their child controls through factory methods that copy
 * VBotThemeManager's colors at the moment they are called. PostMessage appends timestamped lines
 * to whatever TextBox a derived panel assigns to MessageBox, from any thread. ThemeColors returns
 * one of two colors per property according to VBotThemeManager.IsDarkMode, and OnActivated and
 * OnDeactivated are empty hooks for overrides.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using vBot.Core.Theming;

namespace vBot.CustomPlugins
{
    public abstract class BasePluginPanel : UserControl
    {
        /// <summary>
        /// Target of PostMessage. It stays null until a derived panel assigns it, and while it is
        /// null posted messages are dropped.
        /// </summary>
        protected TextBox MessageBox;

        /// <summary>Panels sit in tabs and show no icon; kept for the panels' designer code.</summary>
        protected bool ShowIcon { get; set; }

        protected static void Log(string message) => LogHub.RaiseLogMessage(message);

        protected static void LogError(string message) => LogHub.LogError(message);

        /// <summary>
        /// Identical to CreateTextBox, with no extra settings.
        /// </summary>
        protected TextBox CreateInputBox() => CreateTextBox();
        /// <summary>
        /// ApplyTheme is virtual and runs here, so an override executes before the derived
        /// constructor body and cannot rely on controls that body creates.
        /// </summary>
        protected BasePluginPanel()
        {
            InitializeTheme();
            ApplyTheme();
        }

        void InitializeTheme()
        {
            // Layout is suspended while several properties change, and ResumeLayout(false) skips
            // an immediate layout pass.
            SuspendLayout();
            // Uses the runtime type, so each derived panel gets its own class name rather than
            // BasePluginPanel.
            Text = GetType().Name;
            BackColor = VBotThemeManager.FormBack;
            ForeColor = VBotThemeManager.ControlFore;
            Font = new Font("Segoe UI", 9F);
            ResumeLayout(false);
        }

        /// <summary>
        /// The base version resets only the panel's own colors and queues a repaint. Overrides must
        /// recolor child controls themselves.
        /// </summary>
        protected virtual void ApplyTheme()
        {
            BackColor = VBotThemeManager.FormBack;
            ForeColor = VBotThemeManager.ControlFore;
            Invalidate();
        }

        /// <summary>
        /// When MessageBox was created on another thread, Invoke runs AppendToConsole on that
        /// thread and blocks until it returns. Any exception is swallowed, so callers never see a
        /// posting failure.
        /// </summary>
        protected void PostMessage(string message)
        {
            if (MessageBox == null) return;
            
            try
            {
                if (MessageBox.InvokeRequired)
                {
                    MessageBox.Invoke(new Action<string>(AppendToConsole), message);
                }
                else
                {
                    AppendToConsole(message);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// At 14:05:09, "done" becomes "[14:05:09] done" followed by CRLF. Moving the caret to the
        /// end and scrolling keeps the newest line visible.
        /// </summary>
        private void AppendToConsole(string message)
        {
            string timestamp = DateTime.Now.ToString("HH:mm:ss");
            string formattedMessage = $"[{timestamp}] {message}\r\n";
            
            MessageBox.AppendText(formattedMessage);
            
            MessageBox.SelectionStart = MessageBox.Text.Length;
            MessageBox.ScrollToCaret();
        }

        /// <summary>
        /// Uses a bold 10pt font, unlike the 9pt panel font, so the title stands out from its
        /// contents.
        /// </summary>
        protected GroupBox CreateGroupBox(string title)
        {
            var groupBox = new GroupBox
            {
                Text = title,
                BackColor = VBotThemeManager.FormBack,
                ForeColor = VBotThemeManager.ControlFore,
                Font = new Font("Segoe UI", 10F, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat
            };
            return groupBox;
        }

        /// <summary>
        /// The base and hover backgrounds are fixed RGB values, not taken from the theme manager,
        /// and the two handlers swap between them. UseVisualStyleBackColor is false so BackColor is
        /// actually drawn.
        /// </summary>
        protected Button CreateButton(string text)
        {
            var button = new Button
            {
                Text = text,
                BackColor = Color.FromArgb(62, 62, 66),
                ForeColor = VBotThemeManager.ControlFore,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9F),
                Size = new Size(120, 30),
                UseVisualStyleBackColor = false
            };

            button.MouseEnter += (_, _) => button.BackColor = Color.FromArgb(82, 82, 86);
            button.MouseLeave += (_, _) => button.BackColor = Color.FromArgb(62, 62, 66);

            button.FlatAppearance.BorderSize = 1;

            return button;
        }

        /// <summary>
        /// Read-only output box; text follows the theme colors that are current when it is created.
        /// </summary>
        protected RichTextBox CreateRichTextBox()
        {
            return new RichTextBox
            {
                ReadOnly = true,
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = VBotThemeManager.FormBack,
                ForeColor = VBotThemeManager.ControlFore,
                Font = new Font("Consolas", 10F),
                DetectUrls = true,
                WordWrap = true
            };
        }

        /// <summary>
        /// Log-style box with fixed colors. WordWrap is off and both scroll bars are shown, so long
        /// lines scroll horizontally instead of wrapping.
        /// </summary>
        protected TextBox CreateMultilineTextBox()
        {
            return new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.FromArgb(30, 30, 30),
                ForeColor = Color.LightGray,
                Font = new Font("Consolas", 9F),
                ScrollBars = ScrollBars.Both,
                WordWrap = false
            };
        }

        protected TextBox CreateTextBox()
        {
            return new TextBox
            {
                BackColor = VBotThemeManager.FormBack,
                ForeColor = VBotThemeManager.ControlFore,
                Font = new Font("Consolas", 9F)
            };
        }

        protected virtual void OnActivated()
        {
        }

        protected virtual void OnDeactivated()
        {
        }

        /// <summary>
        /// Every property re-reads IsDarkMode on each access, so the values follow a mode switch
        /// without being cached.
        /// </summary>
        protected static class ThemeColors
        {
            public static Color PanelBackground => VBotThemeManager.IsDarkMode ?
                Color.FromArgb(30, 30, 30) : Color.FromArgb(223, 223, 223);

            public static Color TextForeground => VBotThemeManager.IsDarkMode ?
                Color.FromArgb(37, 37, 38) : Color.FromArgb(241, 241, 241);

            public static Color FieldBackground => VBotThemeManager.IsDarkMode ?
                Color.FromArgb(30, 30, 30) : Color.FromArgb(30, 30, 30);

            public static Color FieldBorder => VBotThemeManager.IsDarkMode ?
                Color.FromArgb(30, 30, 30) : Color.FromArgb(30, 30, 30);

            public static Color AccentColor => VBotThemeManager.IsDarkMode ?
                Color.FromArgb(217, 217, 217) : Color.FromArgb(37, 37, 38);

            public static Color SurfaceColor => VBotThemeManager.IsDarkMode ?
                Color.FromArgb(51, 51, 51) : Color.White;

            public static Color SecondaryText => VBotThemeManager.IsDarkMode ?
                Color.FromArgb(52, 52, 52) : Color.FromArgb(0, 122, 204);
        }
    }
}
