/*
 * Helpers for party buffs built on reference mastery data and player config. It picks the
 * masteries in a fixed ID range, stores chosen skill IDs as one comma-separated config string,
 * checks IDs against the party block list, and builds a mastery icon path from the mastery's ID,
 * its name code and a global flag.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;

namespace vBot.Party.Components
{
    public static class SkillMasteryHelper
    {
        /// <summary>
        /// Type 1 gives IDs 513 to 518 and type 0 gives IDs 257 to 313, both in ascending ID order.
        /// Any other type, or missing reference data, gives an empty list rather than null.
        /// </summary>
        public static List<RefSkillMastery> GetSkillMasteries(byte type)
        {
            var refManager = Game.ReferenceManager;
            var masteryData = refManager?.SkillMasteryData;
            if (masteryData == null)
                return new List<RefSkillMastery>();

            var masteries = Game.ReferenceManager.SkillMasteryData.Values.ToList();

            switch (type)
            {
                case 1:
                    return masteries
                        .Where(m => m.ID >= 513 && m.ID <= 518)
                        .OrderBy(m => m.ID)
                        .ToList();

                case 0:
                    return masteries
                        .Where(m => m.ID >= 257 && m.ID <= 313)
                        .OrderBy(m => m.ID)
                        .ToList();

                default:
                    return new List<RefSkillMastery>();
            }
        }

        /// <summary>
        /// Entries that do not parse as unsigned integers are dropped, so "12,,x,40" yields [12,
        /// 40]. A missing or empty setting yields an empty list.
        /// </summary>
        public static List<uint> GetSavedSkillIds()
        {
            string jsonStr = PlayerConfig.Get<string>("PartyAutoBuffsList", "");
            if (string.IsNullOrEmpty(jsonStr))
                return new List<uint>();

            return jsonStr.Split(',', StringSplitOptions.None)
                          .Where(s => uint.TryParse(s, out _))
                          .Select(uint.Parse)
                          .ToList();
        }

        /// <summary>
        /// This is the reverse of GetSavedSkillIds: [12, 40] is stored as "12,40", and an empty
        /// list is stored as "", which reads back as an empty list.
        /// </summary>
        public static void SaveSkillIds(List<uint> skills)
        {
            string result = string.Join(",", skills);
            PlayerConfig.Set("PartyAutoBuffsList", result);
        }

        /// <summary>
        /// An empty block list allows everything and returns true. Otherwise either ID being listed
        /// is enough for a match.
        /// </summary>
        public static bool ContainsEither(uint masteryId, uint globalID)
        {
            var blocks = Block.GetPartyBlocks();
            if (blocks.Count == 0)
                return true;

            return blocks.Contains(masteryId) || blocks.Contains(globalID);
        }

        public static string BuildMasteryIconPath(RefSkillMastery mastery, bool globalized = false)
        {
            if (mastery == null)
                return null;

            // A non-empty Icon from the reference data takes priority over the built path.
            if (mastery.Icon != null && !string.IsNullOrEmpty(mastery.Icon))
                return mastery.Icon;

            // If Icon is empty, ID 514 with globalized set gives
            // "icon/skill/ext/mastery_514_global.png". ID 260 whose name code contains "CODE_3"
            // gives "icon/skill/mastery_group_3.png".
            string resPath = mastery.ID >= 513 ? "icon/skill/ext" : "icon/skill";
            string mGroup = GetMasteryIconName(mastery);
            string mType = globalized ? "global" : "";

            string fileName = !string.IsNullOrEmpty(mType)
                ? $"{mGroup}_{mType}.png"
                : mGroup + ".png";

            return $"{resPath}/{fileName}";
        }

        private static string GetMasteryIconName(RefSkillMastery mastery)
        {
            if (mastery.ID == 513)
                return "mastery_513";
            if (mastery.ID == 514)
                return "mastery_514";
            if (mastery.ID == 515)
                return "mastery_515";
            if (mastery.ID == 516)
                return "mastery_516";
            if (mastery.ID == 517)
                return "mastery_517";
            if (mastery.ID == 518)
                return "mastery_518";

            // Name codes are tested in order and the first substring match wins. A null name code
            // counts as empty and falls through to "mastery_default".
            if (mastery.ID >= 257 && mastery.ID <= 313)
            {
                string nameCode = mastery.NameCode ?? "";

                if (nameCode.Contains("CODE_1"))
                    return "mastery_group_1";
                if (nameCode.Contains("CODE_2"))
                    return "mastery_group_2";
                if (nameCode.Contains("CODE_3"))
                    return "mastery_group_3";
                if (nameCode.Contains("CODE_4"))
                    return "mastery_group_4";
                if (nameCode.Contains("CODE_5"))
                    return "mastery_group_5";
                if (nameCode.Contains("CODE_6") || nameCode.Contains("CODE_7"))
                    return "mastery_group_6";
            }

            return "mastery_default";
        }
    }
}
