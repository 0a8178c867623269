/*
 * Builds and maintains the main form's tab layout: a plug-in strip inside a "tabPlugins" page of
 * MainTabs2 holding plug-in and character pages, and a Farming page added to the Terra plugin's
 * own tab control. GetOrCreateMainTabControl finds or creates the strip, caches it in
 * mainTabControl2 and hooks TabSelectionChanged. LoadPluginPanels then fills the strip through
 * GetOrCreateTabPage. ShowPluginTab fills the Farming page through FormsHolder.TabRounds and
 * refits fonts with the recursive scalers, which share one static font cache. RestoreSelectedTab
 * reselects the plugins page and its farming subpage, and selectionGuard keeps the selection
 * handler from reentering itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using vBot.Core;
using vBot.Core.Plugins;
using vBot.Misc;

namespace vBot.Views
{
    public partial class Main
    {
        /// <summary>
        /// Returns false, changing nothing, if e is null or has no owner form, if no "Terra" plugin
        /// is registered, or if Terra's form object or its nested "tabControl" cannot be found. It
        /// returns true once the Farming page is filled and rescaled.
        /// </summary>
        private bool ShowPluginTab(IPlugin e)
        {
            if (e == null || FormsHolder.FormsOwner(iPlugin: e) == null) { return false; }
            if (!PluginManager.Instance.Plugins.TryGetValue("Terra", out IPlugin p)) { return false; }

            Control control = FormsHolder.GetFormObject(this, plugin: p);
            if (control == null) { return false; }

            TabControl tabMenu = control.Controls.Find("tabControl", true).FirstOrDefault() as TabControl;
            if (tabMenu == null) { return false; }

            // Reuses a page matched by name, ignoring case, or by text beginning with "Farming",
            // so repeated calls never add a second Farming page.
            TabPage foundPanel = tabMenu.TabPages.Cast<TabPage>().FirstOrDefault(t => string.Equals(t.Name, "tabExtensionFarming", StringComparison.OrdinalIgnoreCase) || t.Text.StartsWith("Farming"));
            if (foundPanel == null)
            {
                TabPage panel = new TabPage(EasyTranslation.GetText("tabExtensionFarming", "Tabs", "Farming"));
                panel.Name = "tabExtensionFarming";
                panel.AutoScroll = true;
                panel.BackColor = Templates.BackgroundHintColor();
                panel.Padding = new Padding(3);
                panel.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point);

                foundPanel = panel;

                // Example: with five pages and Settings at index 2, the new page is inserted at
                // index 3. If Settings is last or missing, the page is appended to the end
                // instead.
                int insertIndex = -1;
                for (int i = 0; i < tabMenu.TabPages.Count; i++)
                {
                    TabPage page = tabMenu.TabPages[i];
                    if (string.Equals(page.Name, "tabSettings", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(page.Text, "Settings", StringComparison.OrdinalIgnoreCase))
                    {
                        insertIndex = i;
                        break;
                    }
                }

                if (insertIndex >= 0 && insertIndex < tabMenu.TabPages.Count - 1)
                {
                    tabMenu.TabPages.Insert(insertIndex + 1, foundPanel);
                }
                else
                {
                    tabMenu.TabPages.Add(foundPanel);
                }
            }

            // Runs on every call, including when the page already existed, so the owner form's
            // content is applied again each time.
            FormsHolder.TabRounds(this, foundPanel, FormsHolder.FormsOwner(iPlugin: e));
            // Rescales the whole Terra tab control, not just the new page, to 8.25 points.
            ScaleControlRecursive(tabMenu, 8.25F);

            return true;
        }

        /// <summary>
        /// One Font instance is created per family, style and size, and every control asking for
        /// the same combination shares it.
        /// </summary>
        private static Font GetCachedFont(string name, float size, FontStyle style)
        {
            (string, FontStyle, float) key = (name, style, size);
            if (!fontCache.TryGetValue(key, out Font font))
            {
                font = new Font(name, size, style, GraphicsUnit.Point);
                fontCache[key] = font;
            }

            return font;
        }

        private static void ScaleControlRecursive(Control e, float n)
        {
            if (e == null) { return; }

            try
            {
                // Skips fonts already at n within the epsilon, and fonts at three times n or
                // larger. For n = 8.25, fonts of 24.75 points and up keep their size. The empty
                // catch lets the walk go on to child controls if reading or assigning the font
                // throws.
                if (e.Font != null && !e.Font.Size.EqualsEpsilon(n) && e.Font.Size < n * 3)
                {
                    e.Font = GetCachedFont(e.Font.FontFamily.Name, n, e.Font.Style);
                }
            }
            catch
            {

            }

            // ToolStrip items are not in Controls, so they are walked separately before the child
            // controls.
            if (e is ToolStrip strp)
            {
                foreach (ToolStripItem i in strp.Items) { ScaleToolStripItem(i, n); }
            }

            foreach (Control c in e.Controls) { ScaleControlRecursive(c, n); }
        }

        private static void ScaleToolStripItem(ToolStripItem e, float n)
        {
            if (e == null) { return; }

            try
            {
                if (e.Font != null && !e.Font.Size.EqualsEpsilon(n) && e.Font.Size < n * 3)
                {
                    e.Font = GetCachedFont(e.Font.FontFamily.Name, n, e.Font.Style);
                }
            }
            catch
            {

            }

            // Recurses into submenus, so nested menu items get the same size as top-level ones.
            if (e is ToolStripDropDownItem dropdown && dropdown.HasDropDownItems)
            {
                foreach (ToolStripItem item in dropdown.DropDownItems)
                {
                    ScaleToolStripItem(item, n);
                }
            }
        }

        /// <summary>
        /// Walks the control tree and gives each CheckBox whose non-empty Name is a key in
        /// messageStrings that text as its tooltip on the shared toolTip. Each level has its own
        /// catch, so a failure in one child's subtree does not stop its siblings.
        /// </summary>
        private static void RegisterCheckBoxTooltips(Control root)
        {
            if (root == null) { return; }

            try
            {
                if (root is CheckBox cb)
                {
                    string name = cb.Name ?? string.Empty;
                    if (!string.IsNullOrEmpty(name))
                    {
                        if (messageStrings.TryGetValue(name, out var text))
                        {
                            toolTip.SetToolTip(cb, text);
                        }
                    }
                }

                foreach (Control child in root.Controls)
                {
                    RegisterCheckBoxTooltips(child);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Switches MainTabs2 to the plugins page, setting SelectedIndex only when it differs. Then
        /// it selects the first inner page whose name starts with "tabExtensionFarming", returning
        /// quietly if any step finds nothing.
        /// </summary>
        private void RestoreSelectedTab()
        {
            int index = MainTabs2.TabPages.IndexOfKey("tabPlugins");

            if (index >= 0 && MainTabs2.SelectedIndex != index) { MainTabs2.SelectedIndex = index; }

            IEnumerable<TabPage> pluginControl = MainTabs2.TabPages.Cast<TabPage>();
            TabPage pluginPanel = pluginControl.FirstOrDefault(c => c.Name.Equals("tabPlugins", FormsHolder.Compare));
            if (pluginPanel == null) { return; }

            TabControl holder = pluginPanel.Controls.Find("tabPluginControl", true).FirstOrDefault() as TabControl;
            if (holder == null) { return; }
            IEnumerable<TabPage> extensionPanel = holder.TabPages.Cast<TabPage>();
            TabPage farmingPage = extensionPanel.FirstOrDefault(p => p.Name.StartsWith("tabExtensionFarming"));
            if (farmingPage == null) { return; }

            holder.SelectedTab = farmingPage;
        }

        /// <summary>
        /// Fast path: if the cached strip is still alive and parented, only its page text and
        /// translations are refreshed. Otherwise the plugins page is found or created in MainTabs2,
        /// and its existing "tabPluginControl" is reused or a new one is built.
        /// </summary>
        private TabControl GetOrCreateMainTabControl()
        {
            const string TabPageName = "tabPlugins", PanelsKey = "tabPanels", TabPanelName = "tabPluginControl", Section = "Main";

            string pageText = EasyTranslation.GetText(TabPageName, Section, "Plugins");
            string panelText = EasyTranslation.GetText(PanelsKey, Section, "Panels");

            if (mainTabControl2 != null)
            {
                if (!mainTabControl2.IsDisposed)
                {
                    if (mainTabControl2.Parent != null)
                    {
                        mainTabControl2.Parent.Text = pageText;
                        EasyTranslation.SetNewLanguage(mainTabControl2, TabPageName, pageText);
                        EasyTranslation.SetNewLanguage(mainTabControl2, PanelsKey, panelText);

                        return mainTabControl2;
                    }
                }
            }

            IEnumerable<Control> dynamicMenuControl = MainTabs2.Controls.Cast<Control>();
            Control matchedTab = dynamicMenuControl.FirstOrDefault(c => c.Name.Equals(TabPageName, StringComparison.OrdinalIgnoreCase));
            if (matchedTab == null)
            {
                TabPage newTab = new TabPage(pageText);
                newTab.Name = TabPageName;
                newTab.Dock = DockStyle.Fill;
                newTab.AutoScroll = true;

                matchedTab = newTab;
                MainTabs2.Controls.Add(matchedTab);
            }
            else
            {
                matchedTab.Text = pageText;
            }

            TabControl tabControl = matchedTab.Controls.Find(TabPanelName, true).FirstOrDefault() as TabControl;
            if (tabControl != null)
            {
                tabControl.SizeMode = TabSizeMode.Normal;
                // Tab headers on the strip are 30 pixels tall.
                tabControl.ItemSize = new Size(0, 30);
                mainTabControl2 = tabControl;
                // Removing before adding keeps exactly one subscription, however often this path
                // runs for the same control.
                tabControl.SelectedIndexChanged -= this.TabSelectionChanged;
                tabControl.SelectedIndexChanged += this.TabSelectionChanged;

                return tabControl;
            }

            TabControl newTabControl = new TabControl
            {
                Name = TabPanelName,
                Dock = DockStyle.Fill,
                Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point),
                SizeMode = TabSizeMode.Normal,
                ItemSize = new Size(0, 30)
            };

            newTabControl.SelectedIndexChanged -= this.TabSelectionChanged;
            // The cache is set before the control is attached, so the next call takes the fast
            // path once the control has a parent.
            mainTabControl2 = newTabControl;

            EasyTranslation.SetNewLanguage(newTabControl, TabPageName, pageText);

            newTabControl.SelectedIndexChanged += this.TabSelectionChanged;

            EasyTranslation.SetNewLanguage(newTabControl, PanelsKey, panelText);

            matchedTab.Controls.Add(newTabControl);

            return newTabControl;
        }

        /// <summary>The plug-in strip's pages: the plug-ins tab and the custom plug-in panels.</summary>
        private void LoadPluginPanels()
        {
            TabControl strip = GetOrCreateMainTabControl();
            TabPage page = GetOrCreateTabPage(strip, "Plugins", EasyTranslation.GetText("tabPlugins", "Main", "Plugins"));
            // The page is filled only while empty, so later calls keep the existing PluginsTab.
            if (page.Controls.Count == 0)
                page.Controls.Add(new vBot.Views.Tabs.PluginsTab());
            vBot.CustomPlugins.CustomPluginManager.Load(strip);

            // The character and target HUDs and the pet panels (growth pet, fellow pet); the pet
            // panels are filled when the character loads.
            TabPage character = GetOrCreateTabPage(strip, "Character", EasyTranslation.GetText("tabCharacter", "Main", "Character"));
            // The page is built once, and the OnLoadCharacter subscription sits inside this block,
            // so repeated calls do not add more handlers.
            if (character.Controls.Count == 0)
            {
                var petPanels = new vBot.Views.Controls.CosControlBase[] { new vBot.Views.Controls.Cos.CostumeSkillPanel(), new vBot.Views.Controls.Cos.CostumeVitalsPanel() };
                var flow = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
                flow.Controls.AddRange(new Control[] { new vBot.Views.Controls.Character { Visible = true }, new vBot.Views.Controls.Entity() });
                flow.Controls.AddRange(petPanels);
                character.Controls.Add(flow);
                // Every OnLoadCharacter event calls Initialize on both panels again.
                EventManager.SubscribeEvent("OnLoadCharacter", new Action(() => Array.ForEach(petPanels, panel => panel.Initialize())));
            }
        }

        /// <summary>
        /// findText is matched against page Name and name becomes the display text. A newly created
        /// page gets a Verdana 8.25 point font.
        /// </summary>
        private static TabPage GetOrCreateTabPage(TabControl tabControl, string findText, string name)
        {
            IEnumerable<TabPage> pages = tabControl.TabPages.Cast<TabPage>();

            Func<TabPage, bool> exist = t => t.Name.Equals(findText, FormsHolder.Compare);
            TabPage tabPage = pages.FirstOrDefault(exist);

            if (tabPage == null)
            {
                tabPage = new TabPage();
                tabPage.Name = findText;
                tabPage.Text = name;
                tabPage.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point);
                tabControl.TabPages.Add(tabPage);
            }

            // Text and padding are applied on every call, so an existing page takes up the current
            // translation.
            tabPage.Text = name;
            tabPage.Padding = new Padding(0);

            return tabPage;
        }

        /// <summary>
        /// Moves the form controller only for the "Panels" page in dynamic-menu mode, and for the
        /// "Plugins" page outside it. Selecting any other page does nothing.
        /// </summary>
        private void TabSelectionChanged(object sender, EventArgs e)
        {
            // If anything inside the handler changes the selection again, the nested event returns
            // at once.
            if (selectionGuard) { return; }

            try
            {
                selectionGuard = true;
                TabControl tabControl = sender as TabControl;
                // tabControl is null when sender is not a TabControl, so the null check below
                // covers both cases.
                TabPage panel = sender is TabControl ? tabControl.SelectedTab : null;
                if (panel == null) { return; }
                bool dynamic = FormsHolder.IsDynamicMenu;

                if (string.Equals(panel.Name, "Panels", StringComparison.OrdinalIgnoreCase))
                {
                    if (dynamic) { FormsHolder.ShiftFormController(this, panel.Name); }
                    return;
                }

                if (string.Equals(panel.Name, "Plugins", StringComparison.OrdinalIgnoreCase))
                {
                    if (!dynamic) { FormsHolder.ShiftFormController(this, panel.Name); }
                }
            }
            finally
            {
                // Runs even on the early returns above, so the guard never stays set.
                selectionGuard = false;
            }
        }

        /// <summary>
        /// Reads the player's "terrafarmdin" setting, giving false when it is absent.
        /// </summary>
        private static bool GetConfigFlag() => PlayerConfig.Get<bool>("terrafarmdin", false);
    }
}
