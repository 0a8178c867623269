/*
 * Holds the shared auto-party manager and party matcher. Initialize creates each one only if it is
 * still null, so existing instances survive repeated calls, while options are reloaded on every
 * call.
 */
using vBot.Party.Bundle.AutoParty;
using vBot.Party.Bundle.PartyMatching;

namespace vBot.Party.Bundle
{
    static class PartyBootstrap
    {
        static AutoPartyManager _partyDataHelper;
        static PartyMatcher _partyMatching;

        public static AutoPartyManager AutoParty { get => _partyDataHelper; set => _partyDataHelper = value; }
        public static PartyMatcher PartyMatching { get => _partyMatching; set => _partyMatching = value; }

        public static void Initialize()
        {
            if (AutoParty is null)
                AutoParty = new AutoPartyManager();

            if (PartyMatching is null)
                PartyMatching = new PartyMatcher();

            AutoParty.LoadOptions();
        }
    }
}
