/*
 * Small nested helpers that let the main window's shared code reach its private members: log-in
 * state, tab building, plugin loading, the window title, and event hook-ups. Each forwards to one
 * Main member, and the event helpers subscribe window methods to named EventManager events or to
 * the window's own closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Plugins;

namespace vBot.Views
{
    /// <summary>
    /// One-line helpers of the main window that reach its private members; each forwards to the
    /// member it stands for.
    /// </summary>
    public partial class Main
    {
        private static class IsLoggedIn
        {
            internal static bool Check(Main owner) => owner.isLoggedIn;
        }

        private static class CharacterLoadNotifier
        {
            internal static void Notify(Main owner) => owner.DetectPlugin();
        }

        private static class DivisionChangeNotifier
        {
            internal static void Notify(Main owner, DivisionInfo division) => owner.PopulateServers(division);
        }

        private static class WindowTitleSetter
        {
            internal static void Set(Main owner, string botName)
            {
                // Stores the name under "vBot.BotName" in GlobalConfig before asking the window to
                // update its title.
                GlobalConfig.Set<string>("vBot.BotName", botName);
                owner.UpdateWindowTitle();
            }

            internal static void SetTitle(Main owner, string botName) => Set(owner, botName);
        }

        private static class MainTabHandler
        {
            internal static void Handle(Main owner) => owner.LoadMainTab();
        }

        private static class TabPageFinder
        {
            internal static Control Find(Main owner, IBotbase botbase) => owner.ShowBotbaseTab(botbase);
        }

        private static class PluginTabHandler
        {
            internal static void Handle(Main owner, Control page, Control view) => owner.MoveControlToPanel(page, view);
        }

        private static class TabHandlerReleaser
        {
            internal static void Release(Main owner, TabControl tabs, int selectedIndex)
            {
                // Releases the tabs first, then restores the selection only when the index is
                // still in range; -1 or an index past the end leaves the selection as it is.
                owner.ReleaseTab(tabs);
                if (selectedIndex >= 0 && selectedIndex < tabs.TabCount)
                    tabs.SelectedIndex = selectedIndex;
            }
        }

        private static class PluginLoader
        {
            /// <summary>
            /// Calls RefreshTabs with true.
            /// </summary>
            internal static void Load(Main owner) => owner.RefreshTabs(true);
        }

        /// <summary>Character and log-in events the window follows.</summary>
        private static class LoginHandler
        {
            /// <summary>
            /// Calls the window's OnLoadCharacter each time "OnLoadCharacter" fires.
            /// </summary>
            internal static void Handle(Main owner) => EventManager.SubscribeEvent("OnLoadCharacter", new Action(owner.OnLoadCharacter));
        }

        private static class LogoutHandler
        {
            /// <summary>
            /// Clears the window's tab visibility on every "OnDisconnected".
            /// </summary>
            internal static void Handle(Main owner) => EventManager.SubscribeEvent("OnDisconnected", new Action(owner.ClearTabVisibility));
        }

        private static class ShutdownHandler
        {
            /// <summary>
            /// When the window has closed, calls ShutdownServices on DelegateCache.Instance2.
            /// </summary>
            internal static void Handle(Main owner) => owner.FormClosed += (_, _) => DelegateCache.Instance2.ShutdownServices();
        }
    }
}
