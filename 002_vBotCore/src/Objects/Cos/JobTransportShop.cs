using vBot.Core.Client;
using vBot.Core.Components;
using vBot.Core.Network.Handler.Agent.Shop;

namespace vBot.Core.Objects.Cos;

/// <summary>
/// The trade run's shop requests (027 ShopTradeScripts) through the NPC shop of the open talk
/// (NPCShop): buy a good by its shop tab and slot, sell a stack. A refusal for lack of gold
/// (the shop's error 2) comes back as LowCoins with the character's gold. The requests name no
/// transport: the shop puts goods into and takes them from the character's inventory.
/// </summary>
public static class JobTransportShop
{
    private const ushort TooLittleGold = 2;

    public static ShopOperationResult BuyFromNPC(this JobTransport transport, ShopItemCategory category, byte slot, ushort amount) =>
        WithLowCoins(NPCShop.Buy((byte)category, slot, amount));

    /// <summary>Sells the whole stack; the owner is the character or transport whose item it is.</summary>
    public static ShopOperationResult SellItemToNPC(this InventoryItem item, uint ownerUniqueId) => WithLowCoins(NPCShop.Sell(item));

    private static ShopOperationResult WithLowCoins(ShopOperationResult result) =>
        result.Outcome == ShopOperationOutcome.ErrorServer && result.ErrorCode == TooLittleGold
            ? new ShopOperationResult(ShopOperationOutcome.LowCoins, result.ErrorCode, Game.Player?.Gold ?? 0)
            : result;
}
