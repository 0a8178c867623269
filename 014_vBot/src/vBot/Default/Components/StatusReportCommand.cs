/*
 * Script command that logs a fixed message and then calls ada.eyy, reporting success once that
 * call returns.
 */
namespace vBot.Default.Components
{
    using System.Collections.Generic;
    using vBot.Core;
    using vBot.Core.Components.Scripting;

    internal class StatusReportCommand : IScriptCommand
    {
        public string Name => LocalizedStrings.cwo(17898);

        public string Description => LocalizedStrings.cwo(17869);

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            private set => _isBusy = value;
        }

        public Dictionary<string, string> Arguments => new Dictionary<string, string>();

        public bool Execute(string[] args = null)
        {
            try
            {
                IsBusy = true;

                Log.Write((LogCategory)IntDecoder.cwu(14), LocalizedStrings.cwo(28535));
                // If this call throws, the finally still clears the busy flag, and the exception
                // reaches the caller in place of a false result.
                ada.eyy();

                return true;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void Stop() => IsBusy = false;
    }
}
