using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Components;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Item;

namespace vBot.Alchemy;

/// <summary>
/// The server's alchemy answers (on each request's opcode + 0x4000, as the game-server stand-in
/// sends them: [1, action, type, result, slot, uint item id, plus, ulong attributes, byte count,
/// count x (uint magic option id, uint value)], result 1 succeeded, 0 failed, 2 destroyed; [1, 1] a
/// cancel; [2, ushort error]). Each one closes AlchemyManager's session,
/// sets the target item as the answer has it, and is fired as an event:
/// "OnAlchemySuccess"/"OnAlchemyFailed" (item before, item after, type), "OnAlchemyDestroyed"
/// (item, type), "OnAlchemyCanceled" (action, type), "OnAlchemyError" (error, type); then
/// "OnAlchemyFinished" (type), on which the manufacture run goes on.
/// </summary>
internal sealed class AlchemyAnswers(ushort request, AlchemyType kind) : IPacketHandler
{
    private static bool registered;

    public ushort Opcode => (ushort)(request + 0x4000);

    public PacketDestination Destination => PacketDestination.Client;

    /// <summary>The request opcodes are the core's (its number table; the stand-in reads the same).</summary>
    internal static void Register()
    {
        if (registered)
            return;
        registered = true;
        PacketManager.Register(new AlchemyAnswers((ushort)vBot.Core.ConstantProvider.ned(355), AlchemyType.Disjoin));
        PacketManager.Register(new AlchemyAnswers((ushort)vBot.Core.ConstantProvider.ned(357), AlchemyType.Elixir));
        PacketManager.Register(new AlchemyAnswers((ushort)vBot.Core.ConstantProvider.ned(361), AlchemyType.Manufacture));
        PacketManager.Register(new AlchemyAnswers((ushort)vBot.Core.ConstantProvider.ned(364), AlchemyType.MagicStone));
    }

    public void Invoke(Packet packet)
    {
        Answer(packet);
        EventManager.FireEvent("OnAlchemyFinished", kind);
    }

    private void Answer(Packet packet)
    {
        if (packet.ReadByte() == 2)
        {
            AlchemyManager.Stop();
            EventManager.FireEvent("OnAlchemyError", packet.ReadUShort(), kind);
            return;
        }

        var action = (AlchemyAction)packet.ReadByte();
        if (action == AlchemyAction.Cancel)
        {
            AlchemyManager.Stop();
            EventManager.FireEvent("OnAlchemyCanceled", action, kind);
            return;
        }

        var type = (AlchemyType)packet.ReadByte();
        byte result = packet.ReadByte(), slot = packet.ReadByte();
        uint id = packet.ReadUInt();
        byte plus = packet.ReadByte();
        var inventory = Game.Player?.Inventory;
        // The session closes once the inventory shows the answer.
        if (inventory == null)
        {
            AlchemyManager.Stop();
            return;
        }
        var item = inventory.GetItemBySlot(slot);
        var before = item == null ? null : new InventoryItem { Slot = slot, ItemId = item.ItemId, Amount = item.Amount, OptLevel = item.OptLevel };
        if (result == 2)
        {
            inventory.UpdateAmount(slot, 0);
            AlchemyManager.Stop();
            EventManager.FireEvent("OnAlchemyDestroyed", before, type);
            return;
        }

        if (item == null)
            inventory.Add(item = new InventoryItem { Slot = slot, Amount = 1 });
        item.ItemId = id;
        item.OptLevel = plus;
        item.AttributeMagicOption = new ItemAttributesInfo { Value = packet.ReadULong() };
        item.MagicOptions = Enumerable.Range(0, packet.ReadByte()).Select(_ => new MagicOptionInfo { Id = packet.ReadUInt(), Value = packet.ReadUInt() }).ToList();
        AlchemyManager.Stop();
        EventManager.FireEvent(result == 1 ? "OnAlchemySuccess" : "OnAlchemyFailed", before, item, type);
    }
}
