using vBot.Core.Client;
using vBot.Core.Components;
using vBot.Core.Network;
using vBot.Core.Network.Handler.Agent.Shop;
using vBot.Core.Network.Protocol;

namespace vBot.Core.Objects.Cos;

/// <summary>
/// The trade run's shop requests (027 ShopTradeScripts) through the NPC shop of the open talk:
/// buy a good by its shop tab and slot into the job transport, sell a stack of the transport's.
/// Requests go out as 0x7034 item moves naming the transport: buy [19, uint transport, tab, slot,
/// u16 amount, uint npc], sell [20, uint transport, slot, u16 amount, uint npc]; the answers
/// [1, 19, uint transport, count, the new items] and [1, 20, uint transport, slot, u16 left] go to
/// the transport's inventory (ShopItemMoveHandler). A refusal for lack of gold (the shop's error 2)
/// comes back as LowCoins with the character's gold.
/// </summary>
public static class JobTransportShop
{
    public const byte BuyType = 19, SellType = 20;

    private const ushort TooLittleGold = 2;

    public static ShopOperationResult BuyFromNPC(this JobTransport transport, ShopItemCategory category, byte slot, ushort amount)
    {
        var packet = Request(BuyType, transport.UniqueId);
        packet.WriteByte((byte)category);
        packet.WriteByte(slot);
        packet.WriteUShort(amount);
        return Send(packet, BuyType);
    }

    /// <summary>Sells the whole stack of the transport (the owner) whose item it is.</summary>
    public static ShopOperationResult SellItemToNPC(this InventoryItem item, uint ownerUniqueId)
    {
        var packet = Request(SellType, ownerUniqueId);
        packet.WriteByte(item.Slot);
        packet.WriteUShort(item.Amount);
        return Send(packet, SellType);
    }

    private static Packet Request(byte type, uint transport)
    {
        var packet = new Packet(Opcodes.ItemMove);
        packet.WriteByte(type);
        packet.WriteUInt(transport);
        return packet;
    }

    private static ShopOperationResult Send(Packet packet, byte type)
    {
        packet.WriteUInt(Bot.Dialog.Npc?.UniqueId ?? NPCShop.Npc?.UniqueId ?? 0);
        var result = NPCShop.Send(packet, type);
        return result.Outcome == ShopOperationOutcome.ErrorServer && result.ErrorCode == TooLittleGold
            ? new ShopOperationResult(ShopOperationOutcome.LowCoins, result.ErrorCode, Game.Player?.Gold ?? 0)
            : result;
    }
}
