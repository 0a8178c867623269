using System;
using vBot.Core;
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
            EventRegistry.auj(StringTable.GetString(29073), new Action(HandleStartup));
            // The load-players handler, then the log line: the path of the original's state loop
            // (states 49, 50, then 51 to return), whose hidden values the number-table stand-ins
            // cannot reproduce (with them the loop never ends).
            EventRegistry.auj(StringTable.GetString(28751), new Action(HandleLoadPlayers));
            Logger.aul((LogCategory)ResourceData.GetInt(0), StringTable.GetString(28850));
        }

        private static void HandleStartup()
        {
            Startup.aun();
        }

        private static void HandleLoadPlayers()
        {
            // A missing setting comes back as an empty string and goes through the same check as
            // any stored value.
            string value = PlayerConfig.Get(StringTable.GetString(28822), string.Empty);
            int num;
            if (!PlayerValidator.aup(value))
            {
                num = 1;
            }
            else
            {
                num = 0;
            }
            // The loader runs only when aup returns false. A true result shows the notice and
            // stops.
            if (num == 0)
            {
                Notifier.aur(StringTable.GetString(28916));
                return;
            }
            PlayerLoader.aut(value);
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
            TranslationService.avb(TranslatorBinder.aux(this), TranslationKeys.auz());
        }
    }
}
