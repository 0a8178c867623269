/*
 * Builds the main window's plugin user interface. RebuildPluginMenu disposes every loaded plugin,
 * then filters and orders the plugin table. Plugins that pass IsPluginEnabled are initialized and
 * given tab pages through FindOrCreatePluginControl. Plugins that pass IsPluginDisabled become
 * entries in the options menu, or the docked log view. Tab creation reuses any page whose Name
 * already matches, hosts the plugin's View, translates the page and, once per window, adds a
 * character sidebar. PopulateServers fills the profile list from the chosen division and restores
 * the saved selection.
 */
using System.Windows.Forms;
using vBot.Views.Controls;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Plugins;
using vBot.Views.Dialog;

namespace vBot.Views;

public partial class Main : Form
{
    void RebuildPluginMenu()
    {
        AppLogger.Debug("Rebuilding plugin menu...");

        // Every plugin is disposed before anything is initialized again, so a rebuild starts each
        // plugin from a fresh Initialize call.
        foreach (var plugin in PluginManager.Instance.Plugins.Values)
        {
            AppLogger.Debug("Cleaning up plugin " + plugin.InternalName);
            (plugin as IDisposable)?.Dispose();
        }

        var pluginsByName = PluginManager.Instance.Plugins.Where(DelegateCache.Instance2.IsPluginEliteFiltered).OrderBy(DelegateCache.Instance2.GetPluginOrderKey).ToDictionary(p => p.Key, p => p.Value);
        // OrderBy is stable, so plugins with the same Index keep the order they got from
        // GetPluginOrderKey in the line above.
        pluginsByName = pluginsByName.OrderBy(x => x.Value.Index).ToDictionary(p => p.Key, p => p.Value);

        // Layout stays suspended while pages are added, until the ResumeLayout and PerformLayout
        // calls at the end.
        MainTabs2.SuspendLayout();
        foreach (var plugin in pluginsByName.Where(DelegateCache.Instance2.IsPluginEnabled))
        {
            AppLogger.Debug("Initializing plugin " + plugin.Value.InternalName);
            plugin.Value.Initialize();
            FindOrCreatePluginControl(plugin.Value);
        }

        var simplePluginKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        simplePluginKeys.Add("Hunting");
        simplePluginKeys.Add("Helpers");
        simplePluginKeys.Add("News");

        // Menu items whose Tag is an IPlugin come from an earlier rebuild; removing them first
        // keeps entries from doubling.
        foreach (var old in OptionsMenuItemTwo.DropDownItems.OfType<ToolStripItem>().Where(i => i.Tag is IPlugin).ToList())
            OptionsMenuItemTwo.DropDownItems.Remove(old);
        foreach (var plugin in pluginsByName.Where(DelegateCache.Instance2.IsPluginDisabled))
        {
            // The three names in simplePluginKeys are matched ignoring case and never get a menu
            // entry.
            if (simplePluginKeys.Contains(plugin.Value.InternalName))
                continue;

            // The log plug-in is the window's log, docked under the tabs.
            if (DelegateCache.Instance2.IsLogPlugin(plugin.Value))
            {
                ShowLogView(plugin.Value);
                continue;
            }

            // A plugin that has RequireIngame set is listed but greyed out, and its Tag carries
            // the plugin for OpenPluginClick.
            ToolStripMenuItem item = new ToolStripMenuItem(Translator.GetPluginTitle(plugin.Value, null))
            {
                Enabled = !plugin.Value.RequireIngame
            };
            item.Click += OpenPluginClick;
            item.Tag = plugin.Value;
            this.OptionsMenuItemTwo.DropDownItems.Add(item);
        }

        MainTabs2.Visible = true;
        MainTabs2.ResumeLayout(false);
        MainTabs2.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
        AppLogger.Debug("Plugin menu rebuilt.");
    }

    private void ShowLogView(IPlugin plugin)
    {
        // Initialize runs before the Contains check, so a later rebuild initializes the log plugin
        // again even when its view is already docked.
        plugin.Initialize();
        var view = plugin.View;
        if (Controls.Contains(view))
            return;
        view.Dock = DockStyle.Bottom;
        view.Height = 150;
        Controls.Add(view);
        // After the tabs (which fill what is left), before the status strip and menu.
        Controls.SetChildIndex(view, Controls.GetChildIndex(MainTabs2) + 1);
        // The return above means the Clear log entry is added only when the view is first docked.
        BotMenuItem.DropDownItems.Add(new ToolStripMenuItem("Clear log", null, DelegateCache.Instance2.OnClearLogsClicked));
    }

    private Control FindOrCreatePluginControl(IPlugin e)
    {
        var name = e.InternalName;
        AppLogger.Debug("Plugin " + e.InternalName + " loading...");

        // The host page is picked from MainTabs' selected tab. Config stays Config and BotLog
        // stays BotLog; any other name, or no selection, becomes Scripts. Their titles are Login,
        // Scripts bot and Game.
        if (string.Equals(name, "All Worlds Stats", StringComparison.OrdinalIgnoreCase))
        {
            var tabs = MainTabs;
            var pageText = tabs.SelectedTab?.Name;
            if (!string.Equals(pageText, "Config", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.Equals(pageText, "BotLog", StringComparison.OrdinalIgnoreCase))
                    pageText = "Scripts";
            }

            var tp = CustomQuestCore.BuildTabPage(tabs, pageText, string.Equals(pageText, "Config", StringComparison.OrdinalIgnoreCase) ? Translator.GetString("Login", "Login") :
                                        string.Equals(pageText, "BotLog", StringComparison.OrdinalIgnoreCase) ? Translator.GetString("ScriptsBot", "Scripts bot") :
                                        Translator.GetString("Game", "Game"));

            CustomQuestCore.AttachPluginToCustomQuest(this, tp, e.View);
            e.View.Name = pageText;

            // The General page of MainTabs2 is translated and returned if it exists; otherwise the
            // page just built is used.
            var page = this.MainTabs2.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Name == "General") ?? tp;
            Translator.Translate(page);

            return page;
        }

        if (string.Equals(name, "Protection", StringComparison.OrdinalIgnoreCase))
        {
            // After the merge, the ActionsHub page is removed. The result is the Protection page,
            // or null if MainTabs2 has none.
            MergeIntoProtectionTab(e);

            var actionsHub = MainTabs2.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Name == "ActionsHub");
            if (actionsHub != null)
                MainTabs2.TabPages.Remove(actionsHub);

            return MainTabs2.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Name == "Protection");
        }

        if (string.Equals(name, "CustomQuest", StringComparison.OrdinalIgnoreCase))
            return CreatePluginTab(e);

        var title = Translator.GetPluginTitle(e, null);
        // Existing pages are matched by Name against the internal name, so a rebuild reuses a page
        // and only refreshes its title.
        var control = MainTabs2.Controls.Cast<Control>().FirstOrDefault(c => c.Name == name);

        if (control == null)
        {
            var tabPage = new TabPage(title)
            {
                Name = name,
                Dock = DockStyle.Fill,
                UseVisualStyleBackColor = true
            };
            control = tabPage;
            MainTabs2.Controls.Add(control);
        }

        control.Text = title;

        try
        {
            // This branch returns early, so a placeholder page skips translation and the sidebar.
            if (string.Equals(e.InternalName, "Unavailable", StringComparison.OrdinalIgnoreCase))
            {
                control.Controls.Add(new Label
                {
                    Text = "This plugin is currently unavailable.",
                    Dock = DockStyle.Top,
                    Padding = new Padding(10)
                });

                return control;
            }

            var view = e.View;
            // Children are removed from the last index down so that RemoveAt does not shift
            // indexes still to be visited. Nothing is replaced when the view is already hosted.
            if (view != null && !control.Controls.Contains(view))
            {
                for (var i = control.Controls.Count - 1; i >= 0; i--)
                    control.Controls.RemoveAt(i);

                view.Dock = DockStyle.Fill;
                control.Controls.Add(view);
                view.ResumeLayout(false);
                view.PerformLayout();
            }
        }
        catch (Exception ex)
        {
            AppLogger.Debug("Plugin " + e.InternalName + " failed: " + ex.Message);
            ErrorDialog.Show(this, ex, "Failed to load plugin " + e.InternalName);

            // After a failure, the page keeps its earlier children plus this label, and it is
            // still translated and given the sidebar below.
            control.Controls.Add(new Label
            {
                Text = title + " could not be loaded.",
                Dock = DockStyle.Top,
                Padding = new Padding(10)
            });
        }

        if (Translator.IsActive)
            Translator.Translate(control);

        AttachCharacterSidebar(control);
        AppLogger.Debug("Plugin " + e.InternalName + " loaded.");

        return control;
    }

    /// <summary>
    /// Unlike the general path, this one matches pages through TabPages, registers the view, always
    /// translates, and returns the page even when View is null or an exception occurs.
    /// </summary>
    private Control CreatePluginTab(IPlugin e)
    {
        var name = e.InternalName;
        var title = Translator.GetPluginTitle(e, null);
        var page = MainTabs2.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Name == name);

        if (page == null)
        {
            page = new TabPage(title)
            {
                Name = name,
                Dock = DockStyle.Fill,
                UseVisualStyleBackColor = true
            };
            MainTabs2.Controls.Add(page);
        }

        page.Text = title;

        try
        {
            var view = e.View;
            if (view == null)
                return page;

            if (!page.Controls.Contains(view))
            {
                for (var i = page.Controls.Count - 1; i >= 0; i--)
                    page.Controls.RemoveAt(i);

                view.Dock = DockStyle.Fill;
                page.Controls.Add(view);
            }

            // ResumeLayout runs whether or not the view was just added.
            view.ResumeLayout(false);
            RegisterPluginView(view);
            Translator.Translate(page);
            AttachCharacterSidebar(page);
        }
        catch (Exception ex)
        {
            AppLogger.Debug("Error creating plugin tab: " + ex.Message);
            ErrorDialog.Show(this, ex, "Failed to create plugin tab.");
        }

        return page;
    }

    void AttachCharacterSidebar(Control control)
    {
        // Once a sidebar has been attached the flag is set, so every later call returns here and
        // only the first suitable page gets a sidebar.
        if (sidebarCollapsed)
            return;

        try
        {
            // Find searches all nested controls by Name; if the first match is not a
            // SplitContainer, the cast yields null and nothing is attached.
            var splitContainer = control.Controls.Find("splitContainer", true).FirstOrDefault() as SplitContainer;
            if (splitContainer is null)
                return;

            if (splitContainer.Panel1.Controls.OfType<CharacterSidebarControl>().Any())
                return;

            var sidebar = new CharacterSidebarControl
            {
                Dock = DockStyle.Top,
                BackColor = Color.Transparent,
                Height = 217
            };

            splitContainer.Panel1.Controls.Add(sidebar);
            // SendToBack gives the sidebar the highest child index, and WinForms docks that
            // control first, so it sits above any other top-docked control in Panel1.
            sidebar.SendToBack();
            splitContainer.Panel1.Padding = new Padding(5);
            sidebarCollapsed = true;
        }
        catch (Exception ex)
        {
            AppLogger.Debug("Error creating Character Sidebar Control: " + ex.Message);
        }
    }
    private Control ShowBotbaseTab(IBotbase e)
    {
        var name = Translator.GetString(e.Name, "Title", e.DisplayName);

        // These two names are built by CustomQuestCore in BotbaseTabControl. Every other botbase
        // gets an empty page in MainTabs2, matched or created by its Name.
        if (string.Equals(e.Name, "BotServer.PluginSystem.Config", StringComparison.OrdinalIgnoreCase) || string.Equals(e.Name, "CaveBot", StringComparison.OrdinalIgnoreCase))
            return CustomQuestCore.BuildBotbaseTab(BotbaseTabControl, e.Name, name);

        Control control = this.MainTabs2.Controls.Cast<Control>().FirstOrDefault(c => c.Name == e.Name);

        if (control == null)
        {
            var tabPage = new TabPage(name)
            {
                Name = e.Name,
                Dock = DockStyle.Fill,
                UseVisualStyleBackColor = true
            };
            control = tabPage;
            this.MainTabs2.Controls.Add(control);
        }

        control.Text = name;

        if (Translator.IsActive)
            Translator.Translate(control);

        AttachCharacterSidebar(control);
        return control;
    }
    private void PopulateServers(DivisionInfo division)
    {
        ProfileComboBox.Items.Clear();

        // CharacterComboBox must hold a selection that is a valid index into Divisions; its
        // gateway servers become the profile choices.
        foreach (var gateway in division.Divisions[CharacterComboBox.SelectedIndex].GatewayServers)
			ProfileComboBox.Items.Add(gateway);

        var value = GlobalConfig.Get<int>("SelectedDivision", 0);
        // The saved index is kept only when it is in range. With 3 items, a saved 2 selects the
        // third item, while a saved 5 falls back to 0.
        if (ProfileComboBox.Items.Count > 0)
           ProfileComboBox.SelectedIndex = (ProfileComboBox.Items.Count - 1 >= value ? value : 0);

        // The index actually chosen is written back, so an out-of-range value is stored corrected;
        // with no items, Clear left SelectedIndex at -1 and that is saved.
        GlobalConfig.Set<string>("SelectedDivision", ProfileComboBox.SelectedIndex.ToString());
    }
}
