using vBot.Core;

namespace vBot.Party.Bundle.AutoParty
{
    /// <summary>Which party invitations are accepted, as the character's config holds them.</summary>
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
                AcceptAll = PlayerConfig.Get<bool>("Party.AcceptAll", false),
                AcceptFromList = PlayerConfig.Get<bool>("Party.AcceptFromList", false),
                AcceptIfBotStopped = PlayerConfig.Get<bool>("Party.AcceptIfBotStopped", false),
                AcceptList = PlayerConfig.GetArray<string>("Party.AcceptList", ',')
            };
        }
    }
}
