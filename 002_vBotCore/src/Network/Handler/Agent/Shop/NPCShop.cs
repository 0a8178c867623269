using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Components;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using JobTransportShop = vBot.Core.Objects.Cos.JobTransportShop;

namespace vBot.Core.Network.Handler.Agent.Shop;

/// <summary>
/// The NPC shop: open one (select the NPC, talk with the store option), buy a good by its tab and
/// slot, sell a stack, close. Requests go out as 0x7034 item moves: buy [8, tab, slot, u16 amount,
/// u32 npc], sell [9, slot, u16 amount, u32 npc]; the server answers 0xB034 [1, 8, count, the new
/// items (InventoryItem.FromPacket)] or [1, 9, slot, u16 amount left], or [2, u16 error], and sends
/// the new gold (Opcodes.Gold). The handlers below apply the answers to the inventory, so a talk
/// the game client opens itself is followed too.
/// </summary>
public static class NPCShop
{
    public const byte BuyType = 8, SellType = 9;

    /// <summary>The NPC whose talk is open (or being opened), or null.</summary>
    public static SpawnedNpc Npc { get; internal set; }

    internal static TalkOption Option { get; set; }

    /// <summary>True while a store talk is open.</summary>
    public static bool IsShopOpen { get; internal set; }

    /// <summary>True once the server confirmed the last purchase.</summary>
    public static bool IsPurchaseConfirmed { get; internal set; }

    /// <summary>The goods of the open shop, or null while none is open.</summary>
    public static List<RefShopGood> BuyGoods => IsShopOpen ? GetGoods(Npc) : null;

    /// <summary>The goods of every shop group the NPC keeps.</summary>
    public static List<RefShopGood> GetGoods(SpawnedNpc npc)
    {
        var refs = Game.ReferenceManager;
        var codeName = npc?.Record?.CodeName;
        if (refs == null || codeName == null)
            return new List<RefShopGood>();
        return refs.GetShopGroups().Where(g => string.Equals(g.NPCCodeName, codeName, StringComparison.OrdinalIgnoreCase))
            .SelectMany(refs.GetShopGoods).ToList();
    }

    /// <summary>The item a good sells, or null.</summary>
    public static RefObjItem GetItem(RefShopGood good) => Game.ReferenceManager?.GetPackageItem(good?.RefPackageItemCodeName)?.RefItem();

    /// <summary>Selects the NPC and opens its store; true when the server agreed within 5 s.</summary>
    public static bool Open(SpawnedNpc npc)
    {
        if (npc == null)
            return false;
        if (IsShopOpen && Npc?.UniqueId == npc.UniqueId)
            return true;
        if (Game.SelectedEntity?.UniqueId != npc.UniqueId)
            Game.SelectEntity(npc);
        var answer = new AwaitCallback(p => p.ReadByte() == 1 ? AwaitCallbackResult.Success : AwaitCallbackResult.Fail, Opcodes.NpcTalkResponse);
        PacketManager.RegisterCallback(answer);
        // The bot's own requests do not pass the request handler below.
        (Npc, Option, IsShopOpen) = (npc, TalkOption.Store, false);
        Game.BeginTalk(npc.UniqueId, TalkOption.Store);
        answer.AwaitResponse(5000);
        return IsShopOpen;
    }

    /// <summary>Buys amount pieces of the good (tab and slot in the open NPC's shop); waits up to 5 s for the answer.</summary>
    public static ShopOperationResult Buy(byte tab, byte slot, ushort amount, uint npcUniqueId = 0)
    {
        IsPurchaseConfirmed = false;
        var packet = new Packet(Opcodes.ItemMove);
        packet.WriteByte(BuyType);
        packet.WriteByte(tab);
        packet.WriteByte(slot);
        packet.WriteUShort(amount);
        packet.WriteUInt(npcUniqueId != 0 ? npcUniqueId : NpcId);
        return Send(packet, BuyType);
    }

    /// <summary>Buys a good of the open shop by its item's code name or name; does not wait for the answer (see IsPurchaseConfirmed).</summary>
    public static bool Buy(string item, ushort amount = 1)
    {
        IsPurchaseConfirmed = false;
        var goods = BuyGoods ?? new List<RefShopGood>();
        var good = goods.FirstOrDefault(g => string.Equals(GetItem(g)?.CodeName, item, StringComparison.OrdinalIgnoreCase)
            || string.Equals(GetItem(g)?.GetRealName(), item, StringComparison.OrdinalIgnoreCase));
        var tab = good == null ? byte.MaxValue : GameEditor.PK2.PK2Extension.GetNpcShopCode(Npc?.Record?.CodeName, good);
        if (tab == byte.MaxValue)
            return false;
        var packet = new Packet(Opcodes.ItemMove);
        packet.WriteByte(BuyType);
        packet.WriteByte(tab);
        packet.WriteByte(good.SlotIndex);
        packet.WriteUShort(amount);
        packet.WriteUInt(NpcId);
        PacketManager.SendPacket(packet, PacketDestination.Server);
        return true;
    }

    /// <summary>Sells amount pieces (0: the whole stack) of an inventory item; waits up to 5 s for the answer.</summary>
    public static ShopOperationResult Sell(InventoryItem item, ushort amount = 0, uint npcUniqueId = 0)
    {
        if (item == null)
            return new ShopOperationResult(ShopOperationOutcome.NotSupported);
        var packet = new Packet(Opcodes.ItemMove);
        packet.WriteByte(SellType);
        packet.WriteByte(item.Slot);
        packet.WriteUShort(amount == 0 ? item.Amount : amount);
        packet.WriteUInt(npcUniqueId != 0 ? npcUniqueId : NpcId);
        return Send(packet, SellType);
    }

    /// <summary>Ends the talk with the NPC; true when the server confirmed within 5 s.</summary>
    public static bool Close()
    {
        if (Npc == null)
            return true;
        var answer = new AwaitCallback(p => p.ReadByte() == 1 ? AwaitCallbackResult.Success : AwaitCallbackResult.Fail, Opcodes.NpcTalkEndResponse);
        PacketManager.RegisterCallback(answer);
        Game.EndTalk(Npc.UniqueId);
        return answer.AwaitResponse(5000) == AwaitCallbackResult.Success;
    }

    private static uint NpcId => Npc?.UniqueId ?? Game.SelectedEntity?.UniqueId ?? 0;

    internal static ShopOperationResult Send(Packet packet, byte type)
    {
        ushort error = 0;
        var answer = new AwaitCallback(p =>
        {
            var result = p.ReadByte();
            if (result == 1)
                return p.ReadByte() == type ? AwaitCallbackResult.Success : AwaitCallbackResult.None;
            error = p.Remaining >= 2 ? p.ReadUShort() : (ushort)0;
            return AwaitCallbackResult.Fail;
        }, Opcodes.ItemMoveResponse);
        PacketManager.SendPacket(packet, PacketDestination.Server, answer);
        return answer.AwaitResponse(5000) switch
        {
            AwaitCallbackResult.Success => new ShopOperationResult(ShopOperationOutcome.OkServer),
            AwaitCallbackResult.Fail => new ShopOperationResult(ShopOperationOutcome.ErrorServer, error),
            _ => new ShopOperationResult(ShopOperationOutcome.NotSupported)
        };
    }

    internal static void Reset()
    {
        Npc = null;
        IsShopOpen = false;
    }
}

/// <summary>A talk request (to the server): the NPC and option are kept until the answer.</summary>
internal class NpcTalkRequestHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.NpcTalk;
    public PacketDestination Destination => PacketDestination.Server;

    public void Invoke(Packet packet)
    {
        SpawnManager.TryGetEntity<SpawnedNpc>(packet.ReadUInt(), out var npc);
        NPCShop.Npc = npc;
        NPCShop.Option = (TalkOption)packet.ReadByte();
        NPCShop.IsShopOpen = false;
    }
}

/// <summary>The answer to a talk: byte result; a store talk opens the shop.</summary>
internal class NpcTalkResponseHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.NpcTalkResponse;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        if (packet.ReadByte() != 1)
            NPCShop.Reset();
        else
            NPCShop.IsShopOpen = NPCShop.Option == TalkOption.Store && NPCShop.Npc != null;
    }
}

/// <summary>The answer to the end of a talk: byte result; 1 closes the shop.</summary>
internal class NpcTalkEndResponseHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.NpcTalkEndResponse;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        if (packet.ReadByte() == 1)
            NPCShop.Reset();
    }
}

/// <summary>A buy (the new items go into the inventory) or a sale (the slot keeps what is left).</summary>
internal class ShopItemMoveHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.ItemMoveResponse;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        var inventory = Game.Player?.Inventory;
        if (packet.ReadByte() != 1 || inventory == null)
            return;
        var type = packet.ReadByte();
        // A job transport's buy or sale names the transport: its own inventory changes.
        if (type is JobTransportShop.BuyType or JobTransportShop.SellType)
            inventory = Game.Player.JobTransport is { } transport && transport.UniqueId == packet.ReadUInt() ? transport.Inventory : null;
        switch (inventory == null ? 0 : type)
        {
            case NPCShop.BuyType or JobTransportShop.BuyType:
                for (int count = packet.ReadByte(); count > 0; count--)
                    inventory.Add(InventoryItem.FromPacket(packet));
                NPCShop.IsPurchaseConfirmed = true;
                break;
            case NPCShop.SellType or JobTransportShop.SellType:
                inventory.UpdateAmount(packet.ReadByte(), packet.ReadUShort());
                break;
        }
    }
}
