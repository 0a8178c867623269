// Stand-in for a hidden string table whose values are not in the code: each entry hands back its
// own name as text.

namespace vBot.Core.Client
{
    /// <summary>
    /// Because nameof is evaluated at compile time, every entry is a true const. It can serve as a
    /// switch case label or an attribute argument, and it is copied into each place in this
    /// assembly that uses it. Distinct identifiers give distinct values, so no two entries compare
    /// equal and a switch over them has no duplicate labels.
    /// </summary>
    internal static class MagicStrings
    {
        /// <summary>
        /// Entries appear in ordinal order of their names. Renaming one also changes its value,
        /// because nameof follows the identifier, so any text stored or compared against the old
        /// value no longer matches.
        /// </summary>
        internal const string SkillIconCache_DefaultFile = nameof(SkillIconCache_DefaultFile);
        internal const string SkillIconCache_DevWarn = nameof(SkillIconCache_DevWarn);
        internal const string SkillIconCache_FileHeaderTextGeneric = nameof(SkillIconCache_FileHeaderTextGeneric);
        internal const string SkillIconCache_FilterBuff = nameof(SkillIconCache_FilterBuff);
        internal const string SkillIconCache_IconFolderPrefix = nameof(SkillIconCache_IconFolderPrefix);
        internal const string SkillIconCache_LangCategoryError = nameof(SkillIconCache_LangCategoryError);
        internal const string SkillIconCache_LangCategoryFile = nameof(SkillIconCache_LangCategoryFile);
        internal const string SkillIconCache_LangCategoryLog = nameof(SkillIconCache_LangCategoryLog);
        internal const string SkillIconCache_LangCategoryNonZeroIcons = nameof(SkillIconCache_LangCategoryNonZeroIcons);
        internal const string SkillIconCache_LoadCategoryError = nameof(SkillIconCache_LoadCategoryError);
        /// <summary>
        /// A key built by prepending this entry begins with "SkillIconCache_MASTERYImageKeyPrefix".
        /// That differs only in case from the start of mastery entries such as
        /// SkillIconCache_MasteryBlade, so an ordinal comparison keeps them apart and a
        /// case-insensitive one does not.
        /// </summary>
        internal const string SkillIconCache_MASTERYImageKeyPrefix = nameof(SkillIconCache_MASTERYImageKeyPrefix);
        internal const string SkillIconCache_MasteryAutoFilter = nameof(SkillIconCache_MasteryAutoFilter);
        /// <summary>
        /// Mastery entries come in pairs with a separate Display entry, such as MasteryBlade and
        /// MasteryBladeDisplay, whose values are different strings, so checking one against the
        /// other never matches. MasterySword is the only mastery entry here without such a pair.
        /// </summary>
        internal const string SkillIconCache_MasteryBlade = nameof(SkillIconCache_MasteryBlade);
        internal const string SkillIconCache_MasteryBladeDisplay = nameof(SkillIconCache_MasteryBladeDisplay);
        internal const string SkillIconCache_MasteryBow = nameof(SkillIconCache_MasteryBow);
        internal const string SkillIconCache_MasteryBowDisplay = nameof(SkillIconCache_MasteryBowDisplay);
        internal const string SkillIconCache_MasteryChineseFilter = nameof(SkillIconCache_MasteryChineseFilter);
        internal const string SkillIconCache_MasteryFallbackPrefix = nameof(SkillIconCache_MasteryFallbackPrefix);
        internal const string SkillIconCache_MasteryGlaive = nameof(SkillIconCache_MasteryGlaive);
        internal const string SkillIconCache_MasteryGlaiveDisplay = nameof(SkillIconCache_MasteryGlaiveDisplay);
        internal const string SkillIconCache_MasteryMagnus = nameof(SkillIconCache_MasteryMagnus);
        internal const string SkillIconCache_MasteryMagnusDisplay = nameof(SkillIconCache_MasteryMagnusDisplay);
        internal const string SkillIconCache_MasteryMasgum = nameof(SkillIconCache_MasteryMasgum);
        internal const string SkillIconCache_MasteryMasgumDisplay = nameof(SkillIconCache_MasteryMasgumDisplay);
        internal const string SkillIconCache_MasteryOri = nameof(SkillIconCache_MasteryOri);
        internal const string SkillIconCache_MasteryOriDisplay = nameof(SkillIconCache_MasteryOriDisplay);
        internal const string SkillIconCache_MasteryPetFilter = nameof(SkillIconCache_MasteryPetFilter);
        internal const string SkillIconCache_MasteryPoleArm = nameof(SkillIconCache_MasteryPoleArm);
        internal const string SkillIconCache_MasteryPoleArmDisplay = nameof(SkillIconCache_MasteryPoleArmDisplay);
        internal const string SkillIconCache_MasteryRapier = nameof(SkillIconCache_MasteryRapier);
        /// <summary>
        /// Rapier and RapierAlt hold different text, so a check against one of them never matches
        /// the other.
        /// </summary>
        internal const string SkillIconCache_MasteryRapierAlt = nameof(SkillIconCache_MasteryRapierAlt);
        internal const string SkillIconCache_MasteryRapierAltDisplay = nameof(SkillIconCache_MasteryRapierAltDisplay);
        internal const string SkillIconCache_MasteryRapierDisplay = nameof(SkillIconCache_MasteryRapierDisplay);
        internal const string SkillIconCache_MasteryShield = nameof(SkillIconCache_MasteryShield);
        internal const string SkillIconCache_MasteryShieldDisplay = nameof(SkillIconCache_MasteryShieldDisplay);
        internal const string SkillIconCache_MasterySword = nameof(SkillIconCache_MasterySword);
        internal const string SkillIconCache_MasteryTalisman = nameof(SkillIconCache_MasteryTalisman);
        internal const string SkillIconCache_MasteryTalismanDisplay = nameof(SkillIconCache_MasteryTalismanDisplay);
        internal const string SkillIconCache_MasteryTofu = nameof(SkillIconCache_MasteryTofu);
        internal const string SkillIconCache_MasteryTofuDisplay = nameof(SkillIconCache_MasteryTofuDisplay);
        internal const string SkillIconCache_MasteryTreeActive = nameof(SkillIconCache_MasteryTreeActive);
        internal const string SkillIconCache_MasteryTreeChineseNorm = nameof(SkillIconCache_MasteryTreeChineseNorm);
        internal const string SkillIconCache_MasteryTreeLog = nameof(SkillIconCache_MasteryTreeLog);
        internal const string SkillIconCache_MasteryTreeWarn = nameof(SkillIconCache_MasteryTreeWarn);
        internal const string SkillIconCache_MasteryTwoHanded = nameof(SkillIconCache_MasteryTwoHanded);
        internal const string SkillIconCache_MasteryTwoHandedDisplay = nameof(SkillIconCache_MasteryTwoHandedDisplay);
        /// <summary>
        /// Progress and ProgressSep are separate values; text joined with ProgressSep gets the
        /// whole string "SkillIconCache_ProgressSep" between its parts.
        /// </summary>
        internal const string SkillIconCache_Progress = nameof(SkillIconCache_Progress);
        internal const string SkillIconCache_ProgressSep = nameof(SkillIconCache_ProgressSep);
        internal const string SkillIconCache_SKILLImageKeyPrefix = nameof(SkillIconCache_SKILLImageKeyPrefix);
        internal const string SkillIconCache_SNPrefix = nameof(SkillIconCache_SNPrefix);
        internal const string SkillIconCache_TabUnknownLine = nameof(SkillIconCache_TabUnknownLine);
        internal const string SkillIconCache_TrunkMissing = nameof(SkillIconCache_TrunkMissing);
        /// <summary>
        /// Like the other prefix entries, its value is the full identifier, so any string built by
        /// prepending it begins with "SkillIconCache_UIRefPrefix".
        /// </summary>
        internal const string SkillIconCache_UIRefPrefix = nameof(SkillIconCache_UIRefPrefix);
    }
}
