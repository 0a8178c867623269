/*
 * Script command that joins its arguments into one line of text and writes it to the log, marking
 * itself busy only while that write runs.
 */
namespace vBot.Default.Components
{
    using System.Collections.Generic;
    using vBot.Core;
    using vBot.Core.Components.Scripting;

    internal class EchoCommand : IScriptCommand
    {
        public string Name => LocalizedStrings.cwo(18214);

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            private set => _isBusy = value;
        }

        public Dictionary<string, string> Arguments => new Dictionary<string, string>
        {
            { LocalizedStrings.cwo(18870), LocalizedStrings.cwo(18828) },
        };

        public bool Execute(string[] args = null)
        {
            // Every argument from index 0 onward goes into the text, and no count check is made
            // first, so null or empty args are passed to the joiner as they are.
            var text = CommandArguments.JoinArgumentsFrom(args, 0);
            // Empty or blank text is replaced with a fixed localized message, so
            // the command always logs something and returns true.
            if (string.IsNullOrWhiteSpace(text))
                text = LocalizedStrings.cwo(18751);

            try
            {
                IsBusy = true;

                Log.Write((LogCategory)IntDecoder.cwu(14), text);
                return true;
            }
            finally
            {
                // The flag is cleared in finally, so an exception from the log write still leaves
                // the command idle.
                IsBusy = false;
            }
        }

        public void Stop() => IsBusy = false;
    }
}
