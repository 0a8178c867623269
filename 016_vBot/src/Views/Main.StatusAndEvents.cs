/*
 * Keeps the main window's controls in step with log-in, bot base and character state, with almost
 * every method first checking InvokeRequired and re-invoking itself on the UI thread. Log-in
 * start-up hooks the log-in, shutdown and logout handlers; a logout clears the tab flags through
 * ClearTabVisibility, and the next OnLoadCharacter then picks and shows the bot base's view once,
 * re-checks the plug-in by reflection and loads the player's config. The title, version label and
 * status-strip menu are rebuilt from the character name in cnt and the bot's running state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using vBot;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Plugins;

namespace vBot.Views
{
	public partial class Main : Form
	{
		private void RefreshButtonStates()
		{
			// Off the UI thread the method re-runs itself through Invoke; a failing Invoke is
			// swallowed and nothing is changed.
			if (InvokeRequired)
			{
				try
				{
					Invoke(new Action(RefreshButtonStates));
				}
				catch
				{
				}
				return;
			}
			// Defaults first, so a window that is not logged in always ends with only the primary
			// button enabled.
			PrimaryButton.Enabled = true;
			SecondaryButton.Enabled = false;
			if (IsLoggedIn.Check(this))
			{
				try
				{
					// Already on the UI thread here, so Invoke runs cvk synchronously and its
					// settings replace the defaults.
					Invoke(new Action(cvk));
				}
				catch
				{
				}
			}
		}

		private void BuildPluginMenu()
		{
			if (InvokeRequired)
			{
				Invoke(new Action(BuildPluginMenu));
			}
			else
			{
				Dictionary<string, IBotbase> botbases = PluginRegistry.Get(BotContext.Get());
				// With no bot bases the user gets Abort, Retry or Ignore: Retry reloads the
				// assemblies, Abort exits with code -1, Ignore goes on with an empty list.
				if (botbases == null || botbases.Count == 0)
				{
					string text = SlotHolder160.Translate("Unable to start the bot.");
					DialogResult dialogResult = MessageBoxService.Show(
						SlotHolder160.Translate("Something went wrong."),
						text,
						MessageBoxButtons.AbortRetryIgnore,
						MessageBoxIcon.Hand);
					switch (dialogResult)
					{
						case DialogResult.Retry:
							BotContext.Get().LoadAssemblies();
							break;
						case DialogResult.Abort:
							Environment.Exit(-1);
							break;
					}
				}
				// The registry is read again, so bases loaded by a Retry are included.
				foreach (KeyValuePair<string, IBotbase> pair in PluginRegistry.Get(BotContext.Get()))
				{
					ToolStripMenuItem item = new ToolStripMenuItem();
					// The item's Name is what OnPluginMenuClick later puts into the title.
					item.Name = BotNameProvider.Get(pair.Value);
					item.Text = PluginDescriptionProvider.Get(pair.Value);
					item.Click += new EventHandler(OnPluginMenuClick);
					ContextItemOne.Owner.Items.Add(item);
				}
				string empty = GlobalConfig.Get<string>("BotplayerProfile", Constants.nzLastProfile);
				// Both spellings of "Botplayer 2.0" are matched case-insensitively and replaced by
				// Constants.nzLastProfile before the title is set.
				if (empty.Equals("Botplayer-2.0", StringComparison.OrdinalIgnoreCase)
					|| empty.Equals("Botplayer 2.0", StringComparison.OrdinalIgnoreCase))
				{
					empty = Constants.nzLastProfile;
				}
				WindowTitleSetter.Set(this, empty);
			}
		}

		private void OnPluginMenuClick(object sender, EventArgs eventArgs)
		{
			ToolStripMenuItem evd = (ToolStripMenuItem)sender;
			WindowTitleSetter.Set(this, evd.Name);
			// The base chosen is the first one MatchesBotName accepts; when none does, the bot
			// keeps its current base.
			IBotbase botbase = PluginRegistry.Get(BotContext.Get()).Values.FirstOrDefault(DelegateCache.Instance2.MatchesBotName);
			if (botbase != null) BotProvider.Get().SetBotbase(botbase);
		}

		private void ClearTabVisibility()
		{
			if (InvokeRequired)
			{
				Invoke(new Action(ClearTabVisibility));
				return;
			}
			// Clearing isCharacterLoaded makes the next OnLoadCharacter pick and show the bot base
			// again.
			isCharacterLoaded = false;
			pluginEnabled = false;
			IEnumerator enumerator = MainTabs2.Controls.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					Control control = (Control)enumerator.Current;
					// Only pages holding a child named Constants.nzBotpcTab are disabled, and that
					// child is hidden.
					if (control.Controls.ContainsKey(Constants.nzBotpcTab))
					{
						control.Enabled = false;
						ControlHider.Hide(control.Controls[Constants.nzBotpcTab]);
					}
				}
			}
			finally
			{
				IDisposable disposable;
				if ((disposable = enumerator as IDisposable) != null)
				{
					disposable.Dispose();
				}
			}
			string text = SlotHolder160.Translate("-");
			// The title is rebuilt only when it does not already equal the translated "-", and the
			// tray text is kept in step with it.
			if (!string.Equals(Text, text, StringComparison.Ordinal))
			{
				Text = string.Concat(StringTable.Get(57768), cnt, StringTable.Get(57787), text);
				trayIcon.Text = Text;
			}
		}

		private void DetectPlugin()
		{
			if (InvokeRequired)
			{
				Invoke(new Action(DetectPlugin));
				return;
			}
			// Reset first, so a missing control, no character, a missing method or a non-bool
			// result all leave the plug-in disabled.
			pluginEnabled = false;
			if (pluginControl != null && !pluginControl.IsDisposed)
			{
				if (CharacterProvider.Get() != null)
				{
					try
					{
						// Looked up by name on the control's runtime type, public or not; an
						// exception from the method arrives wrapped and is logged below.
						MethodInfo methodInfo = pluginControl.GetType().GetMethod("IsPlayerConfigured", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
						object result = ((methodInfo != null) ? methodInfo.Invoke(pluginControl, null) : null);
						if (result is bool)
						{
							if ((bool)result)
							{
								pluginEnabled = true;
								// Remembers which character passed, so OnLoadCharacter can tell
								// when another one loads.
								cachedCharacterId = CharacterProvider.Get()?.Name;
							}
						}
					}
					catch (Exception ex)
					{
						ErrorLogger3.Log("Couldn't check if botplayer is configured: " + ex.Message);
					}
				}
			}
		}

		private void SetStatusText(string text)
		{
			if (InvokeRequired)
			{
				// The text is passed as the argument array of the re-invoked call.
				Invoke(new Action<string>(SetStatusText), new object[] { text });
			}
			else
			{
				statusLabel.Text = text;
			}
		}

		private void LogStartup()
		{
			DebugLogger.Log(StringTable.Get(57853));
			if (InvokeRequired)
			{
				DebugLogger.Log("InvokeRequired");
				// Off the UI thread the hooks are only set up when already logged in; otherwise
				// just isInitialized is set and no handler is registered.
				if (IsLoggedIn.Check(this))
				{
					Invoke(new Action(LogStartup));
					return;
				}
				isInitialized = true;
				return;
			}
			DebugLogger.Log("Handle create");
			// Log-in, shutdown and logout handlers are hooked in that order.
			LoginHandler.Handle(this);
			DebugLogger.Log(StringTable.Get(58087));
			DebugLogger.Log(StringTable.Get(58052));
			ShutdownHandler.Handle(this);
			DebugLogger.Log(StringTable.Get(57678));
			DebugLogger.Log(StringTable.Get(58024));
			LogoutHandler.Handle(this);
			DebugLogger.Log(StringTable.Get(57630));
		}

		private void OnDivisionChanged(DivisionInfo division)
		{
			if (InvokeRequired)
			{
				Invoke(new Action<DivisionInfo>(OnDivisionChanged), new object[] { division });
				return;
			}
			// The combo is refilled from scratch, so repeated calls never duplicate names.
			CharacterComboBox.Items.Clear();
			foreach (Division item in DivisionListProvider.Get(division))
			{
				CharacterComboBox.Items.Add(item.Name);
			}
			int index = GlobalConfig.Get<int>("LastDivision", 0);
			if (CharacterComboBox.Items.Count >= DivisionListProvider.Get(division).Count)
			{
				// The stored LastDivision index is used only when it fits: with 3 divisions a
				// stored 2 selects the third, a stored 5 falls back to 0.
				CharacterComboBox.SelectedIndex = ((CharacterComboBox.Items.Count - 1 >= index) ? index : 0);
			}
			DivisionChangeNotifier.Notify(this, division);
		}

		private void OnLoadCharacter()
		{
			TabPage tabPage = null;
			string text = null;
			if (InvokeRequired)
			{
				DebugLogger.Log("Requires invoke....");
				Invoke(new Action(OnLoadCharacter));
				return;
			}
			DebugLogger.Log("Load Character...");
			foreach (Control item in MainTabs2.Controls)
			{
				item.Enabled = true;
				// Pages are re-enabled after a logout disabled them, and a child named "_tempPage"
				// is refreshed where present.
				Control control = item.Controls["_tempPage"];
				if (control == null)
				{
					continue;
				}
				ControlRefresher.Refresh(control);
			}
			foreach (ToolStripItem menuItem in OptionsMenuItemTwo.DropDownItems)
			{
				menuItem.Enabled = true;
			}
			cnt = CharacterProvider.Get()?.Name;
			text = CharacterProvider.Get()?.Name;
			if (!string.IsNullOrEmpty(cachedCharacterId))
			{
				// When the new name differs from the one last checked, pluginEnabled is cleared so
				// the reflection check below runs again.
				if (!string.Equals(cachedCharacterId, text, StringComparison.Ordinal))
				{
					pluginEnabled = false;
				}
			}
			PerformLayout();
			PluginLoader.Load(this);
			try
			{
				PluginManager pluginManager;
				// The global plug-in set is initialized only when a manager exists; failures are
				// swallowed.
				if ((pluginManager = ConfigSourceProvider.Get()) != null)
				{
					PluginInitializer.Initialize(pluginManager, "global");
				}
			}
			catch
			{
			}
			// Runs only on the first load after start-up or after ClearTabVisibility, and
			// isCharacterLoaded is set even when this block fails, so it is not retried.
			if (!isCharacterLoaded)
			{
				try
				{
					Bot bot = BotProvider.Get();
					// The bot's current base wins; without one, the first registry entry
					// MatchesBotName accepts is used.
					IBotbase botbase = (bot != null ? BotbaseProvider.Get(bot) : null)
						?? PluginRegistry.Get(BotContext.Get()).Values.FirstOrDefault(DelegateCache.Instance2.MatchesBotName);
					if (botbase != null)
					{
						// Every caller's Start (the Start button, the leader's and the chat's "start") runs it.
						bot?.SetBotbase(botbase);
						Control pluginView = PluginControlProvider.Get(botbase);
						if (pluginView != null)
						{
							Control page = TabPageFinder.Find(this, botbase);
							PluginTabHandler.Handle(this, page, pluginView);
							// The view is in its page only now, so the sidebar can find its split view.
							AttachCharacterSidebar(page);
							tabPage = page as TabPage;
							if (tabPage != null)
							{
								TabControl tabControl = tabPage.Parent as TabControl;
								if (tabControl != null)
								{
									// The page is only brought to the front when it lives in
									// mainTabControl2 or in a tab control named
									// Constants.MajorHuntTab.
									if (tabControl == mainTabControl2
										|| string.Equals(tabControl.Name, Constants.MajorHuntTab, StringComparison.OrdinalIgnoreCase))
									{
										try
										{
											selectionGuard = true;
											if (tabControl.SelectedTab != tabPage)
											{
												tabControl.SelectedTab = tabPage;
											}
										}
										finally
										{
											selectionGuard = false;
										}
									}
								}
							}
						}
					}
				}
				catch
				{
				}
				isCharacterLoaded = true;
				UpdateWindowTitle();
			}
			try
			{
				// Skipped when the plug-in already counts as enabled, so the check runs once per
				// character unless the name changes.
				if (pluginControl != null && !pluginControl.IsDisposed && !pluginEnabled)
				{
					MethodInfo methodInfo = pluginControl.GetType().GetMethod(Constants.nzRBotpc, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					object result = ((methodInfo != null) ? methodInfo.Invoke(pluginControl, null) : null);
					if (result is bool)
					{
						if ((bool)result)
						{
							pluginEnabled = true;
						}
					}
				}
				// Only reached when no exception was thrown, so a failing check leaves the old
				// name cached.
				cachedCharacterId = text;
			}
			catch (Exception ex)
			{
				ErrorLogger3.Log("Couldn't check if botplayer is configured: " + ex.Message);
			}
			DebugLogger.Log("Ws connected");
			// The player config is loaded for the character's name, which is null when no
			// character exists.
			PlayerConfig.Load(CharacterProvider.Get()?.Name);
			CharacterLoadNotifier.Notify(this);
		}

		private void UpdateWindowTitle()
		{
			// Returns before marshaling when no character is loaded, leaving the title untouched.
			if (string.IsNullOrEmpty(cnt))
			{
				return;
			}
			if (InvokeRequired)
			{
				Invoke(new Action(UpdateWindowTitle));
				return;
			}
			// The bot's Running flag picks one of two state strings for the title.
			string state = Kernel.Bot.Running ? StringTable.Get(58322) : StringTable.Get(58313);
			Text = string.Concat(StringTable.Get(58151), cnt, StringTable.Get(58154), state, StringTable.Get(58167));
			trayIcon.Text = Text;
		}

		private void RefreshLayout(bool force)
		{
			PerformLayout();
		}

		private void UpdateVersionStatus()
		{
			// Does nothing until logged in; on Windows the clock label shows a prefix plus the
			// version, elsewhere a fixed string.
			if (!IsLoggedIn.Check(this))
			{
				return;
			}
			if (InvokeRequired)
			{
				Invoke(new Action(UpdateVersionStatus));
				return;
			}
			if (WindowsCheck.IsWindows())
			{
				ClockLabel.Text = string.Concat(StringTable.Get(58165), VersionProvider.Get());
				return;
			}
			ClockLabel.Text = StringTable.Get(58171);
		}

		private void OnTrayMenuOpening(object sender, EventArgs eventArgs)
		{
			// A new menu is built on every call and shown over the status strip at the clock
			// label's left edge.
			ContextMenuStrip menu = new ContextMenuStrip();
			Rectangle bounds;
			if (!WindowsCheck.IsWindows())
			{
				((ToolStripMenuItem)menu.Items.Add(StringTable.Get(58126))).Enabled = false;
				bounds = ClockLabel.Bounds;
				menu.Show(statusStrip, new Point(bounds.X, 0));
				return;
			}
			string current = VersionProvider.Get();
			foreach (string name in PluginNamesProvider.Get())
			{
				MenuHandler handler = new MenuHandler();
				handler.ProfileName = name;
				// The current version gets a different prefix from the others; each item has its
				// own MenuHandler holding its name, so a click applies that name.
				string caption = string.Equals(name, current, StringComparison.Ordinal)
					? string.Concat(StringTable.Get(58212), name)
					: string.Concat(StringTable.Get(58138), name);
				((ToolStripMenuItem)menu.Items.Add(caption)).Click += new EventHandler(handler.OnApplyClick);
			}
			menu.Items.Add(new ToolStripSeparator());
			((ToolStripMenuItem)menu.Items.Add(StringTable.Get(58222))).Click += new EventHandler(OnFormLoad);
			bounds = ClockLabel.Bounds;
			menu.Show(statusStrip, new Point(bounds.X, 0));
		}

		protected override void Dispose(bool disposing)
		{
			// Disposes the designer's components container before the base form disposes itself.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
