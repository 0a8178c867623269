/*
 * A borderless, always-on-top splash window that shows an update's progress with a title, a status
 * line, a progress bar and a version line. The bar starts as an endless marquee until a caller
 * reports a real percentage. Each public method can be called from any thread: off the UI thread
 * it re-posts itself with BeginInvoke and returns at once. ShowComplete and ShowError set the
 * final look, as success with a full bar or as failure with the bar hidden.
 */
using System;
using System.Drawing;
using System.IO.Compression;
using System.Net.Http;
using System.Text.Json;
using System.Windows.Forms;
using vBot.Update.Core;

namespace vBot.Replacer
{
    public class UpdateSplashForm : Form
    {
        private readonly Label _lblTitle;
        private readonly Label _lblStatus;
        private readonly ProgressBar _progressBar;
        private readonly Label _lblVersion;

        public UpdateSplashForm()
        {
            // Form settings
            Text = "vBot Update";
            // With no border there is no title bar or close button, so the Paint handler below
            // draws the outline.
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(400, 180);
            BackColor = Color.FromArgb(30, 30, 30);
            TopMost = true;
            ShowInTaskbar = true;
            
            // Set application icon
            try
            {
                // Uses the running executable's own icon for the taskbar entry; any failure is
                // swallowed so the splash still opens.
                var icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                if (icon != null)
                {
                    Icon = icon;
                }
            }
            catch
            {
                // Ignore if icon extraction fails
            }

            // Draw border
            Paint += (s, e) =>
            {
                using (var pen = new Pen(Color.FromArgb(0, 150, 136), 2))
                {
                    // The 2-pixel pen is inset by 1, so the stroke stays inside the window; at 400
                    // wide it spans x=1 to 399.
                    e.Graphics.DrawRectangle(pen, 1, 1, Width - 2, Height - 2);
                }
            };

            // Title
            _lblTitle = new Label
            {
                Text = "🔄 Updating vBot...",
                Font = new Font("Segoe UI", 16, FontStyle.Bold),
                ForeColor = Color.FromArgb(0, 200, 160),
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Location = new Point(0, 20),
                Size = new Size(400, 40)
            };
            Controls.Add(_lblTitle);

            // Status
            _lblStatus = new Label
            {
                Text = "Please wait while the update is being applied...",
                Font = new Font("Segoe UI", 10),
                ForeColor = Color.White,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Location = new Point(0, 65),
                Size = new Size(400, 25)
            };
            Controls.Add(_lblStatus);

            // Progress bar
            _progressBar = new ProgressBar
            {
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30,
                Location = new Point(40, 100),
                Size = new Size(320, 20)
            };
            // Marquee shows activity without a known amount until SetProgress switches the bar to
            // continuous.
            Controls.Add(_progressBar);

            // Version info
            _lblVersion = new Label
            {
                Text = "",
                Font = new Font("Segoe UI", 9),
                ForeColor = Color.Gray,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Location = new Point(0, 135),
                Size = new Size(400, 20)
            };
            Controls.Add(_lblVersion);
        }

        public void SetStatus(string status)
        {
            // BeginInvoke queues the call on the UI thread without waiting, so a worker thread
            // never blocks on the form; queued calls still run in the order they were posted.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SetStatus(status)));
                return;
            }
            _lblStatus.Text = status;
        }

        public void SetVersionInfo(string versionInfo)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SetVersionInfo(versionInfo)));
                return;
            }
            _lblVersion.Text = versionInfo;
        }

        public void SetProgress(int percent)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SetProgress(percent)));
                return;
            }
            // The first real percentage turns the marquee into a normal bar; later calls skip the
            // style change.
            if (_progressBar.Style != ProgressBarStyle.Continuous)
                _progressBar.Style = ProgressBarStyle.Continuous;
            // Clamping keeps the value inside the bar's 0–100 range, so 150 shows as 100 and -5 as
            // 0 instead of throwing.
            _progressBar.Value = Math.Clamp(percent, 0, 100);
        }

        public void ShowComplete()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(ShowComplete));
                return;
            }
            _lblTitle.Text = "✅ Update Complete!";
            _lblTitle.ForeColor = Color.FromArgb(100, 255, 100);
            _lblStatus.Text = "vBot will restart now...";
            // Sets the style explicitly so a full bar shows even if SetProgress was never called
            // and the marquee is still running.
            _progressBar.Style = ProgressBarStyle.Continuous;
            _progressBar.Value = 100;
        }

        public void ShowError(string message)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => ShowError(message)));
                return;
            }
            _lblTitle.Text = "❌ Update Failed";
            _lblTitle.ForeColor = Color.FromArgb(255, 100, 100);
            _lblStatus.Text = message;
            // Hiding the bar rather than resetting it leaves the error message as the main thing
            // on screen.
            _progressBar.Visible = false;
        }
    }
}
