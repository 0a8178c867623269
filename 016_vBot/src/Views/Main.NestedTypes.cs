/*
 * Holds the nested helper types of the main form and its load handler. OnFormLoad opens the server
 * list beside the form. Small entry classes pair a key with display text for list controls.
 * DelegateCache keeps one shared instance whose methods serve as tab and plugin filters, startup
 * and shutdown routines and click handlers, with static delegate slots beside them. The small
 * context classes each hold one captured value (a tab name, key, bot name or owner) and expose a
 * single method that tests against it or acts on it. LoadStateMachine and MemoryGuard drive
 * asynchronous work through task method builders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Network;
using vBot.Core.Plugins;

namespace vBot.Views;

public partial class Main : Form
{
    private void OnFormLoad(object sender, EventArgs e)
    {
        // The server list is shown as an owned, modeless window, so the main form stays usable
        // while it is open.
        ServerListForm serverList = new ServerListForm();
        serverList.StartPosition = FormStartPosition.Manual;
        Rectangle area = Screen.FromControl(this).WorkingArea;
        // Places the list a quarter of the way into the free space of the working area. Right and
        // Bottom include the new form's current Left and Top, so they equal its size only while it
        // sits at the origin. Example: a working area at X=0 and 1920 wide with Right=600 gives X
        // = 0 + (1920 - 600) / 4 = 330.
        serverList.Location = new Point(area.X + (area.Width - serverList.Right) / 4, area.Y + (area.Height - serverList.Bottom) / 4);
        serverList.Show(this);
    }

    /// <summary>
    /// Colour table behind MenuRenderer: selected items get a blue gradient that fades to pale
    /// grey-blue, and item borders are drawn in a yellow tone.
    /// </summary>
    internal sealed class MenuColorTable : ProfessionalColorTable
    {
        public override Color MenuItemSelected => Color.FromArgb(50, 50, 235);

        public override Color MenuItemSelectedGradientBegin => Color.FromArgb(50, 50, 235);

        public override Color MenuItemSelectedGradientEnd => Color.FromArgb(217, 217, 236);

        public override Color MenuItemBorder => Color.FromArgb(202, 202, 55);
    }

    /// <summary>
    /// Renderer that hands the custom colour table to the professional renderer, so menus take
    /// these colours and keep the stock layout.
    /// </summary>
    internal sealed class MenuRenderer : ToolStripProfessionalRenderer
    {
        public MenuRenderer()
            : base(new MenuColorTable())
        {
        }
    }

    /// <summary>
    /// Pairs a hidden key with display text. A list control with no DisplayMember shows ToString,
    /// so the user sees Value while code reads Key from the selected item.
    /// </summary>
    internal sealed class ComboEntry(string key, string value)
    {
        private readonly string _key = key;

        private readonly string _value = value;

        public string Key => _key;

        public string Value => _value;

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// Option bag whose values can be set only in an object initializer and cannot change after
    /// construction.
    /// </summary>
    internal sealed class DisplayOptions
    {
        public long FirstValue { get; init; }
        public long SecondValue { get; init; }
        public long ThirdValue { get; init; }
        public int FirstCount { get; init; }
        public int SecondCount { get; init; }
        public int ThirdCount { get; init; }
        public int FourthCount { get; init; }
        public int FifthCount { get; init; }
        public bool IsEnabled { get; init; }
        public int FirstIndex { get; init; }
        public int SecondIndex { get; init; }
    }

    /// <summary>
    /// Label and text pair that shows as "Label: Text" in a list, for example "Port: 8080".
    /// </summary>
    private sealed class ConfigEntry
    {
        private readonly string _label;

        private readonly string _text;

        public ConfigEntry(string label, string text)
        {
            _label = label;
            _text = text;
        }

        public string Label => _label;

        public string Text => _text;

        public override string ToString()
        {
            return Label + ": " + Text;
        }
    }

    /// <summary>
    /// Unlike ConfigEntry, shows only Name in a list control and keeps Value out of view.
    /// </summary>
    private sealed class NamedEntry
    {
        private readonly string _name;
        private readonly string _value;
        public NamedEntry(string name, string value)
        {
            _name = name;
            _value = value;
        }
        public string Name => _name;
        public string Value => _value;
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Shows Description to the user and carries Id for lookups.
    /// </summary>
    internal sealed class ProfileEntry
    {
        private readonly string _id;
        private readonly string _description;
        public ProfileEntry(string id, string description)
        {
            _id = id;
            _description = description;
        }
        public string Id => _id;
        public string Description => _description;
        public override string ToString()
        {
            return Description;
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private struct LoadStateMachine : IAsyncStateMachine
    {
        /// <summary>
        /// -1 means running, 0 means suspended on the awaiter, and -2 means finished, either with a
        /// result or with an exception.
        /// </summary>
        public int State;

        /// <summary>
        /// Void-returning builder: no task is handed back to the caller, and an exception passed to
        /// SetException surfaces through the builder rather than to anyone awaiting.
        /// </summary>
        public AsyncVoidMethodBuilder Builder;

        public Main Owner;

        private TaskAwaiter awaiter;

        /// <summary>
        /// Each call either starts RefreshStateAsync or resumes after it finishes. The awaited
        /// task's result or exception is read only through GetResult.
        /// </summary>
        void IAsyncStateMachine.MoveNext()
        {
            int state = State;
            Main owner = Owner;
            try
            {
                TaskAwaiter taskAwaiter;
                // Any state other than 0 means the first pass, so the refresh is started here.
                // State 0 means a resume after the suspension below.
                if (state != 0)
                {
                    taskAwaiter = owner.RefreshStateAsync().GetAwaiter();
                    if (!taskAwaiter.IsCompleted)
                    {
                        // State and awaiter are saved before AwaitUnsafeOnCompleted, because the
                        // continuation calls MoveNext again and reads them to resume.
                        State = 0;
                        awaiter = taskAwaiter;
                        Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
                        return;
                    }
                }
                else
                {
                    taskAwaiter = awaiter;
                    // Clears the stored awaiter once it has been taken, so the struct does not
                    // keep the finished task alive.
                    awaiter = default(TaskAwaiter);
                    State = -1;
                }
                // Throws here if RefreshStateAsync failed, and the catch passes that exception to
                // the builder.
                taskAwaiter.GetResult();
            }
            catch (Exception exception)
            {
                // Marks the machine finished before the builder reports the failure, so a stray
                // call to MoveNext would not start a second refresh.
                State = -2;
                Builder.SetException(exception);
                return;
            }

            State = -2;
            Builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            Builder.SetStateMachine(stateMachine);
        }
    }

    [Serializable]
    internal sealed class DelegateCache
    {
        /// <summary>
        /// Single shared instance whose instance methods are bound to the static delegate fields
        /// below.
        /// </summary>
        public static readonly DelegateCache Instance2 = new DelegateCache();

        /// <summary>
        /// The static slots start out null. Callers must assign them, for example from Instance2's
        /// methods, before they invoke them.
        /// </summary>
        public static EventHandler OpenDiscordLinkHandler;

        public static EventHandler OpenDiscordFallbackHandler;

        public static Func<Control, bool> IsProxyConfigTabFilter;

        public static Func<TabPage, bool> IsGeneralTabFilter;

        public static Func<TabPage, bool> IsOptionsTabFilter;

        public static Func<TabPage, bool> IsGameSettingsTabFilter;

        public static Func<TabPage, bool> IsProtectionTabFilter;

        public static Func<TabPage, bool> IsGameSettingsTabFilterAlt;

        public static Func<Control, bool> IsDefaultTabFilter;

        public static Func<KeyValuePair<string, IPlugin>, bool> IsPluginEliteFilter;

        public static Func<KeyValuePair<string, IPlugin>, int> GetPluginOrderKeySelector;

        public static Func<KeyValuePair<string, IPlugin>, string> GetPluginNameSelector;

        public static Func<KeyValuePair<string, IPlugin>, IPlugin> GetPluginInstanceSelector;

        public static Func<KeyValuePair<string, IPlugin>, int> GetPluginOrderKeySelectorAlt;

        public static Func<KeyValuePair<string, IPlugin>, string> GetPluginNameSelectorAlt;

        public static Func<KeyValuePair<string, IPlugin>, IPlugin> GetPluginInstanceSelectorAlt;

        public static Func<KeyValuePair<string, IPlugin>, bool> IsPluginEnabledFilter;

        public static Func<KeyValuePair<string, IPlugin>, bool> IsPluginDisabledFilter;

        public static Func<TabPage, bool> IsGeneralTabFilterAlt;

        public static Func<TabPage, bool> IsActionsHubTabFilter;

        public static Func<TabPage, bool> IsProtectionTabFilterAlt;

        public static Func<Task> DelayedStartupTask;

        public static Func<Task> PostStartupTrimTask;

        public static Func<IPlugin, bool> IsLogPluginFilter;

        public static Func<Control, bool> IsPluginsTabFilter;

        public static Func<(string, int), string> FormatEndpointSelector;

        public static Func<Control, bool> IsPluginsTabFilterAlt;

        public static Func<Control, bool> IsPluginsTabFilterAltTwo;

        public static Func<Control, string> BuildControlKeySelector;

        public static Func<IPlugin, bool> IsPluginActiveFilter;

        public static Func<TabPage, bool> IsMasteriesTabFilter;

        public static Action ShutdownAction;

        public static Func<IBotbase, bool> MatchesBotNameFilter;

        public static EventHandler OnClearLogsHandler;

        /// <summary>
        /// Opens a fixed web address through the shell, so the system's default handler opens it.
        /// Any failure to start a process is swallowed, and the click then has no visible effect.
        /// </summary>
        internal void OpenDiscordLink(object _, EventArgs __)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo("https://community.example/invite");
                startInfo.UseShellExecute = true;
                Process.Start(startInfo);
            }
            catch
            {
            }
        }

        internal void OpenDiscordLinkFallback(object _, EventArgs __)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo("https://community.example/invite");
                startInfo.UseShellExecute = true;
                Process.Start(startInfo);
            }
            catch
            {
            }
        }

        internal bool IsProxyConfigTab(Control x)
        {
            // Ordinal comparison that is case-sensitive; a tab named with different case does not
            // match.
            return x.Name == "tabProxyConfig";
        }

        internal bool IsGeneralTab(TabPage x)
        {
            return x.Name == "vBot.General";
        }

        internal bool IsOptionsTab(TabPage x)
        {
            return x.Name == "tabPageOptions";
        }

        internal bool IsGameSettingsTab(TabPage x)
        {
            // Unlike most of the tab checks here, this one ignores case.
            return string.Equals(x.Name, "tabPageGameSettings", StringComparison.OrdinalIgnoreCase);
        }

        internal bool IsProtectionTab(TabPage x)
        {
            return x.Name == "vBot.Protection";
        }

        internal bool IsGameSettingsTabAlt(TabPage x)
        {
            return string.Equals(x.Name, "tabPageGameSettings", StringComparison.OrdinalIgnoreCase);
        }

        internal bool IsDefaultTab(Control x)
        {
            return x.Name == "vBot.Default";
        }

        internal bool IsPluginEliteFiltered(KeyValuePair<string, IPlugin> p)
        {
            // Keeps a plugin unless SlotHolder254.ContainsText reports "Elite" in its key. A
            // matching plugin is kept only when the "elite_features" check returns true.
            return !SlotHolder254.ContainsText(p.Key, "Elite") || SlotHolder255.IsFeatureEnabled("elite_features");
        }

        internal int GetPluginOrderKey(KeyValuePair<string, IPlugin> p)
        {
            // Uses the plugin's Index as the sort key, so plugins are ordered by that value and
            // not by name.
            return p.Value.Index;
        }

        internal string GetPluginName(KeyValuePair<string, IPlugin> p)
        {
            return p.Key;
        }

        internal IPlugin GetPluginInstance(KeyValuePair<string, IPlugin> p)
        {
            return p.Value;
        }

        internal int GetPluginOrderKeyAlt(KeyValuePair<string, IPlugin> p)
        {
            return p.Value.Index;
        }

        internal string GetPluginNameAlt(KeyValuePair<string, IPlugin> p)
        {
            return p.Key;
        }

        internal IPlugin GetPluginInstanceAlt(KeyValuePair<string, IPlugin> p)
        {
            return p.Value;
        }

        internal bool IsPluginEnabled(KeyValuePair<string, IPlugin> p)
        {
            // Despite its name, this tests only whether the plugin is shown as a tab.
            // IsPluginDisabled is its exact negation, so together they split the plugins into two
            // groups.
            return p.Value.DisplayAsTab;
        }

        internal bool IsPluginDisabled(KeyValuePair<string, IPlugin> p)
        {
            return !p.Value.DisplayAsTab;
        }

        internal bool IsGeneralTabAlt(TabPage x)
        {
            return x.Name == "vBot.General";
        }

        internal bool IsActionsHubTab(TabPage x)
        {
            return x.Name == "vBot.ActionsHub";
        }

        internal bool IsProtectionTabAlt(TabPage x)
        {
            return x.Name == "vBot.Protection";
        }

        internal async Task RunDelayedStartupAsync()
        {
            try
            {
                // Waits 1.5 seconds before loading plugin assemblies. Any exception from the load
                // is swallowed, and the returned task still completes normally.
                await Task.Delay(1500);
                PluginManager.Instance.LoadAssemblies();
            }
            catch
            {
            }
        }

        internal async Task RunPostStartupTrimAsync()
        {
            // After a 3 second delay, runs a non-blocking gen-2 collection, waits for finalizers,
            // and then runs a forced, blocking gen-1 collection.
            await Task.Delay(3000);
            GC.Collect(2, GCCollectionMode.Optimized, false);
            GC.WaitForPendingFinalizers();
            GC.Collect(1, GCCollectionMode.Forced, true);
            // CompactOnce takes effect at the next full blocking collection and then resets, so
            // the calls above do not compact the large object heap.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.WaitForPendingFinalizers();
            // Integer division by 1048576 reports whole megabytes, rounded down; for example,
            // 157286400 bytes logs as 150MB.
            ErrorLogger3.Log($"[Memory] Post-startup trim complete. Managed={GC.GetTotalMemory(false) / 1048576}MB");
        }

        internal bool IsLogPlugin(IPlugin p)
        {
            // Matches by the name the provider reports for the plugin, not by its type.
            return PluginNameProvider.GetName(p) == "vBot.Log";
        }

        internal bool IsPluginsTab(Control x)
        {
            return x.Name == "tabPlugins";
        }

        internal string FormatEndpoint((string, int) data)
        {
            return $"{data.Item1}:{data.Item2}";
        }

        internal bool IsPluginsTabAlt(Control x)
        {
            return x.Name == "tabPlugins";
        }

        internal bool IsPluginsTabAltTwo(Control x)
        {
            return x.Name == "tabPlugins";
        }

        internal string BuildControlKey(Control x)
        {
            // Reading Handle creates the window handle if it does not exist yet, so the key is
            // unique only among live controls. It has the form "name:handle".
            return string.Concat(x.Name, ":", x.Handle);
        }

        internal bool IsPluginEnabledDirect(IPlugin p)
        {
            return p.DisplayAsTab;
        }

        internal bool IsMasteriesTab(TabPage x)
        {
            return x.Name == "vBot.Masteries";
        }

        /// <summary>
        /// Each shutdown stage sits in its own try block, so a failure in one does not skip the
        /// later stages. Inside the third block, though, a throw from proxy.Stop skips the pause
        /// and Kernel.Shutdown.
        /// </summary>
        internal void ShutdownServices()
        {
            try
            {
                ConfigResetter.Reset();
                GlobalConfig.Save();
            }
            catch
            {
            }

            try
            {
                Kernel.Bot.Stop();
            }
            catch
            {
            }

            try
            {
                Proxy proxy = Kernel.Proxy;
                if (proxy != null)
                {
                    proxy.Stop();
                }

                // Pauses half a second after stopping the proxy and before the kernel shutdown
                // runs.
                Thread.Sleep(500);
                Kernel.Shutdown();
            }
            catch
            {
            }

            try
            {
                // Flushes the log last, so messages written by the earlier stages are kept.
                Core.Log.Flush();
            }
            catch
            {
            }

            // Ends the process with exit code 0 whatever happened above; control never returns to
            // the caller.
            Environment.Exit(0);
        }

        internal bool MatchesBotName(IBotbase b)
        {
            // Compares against the configured bot name, or "vBot.Default" when none is set.
            return BotNameProvider.GetName(b) == GlobalConfig.Get<string>("vBot.BotName", "vBot.Default");
        }

        internal void OnClearLogsClicked(object __, EventArgs ___)
        {
            // Fires "OnClearLogs" with no arguments, so each subscriber clears its own log view.
            EventDispatcher.Fire("OnClearLogs", Array.Empty<object>());
        }
    }

    internal sealed class ViewState
    {
        /// <summary>
        /// The checkbox whose Checked state OnHideWelcomeChanged saves.
        /// </summary>
        public CheckBox HideWelcomeCheckBox;

        public ViewState()
        {
        }
        internal void OnHideWelcomeChanged(object _, EventArgs __)
        {
            // Stores Checked as is, so a ticked box saves true. HideWelcomeCheckBox must
            // be assigned before this handler fires.
            AppSettingsManager.Set<bool>("vBot.HideWelcomeMessage", HideWelcomeCheckBox.Checked);
        }
    }

    /// <summary>
    /// Lays out label/value rows on RowPanel, moving a cursor down one row per call. RowPanel must
    /// be set and NextX/NextY seeded before the first call.
    /// </summary>
    internal sealed class StatusRowBuilder
    {
        public int NextX;

        public int NextY;

        public Panel RowPanel;

        public Main Owner;

        public StatusRowBuilder()
        {
        }

        internal void AddStatusRow(string label, string value, Color? valueColor = null)
        {
            Label nameLabel = new Label();
            nameLabel.Text = label + ":";
            // Each row creates two new Font objects, one for each label.
            nameLabel.Font = new Font("Segoe UI", 8f, FontStyle.Bold);
            nameLabel.ForeColor = Color.FromArgb(60, 60, 60);
            nameLabel.AutoSize = true;
            nameLabel.Location = new Point(NextX, NextY);
            RowPanel.Controls.Add(nameLabel);
            Label valueLabel = new Label();
            valueLabel.Text = value;
            valueLabel.Font = new Font("Segoe UI", 8f, FontStyle.Regular);
            // Without a colour argument, the value text takes ImageProvider's default colour.
            valueLabel.ForeColor = valueColor.HasValue ? valueColor.Value : ImageProvider.GetDefaultColor();
            valueLabel.AutoSize = true;
            // Values start 120 pixels to the right of the row's label, so labels wider than that
            // overlap their values.
            valueLabel.Location = new Point(NextX + 120, NextY);
            RowPanel.Controls.Add(valueLabel);
            // Rows are 25 pixels apart: a first row at NextY=10 puts the next at 35.
            NextY += 25;
        }

        internal void OnOpenLogsClicked(object _, EventArgs __)
        {
            // Hands Owner to SlotHolder272.OpenLogs, so Owner must be set before the click.
            SlotHolder272.OpenLogs(Owner);
        }
    }

    /// <summary>
    /// Holds one tab name for a predicate. The match ignores case, and TabName must be set before
    /// the predicate runs.
    /// </summary>
    internal sealed class TabNameFilter
    {
        public string TabName;

        public TabNameFilter()
        {
        }

        internal bool MatchesTabName(TabPage x)
        {
            return string.Equals(x.Name, TabName, StringComparison.OrdinalIgnoreCase);
        }
    }

    internal sealed class NavigationContext
    {
        public string Key;

        public Main Owner;

        public NavigationContext()
        {
        }

        internal void ApplyAction()
        {
            // Passes Owner and Key to WindowTitleSetter.SetTitle; both must be set first.
            WindowTitleSetter.SetTitle(Owner, Key);
        }
    }

    internal sealed class BotNameFilter
    {
        public string BotName;

        public BotNameFilter()
        {
        }

        internal bool MatchesBotFilter(KeyValuePair<string, IBotbase> p)
        {
            // Compares the provider's name for each bot against BotName, ordinally and
            // case-sensitively.
            return BotNameProvider.GetName(p.Value) == BotName;
        }
    }

    internal sealed class ButtonContext
    {
        public string TabId;

        public ButtonContext()
        {
        }

        /// <summary>
        /// Same rule as TabNameFilter: a case-insensitive match on the tab name against TabId.
        /// </summary>
        internal bool MatchesTabId(TabPage x)
        {
            return string.Equals(x.Name, TabId, StringComparison.OrdinalIgnoreCase);
        }
    }

    internal sealed class PageContext
    {
        public string TabKey;

        public PageContext()
        {
        }

        internal bool MatchesTabKey(TabPage x)
        {
            return string.Equals(x.Name, TabKey, StringComparison.OrdinalIgnoreCase);
        }
    }

    internal sealed class TabMoveContext
    {
        public Main Owner;

        public TabControl Tabs;

        public int SelectedIndex;

        public TabMoveContext()
        {
        }

        internal void SelectTab()
        {
            // Passes Owner, Tabs and SelectedIndex to TabHandlerReleaser.Release, so all three
            // must be filled in before this runs.
            TabHandlerReleaser.Release(Owner, Tabs, SelectedIndex);
        }
    }

    internal sealed class PageCreateContext
    {
        public string TabPrefix;

        public PageCreateContext()
        {
        }

        internal bool MatchesTabPrefix(TabPage x)
        {
            return string.Equals(x.Name, TabPrefix, StringComparison.OrdinalIgnoreCase);
        }
    }

    internal sealed class ExactTabFilter
    {
        public string ExactTabName;

        public ExactTabFilter()
        {
        }

        internal bool MatchesExactTab(TabPage x)
        {
            // Unlike PageCreateContext, this match is case-sensitive and ordinal.
            return x.Name == ExactTabName;
        }
    }

    internal sealed class ControlNameFilter
    {
        public string ControlName;

        public ControlNameFilter()
        {
        }

        internal bool MatchesControlName(Control x)
        {
            // Case-sensitive match on a control's Name; a null ControlName matches only controls
            // whose Name is null.
            return x.Name == ControlName;
        }
    }

    internal sealed class TabBuilderContext
    {
        public string TabNameExact;

        public TabBuilderContext()
        {
        }

        internal bool MatchesTabNameExact(TabPage x)
        {
            // Same exact, case-sensitive rule as ExactTabFilter, applied to TabNameExact.
            return x.Name == TabNameExact;
        }
    }

    internal sealed class BotbaseContext
    {
        public string ControlTag;

        public BotbaseContext()
        {
        }

        internal bool MatchesControlTag(Control x)
        {
            // Despite its name, ControlTag is compared with the control's Name and not its Tag.
            return x.Name == ControlTag;
        }
    }

    internal sealed partial class MemoryGuard
    {
        /// <summary>
        /// Retry settings shared with the state machine through its Owner field; the caller sets
        /// them before starting RunRetryAsync.
        /// </summary>
        public int Attempt;
        public CancellationToken CancelToken;
        public int DelayMilliseconds;
        public Main Owner;
        public int MaxAttempts;
        public MemoryGuard()
        {
        }
        [AsyncStateMachine(typeof(MemoryGuardState))]
        internal Task RunRetryAsync()
        {
            // Builder.Start runs the machine synchronously until its first unfinished await. The
            // returned Task finishes when the machine calls SetResult or SetException on the
            // builder.
            MemoryGuardState stateMachine = default(MemoryGuardState);
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.Owner = this;
            // -1 marks a fresh run, the same convention LoadStateMachine uses.
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }
        [StructLayout(LayoutKind.Auto)]
        internal partial struct MemoryGuardState : IAsyncStateMachine
        {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public MemoryGuard Owner;
            /// <summary>
            /// Holds the pending awaiter while the machine is suspended between steps.
            /// </summary>
            private TaskAwaiter awaiter;
        }
    }
}
