/*
 * Builds and drives the main window's tab layout. It brings the form forward and lazily creates a
 * named work TabControl inside a page of MainTabs2. When a tab is chosen, it docks a plugin's view
 * into that page. GetOrCreateTabControl finds or creates the outer page, the inner TabControl and
 * three named pages, restores the saved selection from GlobalConfig, and wires the selection
 * handlers. OnTabSelecting suspends layout through BeginTabMove, and OnTabSelected stores the
 * chosen name, calls HandlePluginTab and resumes layout through ReleaseTab. The MainTabs field and
 * the tabSequence counter together make sure a suspended TabControl is resumed at most once.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Plugins;

namespace vBot.Views
{
    public partial class Main : Form
    {
        /// <summary>
        /// Shows the form if it is hidden, restores it from minimized and activates it. It then
        /// turns TopMost on and off, which raises the window above others without leaving it pinned
        /// on top.
        /// </summary>
        private void ApplyWindowSettings()
        {
            if (!Visible)
            {
                // ShowInTaskbar is set before Show so the restored window gets a taskbar entry.
                ShowInTaskbar = true;
                Show();
            }

            BringToFront();

            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;

            Activate();

            TopMost = true;
            Focus();
            Select();
            TopMost = false;
        }


        /// <summary>
        /// Makes componentToAnimate a fill-docked child of control. If it is already the only
        /// child, only Dock is corrected. If it is new, every existing child is removed and the
        /// layout, tab and 12-point text setters run on it. If it is already a child among others,
        /// it is only shown and the other children stay. Any exception is swallowed and the method
        /// returns silently.
        /// </summary>
        private void MoveControlToPanel(Control control, Control componentToAnimate)
        {
            if (control is null || componentToAnimate is null)
                return;

            try
            {
                // This fast path skips removing and re-adding the view, so the setters below do
                // not run again when the same page is selected repeatedly.
                if (componentToAnimate.Parent == control && control.Controls.Count == 1)
                {
                    if (componentToAnimate.Dock != DockStyle.Fill)
                        componentToAnimate.Dock = DockStyle.Fill;

                    return;
                }

                componentToAnimate.Dock = DockStyle.Fill;

                if (!control.Controls.Contains(componentToAnimate))
                {
                    // Children are removed from the end so each RemoveAt index stays valid as the
                    // collection shrinks.
                    for (int i = control.Controls.Count - 1; i >= 0; i -= 1)
                        control.Controls.RemoveAt(i);

                    control.Controls.Add(componentToAnimate);

                    ControlLayoutSetter.Apply(this, componentToAnimate);
                    TabPageInitializer.Initialize(componentToAnimate);
                    ControlTextSetter.Apply(componentToAnimate, 12F);
                }
                else
                {
                    componentToAnimate.Show();
                }

                // Refresh is skipped in design mode and whenever either control appears in
                // registeredControls.
                if (!DesignModeQuery.IsActive())
                {
                    if (!(registeredControls.Contains(control) || registeredControls.Contains(componentToAnimate)))
                        control.Refresh();
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Returns the cached mainTabControl while it is undisposed and still parented; otherwise
        /// it rebuilds. Every lookup is by name, so repeated calls reuse the existing outer page,
        /// inner TabControl and pages, and only refresh their text and sizing.
        /// </summary>
        private TabControl GetOrCreateTabControl()
        {
            if (mainTabControl is not null && !mainTabControl.IsDisposed && mainTabControl.Parent is not null)
                return mainTabControl;

            string text = LabelText.Get(StringTable.Get(50178), StringTable.Get(50273));

            // The outer page is the first page of MainTabs2 that matches IsGeneralTab; if none
            // matches, a new page is appended.
            TabPage selectedWindowsTab = Enumerable.FirstOrDefault(Enumerable.Cast<TabPage>(MainTabs2.TabPages), IsGeneralTab);

            if (selectedWindowsTab is null)
            {
                TabPage newPage = new TabPage(text)
                {
                    Name = StringTable.Get(50933),
                    Dock = DockStyle.Fill,
                    Visible = true
                };

                selectedWindowsTab = newPage;

                MainTabs2.TabPages.Add(selectedWindowsTab);
            }
            else
            {
                selectedWindowsTab.Text = text;
            }

            // Find searches all descendants. The as cast gives null when the named control is not
            // a TabControl, and in that case a fresh one is added.
            TabControl newGeneralWorkTabs = Enumerable.FirstOrDefault(selectedWindowsTab.Controls.Find(StringTable.Get(50936), true)) as TabControl;

            if (newGeneralWorkTabs is null)
            {
                // With SizeMode Normal, only the 46-pixel height of ItemSize takes effect, and
                // each tab's width follows its text.
                TabControl workTabs = new TabControl
                {
                    Name = StringTable.Get(50936),
                    Dock = DockStyle.Fill,
                    Font = new Font(StringTable.Get(50902), 12F, FontStyle.Regular, GraphicsUnit.Point),
                    SizeMode = TabSizeMode.Normal,
                    ItemSize = new Size(0, 46)
                };

                newGeneralWorkTabs = workTabs;
                selectedWindowsTab.Controls.Add(newGeneralWorkTabs);
            }
            else
            {
                // Sizing is reapplied to a reused TabControl so it looks the same as a newly
                // created one.
                newGeneralWorkTabs.SizeMode = TabSizeMode.Normal;
                newGeneralWorkTabs.ItemSize = new Size(0, 46);
            }

            // These calls create the pages in this order, which fixes their tab order; pages that
            // already exist just get their text refreshed.
            FindOrCreatePage(newGeneralWorkTabs, StringTable.Get(50909), LabelText.Get(StringTable.Get(50731), StringTable.Get(50691)));
            FindOrCreatePage(newGeneralWorkTabs, StringTable.Get(51117), LabelText.Get(StringTable.Get(51128), StringTable.Get(51088)));
            FindOrCreatePage(newGeneralWorkTabs, StringTable.Get(50799), LabelText.Get(StringTable.Get(50758), StringTable.Get(50778)));

            // The selection is restored only when the index is out of range. For example, with
            // three pages and SelectedIndex -1, the saved name is looked up, and if no page has
            // that name the page at index 0 is chosen.
            if (newGeneralWorkTabs.TabPages.Count > 0 &&
                (newGeneralWorkTabs.SelectedIndex < 0 || newGeneralWorkTabs.SelectedIndex >= newGeneralWorkTabs.TabPages.Count))
            {
                // The default is the same id used as the first page's Name, so without a saved
                // value the first page is selected.
                var name = GlobalConfig.Get<string>(StringTable.Get(51183), StringTable.Get(50909));

                TabPage selected = Enumerable.FirstOrDefault(Enumerable.Cast<TabPage>(newGeneralWorkTabs.TabPages),
                    (tabPage) => tabPage.Name == name);

                newGeneralWorkTabs.SelectedTab = selected ?? newGeneralWorkTabs.TabPages[0];
            }

            // Unsubscribing first means repeated calls leave exactly one subscription of each
            // handler.
            newGeneralWorkTabs.Selecting -= OnTabSelecting;
            newGeneralWorkTabs.Selecting += OnTabSelecting;
            newGeneralWorkTabs.SelectedIndexChanged -= OnTabSelected;
            newGeneralWorkTabs.SelectedIndexChanged += OnTabSelected;

            mainTabControl = newGeneralWorkTabs;
            return newGeneralWorkTabs;
        }


        /// <summary>
        /// Matches pages by an exact, case-sensitive Name. A page that exists gets its Text
        /// updated; otherwise a new page with a 12-point font is appended at the end.
        /// </summary>
        private static TabPage FindOrCreatePage(TabControl tabs, string tabPageName, string text)
        {
            TabPage tabPage = Enumerable.FirstOrDefault(Enumerable.Cast<TabPage>(tabs.TabPages),
                (page) => page.Name == tabPageName);

            if (tabPage is not null)
            {
                tabPage.Text = text;
                return tabPage;
            }

            TabPage newPage = new TabPage(text)
            {
                Name = tabPageName,
                Dock = DockStyle.Fill,
                Visible = true,
                Font = new Font(StringTable.Get(51096), 12F, FontStyle.Regular, GraphicsUnit.Point)
            };

            tabPage = newPage;

            tabs.TabPages.Add(tabPage);
            return tabPage;
        }


        /// <summary>
        /// Runs before the selection changes and returns early if an earlier handler already
        /// cancelled it. It suspends layout, then prepares the target page so the view is in place
        /// before it is shown. On an exception, layout is released at once and the error is not
        /// rethrown.
        /// </summary>
        private void OnTabSelecting(object sender, TabControlCancelEventArgs e)
        {
            if (sender is not TabControl control || e is null)
                return;

            if (e.TabPage is null || e.Cancel)
                return;

            BeginTabMove(control);

            try
            {
                HandlePluginTab(e.TabPage);
            }
            catch
            {
                ReleaseTab(control);
            }
        }


        /// <summary>
        /// Tracks at most one suspended TabControl in MainTabs. Calling it again for the same
        /// control does nothing, which avoids a second SuspendLayout. A different control is
        /// released first. The captured sequence lets the queued release act only if no newer move
        /// has started. For example, a move that sets tabSequence to 5 queues a release for 5, and
        /// if a later move makes it 6, that queued release returns without resuming.
        /// </summary>
        private void BeginTabMove(TabControl control)
        {
            if (MainTabs == control)
                return;

            if (MainTabs is not null)
                ReleaseTab(MainTabs);

            MainTabs = control;

            int sequence = ++tabSequence;

            control.SuspendLayout();

            try
            {
                // If BeginInvoke throws, for instance before the form has a handle, the release
                // runs synchronously so layout is not left suspended.
                BeginInvoke(new Action(() => ReleaseTab(control, sequence)));
            }
            catch
            {
                ReleaseTab(control, sequence);
            }
        }

        /// <summary>
        /// Resumes layout only for the control recorded in MainTabs, and clears that record first,
        /// so each suspension is resumed at most once. A call with a sequence must match the latest
        /// tabSequence; calls without one release unconditionally.
        /// </summary>
        private void ReleaseTab(TabControl control, int? sequence = null)
        {
            if (MainTabs != control)
                return;

            if (sequence is not null)
                if (sequence != tabSequence)
                    return;

            MainTabs = null;
            control.ResumeLayout();
        }


        /// <summary>
        /// Saves the selected page's name under the key GetOrCreateTabControl reads, then prepares
        /// the page. The finally block resumes layout even on the early return for a null
        /// SelectedTab or when HandlePluginTab throws. HandlePluginTab also ran during Selecting,
        /// and MoveControlToPanel's fast path keeps this second call cheap.
        /// </summary>
        private void OnTabSelected(object sender, EventArgs e)
        {
            TabControl tabControl = sender as TabControl;

            if (tabControl is null)
                return;

            try
            {
                if (tabControl.SelectedTab is null)
                    return;

                GlobalConfig.Set<string>(StringTable.Get(51183), tabControl.SelectedTab.Name);
                HandlePluginTab(tabControl.SelectedTab);
            }
            finally
            {
                ReleaseTab(tabControl);
            }
        }

        /// <summary>
        /// Dispatches on case-insensitive substrings of the page Name. The first marker hands
        /// control to MainTabHandler and stops. Only names containing one of two other markers go
        /// on to fetch the plugin stored under a fixed key, and a missing plugin or a null view
        /// ends the method quietly.
        /// </summary>
        private void HandlePluginTab(TabPage selectedTab)
        {
            if (selectedTab is null)
                return;

            if (selectedTab.Name.Contains(StringTable.Get(51139), StringComparison.OrdinalIgnoreCase))
            {
                MainTabHandler.Handle(this);
                return;
            }

            if (!selectedTab.Name.Contains(StringTable.Get(51162), StringComparison.OrdinalIgnoreCase) &&
                !selectedTab.Name.Contains(StringTable.Get(50984), StringComparison.OrdinalIgnoreCase))
                return;

            IPlugin plugin;

            if (!PluginsManager.Instance.Collection.TryGetValue(StringTable.Get(50947), out plugin))
                return;

            Control view = plugin?.View;

            if (view is null)
                return;

            // There is one view object, and adding it to this page's Controls takes it out of any
            // page that held it before.
            MoveControlToPanel(selectedTab, view);
            PluginNameSetter.Apply(view, selectedTab.Name);

            // Only the second marker kind gets the settings group; the once-only guard is inside
            // BuildSettingsGroup.
            if (selectedTab.Name.Contains(StringTable.Get(50984), StringComparison.OrdinalIgnoreCase))
                BuildSettingsGroup(view);
        }


        /// <summary>
        /// Chooses one of two theme strings by a case-insensitive marker in themeName, then uses
        /// reflection to call a non-public instance method on the control's runtime type with that
        /// string. A missing method or any failure while invoking it is ignored. themeName must be
        /// non-null because Contains runs before the try.
        /// </summary>
        private static void InvokeControlMethod(Control controlObject, string themeName)
        {
            if (controlObject is null)
                return;

            string theme = themeName.Contains(StringTable.Get(50966), StringComparison.OrdinalIgnoreCase) ? StringTable.Get(51058) : StringTable.Get(51041);

            try
            {
                MethodInfo propertyMethod = controlObject.GetType().GetMethod(StringTable.Get(51011), BindingFlags.NonPublic | BindingFlags.Instance);

                if (propertyMethod is null)
                    return;

                object controlObjectParameter = controlObject;
                object[] parameters = new object[1];
                parameters[0] = theme;

                propertyMethod.Invoke(controlObjectParameter, parameters);
            }
            catch 
            {
                // ignored
            }
        }


        /// <summary>
        /// Adds a GroupBox of labels, the form's combo boxes, the toggle button and titleLabel to
        /// the options page of the view's named inner TabControl. isLayoutBuilt is set only after
        /// every step succeeds, so a failed attempt is retried on a later selection. Exceptions are
        /// logged with a prefix.
        /// </summary>
        private void BuildSettingsGroup(Control control)
        {
            try
            {
                if (isLayoutBuilt)
                    return;

                TabControl tabControl = Enumerable.FirstOrDefault(control.Controls.Find(StringTable.Get(51030), true)) as TabControl;

                if (tabControl is null)
                    return;

                TabPage tab = Enumerable.FirstOrDefault(Enumerable.Cast<TabPage>(tabControl.TabPages), IsOptionsTab);

                if (tab is null)
                    return;

                // If a group with this name is already in the page, the method stops, so its
                // controls are not added twice.
                if (Enumerable.FirstOrDefault(tab.Controls.Find(StringTable.Get(55460), true)) is not null)
                    return;

                var preferences = new GroupBox
                {
                    Name = StringTable.Get(55460),
                    Text = LabelText.Get(StringTable.Get(55485), StringTable.Get(55452)),
                    Location = new Point(221, 9),
                    Size = new Size(222, 147),
                    BackColor = Color.Transparent,
                    Padding = new Padding(3, 70, 3, 10),
                    Font = new Font(StringTable.Get(55532), 12F, FontStyle.Regular, GraphicsUnit.Point)
                };

                var label = new Label
                {
                    Name = StringTable.Get(55539),
                    Text = LabelText.Get(StringTable.Get(55495), StringTable.Get(55505)),
                    AutoSize = true,
                    Location = new Point(16, 0),
                    Font = new Font(StringTable.Get(55532), 12F, FontStyle.Regular, GraphicsUnit.Point)
                };

                var label2 = new Label
                {
                    Name = StringTable.Get(55335),
                    Text = LabelText.Get(StringTable.Get(55340), StringTable.Get(55303)),
                    AutoSize = true,
                    Location = new Point(16, 52),
                    Font = new Font(StringTable.Get(55532), 12F, FontStyle.Regular, GraphicsUnit.Point)
                };

                var label3 = new Label
                {
                    Name = StringTable.Get(55407),
                    Text = LabelText.Get(StringTable.Get(55422), StringTable.Get(55379)),
                    AutoSize = true,
                    Location = new Point(16, 122),
                    Font = new Font(StringTable.Get(55532), 12F, FontStyle.Regular, GraphicsUnit.Point)
                };

                // Kept in the titleLabel field rather than a local; it starts with no text and
                // sits on the same row (y 122) as label3, to its right at x 54.
                titleLabel = new Label
                {
                    Name = StringTable.Get(55386),
                    AutoSize = true,
                    Location = new Point(54, 122),
                    Font = new Font(StringTable.Get(55532), 12F, FontStyle.Regular, GraphicsUnit.Point)
                };

                // These are existing form members; adding them to the group takes them out of
                // their previous parent.
                CharacterComboBox.Size = new Size(156, 76);
                CharacterComboBox.Location = new Point(54, 29);

                ProfileComboBox.Size = new Size(59, 76);
                ProfileComboBox.Location = new Point(54, 94);

                // The height is read after ProfileComboBox is resized, so the button matches the
                // combo box's actual height, which can differ from the 76 requested.
                ToggleButton.Size = new Size(54, ProfileComboBox.Height);
                ToggleButton.Location = new Point(23, 93);
                ToggleButton.BackColor = Color.FromArgb(0, 150, 223);
                ToggleButton.ForeColor = Color.White;
                ToggleButton.FlatStyle = FlatStyle.Flat;
                ToggleButton.Text = LabelText.Get(StringTable.Get(55310), StringTable.Get(55399));

                preferences.Controls.Add(label);
                preferences.Controls.Add(CharacterComboBox);

                preferences.Controls.Add(label2);
                preferences.Controls.Add(ProfileComboBox);

                preferences.Controls.Add(ToggleButton);
                preferences.Controls.Add(label3);

                preferences.Controls.Add(titleLabel);
                tab.Controls.Add(preferences);

                preferences.Refresh();
                // The loader runs only once the group is attached, and an exception from it leaves
                // isLayoutBuilt false.
                PluginLoader.Load(this);

                isLayoutBuilt = true;
            }
            catch (Exception exception)
            {
                ErrorLogger3.Log(string.Concat(StringTable.Get(55723), exception.Message));
            }
        }


        /// <summary>
        /// Switches MainTabs2 to a fixed-name page, then makes sure the work TabControl exists and
        /// selects the page whose Name equals str exactly. An unknown str leaves the selection
        /// unchanged. Changing SelectedTab triggers the handlers wired in GetOrCreateTabControl.
        /// </summary>
        private void SelectTabByName(string str)
        {
            // IndexOfKey returns -1 when no page has that name, and then MainTabs2 is left as it
            // is.
            int index = MainTabs2.TabPages.IndexOfKey(StringTable.Get(55691));

            if (index >= 0 && MainTabs2.SelectedIndex != index)
                MainTabs2.SelectedIndex = index;

            TabControl mainControls = GetOrCreateTabControl();

            TabPage tabPage = Enumerable.FirstOrDefault(Enumerable.Cast<TabPage>(mainControls.TabPages),
                (page) => page.Name == str);

            if (tabPage != null)
                mainControls.SelectedTab = tabPage;
        }
    }
}
