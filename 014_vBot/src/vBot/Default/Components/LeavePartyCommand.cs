/*
 * Script command that takes the value returned by adn.ezw and, when it is not null, passes it to
 * ado.ezy, then logs a fixed message.
 */
namespace vBot.Default.Components
{
    using System.Collections.Generic;
    using vBot.Core;
    using vBot.Core.Components.Scripting;

    internal class LeavePartyCommand : IScriptCommand
    {
        public string Name => LocalizedStrings.cwo(17789);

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

                var party = adn.ezw();
                if (party != null)
                    ado.ezy(party);

                // The message is logged and true is returned whether or not the value was null, so
                // the result does not tell the two cases apart.
                Log.Write((LogCategory)IntDecoder.cwu(14), LocalizedStrings.cwo(20882));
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
