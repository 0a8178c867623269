/*
 * Runs the main form's startup and login, plus a background memory guard. Main_Load logs the proxy
 * state and calls EnsureProxy when there is none. It then runs the startup sequence, resumes
 * automation unless paused, docks the scripting view in a Custom Plugins tab, and finally applies
 * settings and starts timers. MemoryGuard loops until cancelled, forcing full collections when the
 * working set is over a threshold and storing the sample and time on Owner. LoginAsync sends the
 * two text boxes to AuthService and either stores the credentials or turns the failure into a
 * reason shown in MessageLabel, while small handler classes forward tab and menu events to the
 * form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Auth;
using vBot.Core.Auth.Models;
using vBot.Core.Network;
using vBot.Core.Utils;

namespace vBot.Views
{
    public partial class Main : Form
    {
        internal sealed partial class MemoryGuard
        {
            /// <summary>
            /// Loops until CancelToken is cancelled, waiting Attempt before each check. An
            /// exception inside a pass is logged and the loop goes on, so one failed sample does
            /// not end the guard.
            /// </summary>
            internal async Task RunAsync()
            {
                while (!CancelToken.IsCancellationRequested)
                {
                    try
                    {
                        await Task.Delay(Attempt, CancelToken);
                    }
                    catch (TaskCanceledException)
                    {
                        // Cancellation during the wait ends the loop quietly instead of surfacing
                        // an exception.
                        break;
                    }

                    try
                    {
                        using Process process = Process.GetCurrentProcess();
                        // Integer division gives whole megabytes, e.g. 1,610,612,736 bytes becomes
                        // 1536.
                        long beforeMb = process.WorkingSet64 / 1048576L;
                        // DelayMilliseconds acts here as the megabyte threshold; at or below it
                        // this pass does nothing.
                        if (beforeMb <= DelayMilliseconds)
                        {
                            continue;
                        }

                        ClearCaches();
                        // The first collection queues finalizers, the wait runs them, and the
                        // second collection reclaims what they released. The CompactOnce setting
                        // then takes effect on the blocking GC.Collect that follows.
                        GC.Collect(2, GCCollectionMode.Forced, true, true);
                        GC.WaitForPendingFinalizers();
                        GC.Collect(2, GCCollectionMode.Forced, true, true);
                        GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                        GC.Collect();

                        long now = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
                        // MaxAttempts acts as the minimum number of milliseconds between reports.
                        // Collections still run on every pass over the threshold, but reporting
                        // and the baseline update are skipped until it elapses, e.g. 30000 ms
                        // since the last trim against 60000 means continue.
                        if (now - Owner.lastTrimTick < MaxAttempts)
                        {
                            continue;
                        }

                        // Process caches its counters, so without Refresh afterMb would just
                        // repeat beforeMb.
                        process.Refresh();
                        long afterMb = process.WorkingSet64 / 1048576L;
                        DisplayOptions sample = CaptureSample(process);
                        // If memory is still over the threshold after collecting, a full report
                        // and ReportMemory are produced; otherwise a single summary line is
                        // written.
                        if (afterMb > DelayMilliseconds)
                        {
                            Logger.WriteInfo(Owner.BuildMemoryReport(sample, DelayMilliseconds));
                            ReportMemory(sample, beforeMb, afterMb, DelayMilliseconds);
                        }
                        else
                        {
                            Logger.WriteInfo($"[Memory] Was over {DelayMilliseconds}MB ({beforeMb}MB), trimmed to {afterMb}MB");
                        }

                        // The baseline and timestamp change only after a report, so the interval
                        // on 51 is measured from the last reported trim.
                        Owner.baselineSample = sample;
                        Owner.lastTrimTick = now;
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteInfo("[Memory] Guard error: " + ex.Message);
                    }
                }
            }
        }

        internal sealed class PageContext2
        {
            public Main Owner;
            public TabControl Tabs;

            internal void Refresh()
            {
                Owner.ApplyTabOrder(Tabs);
            }
        }

        internal sealed class TabOrderHandler
        {
            public List<string> TabOrder;
            public Main Owner;

            internal int IndexOfTab(TabPage page)
            {
                // A tab whose Name is missing from TabOrder gets int.MaxValue, so it ranks after
                // every listed tab.
                int index = TabOrder.IndexOf(page.Name);
                if (index < 0)
                {
                    return int.MaxValue;
                }

                return index;
            }

            internal void OnTabSelecting(object sender, TabControlCancelEventArgs e)
            {
                Owner.HandleTabSelecting();
            }

            internal void OnControlAdded(object sender, ControlEventArgs e)
            {
                // Adding and removing a tab both trigger the same RefreshTabs(false).
                Owner.RefreshTabs(false);
            }

            internal void OnControlRemoved(object sender, ControlEventArgs e)
            {
                Owner.RefreshTabs(false);
            }
        }

        internal sealed class MenuHandler
        {
            public string ProfileName;

            internal void OnApplyClick(object sender, EventArgs e)
            {
                // A false result from ApplyProfile shows an error box naming the profile; success
                // is silent.
                if (!ProfileName.ApplyProfile())
                {
                    MessageBox.Show(string.Concat("Failed to apply profile \"", ProfileName, "\"."), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        public async void Main_Load(object sender, EventArgs e)
        {
            Logger.WriteInfo(Strings.Main_Main_Load_);

            try
            {
                // With no proxy, EnsureProxy is called, and the port line after it reports 0 if
                // ClientProxy is still null.
                if (ClientProxy is null)
                {
                    Logger.WriteInfo(Strings.Main_Main_Load_Open_menu_to_enable_the_proxy_);
                    Logger.WriteInfo(Strings.Main_Main_Load_Proxy_port_is_not_set__The_connection_will_not_be_available__Go_to___File___to_enable_proxy_);
                    EnsureProxy();
                    Logger.WriteInfo(Strings.Main_Main_Load_Retrying_to_connect__);
                    Logger.WriteInfo($"{Strings.Main_Main_Load_Failed_to_create_the_connection_point_on_port__}{ClientProxy?.Port ?? 0}");
                }
                else
                {
                    Logger.WriteInfo($"Proxy is at 127.0.0.1:{ClientProxy?.Port ?? 0}");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteInfo(Strings.Main_Main_Load_ + ex.Message);
                Logger.WriteError(Strings.Main_Main_Load__t_load_proxy___Event_system_failure___0_ + ex.Message);
            }

            Logger.WriteInfo(Strings.Main_Main_Load_Configuring_proxy);
            PrepareStartup();
            Logger.WriteInfo(Strings.Main_Main_Load_Preparing);
            Logger.WriteInfo(Strings.Main_Main_Load_Starting);
            // Startup is awaited, so the delayed startup task and ResumeAutomation only begin
            // after it completes.
            await RunStartupAsync();
            Logger.WriteInfo(Strings.Main_Main_Load_Started);
            // Fire and forget: the returned task is discarded, so nothing here observes its
            // outcome.
            _ = Task.Run(DelegateCache.Instance2.RunDelayedStartupAsync);
            if (!isPaused)
            {
                Logger.WriteInfo(Strings.Main_Main_Load_Resuming);
                ResumeAutomation();
            }

            Logger.WriteInfo(Strings.Main_Main_Load_Loading_custom_plugins);
            LoadPluginPanels();
            // The user's scripts (the Custom Plugins folder) and their view, as a tab.
            vBot.Scripting.ScriptHost.Initialize();
            vBot.Scripting.API.GUI.Initialize(this);
            TabPage customPlugins = GetOrCreateTabPage(MainTabs2, "CustomPlugins", "Custom Plugins");
            vBot.CustomPlugins.Views.Main.Instance.Dock = DockStyle.Fill;
            customPlugins.Controls.Add(vBot.CustomPlugins.Views.Main.Instance);
            vBot.Scripting.ScriptHost.LoadAllScripts();
            ApplySettings();
            RefreshStatus();
            // The post-startup trim is also fire and forget, and StartTimers is the last step of
            // loading.
            _ = Task.Run(DelegateCache.Instance2.RunPostStartupTrimAsync);
            StartTimers();
        }

        private async Task RefreshStateAsync()
        {
            // Chooses between the two refresh paths by isActive alone.
            if (isActive)
            {
                await RefreshActiveAsync();
            }
            else
            {
                await RefreshInactiveAsync();
            }
        }

        private async Task LoginAsync()
        {
            // isLoggingIn blocks a second click while a login is pending; it is cleared on both
            // the success and failure paths.
            if (isLoggingIn)
            {
                return;
            }

            isLoggingIn = true;
            ActionButton.Enabled = false;
            ClickLabel.Visible = false;
            MessageLabel.ForeColor = Color.Gray;
            if (hasStatusLabel)
            {
                MessageLabel.Text = Strings.Main_LoginAsync_Pending;
            }

            Logger.Write(LogCategory.Auth, Strings.Main_LoginAsync_Started);

            // The credentials are read before the await, so later edits to the boxes do not affect
            // this attempt.
            string userName = FirstBox.Text;
            string password = SecondBox.Text;
            AuthResponse response = await AuthService.LoginAsync(userName, password);

            if (response.Success)
            {
                // EnableCheck decides persistence: checked saves the pair, unchecked clears any
                // stored credentials.
                if (EnableCheck.Checked)
                {
                    CredentialStore.Save(userName, password);
                    Logger.Write(LogCategory.Auth, Strings.Main_LoginAsync_CredentialsSaved);
                }
                else
                {
                    CredentialStore.Clear();
                }

                OnLoginSucceeded();
                ActionButton.Enabled = true;
                ApplyLicense();
                // The window title is assembled as prefix, version, separator, account, suffix.
                Text = $"{Strings.Main_LoginAsync_TitlePrefix}{GetVersionText()}{Strings.Main_LoginAsync_TitleSeparator}{GetAccountText()}{Strings.Main_LoginAsync_TitleSuffix}";
                ClickLabel.Visible = true;
                RefreshTabs(true);
                isLoggingIn = false;
                return;
            }

            // A null Status or Message becomes empty, so the Equals and Contains checks below
            // cannot throw.
            string status = response.Status ?? string.Empty;
            string message = response.Message ?? string.Empty;
            string reason;
            // The checks run in order and the first match wins. A and B match on status ignoring
            // case, or on message text with a case-sensitive Contains, while C and D match on
            // status only. For example, status C1 with a message containing MessageA yields
            // ReasonA.
            if (string.Equals(status, Strings.Main_LoginAsync_StatusA, StringComparison.OrdinalIgnoreCase) || message.Contains(Strings.Main_LoginAsync_MessageA))
            {
                reason = Strings.Main_LoginAsync_ReasonA;
            }
            else if (string.Equals(status, Strings.Main_LoginAsync_StatusB, StringComparison.OrdinalIgnoreCase) || message.Contains(Strings.Main_LoginAsync_MessageB))
            {
                reason = Strings.Main_LoginAsync_ReasonB;
            }
            else if (string.Equals(status, Strings.Main_LoginAsync_StatusC1, StringComparison.OrdinalIgnoreCase) || string.Equals(status, Strings.Main_LoginAsync_StatusC2, StringComparison.OrdinalIgnoreCase))
            {
                reason = Strings.Main_LoginAsync_ReasonC;
            }
            else if (string.Equals(status, Strings.Main_LoginAsync_StatusD1, StringComparison.OrdinalIgnoreCase) || string.Equals(status, Strings.Main_LoginAsync_StatusD2, StringComparison.OrdinalIgnoreCase))
            {
                reason = Strings.Main_LoginAsync_ReasonD;
            }
            else
            {
                // In the fallback the raw message is used, then the status, then the default
                // reason, each skipped when blank.
                reason = message;
                if (string.IsNullOrWhiteSpace(reason))
                {
                    reason = status;
                }

                if (string.IsNullOrWhiteSpace(reason))
                {
                    reason = Strings.Main_LoginAsync_DefaultReason;
                }
            }

            MessageLabel.ForeColor = Color.Red;
            // The red colour is always applied, but the text changes only when hasStatusLabel is
            // set.
            if (hasStatusLabel)
            {
                MessageLabel.Text = Strings.Main_LoginAsync_FailedPrefix + reason;
            }

            Logger.WriteError(Strings.Main_LoginAsync_Failed);
            ActionButton.Enabled = true;
            ClickLabel.Visible = true;
            isLoggingIn = false;
        }
    }
}
