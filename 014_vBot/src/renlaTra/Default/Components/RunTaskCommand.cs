/*
 * Implements a script command that resolves its arguments to an absolute file path, loads that
 * file into ScriptRunner, and starts it on a background task. Execute returns as soon as the start
 * has been scheduled, so IsBusy covers loading only, not the script's run.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using vBot.Core;
using vBot.Core.Components.Scripting;
using vBot.Core.Notifications;

namespace vBot.Default.Components
{
    internal class RunTaskCommand : IScriptCommand
    {
        public string Name => LocalizedStrings.Get(24077);

        public bool IsBusy { get; private set; }

        public Dictionary<string, string> Arguments
        {
            get
            {
                var dictionary = new Dictionary<string, string>();
                dictionary.AddNew(LocalizedStrings.Get(30807), LocalizedStrings.Get(30773));
                return dictionary;
            }
        }

        public bool Execute(string[]? args = null)
        {
            bool result = false;
            // Relative names resolve against the application base directory, through
            // NormalizeName.
            string path = CommandArguments.NormalizeName(CommandArguments.JoinArgumentsFrom(args, 0));
            if (TextValidator.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                // The message includes the resolved path, so it shows the exact location that was
                // checked.
                Logger.Notify(string.Concat(LocalizedStrings.Get(30740), path, LocalizedStrings.Get(665)));
                return false;
            }

            // There is no catch block, so an exception from Load reaches the caller after IsBusy
            // is cleared.
            try
            {
                IsBusy = true;
                ScriptRunner.Load(path);
                // Start runs 50 ms later on the thread pool and is not awaited, so true means only
                // that loading succeeded. An exception from Start stays inside the discarded task.
                Task.Run(async () =>
                {
                    await Task.Delay(50).ConfigureAwait(false);
                    ScriptRunner.Start(true, true);
                });
                Log.Write((LogCategory)IntDecoder.Decode(14), string.Concat(LocalizedStrings.Get(642), Path.GetFileName(path), LocalizedStrings.Get(613)));
                result = true;
            }
            finally
            {
                IsBusy = false;
            }
            return result;
        }

        public void Stop()
        {
            IsBusy = false;
        }
    }
}
