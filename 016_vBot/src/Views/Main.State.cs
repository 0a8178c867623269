/*
 * Holds the main window's shared flags and caches, and the small methods its other parts call for
 * start-up, tab order, plug-in opening and memory monitoring. Start-up loads reference data off
 * the UI thread, fills the division list, rebuilds the plug-in menu, then hooks the log-in
 * handlers. The flags here (isLoggedIn, isActive, isCharacterLoaded, pluginEnabled and others) are
 * read by the status methods to enable buttons and decide what a character load does. A
 * MemoryGuard runs unawaited until memoryGuardCancel is cancelled on FormClosed, and it can
 * dispose the shared image cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Controls;
using vBot.Core;
using vBot.Core.Network;
using vBot.Core.Plugins;
using vBot.Core.Theming;

namespace vBot.Views
{
    /// <summary>
    /// The main window's state and the members its other parts call that no file held.
    /// </summary>
    public partial class Main
    {
        /// <summary>
        /// Static and keyed on a (string, FontStyle, float) triple, so every Main instance shares
        /// the same entries.
        /// </summary>
        private static readonly Dictionary<(string, FontStyle, float), Font> fontCache = new();
        private static readonly Dictionary<string, string> messageStrings = new();
        /// <summary>
        /// MemoryGuard.ClearCaches disposes every image here and empties the dictionary, so an
        /// image taken from this cache must not be used after a trim.
        /// </summary>
        private readonly Dictionary<string, Image> imageCache = new();
        private readonly Dictionary<string, FlatButton> ThemedControls = new();
        private readonly HashSet<Control> registeredControls = new();
        /// <summary>
        /// A WinForms timer raises Tick on the UI thread, which lets the tick handler set
        /// ClockLabel directly; it fires every 1000 ms.
        /// </summary>
        private readonly System.Windows.Forms.Timer clockTimer = new() { Interval = 1000 };
        /// <summary>
        /// Cancelled from FormClosed (see PrepareStartup); its token is handed to the MemoryGuard
        /// in StartTimers.
        /// </summary>
        private readonly CancellationTokenSource memoryGuardCancel = new();

        private Proxy ClientProxy;
        private TabControl MainTabs;
        private TabControl mainTabControl;
        private TabControl mainTabControl2;
        private Control pluginControl;
        private DisplayOptions baselineSample;
        /// <summary>
        /// Set to the loaded character's name in OnLoadCharacter; while it is null or empty,
        /// UpdateWindowTitle leaves the title alone.
        /// </summary>
        private string cnt;
        /// <summary>
        /// The character name the last successful plug-in check ran for; OnLoadCharacter clears
        /// pluginEnabled when a different name loads.
        /// </summary>
        private string cachedCharacterId;
        private long lastTrimTick;
        private int tabSequence;
        /// <summary>
        /// True only while OnLoadCharacter switches to the plug-in's page, and reset in a finally
        /// block.
        /// </summary>
        private bool selectionGuard;
        private bool isLoggingIn;
        private bool isLoggedIn;
        private bool isLayoutBuilt;
        private bool sidebarCollapsed;
        private bool isCharacterLoaded;
        private bool pluginEnabled;
        private bool isInitialized;
        private bool isPaused;
        private bool isActive;
        private bool hasStatusLabel = true;

        private bool IsGeneralTab(TabPage page) => DelegateCache.Instance2.IsGeneralTab(page);

        private bool IsOptionsTab(TabPage page) => DelegateCache.Instance2.IsOptionsTab(page);

        /// <summary>
        /// The window's start: the client's reference data (division and gateway combos), the
        /// plug-in tabs, then the log-in and character hooks.
        /// </summary>
        private async Task RunStartupAsync()
        {
            // Task.Run keeps the reference load off the UI thread.
            var references = await Task.Run(() => vBot.Core.Client.ReferenceManager.Load());
            // A null DivisionInfo makes the lifted comparison false, so the combo is only refilled
            // when at least one division exists; OnDivisionChanged marshals itself to the UI
            // thread whichever thread the await resumes on.
            if (references.DivisionInfo?.Divisions.Count > 0)
                OnDivisionChanged(references.DivisionInfo);
            RebuildPluginMenu();
            LogStartup();
        }

        /// <summary>Opens the local port for the game client, in front of the profile's gateway.</summary>
        private void EnsureProxy()
        {
            if (ClientProxy != null)
                return;
            // Both the key and the default come from StringTable.
            string gateway = GlobalConfig.Get<string>(StringTable.Get(29481), StringTable.Get(29441));
            // With no Kernel.ServerConfig the local port falls back to 15779; either value is cast
            // to ushort.
            ClientProxy = new Proxy(gateway, (ushort)(Kernel.ServerConfig?.Port ?? 15779));
            ClientProxy.Start();
            // Kernel.Proxy is published only after Start returns, so other code sees a started
            // proxy.
            Kernel.Proxy = ClientProxy;
        }

        private void PrepareStartup()
        {
            // Cancelling here ends the guard started in StartTimers once the window is gone.
            FormClosed += (_, _) => memoryGuardCancel.Cancel();
            SetStatusText(Strings.Main_Main_Load_Preparing);
        }

        private void ResumeAutomation()
        {
            isActive = true;
        }

        private void ApplySettings()
        {
            VBotThemeManager.ApplyIfDark(this);
        }

        private void RefreshStatus()
        {
            SetStatusText(Strings.Main_Main_Load_Started);
            UpdateVersionStatus();
        }

        /// <summary>The clock in the status strip, and the memory guard (1.5 GB limit, one report a minute).</summary>
        private void StartTimers()
        {
            // DateTime.Now is local time, shown as 24-hour hours:minutes:seconds.
            clockTimer.Tick += (_, _) => ClockLabel.Text = DateTime.Now.ToString("HH:mm:ss");
            clockTimer.Start();
            MemoryGuard guard = new MemoryGuard { Owner = this, Attempt = 30000, DelayMilliseconds = 1536, MaxAttempts = 60000, CancelToken = memoryGuardCancel.Token };
            // The task is discarded, not awaited; its exceptions stay on the task and never reach
            // this method.
            _ = guard.RunAsync();
        }

        /// <summary>
        /// Runs on a pool thread; RefreshButtonStates marshals itself back with Invoke, as
        /// ClearTabVisibility does below.
        /// </summary>
        private Task RefreshActiveAsync() => Task.Run(RefreshButtonStates);

        private Task RefreshInactiveAsync() => Task.Run(ClearTabVisibility);

        private void OnLoginSucceeded()
        {
            isLoggedIn = true;
            SetStatusText(Strings.Main_LoginAsync_Started);
        }

        private void ApplyLicense()
        {
            RefreshButtonStates();
        }

        private string GetVersionText() => Launcher.FileVersion;

        private string GetAccountText() => FirstBox.Text;

        /// <summary>Re-applies the stored tab order to each tab strip; a rebuild also reloads the plug-in tabs.</summary>
        private void RefreshTabs(bool rebuild)
        {
            if (rebuild)
                RebuildPluginMenu();
            ApplyTabOrder(MainTabs2);
        }

        private void ApplyTabOrder(TabControl tabs)
        {
            // An empty stored order splits to a single empty entry, so every tab gets the same
            // rank from IndexOfTab unless it matches that entry.
            TabOrderHandler order = new TabOrderHandler { Owner = this, TabOrder = GlobalConfig.Get<string>("vBot.TabOrder", string.Empty).Split('|').ToList() };
            TabPage selected = tabs.SelectedTab;
            // OrderBy is a stable sort: tabs with equal rank keep their current relative order.
            TabPage[] pages = tabs.TabPages.Cast<TabPage>().OrderBy(order.IndexOfTab).ToArray();
            // Selection is cleared before the pages are removed and re-added, then the previously
            // selected page is selected again when there was one.
            tabs.SelectedIndex = -1;
            tabs.TabPages.Clear();
            tabs.TabPages.AddRange(pages);
            if (selected != null)
                tabs.SelectedTab = selected;
        }

        private void HandleTabSelecting()
        {
            // Stored under the same "vBot.TabOrder" key that ApplyTabOrder reads and splits on
            // '|'.
            GlobalConfig.Set<string>("vBot.TabOrder", GetTabNames());
        }

        private void OpenPluginClick(object sender, EventArgs e)
        {
            if ((sender as ToolStripItem)?.Tag is IPlugin plugin)
            {
                // Initialize runs before View is read, so the view can be created by it.
                plugin.Initialize();
                // A plug-in that shows its view in its own window (Alchemy) gets no tab.
                if (plugin.View?.FindForm() is Form own && own != this)
                    return;
                MainTabs2.SelectedTab = FindOrCreatePluginControl(plugin) as TabPage;
            }
        }

        private void OnSearchClick(object sender, EventArgs e)
        {
            if ((sender as Control)?.Tag is string path)
                SelectTabByName(path);
        }

        private void MergeIntoProtectionTab(IPlugin plugin)
        {
            CreatePluginTab(plugin);
        }

        private void RegisterPluginView(Control view)
        {
            registeredControls.Add(view);
        }

        private void AddToolTip(Control control, string text)
        {
            toolTip.SetToolTip(control, text);
        }

        private void UpdateScriptsTab(FlowLayoutPanel panel, int selectedIndex)
        {
            // An index of -1 (nothing selected) hides the panel; any index from 0 up shows it.
            panel.Visible = selectedIndex >= 0;
        }

        private void UpdateReferrals()
        {
            UpdateWindowTitle();
        }

        private void LoadMainTab()
        {
            GetOrCreateTabControl();
        }

        private void UpdateTabs(TabControl tabs)
        {
            // Mirrors each page of MainTabs2 into the given control by name and text.
            foreach (TabPage page in MainTabs2.TabPages)
                FindOrCreatePage(tabs, page.Name, page.Text);
        }

        private void cvk()
        {
            // The primary button follows the log-in flag alone; the secondary one also needs
            // automation to be active (ResumeAutomation).
            PrimaryButton.Enabled = isLoggedIn;
            SecondaryButton.Enabled = isLoggedIn && isActive;
        }

        private string BuildMemoryReport(DisplayOptions sample, int limitMb)
        {
            // Byte counts are integer-divided by 1048576, so 1,610,612,736 bytes reads as 1536MB
            // and fractions of a megabyte are dropped.
            return $"[Memory] Over {limitMb}MB: managed {sample.FirstValue / 1048576}MB, working set {sample.SecondValue / 1048576}MB, private {sample.ThirdValue / 1048576}MB, threads {sample.FirstCount}, handles {sample.SecondCount}, gen0/1/2 {sample.ThirdCount}/{sample.FourthCount}/{sample.FifthCount}";
        }

        internal sealed partial class MemoryGuard
        {
            private void ClearCaches()
            {
                // Images are disposed before the dictionary is cleared, and Clear comes after the
                // loop because changing a dictionary while enumerating it throws.
                foreach (Image image in Owner.imageCache.Values)
                    image.Dispose();
                Owner.imageCache.Clear();
            }

            private static DisplayOptions CaptureSample(Process process)
            {
                return new DisplayOptions
                {
                    FirstValue = GC.GetTotalMemory(false),
                    SecondValue = process.WorkingSet64,
                    ThirdValue = process.PrivateMemorySize64,
                    FirstCount = process.Threads.Count,
                    SecondCount = process.HandleCount,
                    ThirdCount = GC.CollectionCount(0),
                    FourthCount = GC.CollectionCount(1),
                    FifthCount = GC.CollectionCount(2),
                    IsEnabled = true
                };
            }

            private void ReportMemory(DisplayOptions sample, long beforeMb, long afterMb, int limitMb)
            {
                Logger.WriteInfo($"[Memory] {beforeMb}MB -> {afterMb}MB, still over {limitMb}MB");
            }

            internal partial struct MemoryGuardState
            {
                /// <summary>
                /// Drives one await of Owner.RunAsync: the first entry starts it and, if not done,
                /// stores the awaiter and schedules itself; the resumed entry takes the stored
                /// awaiter back.
                /// </summary>
                void IAsyncStateMachine.MoveNext()
                {
                    try
                    {
                        TaskAwaiter taskAwaiter;
                        // Any State other than 0 means the first entry; 0 means resuming after the
                        // await.
                        if (State != 0)
                        {
                            taskAwaiter = Owner.RunAsync().GetAwaiter();
                            if (!taskAwaiter.IsCompleted)
                            {
                                // The state and awaiter are stored before scheduling, because the
                                // continuation may run as soon as AwaitUnsafeOnCompleted is
                                // called.
                                State = 0;
                                awaiter = taskAwaiter;
                                Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            taskAwaiter = awaiter;
                            // The field is reset so the finished awaiter is not kept alive.
                            awaiter = default;
                            State = -1;
                        }

                        // GetResult rethrows a fault from RunAsync, which the catch turns into the
                        // builder's exception.
                        taskAwaiter.GetResult();
                    }
                    catch (Exception exception)
                    {
                        // -2 marks the machine finished, on failure as on success.
                        State = -2;
                        Builder.SetException(exception);
                        return;
                    }

                    State = -2;
                    Builder.SetResult();
                }

                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    // Hands the boxed machine to the builder so later resumptions use that copy.
                    Builder.SetStateMachine(stateMachine);
                }
            }
        }
    }
}
