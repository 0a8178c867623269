using vBot.Core;

namespace vBot.Party.Bundle.PartyMatching
{
    /// <summary>Which masteries may join our party-matching entry (none listed: anyone).</summary>
    internal static class PartyRules
    {
        /// <summary>The allowed mastery ids, from the character's config.</summary>
        public static List<uint> GetAllowedIds() => PlayerConfig.GetArray<uint>("PartyMatching.AllowedMasteries", ',').ToList();

        /// <summary>True when either of the requester's two masteries is allowed.</summary>
        public static bool Check(uint firstMastery, uint secondMastery)
        {
            var ids = GetAllowedIds();
            return ids.Count == 0 || ids.Contains(firstMastery) || ids.Contains(secondMastery);
        }
    }
}
