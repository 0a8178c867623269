/*
 * Groups integer field ids by record kind, with each nested static class holding the ids for one
 * kind of reference record. Numbers restart and overlap across classes: Common begins at 3, the
 * same value as Tables.NPCRef. An id therefore has meaning only together with its class. All
 * members are const ints, so callers compile the numbers in directly.
 */
namespace vBot.Core.Client
{
    /// <summary>
    /// Ids of the fields a record reads (<see cref="ReferenceParser.Read(int, out string)"/>). The
    /// parser reads the columns in order; the id only names the field being read.
    /// </summary>
    public static class ReferenceObjectFields
    {
        public static class General { public const int Service = 0; }

        public static class Database { public const int ID = 1, CodeName = 2; }

        public static class Tables { public const int NPCRef = 3; }

        public static class Common
        {
            /// <summary>
            /// These ids run without gaps from 3 to 21, and Character continues the count at 22 and
            /// 23, right after AssocFileIcon.
            /// </summary>
            public const int ObjName = 3, NameStrID = 4, TypeID1 = 5, TypeID2 = 6, TypeID3 = 7, TypeID4 = 8, Country = 9, Rarity = 10,
                ReqLevelType1 = 11, ReqLevel1 = 12, ReqLevelType2 = 13, ReqLevel2 = 14, ReqLevelType3 = 15, ReqLevel3 = 16,
                ReqLevelType4 = 17, ReqLevel4 = 18, Speed1 = 19, Speed2 = 20, AssocFileIcon = 21;
        }

        public static class Character { public const int Level = 22, MaxHealth = 23; }

        public static class Skill
        {
            /// <summary>
            /// Skill ids run from 2 through 23 in one unbroken sequence; GroupID takes 2, the same
            /// number as Database.CodeName.
            /// </summary>
            public const int GroupID = 2, Basic_Code = 3, Basic_Group = 4, Basic_Level = 5, Basic_Activity = 6, Basic_ChainCode = 7,
                Action_PreparingTime = 8, Action_CastingTime = 9, Action_ActionDuration = 10, Action_ReuseDelay = 11, Action_Overlap = 12,
                TargetGroup_Enemy_M = 13, TargetGroup_Enemy_P = 14, ReqCommon_Mastery1 = 15, ReqCommon_Mastery2 = 16,
                ReqCommon_MasteryLevel1 = 17, Consume_MP = 18, UI_SkillTab = 19, UI_SkillTabPos = 20, UI_IconFile = 21,
                UI_SkillName = 22, Params = 23;
        }

        public static class SkillMastery { public const int ID = 0, NameCode = 1, DescriptionID = 2, Icon = 3; }

        public static class SkillByItemOptLevel { public const int Link = 0, SkillID = 1; }

        public static class MagicOption { public const int Group = 2, Level = 3, MaxValue = 4, TypeID3 = 5, TypeID4 = 6; }

        /// <summary>
        /// Values are not unique within this class: PackageItemCodeName and RefItemCodeName are
        /// both 2, and NPCCodeName and SlotIndex are both 3. A read passed one of these ids cannot
        /// be told apart from its twin by the id alone.
        /// </summary>
        public static class Shop { public const int NPCCodeName = 3, GroupCodeName = 1, PackageItemCodeName = 2, RefItemCodeName = 2, SlotIndex = 3; }

        public static class Quest { public const int Level = 3, NameStrID = 4; }

        public static class Teleport
        {
            public const int AssocRefObjCodeName = 3, AssocRefObjId = 4, ZoneName = 5, GenRegionID = 6, GenPos_X = 7, GenPos_Y = 8, GenPos_Z = 9;
        }

        public static class TeleportLink
        {
            public const int OwnerTeleport = 1, TargetTeleport = 2, Fee = 3, Restrict1 = 4, Data1_1 = 5, Data1_2 = 6, Restrict2 = 7,
                Data2_1 = 8, Data2_2 = 9, Restrict3 = 10, Data3_1 = 11, Data3_2 = 12, Restrict4 = 13, Data4_1 = 14, Data4_2 = 15,
                Restrict5 = 16, Data5_1 = 17, Data5_2 = 18;
        }

        public static class TeleportBuilding
        {
            /// <summary>
            /// In value order the ids run Z=7, X=8, region=10, Y=12, skipping 9 and 11. In
            /// Teleport, by contrast, the positions run X, Y, Z as 7, 8, 9.
            /// </summary>
            public const int GenPos_Z = 7, GenPos_X = 8, GenRegionID = 10, GenPos_Y = 12, BCRadius = 16, FortressName = 18;
        }

        public static class RegionInfo { public const int X = 0, Y = 1, WorldX = 2, WorldZ = 3, WorldR = 4, WorldB = 5, RegionType = 6; }

        public static class Text { public const int Key = 1, Value = 2; }

        public static class Level { public const int Lvl = 0, Exp_C = 1; }
    }
}
