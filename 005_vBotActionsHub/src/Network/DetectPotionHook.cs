using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;

namespace vBot.ActionsHub.Network;

/// <summary>
/// The potions the hub tells apart: the reference ids of the HP, MP and all-round potions in the
/// loaded reference data. RegisterIdSets builds the sets again; the hub runs it when the
/// network or shopping plug-in changes its ignored items.
/// </summary>
public static class DetectPotionHook
{
    public static IReadOnlyCollection<uint> HpPotionIds { get; private set; } = new HashSet<uint>();

    public static IReadOnlyCollection<uint> MpPotionIds { get; private set; } = new HashSet<uint>();

    public static IReadOnlyCollection<uint> AllPotionIds { get; private set; } = new HashSet<uint>();

    public static void RegisterIdSets()
    {
        var potions = ReferenceManager.ReferenceManagerInstance?.GetRefItems().Where(i => i.IsPotion).ToList() ?? new List<RefObjItem>();
        HpPotionIds = new HashSet<uint>(potions.Where(i => i.IsHpPotion).Select(i => i.ID));
        MpPotionIds = new HashSet<uint>(potions.Where(i => i.IsMpPotion).Select(i => i.ID));
        AllPotionIds = new HashSet<uint>(potions.Where(i => i.IsAllPotion).Select(i => i.ID));
        Log.Debug($"[ActionsHub] Potion ids: {HpPotionIds.Count} HP, {MpPotionIds.Count} MP, {AllPotionIds.Count} all-round");
        IdSetsRegistered?.Invoke();
    }

    /// <summary>Raised after RegisterIdSets, for the hub's view.</summary>
    public static event Action IdSetsRegistered;
}
