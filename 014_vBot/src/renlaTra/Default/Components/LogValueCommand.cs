/*
 * Implements a script command that uses the joined arguments as a script variable name and writes
 * that variable's value to the log. It returns true only when ScriptVariables.TryGetValue finds
 * the variable.
 */
using System.Collections.Generic;
using vBot.Core;
using vBot.Core.Components.Scripting;
using vBot.Core.Notifications;

namespace vBot.Default.Components
{
    internal class LogValueCommand : IScriptCommand
    {
        public string Name => LocalizedStrings.Get(20119);

        public bool IsBusy { get; private set; }

        public Dictionary<string, string> Arguments
        {
            get
            {
                var dictionary = new Dictionary<string, string>();
                dictionary.AddNew(LocalizedStrings.Get(20991), LocalizedStrings.Get(20952));
                return dictionary;
            }
        }

        public bool Execute(string[]? args = null)
        {
            // All words are joined, so a variable name with spaces arrives intact.
            string argument = CommandArguments.JoinArgumentsFrom(args, 0);
            try
            {
                IsBusy = true;
                if (!ScriptVariables.TryGetValue(argument, LocalizedStrings.Get(23877), out string value))
                {
                    // A failed lookup returns false without logging anything, and the finally
                    // block still resets IsBusy.
                    return false;
                }
                Log.Write((LogCategory)IntDecoder.Decode(14), string.Concat(LocalizedStrings.Get(23773), value, LocalizedStrings.Get(24130)));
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
