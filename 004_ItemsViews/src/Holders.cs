using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;

// The item view's helpers under made-up names: each forwards to what it stands for, or has the
// plainest body its callers need. LocalizedStrings and ConstantSource are stand-ins for hidden
// tables: they hand back a value made from the id alone (the id as text, the id as the number).

namespace Items.Views
{
    internal static class LocalizedStrings { internal static string aqb(int id) => id.ToString(); }

    internal static class ConstantSource { internal static int aqh(int id) => id; }

    /// <summary>
    /// One item filter: type ids (0 matches any), or a predicate over the reference object.
    /// With AnyType set only TypeID1 is compared.
    /// </summary>
    internal sealed class TypeIdFilter
    {
        public byte TypeID1, TypeID2, TypeID3, TypeID4;
        public bool AnyType;
        public Predicate<RefObjCommon> Predicate;

        public bool Match(RefObjCommon obj)
        {
            if (Predicate != null)
                return Predicate(obj);
            if (TypeID1 != 0 && obj.TypeID1 != TypeID1)
                return false;
            if (AnyType)
                return true;
            return (TypeID2 == 0 || obj.TypeID2 == TypeID2) && (TypeID3 == 0 || obj.TypeID3 == TypeID3) && (TypeID4 == 0 || obj.TypeID4 == TypeID4);
        }
    }

    /// <summary>The predicates of the item categories, each built once.</summary>
    internal sealed class FilterDelegates
    {
        public static readonly FilterDelegates Default = new();
        public static Predicate<RefObjCommon> IsEtcGoldPredicate, IsRefItemPredicate, IsTalismanPredicate, IsTradeablePredicate;

        internal bool IsEtcGold(RefObjCommon obj) => obj is RefObjItem item && item.IsGold;
        internal bool IsRefItem(RefObjCommon obj) => obj is RefObjItem;
        internal bool IsTalisman(RefObjCommon obj) => obj is RefObjItem item && item.IsMagicCube;
        internal bool IsTradeable(RefObjCommon obj) => obj is RefObjItem item && item.IsTrading;
    }

    internal static class RefObjItemExtensions
    {
        /// <summary>The lowest of the item's set required levels; 0 when none is set.</summary>
        public static int MinReqLevel(this RefObjItem item) => ReqLevels(item).DefaultIfEmpty().Min();

        public static int MaxReqLevel(this RefObjItem item) => ReqLevels(item).DefaultIfEmpty().Max();

        private static IEnumerable<int> ReqLevels(RefObjItem item)
        {
            if (item.ReqLevelType1 != ObjectReqLevelType.None) yield return item.ReqLevel1;
            if (item.ReqLevelType2 != ObjectReqLevelType.None) yield return item.ReqLevel2;
            if (item.ReqLevelType3 != ObjectReqLevelType.None) yield return item.ReqLevel3;
            if (item.ReqLevelType4 != ObjectReqLevelType.None) yield return item.ReqLevel4;
        }
    }

    /// <summary>The inputs of one item query, run on a worker thread.</summary>
    internal sealed class ObjectLoadState
    {
        public int sortMode;
        public List<TypeIdFilter> typeFilters;
        public ObjectGender gender;
        public byte typeId1, typeId2;
        public bool exactMatch;
        public string codeName;

        /// <summary>
        /// The reference items any filter matches, of the gender (Both: any), of a degree between
        /// typeId1 and typeId2 (0: any), whose name or code name holds codeName (exactMatch: equals
        /// the code name).
        /// </summary>
        public List<RefObjItem> Execute()
        {
            var items = ReferenceManager.ReferenceManagerInstance?.GetRefItems() ?? Enumerable.Empty<RefObjItem>();
            var result = items.Where(i => typeFilters.Any(f => f.Match(i))
                    && (gender == ObjectGender.Both || i.ReqGender == (byte)ObjectGender.Both || i.ReqGender == (byte)gender)
                    && (typeId1 == 0 || (i.Degree >= typeId1 && i.Degree <= typeId2))
                    && MatchesName(i))
                .ToList();
            return HashLoadState.Sort(result, sortMode);
        }

        private bool MatchesName(RefObjItem item)
        {
            if (string.IsNullOrEmpty(codeName))
                return true;
            if (exactMatch)
                return string.Equals(item.CodeName, codeName, StringComparison.OrdinalIgnoreCase);
            return item.CodeName.IndexOf(codeName, StringComparison.OrdinalIgnoreCase) >= 0
                || item.GetRealName().IndexOf(codeName, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    /// <summary>The items of a set of saved code names.</summary>
    internal sealed class HashLoadState
    {
        public HashSet<string> codeNames;

        public List<RefObjItem> GetSortedItems()
        {
            var references = ReferenceManager.ReferenceManagerInstance;
            return Sort(codeNames.Select(c => references?.GetRefItem(c)).Where(i => i != null).ToList(), 0);
        }

        /// <summary>Sort mode 1: by name; any other: by required level, then name.</summary>
        internal static List<RefObjItem> Sort(List<RefObjItem> items, int sortMode)
        {
            return sortMode == 1
                ? items.OrderBy(i => i.GetRealName(), StringComparer.CurrentCultureIgnoreCase).ToList()
                : items.OrderBy(i => i.ReqLevel1).ThenBy(i => i.GetRealName(), StringComparer.CurrentCultureIgnoreCase).ToList();
        }
    }

    /// <summary>The goods of a set of shops: (group name, good, row text, item code name).</summary>
    internal sealed class ShopLoadState
    {
        public bool includeAllTypes;
        public string nameFilter;
        public List<RefShopGroup> shopGroups;

        /// <summary>
        /// Goods whose package names no known item are left out unless includeAllTypes is set;
        /// a name filter keeps only the goods whose item name holds it.
        /// </summary>
        public List<(string, RefShopGood, string, string)> CollectShopGoods()
        {
            var result = new List<(string, RefShopGood, string, string)>();
            var references = ReferenceManager.ReferenceManagerInstance;
            if (references == null || shopGroups == null)
                return result;

            foreach (var group in shopGroups)
            {
                foreach (var good in references.GetShopGoods(group))
                {
                    var item = references.GetPackageItem(good.RefPackageItemCodeName)?.RefItem();
                    if (item == null && !includeAllTypes)
                        continue;

                    var text = item?.GetRealName(true) ?? good.RefPackageItemCodeName;
                    if (!string.IsNullOrEmpty(nameFilter) && text.IndexOf(nameFilter, StringComparison.OrdinalIgnoreCase) < 0)
                        continue;

                    result.Add((group.CodeName, good, text, item?.CodeName ?? good.RefPackageItemCodeName));
                }
            }

            return result;
        }
    }

    /// <summary>The item codes saved by Save (pairs code:checked) for the Load button.</summary>
    internal static class FilterPairSource
    {
        internal const string Key = "Items.Views.SavedItems";

        internal static IEnumerable<(string, bool)> bcz() => PlayerConfig.GetArray<string>(Key)
            .Select(p => p.Split(':'))
            .Select(p => (p[0], p.Length > 1 && bool.TryParse(p[1], out var flag) && flag));
    }

    internal static class NameSetSource { internal static IEnumerable<string> bdb() => Enumerable.Empty<string>(); }
    internal static class RaceNameSource { internal static IEnumerable<string> bdf() => Enumerable.Empty<string>(); }
    internal static class ClassNameSource { internal static IEnumerable<string> bdh() => Enumerable.Empty<string>(); }

    internal static class SharedSlot300 { internal static void ced(Main view, List<TypeIdFilter> filters, int level, int detail, int type) => filters.Add(new TypeIdFilter { Predicate = o => o is RefObjItem i && i.IsWeapon && (level == 0 || i.Degree == level) && (detail == 0 || i.TypeID4 == detail) && (type == 0 || i.TwoHanded == type - 1) }); }
    internal static class SharedSlot301 { internal static void cef(Main view, List<TypeIdFilter> filters, int level) => filters.Add(new TypeIdFilter { Predicate = o => o is RefObjItem i && i.IsArmor && (level == 0 || i.Degree == level) }); }
    internal static class SharedSlot302 { internal static void ceh(Main view, List<TypeIdFilter> filters, int level) => filters.Add(new TypeIdFilter { Predicate = o => o is RefObjItem i && i.IsShield && (level == 0 || i.Degree == level) }); }
    internal static class SharedSlot303 { internal static void cej(Main view, List<TypeIdFilter> filters, int level) => filters.Add(new TypeIdFilter { Predicate = o => o is RefObjItem i && i.IsAccessory && (level == 0 || i.Degree == level) }); }

    // The item options as the rest of the program reads them, set from the view's settings.
    internal static class SharedSlot104 { internal static bool Value; internal static void bpb(bool value) => Value = value; }
    internal static class SharedSlot105 { internal static bool Value; internal static void bpd(bool value) => Value = value; }
    internal static class SharedSlot106 { internal static bool Value; internal static void bpf(bool value) => Value = value; }
    internal static class SharedSlot107 { internal static bool Value; internal static void bph(bool value) => Value = value; }
    internal static class SharedSlot108 { internal static bool Value; internal static void bpj(bool value) => Value = value; }
    internal static class SharedSlot109 { internal static bool Value; internal static void bpl(bool value) => Value = value; }
    internal static class SharedSlot110 { internal static bool Value; internal static void bpn(bool value) => Value = value; }
    internal static class SharedSlot111 { internal static bool Value; internal static void bpp(bool value) => Value = value; }
    internal static class SharedSlot112 { internal static bool Value; internal static void bpr(bool value) => Value = value; }
    internal static class SharedSlot113 { internal static bool Value; internal static void bpt(bool value) => Value = value; }
    internal static class SharedSlot116 { internal static ulong Value; internal static void bpz(ulong value) => Value = value; }
    internal static class SharedSlot117 { internal static ulong Value; internal static void bqb(ulong value) => Value = value; }
    internal static class SharedSlot118 { internal static ulong Value; internal static void bqd(ulong value) => Value = value; }
    internal static class SharedSlot119 { internal static int Value; internal static void bqf(int value) => Value = value; }
    internal static class SharedSlot120 { internal static int Value; internal static void bqh(int value) => Value = value; }
    internal static class SharedSlot256 { internal static void cat() { } }
    internal static class SharedSlot257 { internal static void cav() { } }
}
