using System;
using System.Drawing;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Objects;
using vBot.Core.Theming;

namespace vBot.CustomPlugins
{
    /// <summary>
    /// The program's own plug-in panels: the chat control panel as a tab, with the chat bridge and
    /// the custom plug-ins' log (LogHub) shown in the program's log.
    /// </summary>
    public static class CustomPluginManager
    {
        private static ChatControlPanel chatPanel;

        public static bool IsAnyPluginEnabled() => chatPanel != null && !chatPanel.IsDisposed;

        public static void Load(TabControl tabs)
        {
            if (IsAnyPluginEnabled())
                return;
            LogHub.LogMessage += message => Core.Log.Notify(message);
            chatPanel = new ChatControlPanel { Dock = DockStyle.Fill };
            TabPage page = new TabPage("Chat Control") { Name = "vBot.ChatControlPanel" };
            page.Controls.Add(chatPanel);
            tabs.TabPages.Add(page);
            ChatBridge.RegisterChatHandler();
        }
    }

    /// <summary>Runs the bot commands that arrive by chat.</summary>
    internal static class CommandDispatcher
    {
        internal static void Execute(string command)
        {
            if (command == "start")
                Kernel.Bot.Start();
            else if (command == "stop")
                Kernel.Bot.Stop();
        }
    }

    /// <summary>Another name of the chat feed: each incoming chat line as "sender: message".</summary>
    public static class ProxyEventManager
    {
        public static event Action<string> TextSent;

        private static readonly Action<string, string, ChatType> OnChat = (sender, message, type) => TextSent?.Invoke(sender + ": " + message);

        public static void Subscribe() => ChatManager.Subscribe(nameof(ProxyEventManager), OnChat);

        public static void Unsubscribe() => ChatManager.Unsubscribe(nameof(ProxyEventManager), OnChat);
    }
}

namespace vBot.Interface
{
    /// <summary>The plug-in panels' colours, taken from the theme.</summary>
    public static class Customization
    {
        public static class Color
        {
            public static System.Drawing.Color PanelColor() => VBotThemeManager.FormBack;

            public static System.Drawing.Color LogColor() => VBotThemeManager.IsDarkMode ? VBotThemeManager.CurrentPalette.InputBackground : SystemColors.Window;

            public static System.Drawing.Color LogForeColor() => VBotThemeManager.ControlFore;

            public static System.Drawing.Color GroupBoxForeColor() => VBotThemeManager.ControlFore;

            public static class Combat
            {
                public static System.Drawing.Color GetButtonBorderColor() => VBotThemeManager.IsDarkMode ? VBotThemeManager.CurrentPalette.ButtonBackground : SystemColors.ControlDark;
            }
        }
    }
}

namespace vBot.Library
{
    public static class ControlExtensions
    {
        public static void ScrollToBottom(TextBoxBase box)
        {
            box.SelectionStart = box.TextLength;
            box.ScrollToCaret();
        }
    }
}
