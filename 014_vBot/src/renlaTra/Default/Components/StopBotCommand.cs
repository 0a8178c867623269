using System.Collections.Generic;
using vBot.Core;
using vBot.Core.Components.Scripting;
using vBot.Core.Notifications;

namespace vBot.Default.Components
{
    internal class StopBotCommand : IScriptCommand
    {
        public string Name => LocalizedStrings.Get(20066);

        public bool IsBusy { get; private set; }

        /// <summary>
        /// This command takes no arguments, and any passed to Execute are ignored.
        /// </summary>
        public Dictionary<string, string> Arguments => CommandArguments.EmptyArguments;

        public bool Execute(string[]? args = null)
        {
            try
            {
                IsBusy = true;
                // A null or stopped bot skips the stop call. The message is logged and true
                // returned whether or not the stop call ran.
                Bot? bot = BotProvider.GetBot();
                if (bot != null && bot.Running)
                {
                    BotController.Stop(BotProvider.GetBot());
                }
                Log.Write((LogCategory)IntDecoder.Decode(14), LocalizedStrings.Get(19996));
                return true;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void Stop()
        {
            IsBusy = false;
        }
    }
}
