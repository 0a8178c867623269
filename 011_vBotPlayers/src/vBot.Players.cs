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
            // The startup handler is registered before the loop, so it is registered whatever path
            // the loop takes.
            EventRegistry.auj(StringTable.GetString(29073), new Action(HandleStartup));
            int value = ResourceData.GetInt(2);
            int num = -7;
            // The loop's only exit is value 51. The load-players handler and the log line run only
            // if the XOR-driven state sequence passes through values 49 and 50.
            while (true)
            {
                num ^= ResourceData.GetInt(80);
                switch (num)
                {
                    case -50:
                        value = ResourceData.GetInt(2);
                        num = -7;
                        continue;
                    case -49:
                        switch (value)
                        {
                            case 49:
                                EventRegistry.auj(StringTable.GetString(28751), new Action(HandleLoadPlayers));
                                value = 6;
                                break;
                            case 50:
                                Logger.aul((LogCategory)ResourceData.GetInt(0), StringTable.GetString(28850));
                                value = 7;
                                break;
                            case 51:
                                return;
                            default:
                                num = -25;
                                continue;
                        }
                        value ^= ResourceData.GetInt(41);
                        num = StateSource.alp(41);
                        continue;
                    case -48:
                        value ^= ResourceData.GetInt(41);
                        num = StateSource.alp(41);
                        continue;
                    default:
                        num = StateSource.alp(41);
                        continue;
                }
            }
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
