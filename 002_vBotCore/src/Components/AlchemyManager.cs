/*
 * Builds and sends alchemy request packets for magic stone, attribute stone and elixir fusions,
 * manufacturing and dismantling, after checking that each referenced inventory slot holds an item.
 * Each Try method either logs a warning and returns false without sending, or sends the locked
 * packet and returns true. Only TryDismantle opens a session: it records the item in
 * ActiveAlchemyItems, fires an event and calls StartTimer, which arms a one-shot timer. StopTimer,
 * Stop or the timer's elapsed handler close the session again. All state is static, so only one
 * session is tracked at a time.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Timer = System.Timers.Timer;
using vBot.Controls;
using vBot.Controls.UserFields.SmartFields;
using vBot.Core.Client.Account;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Components.Scripting.Framework;
using vBot.Core.Network;
using vBot.Core.Network.Handler.Agent.Action;
using vBot.Core.Network.Handler.Agent.Job;
using vBot.Core.Network.Handler.Agent.Party;
using vBot.Core.Objects;
using vBot.Core.Event;

namespace vBot.Core.Components;

public static class AlchemyManager
{
    /// <summary>
    /// StartTimer sets this to true and StopTimer sets it to false.
    /// </summary>
    public static bool IsFusing { get; internal set; } = false;
    /// <summary>
    /// Holds the items of the current session. Stop clears this same list object in place, while
    /// TryDismantle replaces it with a new list.
    /// </summary>
    public static List<InventoryItem> ActiveAlchemyItems { get; internal set; } = new List<InventoryItem>();

    /// <summary>
    /// A one-shot timer that StartTimer replaces on every call and StopTimer sets to null.
    /// </summary>
    private static Timer? _fusingTimer;
    /// <summary>
    /// StartTimer sets this and nothing resets it, so it stays default(DateTime) until the first
    /// session starts; the elapsed calculations report -1 in that case.
    /// </summary>
    private static DateTime _fusingStartedUtc;

    public static void Initialize()
    {
        Log.Notify("Alchemy Manager started.");
    }

    /// <summary>
    /// Call this after ActiveAlchemyItems is set, because it logs the session's items.
    /// </summary>
    internal static void StartTimer()
    {
        IsFusing = true;
        _fusingStartedUtc = DateTime.UtcNow;

        // Detect stuck fusing.
        _fusingTimer?.Dispose();
        // The old timer is disposed first so that a previous session's timer cannot fire into the
        // new one. AutoReset false makes the timer fire once, and it only runs after Start.
        _fusingTimer = new Timer(ValueSource.neg(9))
        {
            AutoReset = false,
            Enabled = false
        };
        _fusingTimer.Elapsed += FusingActionTimerElapsed;
        _fusingTimer.Start();

        // Null entries print as empty fields through the null-conditional operators instead of
        // throwing.
        string value = ((ActiveAlchemyItems == null || ActiveAlchemyItems.Count == 0)
            ? "none"
            : string.Join(", ", ActiveAlchemyItems.ConvertAll(i => $"slot={i?.Slot} id={i?.Id} name={i?.RefObjItem?.GetRealName()}")));
        Log.Notify($"Alchemy session opened. items=[{value}] timeout=25s");
    }

    // Revert alchemy states
    public static void Stop()
    {
        Log.Notify("Alchemy Manager stopped.");
        StopTimer();
        // The list is cleared in place, so any caller still holding a reference to it sees it
        // emptied.
        List<InventoryItem> activeAlchemyItems = ActiveAlchemyItems;
        if (activeAlchemyItems != null)
        {
            activeAlchemyItems.Clear();
        }
    }

    internal static void StopTimer()
    {
        // A session started 1500 ms ago gives 1500, and one never started gives -1. The start time
        // is kept after a session closes, so a later call measures from the last start.
        long num = ((_fusingStartedUtc != default(DateTime)) ? ((long)(DateTime.UtcNow - _fusingStartedUtc).TotalMilliseconds) : (-1L));
        bool flag = IsFusing;
        IsFusing = false;
        Timer? fusingTimer = _fusingTimer;
        if (fusingTimer != null)
        {
            fusingTimer.Dispose();
        }

        _fusingTimer = null;
        Log.Notify($"Alchemy session closed. wasFusing={flag} elapsedMs={num}");
    }

    public static void CancelPending()
    {
        Log.Notify("Canceling pending fusing.");
        Log.Notify(StringTable.ndx(18980));
        // Sends a one-byte body of 1 on the opcode from ValueSource.ned(357), the same argument
        // TryFuseElixir uses. It then resets state through Stop without waiting for any reply.
        Packet packet = PacketHandler.CreatePacket((ushort)ValueSource.ned(357));
        packet.WriteByte(1);
        packet.Lock();
        NetworkManager.SendPacket(packet);
        AlchemyManager.Stop();
    }

    /// <summary>
    /// A stoneId of 0, the default, skips the id check; any other value must equal the stone's Id.
    /// </summary>
    public static bool TryFuseMagicStone(byte targetSlot, byte stoneSlot, uint stoneId = 0u)
    {
        InventoryItem inventoryItem = ObjectManager.Self?.Inventory?.GetItemBySlot(targetSlot);
        InventoryItem inventoryItem2 = ObjectManager.Self?.Inventory?.GetItemBySlot(stoneSlot);
        if (inventoryItem == null || inventoryItem2 == null)
        {
            Log.Warn($"Failed to fuse: target item or stone was not found. targetSlot={targetSlot} stoneSlot={stoneSlot}");
            return false;
        }

        if (stoneId != 0 && inventoryItem2.Id != stoneId)
        {
            Log.Warn($"Failed to fuse: stone id mismatch. Expected {stoneId}, got {inventoryItem2.Id}");
            return false;
        }

        // The body is action, type, count 2, target slot, stone slot. This call neither sets
        // IsFusing nor starts the session timer.
        Packet packet = PacketHandler.CreatePacket((ushort)ValueSource.ned(364));
        packet.WriteByte((byte)AlchemyAction.Fuse);
        packet.WriteByte((byte)AlchemyType.MagicStone);
        packet.WriteByte(2);
        packet.WriteByte(targetSlot);
        packet.WriteByte(stoneSlot);
        packet.Lock();
        Log.Notify($"[TryFuseMagicStone] target=slot={targetSlot} item={inventoryItem.RefObjItem?.GetDisplayName()} stone=slot={stoneSlot} item={inventoryItem2.RefObjItem?.GetDisplayName()} id={inventoryItem2.Id}");
        NetworkManager.SendPacket(packet);
        // The locked packet is passed to SharedSlot414.wch after it has been sent.
        SharedSlot414.wch(packet);
        return true;
    }

    /// <summary>
    /// A powderSlot of 255 (byte.MaxValue) means no powder, so slot 255 can never be named as a
    /// powder slot.
    /// </summary>
    public static bool TryFuseElixir(byte targetSlot, byte elixirSlot, byte powderSlot = byte.MaxValue)
    {
        InventoryItem inventoryItem = ObjectManager.Self?.Inventory?.GetItemBySlot(targetSlot);
        InventoryItem inventoryItem2 = ObjectManager.Self?.Inventory?.GetItemBySlot(elixirSlot);
        InventoryItem inventoryItem3 = ((powderSlot != byte.MaxValue) ? ObjectManager.Self?.Inventory?.GetItemBySlot(powderSlot) : null);
        if (inventoryItem == null || inventoryItem2 == null)
        {
            Log.Warn($"Failed to fuse: target item or elixir was not found. targetSlot={targetSlot} elixirSlot={elixirSlot}");
            return false;
        }

        // If a powder slot is given explicitly and it is empty, the whole call fails rather than
        // fusing without powder.
        if (powderSlot != byte.MaxValue && inventoryItem3 == null)
        {
            Log.Warn($"Failed to fuse: no powder found in slot {powderSlot}");
            return false;
        }

        if (inventoryItem3 != null)
        {
            Log.Notify("[TryFuseElixir] " + $"elixir={inventoryItem2.RefObjItem?.GetDisplayName()} " + $"target={inventoryItem.RefObjItem?.GetDisplayName()} " + $"powder={inventoryItem3.RefObjItem?.GetDisplayName()}");
        }
        else
        {
            Log.Notify("[TryFuseElixir] " + $"elixir={inventoryItem2.RefObjItem?.GetDisplayName()} " + $"target={inventoryItem.RefObjItem?.GetDisplayName()}");
        }

        Packet packet = PacketHandler.CreatePacket((ushort)ValueSource.ned(357));
        packet.WriteByte((byte)AlchemyAction.Fuse);
        packet.WriteByte((byte)AlchemyType.Elixir);
        // The count byte matches the number of slots that follow. For example, target 13, elixir
        // 20 and powder 21 give Fuse, Elixir, 3, 13, 20, 21; without powder the count is 2 and the
        // body ends after 20.
        packet.WriteByte((byte)((inventoryItem3 == null) ? 2 : 3));
        packet.WriteByte(targetSlot);
        packet.WriteByte(elixirSlot);
        if (inventoryItem3 != null)
        {
            packet.WriteByte(powderSlot);
        }

        packet.Lock();
        Log.Notify($"[TryFuseElixir] target=slot={targetSlot} item={inventoryItem.RefObjItem?.GetDisplayName()} " + $"elixir=slot={elixirSlot} item={inventoryItem2.RefObjItem?.GetDisplayName()} id={inventoryItem2.Id} powder=" + ((powderSlot == byte.MaxValue) ? "none" : powderSlot.ToString()));
        NetworkManager.SendPacket(packet);
        SharedSlot414.wch(packet);
        return true;
    }

    /// <summary>
    /// Runs the same slot checks and builds the same two-slot body as TryFuseMagicStone, but has no
    /// stone id check.
    /// </summary>
    public static bool TryFuseAttributeStone(byte targetSlot, byte stoneSlot)
    {
        InventoryItem inventoryItem = ObjectManager.Self?.Inventory?.GetItemBySlot(targetSlot);
        InventoryItem inventoryItem2 = ObjectManager.Self?.Inventory?.GetItemBySlot(stoneSlot);
        if (inventoryItem == null || inventoryItem2 == null)
        {
            Log.Warn($"Failed to fuse: target item or stone was not found. targetSlot={targetSlot} stoneSlot={stoneSlot}");
            return false;
        }

        Packet packet = PacketHandler.CreatePacket((ushort)ValueSource.ned(364));
        packet.WriteByte((byte)AlchemyAction.Fuse);
        packet.WriteByte((byte)AlchemyType.AttributeStone);
        packet.WriteByte(2);
        packet.WriteByte(targetSlot);
        packet.WriteByte(stoneSlot);
        packet.Lock();
        Log.Notify($"[TryFuseAttributeStone] target=slot={targetSlot} item={inventoryItem.RefObjItem?.GetDisplayName()} stone=slot={stoneSlot} item={inventoryItem2.RefObjItem?.GetDisplayName()} id={inventoryItem2.Id}");
        NetworkManager.SendPacket(packet);
        SharedSlot414.wch(packet);
        return true;
    }

    /// <summary>
    /// Accepts 1 to 10 slots, and every slot must hold an item. Duplicate slots are not rejected
    /// and are written as given.
    /// </summary>
    public static bool TryManufacture(byte[]? materialSlots)
    {
        if (materialSlots == null || materialSlots.Length == 0)
        {
            Log.Warn("Failed to manufacture: material slot list cannot be empty.");
            return false;
        }

        if (materialSlots.Length > 10)
        {
            Log.Warn("Failed to manufacture: Sagacious can use at most 15 ingredients.");
            return false;
        }

        byte[] array = materialSlots;
        foreach (byte b in array)
        {
            if ((ObjectManager.Self?.Inventory?.GetItemBySlot(b)) == null)
            {
                Log.Warn($"Failed to manufacture: material item (slot {b}) was not found.");
                return false;
            }
        }

        LogCategory category = LogCategory.Alchemy;
        Logger.Write(category, $"[ManufactureSagacious] materials={materialSlots.Length}");

        Packet packet = PacketHandler.CreatePacket((ushort)ValueSource.ned(361));
        packet.WriteByte((byte)AlchemyAction.Fuse);
        packet.WriteByte((byte)AlchemyType.Manufacture);
        // The count byte comes first, then each slot in order; for example, [13, 14, 15] becomes
        // 3, 13, 14, 15. The length is at most 10, so the byte cast cannot overflow.
        packet.WriteByte((byte)materialSlots.Length);
        byte[] array2 = materialSlots;
        foreach (byte value in array2)
        {
            packet.WriteByte(value);
        }

        packet.Lock();
        Log.Notify($"Manufacturing: materialSlots=[{string.Join(",", materialSlots)}]");
        NetworkManager.SendPacket(packet);
        SharedSlot414.wch(packet);
        return true;
    }

    /// <summary>
    /// This is the only method here that opens a session. After sending, it replaces
    /// ActiveAlchemyItems with the single item, fires an event carrying Fuse and Disjoin, and calls
    /// StartTimer.
    /// </summary>
    public static bool TryDismantle(byte itemSlot)
    {
        InventoryItem inventoryItem = ObjectManager.Self?.Inventory?.GetItemBySlot(itemSlot);
        if (inventoryItem == null)
        {
            Log.Warn($"Failed to dismantle: item was not found in slot {itemSlot}.");
            return false;
        }

        LogCategory category = LogCategory.Alchemy;
        Logger.Write(category, $"[DismantleItem] item={inventoryItem.RefObjItem?.GetDisplayName()} slot={itemSlot}");

        Packet packet = PacketHandler.CreatePacket((ushort)ValueSource.ned(355));
        packet.WriteByte(1);
        packet.WriteByte(itemSlot);
        packet.Lock();
        Log.Notify($"Dismantling: slot={itemSlot} item={inventoryItem.RefObjItem?.GetDisplayName()} id={inventoryItem.Id}");
        NetworkManager.SendPacket(packet);

        // A new list is assigned instead of adding to the current one, so any earlier list object
        // is left unchanged.
        List<InventoryItem> list = new List<InventoryItem>(1);
        list.Add(inventoryItem);
        ActiveAlchemyItems = list;
        EventManager.FireEvent(StringTable.ndx(29793), new object[] { AlchemyAction.Fuse, AlchemyType.Disjoin });
        IsFusing = true;
        StartTimer();
        return true;
    }

    /// <summary>
    /// Runs on a thread-pool thread when nothing closed the session before the timer ran out. It
    /// logs the elapsed time and items, resets state through StopTimer and Stop, then fires an
    /// event with no arguments.
    /// </summary>
    private static void FusingActionTimerElapsed(object? sender, ElapsedEventArgs e)
    {
        long num = ((_fusingStartedUtc != default(DateTime)) ? ((long)(DateTime.UtcNow - _fusingStartedUtc).TotalMilliseconds) : (-1L));
        // The item text is built before Stop clears the list; built afterwards, it would always
        // read "none".
        string value = ((ActiveAlchemyItems == null || ActiveAlchemyItems.Count == 0)
            ? "none"
            : string.Join(", ", ActiveAlchemyItems.ConvertAll(i => $"slot={i?.Slot} id={i?.Id} name={i?.RefObjItem?.GetRealName()}")));
        Log.Notify($"{StringTable.ndx(29902)}{num}{StringTable.ndx(30540)}{value}{StringTable.ndx(30529)}");
        StopTimer();
        AlchemyManager.Stop();
        EventManager.FireEvent(StringTable.ndx(30576), Array.Empty<object>());
    }
}
