/*
 * Turns a magic option's group string into display text. GetLocalizedGroupName strips the group
 * down to a short key, maps a few keys to Korean labels and passes the result through
 * Localization(). FormatGroupMessage matches the whole group string against known effect codes and
 * builds a bracketed Korean label with the magic id. The two methods share no state and do not
 * call each other.
 */
using vBot.Core.Client.ReferenceObjects;

namespace vBot.Alchemy.Client.ReferenceObjects;

internal static class RefMagicOptExtensions
{
    /// <summary>
    /// Reduces Group to a short key and returns its localized category name. A null Group yields
    /// the localized form of "Unknown".
    /// </summary>
    public static string GetLocalizedGroupName(this RefMagicOpt magicOption)
    {
        var group = magicOption.Group;
        // Example: "MAGIC_GROUP_Damage" becomes "_Damage" and then "Damage". Because every
        // underscore is removed, any other group such as "BUFF_CC_MATK_UP" collapses to
        // "BUFFCCMATKUP". A null Group stays null through ?. so the next line can default it.
        var groupCategory = group?.Replace("MAGIC_GROUP_", "_").Replace("_", "");

        groupCategory ??= "Unknown";

        // Matching is exact and case-sensitive, so only these six keys get Korean labels; any
        // other key, including "Unknown", passes through unchanged.
        var category =
            groupCategory switch
            {
                "Absorb" => "흡수 효과",
                "CC" => "군중 제어",
                "Damage" => "피해",
                "Enhance" => "강화",
                "Resist" => "저항",
                "Restore" => "회복",
                _ => groupCategory,
            };

        // Localization() is applied to both the mapped labels and the pass-through keys.
        return category.Localization();
    }

    /// <summary>
    /// Unlike GetLocalizedGroupName, this matches the full Group string with no stripping. magicId
    /// is used only inside the returned text.
    /// </summary>
    public static string FormatGroupMessage(this RefMagicOpt magicOption, uint magicId)
    {
        // A null option or null group is handled here before the switch, so the fallback at the
        // end never returns null.
        if (magicOption == null || magicOption.Group == null)
            return $"Unknown Magic ID: {magicId}";

        // Several codes share one label through stacked case labels. Most results are two lines: a
        // bracketed label, then the id with a category tag in parentheses.
        switch (magicOption.Group)
        {
            case "BUFF_CC_MATK_UP":
            case "BUFF_CC_PATK_UP":
            case "BUFF_SBP":
            {
                // The verbatim string embeds the source file's own line break between the label
                // line and the Id line.
                return
$@"[마법 공격력 증가]
Id: {magicId} (버프)";
            }

            case "BUFF_CC_HIT_RATE_UP":
            case "BUFF_CC_DETECT_STEALTH":
            case "BUFF_MOVABLE_FORCE":
            {
                return
$@"[마법 명중률 증가]
Id: {magicId} (버프)";
            }

            case "BUFF_RESTORE_HP":
            case "EH_H":
            {
                return
$@"[마법 생명력 회복]
Id: {magicId} (회복)";
            }

            // This code and the two jump codes omit the parenthesised tag.
            case "BUFF_SPEED_UP":
            {
                return
$@"[마법 이동속도 증가]
Id: {magicId}";
            }

            case "BUFF_RESTORE_MP":
            {
                return
$@"[마법 마나 회복]
Id: {magicId} (회복)";
            }

            case "BUFF_FACTOR_HP_MAX":
            case "BUFF_VIRTUAL_HP":
            {
                return
$@"[마법 생명력 최대 증가]
Id: {magicId} (회복)";
            }

            case "BUFF_FACTOR_MP_MAX":
            case "EH_I":
            {
                return
$@"[마법 마나 최대 증가]
Id: {magicId} (회복)";
            }

            case "BUFF_RBP":
            {
                return
$@"[마법 방어력 증가]
Id: {magicId} (저항)";
            }

            case "BUFF_CC_PATK_RESIST_UP":
            {
                return
$@"[마법 물리방어력 증가]
Id: {magicId} (저항)";
            }

            case "BUFF_MATK_RESIST":
            {
                return
$@"[마법 마법방어력 증가]
Id: {magicId} (저항)";
            }

            case "BUFF_CC_RESIST_ALL":
            {
                return
$@"[마법 저항력 증가]
Id: {magicId} (저항)";
            }

            case "ABSORB_HP_D":
            {
                return
$@"[마법 생명력 흡수]
Id: {magicId} (흡수)";
            }

            case "ABSORB_MP":
            {
                return
$@"[마법 마나 흡수]
Id: {magicId} (흡수)";
            }

            case "ABSORB_HP_M":
            {
                return
$@"[마법 근접 피해]
Id: {magicId} (흡수)";
            }

            case "BUFF_ABSORB_HP":
            {
                return
$@"[마법 피해 흡수]
Id: {magicId} (흡수)";
            }

            case "CC_DIZZY":
            case "CC_FREEZE":
            case "CC_CURSE":
            case "CC_STUN":
            {
                return
$@"[마법 군중 제어]
Id: {magicId} (상태이상)";
            }

            case "EH_D":
            case "BUFF_DAMAGE_UP":
            {
                return
$@"[마법 피해량 증가]
Id: {magicId} (버프)";
            }

            case "BUFF_CC_EVADE_UP":
            case "BUFF_CC_MATK_ABSORB":
            {
                return
$@"[마법 회피율 증가]
Id: {magicId} (버프)";
            }

            case "BUFF_JUMP":
            case "BUFF_JUMP_M":
            {
                return
$@"[마법 도약]
Id: {magicId}";
            }

            case "BUFF_NOT_DAMAGED":
            {
                // This is the only listed code whose message has no Id line and ignores magicId.
                return "[매직 타워시스템 쉐어유저]";
            }

            case "BUFF_REGEN_HP":
            {
                return
$@"[마법 생명력 재생]
Id: {magicId} (회복)";
            }

            case "BUFF_RST":
            {
                return
$@"[마법 상태이상 저항]
Id: {magicId} (저항)";
            }

            case "BUFF_RESIST_FIRE":
            {
                return
$@"[마법 화염 저항]
Id: {magicId} (저항)";
            }

            case "BUFF_RESIST_COLD":
            {
                return
$@"[마법 냉기 저항]
Id: {magicId} (저항)";
            }

            case "BUFF_RESIST_LIGHTNING":
            {
                return
$@"[마법 번개 저항]
Id: {magicId} (저항)";
            }

            case "BUFF_RESIST_POISON":
            {
                return
$@"[마법 독 저항]
Id: {magicId} (저항)";
            }

            case "BUFF_INVALIDATE_DAMAGE":
            {
                return
$@"[마법 피해 무효]
Id: {magicId} (저항)";
            }

            case "BUFF_CC_STEALTH":
            {
                return
$@"[마법 은신]
Id: {magicId} (저항)";
            }
        }

        // Codes not listed fall through to here and are returned raw, untranslated and without the
        // id.
        return magicOption.Group;
    }
}
