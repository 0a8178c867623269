using vBot.Core.Client.ReferenceObjects;
using GameEditor.PK2.PK2Structs;

namespace vBot.Core.Client.ReferenceDb
{
    /// <summary>Where the reference data comes from: the client's text files, loaded by ReferenceManager.</summary>
    public static class Provider
    {
        public static DataMode GetDataMode() => DataMode.TextData;
    }

    /// <summary>Look-ups of the shop tables in the loaded reference data (Game.ReferenceManager); null when a record is missing.</summary>
    public static class DataTable
    {
        public static RefShopGroup GetRefShopGroup(DataMode mode, string npcCodeName) => Game.ReferenceManager?.GetShopGroup(npcCodeName);

        public static List<RefShopGood> GetRefShopGoods(DataMode mode, RefShopGroup group) => Game.ReferenceManager?.GetShopGoods(group);

        public static RefPackageItemScrap GetRefPackageItemScrap(DataMode mode, string codeName) => Game.ReferenceManager?.GetPackageItem(codeName);

        public static RefObjItem GetRefItemScrap(DataMode mode, string codeName) => Game.ReferenceManager?.GetRefItem(codeName);
    }
}

namespace GameEditor.PK2.PK2Structs
{
    /// <summary>The form the reference data is read in.</summary>
    public enum DataMode
    {
        TextData
    }
}

namespace GameEditor.PK2
{
    public static class PK2Extension
    {
        /// <summary>
        /// The shop tab (the index of the good's group among the NPC's shop groups) the good is bought
        /// from; 255 when the NPC does not sell it.
        /// </summary>
        public static byte GetNpcShopCode(DataMode mode, string npcCodeName, RefShopGood good) => GetNpcShopCode(npcCodeName, good);

        public static byte GetNpcShopCode(string npcCodeName, RefShopGood good)
        {
            var groups = vBot.Core.Game.ReferenceManager?.GetShopGroups()
                .Where(g => string.Equals(g.NPCCodeName, npcCodeName, StringComparison.OrdinalIgnoreCase)).ToList();
            var tab = groups?.FindIndex(g => string.Equals(g.CodeName, good?.RefShopGroupCodeName, StringComparison.OrdinalIgnoreCase)) ?? -1;
            return tab < 0 ? byte.MaxValue : (byte)tab;
        }
    }
}
