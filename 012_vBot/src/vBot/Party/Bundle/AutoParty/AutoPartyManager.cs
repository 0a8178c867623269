using vBot.Core;

namespace vBot.Party.Bundle.AutoParty
{
    /// <summary>Which party invitations are accepted, as the view's options and accept list keep them in the character's config.</summary>
    internal class AutoPartyOptions
    {
        public bool AcceptAll { get; set; }

        public bool AcceptFromList { get; set; }

        public bool AcceptIfBotStopped { get; set; }

        /// <summary>The names whose invitations are accepted when AcceptFromList is on.</summary>
        public string[] AcceptList { get; set; } = new string[0];
    }

    internal class AutoPartyManager
    {
        public AutoPartyOptions Config { get; private set; } = new AutoPartyOptions();

        public void LoadOptions()
        {
            Config = new AutoPartyOptions
            {
                AcceptAll = PlayerConfig.Get<bool>(StringLookup.Get(34263), false),
                AcceptFromList = PlayerConfig.Get<bool>(StringLookup.Get(34283), false),
                AcceptIfBotStopped = PlayerConfig.Get<bool>(StringLookup.Get(34291), false),
                AcceptList = PlayerConfig.GetArray<string>(StringLookup.Get(33831), (char)ValueLookup.Get(33))
            };
        }
    }
}
