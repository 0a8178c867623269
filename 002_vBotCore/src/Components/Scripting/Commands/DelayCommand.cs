/*
 * Script command that parses its first argument with RadiusParser and blocks for that amount via
 * Throttle.Sleep, marking itself busy meanwhile.
 */
namespace vBot.Core.Components.Scripting.Commands
{
    class DelayCommand : IScriptCommand
    {
        public string Name => StringTable.Get(115407);
        public string Description => StringTable.Get(115400);
        public bool IsBusy { get; private set; }
        public Dictionary<string, string> Arguments => new()
        {
            { StringTable.Get(120629), StringTable.Get(120580) }
        };

        public bool Execute(string[] arguments = null)
        {
            if (arguments is null || arguments.Length == 0)
            {
                Logger3.Error(StringTable.Get(120686));

                return false;
            }

            var delay = 0;

            try
            {
                IsBusy = true;

                Logger.Log(LogCategory.Script, StringTable.Get(120759));

                // If parsing fails, the method returns false without sleeping, and the finally
                // still resets IsBusy.
                if (!RadiusParser.TryParse(arguments[0], ref delay))
                {
                    return false;
                }

                // This blocks the calling thread; Stop only clears IsBusy and does not cut the
                // sleep short.
                Throttle.Sleep(delay);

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
