/*
 * Maps each ItemAttributeGroup value to a translation key taken from StringTable, then resolves
 * that key through SingletonHolder2682.zmh with the ReferenceManager instance. GetTranslation is
 * the public entry point, and the private helper only picks the key.
 */
using System;
using vBot.Core.Objects;

namespace vBot.Core.Extensions;

public static class AttributesInfoExtension
{
    public static string GetTranslation(this ItemAttributeGroup group)
    {
        // A group the helper does not handle throws before the lookup runs, so callers get an
        // ArgumentOutOfRangeException rather than a missing translation.
        return SingletonHolder2682.zmh(vBot.Core.Client.ReferenceManager.ReferenceManagerInstance, GetAttributeTranslationName(group));
    }

    private static string GetAttributeTranslationName(ItemAttributeGroup group)
    {
        string result;
        // Thirteen groups are mapped here, one key each. A new enum member needs its own case, or
        // it falls through to the default and throws.
        switch (group)
        {
            case ItemAttributeGroup.Durability:
                result = StringTable.ndx(11753);
                break;
            case ItemAttributeGroup.PhysicalSpecialize:
                result = StringTable.ndx(11379);
                break;
            case ItemAttributeGroup.MagicalSpecialize:
                result = StringTable.ndx(11337);
                break;
            case ItemAttributeGroup.HitRatio:
                result = StringTable.ndx(11413);
                break;
            case ItemAttributeGroup.PhysicalDamage:
                result = StringTable.ndx(11501);
                break;
            case ItemAttributeGroup.MagicalDamage:
                result = StringTable.ndx(11506);
                break;
            case ItemAttributeGroup.Critical:
                result = StringTable.ndx(11515);
                break;
            case ItemAttributeGroup.BlockRatio:
                result = StringTable.ndx(11466);
                break;
            case ItemAttributeGroup.EvasionRatio:
                result = StringTable.ndx(11485);
                break;
            case ItemAttributeGroup.PhysicalDefense:
                result = StringTable.ndx(12066);
                break;
            case ItemAttributeGroup.MagicalDefense:
                result = StringTable.ndx(12075);
                break;
            case ItemAttributeGroup.PhysicalAbsorbRatio:
                result = StringTable.ndx(12144);
                break;
            case ItemAttributeGroup.MagicalAbsorbRatio:
                result = StringTable.ndx(12153);
                break;
            default:
                // Values outside the listed cases end here, including arbitrary integers cast to
                // the enum.
                throw new ArgumentOutOfRangeException(StringTable.ndx(12110), group, StringTable.ndx(12104));
        }
        return result;
    }
}
