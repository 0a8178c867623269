/*
 * Shows a plugin page with a strip of tab buttons along the top and a stack of same-sized cards
 * below, one card and one button per entry of a fixed three-name list, with only the selected card
 * visible. ReloadPlugins runs when the control is created and whenever one of three plugin events
 * fires. It moves onto the UI thread when needed, tears down the old controls, looks up each name
 * in PluginManager and fills its card with an interface control, a freshly built view or a status
 * label. Button Tag values match card positions, and OnTabButtonClick uses that to switch pages.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using vBot.Core.Plugins;

namespace vBot.Views.Tabs {
    public class PluginsTab : UserControl {
        /// <summary>
        /// Top strip of tab buttons. OnTabButtonClick casts the Tag of every Button in it to int,
        /// so only tab buttons carrying an index go here.
        /// </summary>
        private FlowLayoutPanel pluginsFlow;
        /// <summary>
        /// Holds the plugin cards, all docked to fill the same area; the card at position i belongs
        /// to the button whose Tag is i.
        /// </summary>
        private Panel toggleListPanel;
        /// <summary>
        /// Path of the debug log, set by the first LogInfo call that gets past the debugger check
        /// and reused afterwards.
        /// </summary>
        private string logPath;
        /// <summary>
        /// Lets UnsubscribeEvents run its removals once; later calls return early.
        /// </summary>
        private bool eventsSubscribed;

        /// <summary>
        /// Appends an error entry to a file named "logs" directly in the per-user application data
        /// folder, or in the application base directory when that path is null. Any failure while
        /// writing is swallowed so logging cannot break the UI.
        /// </summary>
        private void LogError(Exception e, string n = null) {
            try {
                var x = Application.LocalUserAppDataPath;
                if (x == null) {
                    x = AppDomain.CurrentDomain.BaseDirectory;
                }

                var someString = Path.Combine(x, "logs");
                var y = $"[{DateTime.Now}] - Error {n}, {e}";

                File.AppendAllText(someString, y);
            } catch {}
        }

        /// <summary>
        /// Writes only while a debugger is attached, so normal runs do no file I/O here. The entry
        /// goes to config/plugins.log under the same base folder LogError uses; the directory is
        /// created if needed, and any failure is swallowed.
        /// </summary>
        private void LogInfo(string e) {
            try {
                if (!Debugger.IsAttached) {
                    return;
                }

                var x = Application.LocalUserAppDataPath;
                if (x == null) {
                    x = AppDomain.CurrentDomain.BaseDirectory;
                }

                var directory = Path.Combine(x, "config");
                Directory.CreateDirectory(directory);
                if (logPath == null) {
                    logPath = Path.Combine(directory, "plugins.log");
                }

                File.AppendAllText(logPath, $"[{DateTime.Now}] - {e}");
            } catch {}
        }

        /// <summary>
        /// Builds the empty layout, then subscribes ReloadPlugins to the three plugin events so the
        /// tab rebuilds on each change. ReloadPlugins checks InvokeRequired, so these events may be
        /// raised from a worker thread.
        /// </summary>
        public PluginsTab() {
            Dock = DockStyle.Fill;

            Initialize();

            EventManager.SubscribeEvent("OnPluginLoaded", new Action(ReloadPlugins));
            EventManager.SubscribeEvent("OnPluginUnloaded", new Action(ReloadPlugins));
            EventManager.SubscribeEvent("OnPluginsChanged", new Action(ReloadPlugins));
            eventsSubscribed = true;
        }

        /// <summary>
        /// Removes the three handlers added in the constructor. Each call builds a new Action,
        /// which compares equal to the one passed at subscription because both wrap the same method
        /// on the same instance.
        /// </summary>
        private void UnsubscribeEvents() {
            if (!eventsSubscribed) {
                return;
            }

            EventManager.UnsubscribeEvent("OnPluginLoaded", new Action(ReloadPlugins));
            EventManager.UnsubscribeEvent("OnPluginUnloaded", new Action(ReloadPlugins));
            EventManager.UnsubscribeEvent("OnPluginsChanged", new Action(ReloadPlugins));
            eventsSubscribed = false;
        }

        /// <summary>
        /// Replaces all child controls with a fresh top strip and fill panel. The fill panel is
        /// added first because WinForms docks controls starting from the back of the z-order. The
        /// strip, added last, therefore claims its 40 pixel band at the top, and the panel fills
        /// what remains instead of sitting under the strip.
        /// </summary>
        private void Initialize() {
            Controls.Clear();

            pluginsFlow = new FlowLayoutPanel() {
                Name = "PluginsFlow",
                Dock = DockStyle.Top,
                Height = 40,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Padding = new Padding(8, 2, 8, 2),
                AutoSize = false,
                AutoScroll = true
            };

            toggleListPanel = new Panel() {
                Name = "ToggleListPanel",
                Dock = DockStyle.Fill,
                AutoScroll = true
            };

            Controls.Add(toggleListPanel);
            Controls.Add(pluginsFlow);
            Invalidate();
        }

        /// <summary>
        /// Returns the fixed list of pages, each a plugin name paired with a status text; all three
        /// carry the same status. ReloadPlugins looks up each name and falls back to the status
        /// text for titles and labels.
        /// </summary>
        private (string, string)[] Got() {
            var gg = new (string, string)[] {
                ("Active", "status-good"),
                ("Plugin Engine", "status-good"),
                ("Harmony Engine", "status-good")
            };

            LogInfo($"Loaded {gg.Length} builtin plugins: {string.Join(", ", gg.Select(p => p.Item1))}");
            return gg;
        }

        /// <summary>
        /// Rebuilds both panels from Got. Called off the thread that owns the handle, it re-enters
        /// itself synchronously on the UI thread through Invoke and returns; if Invoke throws, the
        /// error is dropped and nothing is rebuilt.
        /// </summary>
        public void ReloadPlugins() {
            if (InvokeRequired) {
                try {
                    Invoke(new Action(ReloadPlugins));
                } catch {}
                return;
            }

            try {
                // Recreates the layout if either field is null, so the loops below can use both
                // panels.
                if (pluginsFlow == null || toggleListPanel == null) {
                    Initialize();
                }

                var pluginData = Got();
                LogInfo("Updating plugins tab");
                LogInfo(string.Concat("Loading plugins: ", string.Join(", ", pluginData.Select(p => p.Item1))));

                // Both panels stay suspended while every control is removed and added, and are
                // resumed once at the end so each lays out only once.
                pluginsFlow.SuspendLayout();
                toggleListPanel.SuspendLayout();

                // Walks backwards so RemoveAt does not shift controls still to be visited. Each
                // card's children are detached before the card is disposed, because disposing a
                // control also disposes its children. This keeps a plugin's interface control
                // placed in a card from being disposed along with it.
                for (int x = toggleListPanel.Controls.Count - 1; x >= 0; x--) {
                    var card = toggleListPanel.Controls[x];

                    for (int y = card.Controls.Count - 1; y >= 0; y--) {
                        card.Controls.RemoveAt(y);
                    }

                    toggleListPanel.Controls.RemoveAt(x);
                    card.Dispose();
                }

                // Tab buttons belong only to this strip, so they are removed and disposed
                // outright.
                for (int x = pluginsFlow.Controls.Count - 1; x >= 0; x--) {
                    var control = pluginsFlow.Controls[x];
                    pluginsFlow.Controls.RemoveAt(x);
                    control.Dispose();
                }

                // Running index of the current entry. It becomes the button's Tag and equals the
                // card's position in toggleListPanel, since each entry adds one card and one
                // button.
                var n = 0;

                foreach (var (pluginName, statusText) in pluginData) {
                    // Every card fills the same area, and visibility decides which one shows.
                    var toggleCard = new Panel() {
                        Name = pluginName,
                        Dock = DockStyle.Fill,
                        AutoScroll = true
                    };

                    try {
                        // Path one: the name is a registered plugin. The title is InternalName
                        // plus DisplayName, or the status text when DisplayName is null; for
                        // example, InternalName "X" with no display name gives "X - status-good".
                        // A failure from GetPluginInterface is logged and treated as no interface.
                        if (PluginManager.Instance.PluginsByName.TryGetValue(pluginName, out IPlugin pluginInstance)) {
                            LogInfo($"Plugin instance for {pluginName}: {pluginInstance.DisplayName}");
                            var title = string.Concat(pluginInstance.InternalName, " - ", pluginInstance.DisplayName ?? statusText);
                            toggleCard.Text = title;
                            Control pluginInterface = null;

                            try {
                                pluginInterface = PluginManager.GetPluginInterface(pluginInstance);
                            } catch (Exception ex) {
                                LogError(ex, string.Concat("Error getting interface for ", pluginName));
                            }

                            if (pluginInterface != null) {
                                pluginInterface.Dock = DockStyle.Fill;
                                pluginInterface.Margin = Padding.Empty;

                                // When the found plugin's internal name is Plugin Engine, the page
                                // name picks a mode: Active is 0, Plugin Engine 1, Harmony Engine
                                // 2. For a known mode the interface control itself is not added. A
                                // new instance of its type is created through its public
                                // parameterless constructor instead, so each of these pages gets
                                // its own view.
                                if (pluginInstance.InternalName == "Plugin Engine") {
                                    var mode = pluginName switch {
                                        "Active" => 0,
                                        "Plugin Engine" => 1,
                                        "Harmony Engine" => 2,
                                        _ => -1
                                    };

                                    if (mode >= 0) {
                                        var pluginType = pluginInterface.GetType();

                                        try {
                                            if (Activator.CreateInstance(pluginType) is Control view) {
                                                view.Dock = DockStyle.Fill;
                                                view.Margin = Padding.Empty;
                                                toggleCard.Controls.Add(view);

                                                // If the type has a public method named
                                                // ShowPositions, it is called with the mode boxed as
                                                // an int. The view is already in the card, so if
                                                // this call throws, the card shows both the view and
                                                // the Failed to load label.
                                                var showPositionsMethod = pluginType.GetMethod("ShowPositions");
                                                if (showPositionsMethod != null) {
                                                    showPositionsMethod.Invoke(view, new object[] { mode });
                                                }
                                            } else {
                                                // CreateInstance returned something that is not a
                                                // Control.
                                                toggleCard.Controls.Add(new Label() {
                                                    Text = string.Concat(statusText, " - Required plugin interface not available"),
                                                    Dock = DockStyle.Top,
                                                    Padding = new Padding(32)
                                                });
                                            }
                                        } catch (Exception ex) {
                                            // Reached on a missing parameterless constructor, a
                                            // constructor that throws, more than one ShowPositions
                                            // overload or a failing ShowPositions call.
                                            LogError(ex, string.Concat("Error creating view for ", pluginName));
                                            toggleCard.Controls.Add(new Label() {
                                                Text = string.Concat(statusText, " - Failed to load"),
                                                Dock = DockStyle.Top,
                                                Padding = new Padding(32)
                                            });
                                        }
                                    } else {
                                        // Not reached with the names from Got, since all three map
                                        // to a mode.
                                        toggleCard.Controls.Add(pluginInterface);
                                    }
                                } else {
                                    // Any other plugin shows its own interface control directly,
                                    // which moves that control into this card.
                                    toggleCard.Controls.Add(pluginInterface);
                                }
                            } else {
                                // GetPluginInterface returned null or threw.
                                toggleCard.Controls.Add(new Label() {
                                    Text = string.Concat(title, " - No interface available"),
                                    Dock = DockStyle.Top,
                                    Padding = new Padding(32)
                                });
                            }
                        } else {
                            // Path two: the name is not registered, so the page is served by the
                            // plugin registered as Plugin Engine, if there is one. With the names
                            // from Got the mode is never -1. The host's interface type is
                            // instantiated fresh and given its mode as in path one. An exception
                            // from GetPluginInterface here falls to the outer catch and shows
                            // Failed to load. Card and button are titled with the status text
                            // only.
                            var mode = pluginName switch {
                                "Active" => 0,
                                "Plugin Engine" => 1,
                                "Harmony Engine" => 2,
                                _ => -1
                            };

                            if (mode >= 0 && PluginManager.Instance.PluginsByName.TryGetValue("Plugin Engine", out IPlugin hostPlugin)) {
                                LogInfo(string.Concat("Plugin instance for ", pluginName, " resolved through host plugin"));
                                toggleCard.Text = statusText;

                                var hostInterface = PluginManager.GetPluginInterface(hostPlugin);
                                var pluginType = hostInterface == null ? null : hostInterface.GetType();

                                try {
                                    if (pluginType != null && Activator.CreateInstance(pluginType) is Control view) {
                                        view.Dock = DockStyle.Fill;
                                        view.Margin = Padding.Empty;
                                        toggleCard.Controls.Add(view);

                                        var showPositionsMethod = pluginType.GetMethod("ShowPositions");
                                        if (showPositionsMethod != null) {
                                            showPositionsMethod.Invoke(view, new object[] { mode });
                                        }
                                    } else {
                                        toggleCard.Controls.Add(new Label() {
                                            Text = string.Concat(statusText, " - Required plugin interface not available"),
                                            Dock = DockStyle.Top,
                                            Padding = new Padding(32)
                                        });
                                    }
                                } catch (Exception ex) {
                                    LogError(ex, string.Concat("Error creating host view for ", pluginName));
                                    toggleCard.Controls.Add(new Label() {
                                        Text = string.Concat(statusText, " - Failed to load"),
                                        Dock = DockStyle.Top,
                                        Padding = new Padding(32)
                                    });
                                }
                            } else {
                                // Neither the name nor a Plugin Engine host is registered.
                                LogInfo(string.Concat("Plugin instance for ", pluginName, " not found"));
                                toggleCard.Text = statusText;
                                toggleCard.Controls.Add(new Label() {
                                    Text = string.Concat(statusText, " - Not installed"),
                                    Dock = DockStyle.Top,
                                    Padding = new Padding(32)
                                });
                            }
                        }
                    } catch (Exception ex) {
                        // Catches anything else thrown for this entry, so a failing plugin still
                        // gets a card and a button and the loop goes on.
                        LogError(ex, string.Concat("Error processing plugin ", pluginName));
                        toggleCard.Text = statusText;

                        var error = new Label() {
                            Text = string.Concat(statusText, " - Failed to load"),
                            Dock = DockStyle.Top,
                            Padding = new Padding(32)
                        };

                        toggleCard.Controls.Add(error);
                    }

                    // Only the first card starts visible, matching the italic font given to the
                    // first button below. The other buttons keep their default font until a click
                    // sets them to BoldFont.
                    toggleCard.Visible = n == 0;

                    // The button shows the card's title and carries the card's index in Tag for
                    // OnTabButtonClick.
                    var tabButton = new FixedSizeButton() {
                        Text = toggleCard.Text,
                        Tag = n,
                        Margin = new Padding(2, 2, 8, 2)
                    };

                    tabButton.Click += new EventHandler(OnTabButtonClick);
                    LogInfo($"Added tab {n}: {tabButton.Text} for {pluginName}");

                    toggleListPanel.Controls.Add(toggleCard);
                    toggleCard.Invalidate();

                    if (n == 0) {
                        tabButton.Font = FixedSizeButton.ItalicFont;
                    }

                    pluginsFlow.Controls.Add(tabButton);
                    n += 1;
                }

                // Each entry adds a card, so this is reached only when Got returns nothing.
                if (toggleListPanel.Controls.Count == 0) {
                    var error = new Label() {
                        Text = "No plugins available",
                        Dock = DockStyle.Top,
                        Padding = new Padding(32)
                    };
                    toggleListPanel.Controls.Add(error);
                }

                Invalidate();

                pluginsFlow.ResumeLayout();
                toggleListPanel.ResumeLayout();
                LogInfo($"Plugins tab contains {pluginsFlow.Controls.Count} tabs and {toggleListPanel.Controls.Count} panels");
                LogInfo("Successfully updated plugins tab");
            } catch (Exception e) {
                // Failure outside the per-entry catch: the error is appended to the same logs file
                // LogError uses. Both panels are then emptied as above, and a single full-size
                // message replaces the tabs. With no buttons left, no click can select a page
                // index.
                try {
                    var x = Application.LocalUserAppDataPath;

                    if (x == null) {
                        x = AppDomain.CurrentDomain.BaseDirectory;
                    }

                    var someString = Path.Combine(x, "logs");
                    var y = $"[{DateTime.Now}] - Error in plugins tab update, {e}";

                    File.AppendAllText(someString, y);
                } catch {}

                if (pluginsFlow == null || toggleListPanel == null) {
                    Initialize();
                }

                for (int x = pluginsFlow.Controls.Count - 1; x >= 0; x--) {
                    var control = pluginsFlow.Controls[x];
                    pluginsFlow.Controls.RemoveAt(x);
                    control.Dispose();
                }

                for (int x = toggleListPanel.Controls.Count - 1; x >= 0; x--) {
                    var card = toggleListPanel.Controls[x];

                    for (int y = card.Controls.Count - 1; y >= 0; y--) {
                        card.Controls.RemoveAt(y);
                    }

                    toggleListPanel.Controls.RemoveAt(x);
                    card.Dispose();
                }

                var error = new Label() {
                    Text = "Error loading plugins",
                    Dock = DockStyle.Fill,
                    Padding = new Padding(32)
                };

                toggleListPanel.Controls.Add(error);

                Invalidate();
            }
        }

        /// <summary>
        /// Builds the tabs the first time the control is created; after that the subscribed events
        /// trigger rebuilds.
        /// </summary>
        protected override void OnCreateControl() {
            base.OnCreateControl();
            ReloadPlugins();
        }

        /// <summary>
        /// Handlers are removed only on an explicit Dispose and not during finalization, following
        /// the dispose pattern in which other managed objects are not touched from a finalizer.
        /// After this the plugin events no longer call into this control.
        /// </summary>
        protected override void Dispose(bool e) {
            if (e) {
                UnsubscribeEvents();
            }

            base.Dispose(e);
        }

        /// <summary>
        /// Switches pages. The sender's Tag is the page index: the card at that position is shown,
        /// all others are hidden, and the matching button gets ItalicFont while the rest get
        /// BoldFont. For example, clicking the button with Tag 2 shows the third card and hides the
        /// first two, which holds because ReloadPlugins adds cards and buttons in the same order.
        /// </summary>
        private void OnTabButtonClick(object e, EventArgs n) {
            int index = (int)((Button)e).Tag;

            for (int z = 0; z < toggleListPanel.Controls.Count; z++) {
                toggleListPanel.Controls[z].Visible = z == index;
            }

            foreach (Control control in pluginsFlow.Controls) {
                if (control is Button button) {
                    button.Font = (int)button.Tag == index ? FixedSizeButton.ItalicFont : FixedSizeButton.BoldFont;
                }
            }

            // Repaints the newly shown card when the index is within range.
            if (index >= 0 && index < toggleListPanel.Controls.Count) {
                toggleListPanel.Controls[index].Invalidate();
            }

            LogInfo($"Selected tab {index}: {toggleListPanel.Controls[index].Name}");
        }
    }
}
