using System;
using vBot.Core;
using vBot.Core.Event;
using vBot.Core.Plugins;
using System.Windows.Forms;

internal class Module1
{
    static void tr()
    {
        #region Translations
        {
        }
        #endregion
    }
}

namespace vBot.Players
{
    public class PlayerPlugin : IPlugin
    {
        public string InternalName
        {
            get
            {
                return StringTable.GetString(28947);
            }
        }

        public string DisplayName
        {
            get
            {
                return StringTable.GetString(29001);
            }
        }

        public bool DisplayAsTab
        {
            get
            {
                // DisplayAsTab and RequireIngame read the same resource entry, so the two flags
                // are always equal.
                return ResourceData.GetInt(0) != 0;
            }
        }

        public int Index
        {
            get
            {
                return ResourceData.GetInt(1);
            }
        }

        public bool RequireIngame
        {
            get
            {
                return ResourceData.GetInt(0) != 0;
            }
        }

        public void Initialize()
        {
            // The startup handler is registered first.
            EventManager.SubscribeEvent(StringTable.GetString(29073), new Action(HandleStartup));
            // The load-players handler, then the log line: the path of the original's state loop
            // (states 49, 50, then 51 to return), whose hidden values the number-table stand-ins
            // cannot reproduce (with them the loop never ends).
            EventManager.SubscribeEvent(StringTable.GetString(28751), new Action(HandleLoadPlayers));
            Log.Notify((LogCategory)ResourceData.GetInt(0), StringTable.GetString(28850));
        }

        private static void HandleStartup()
        {
            BotController.RegisterHandlers();
            BotController.LoadConfig();
        }

        private static void HandleLoadPlayers()
        {
            // A missing setting comes back as an empty string and goes through the same check as
            // any stored value.
            string value = PlayerConfig.Get(StringTable.GetString(28822), string.Empty);
            int num;
            if (!string.IsNullOrWhiteSpace(value))
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            // The loader runs only when the stored name is not blank. A blank one shows the notice and
            // stops.
            if (num == 0)
            {
                Log.Notify(StringTable.GetString(28916));
                return;
            }
            PlayerTraceBridge.StartTraceByName(value);
        }

        public Control View
        {
            get
            {
                return ViewProvider.auv();
            }
        }

        public void Translate()
        {
            TranslationService.avb(View, Thread.CurrentThread.CurrentUICulture.Name);
        }
    }
}
