/*
 * Runs one item-enhancement attempt at a time and reacts to the alchemy results. TryEnhance checks
 * the shared pickItem and the enhance gate, picks the first elixir and an optional powder stack,
 * logs the choice and hands three inventory slots to AlchemyManager.TryFuseElixir. The event
 * handlers flip the enhance gate: destruction and cancellation clear it, while resume and a
 * success of the expected type set it. A success also swaps pickItem.Item for the resulting item.
 * OnInventoryUpdated checks the slot and name stored by CaptureTargetItem against the live
 * inventory, and either stops the bot or re-enables enhancing.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;
using vBot.Core.Objects.Item;
using vBot.Alchemy.Bot;
using vBot.Alchemy.Extension;
using vBot.Alchemy.Views;

namespace vBot.Alchemy.Bundle.Enhance;

internal partial class AlchemyEnhancer : IBundleRunner, IDisposable
{
    /// <summary>
    /// The current enhancement setup: the item being enhanced (Item), its elixirs, the powder flag
    /// and the powder threshold. While it is null, TryEnhance only logs and returns.
    /// </summary>
    private EnhanceOptions? pickItem;

    /// <summary>
    /// Gate read by TryEnhance. The constructor, Start, OnResume, a matching success and
    /// OnInventoryUpdated set it; Stop, destruction and cancellation clear it.
    /// </summary>
    private bool enhance;

    private bool isWaitEnhanceItem;

    /// <summary>
    /// Candidate powder stacks; TryEnhance takes the first non-null entry whose Amount is above
    /// zero.
    /// </summary>
    private IEnumerable<InventoryItem>? originalMaterialItemList;

    /// <summary>
    /// Slot of pickItem.Item as recorded by CaptureTargetItem; OnInventoryUpdated reads the live
    /// item at this slot.
    /// </summary>
    private byte clickedSlot;

    /// <summary>
    /// Name recorded with clickedSlot; OnInventoryUpdated compares it with the name of the item now
    /// in that slot.
    /// </summary>
    private string itemName = string.Empty;

    /// <summary>
    /// Starts enabled, so TryEnhance can proceed as soon as pickItem is assigned.
    /// </summary>
    public AlchemyEnhancer()
    {
        this.Subscribe();
        enhance = true;
    }

    /// <summary>
    /// Clearing pickItem as well as the gate means a later TryEnhance still returns at its first
    /// check, even if OnResume sets enhance back to true.
    /// </summary>
    public void Stop()
    {
        enhance = false;
        pickItem = null;
        vBot.Core.Components.AlchemyManager.Stop();
    }

    public void Start()
    {
        enhance = true;
    }

    private void SubscribeEvents()
    {
        EventManager.SubscribeEvent(StringTable.dsv(22580), new Action<InventoryItem, AlchemyType>(OnAlchemyDestroyed));
        EventManager.SubscribeEvent(StringTable.dsv(23432), new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemyFailed));
        EventManager.SubscribeEvent(StringTable.dsv(23508), new Action(OnResume));
        EventManager.SubscribeEvent(StringTable.dsv(23520), new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemySucceeded));
        EventManager.SubscribeEvent(StringTable.dsv(23479), new Action<AlchemyAction, AlchemyType>(OnAlchemyCanceled));
        EventManager.SubscribeEvent(StringTable.dsv(23268), new Action(OnInventoryUpdated));
    }

    private void TryEnhance()
    {
        DefaultInterpolatedStringHandler handler;
        // Guard covering three preconditions: a pick exists, the gate is open and at least one
        // elixir is listed. It logs each value and returns without issuing any game action.
        if (pickItem == null || !enhance || !pickItem.Elixirs.Any())
        {
            handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(148), ConstantProvider.dtb(29));
            handler.AppendLiteral(StringTable.dsv(9397));
            handler.AppendFormatted(pickItem == null ? StringTable.dsv(9304) : StringTable.dsv(9309));
            handler.AppendLiteral(StringTable.dsv(9317));
            handler.AppendFormatted(enhance);
            handler.AppendLiteral(StringTable.dsv(9321));
            // The elixir count stays null when pickItem is null, so the log shows an empty value
            // instead of throwing.
            IEnumerable<InventoryItem>? items = pickItem == null ? null : pickItem.Elixirs;
            int? itemCount = items == null ? null : items.Count();
            handler.AppendFormatted(itemCount?.ToString());
            ChatLogger.Log(handler.ToStringAndClear());
            return;
        }
        // Only the first elixir is used, and its ItemId is looked up again in the live inventory;
        // an entry that is no longer held yields null and aborts the attempt.
        InventoryItem? target = Game.Player?.Inventory?.GetItem(pickItem.Elixirs.First().ItemId);
        if (target == null)
        {
            handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(131), 1);
            handler.AppendLiteral(StringTable.dsv(9339));
            handler.AppendFormatted(pickItem.Elixirs.First().ItemId);
            handler.AppendLiteral(StringTable.dsv(9260));
            ChatLogger.Log(handler.ToStringAndClear());
            return;
        }
        // A locked target is reported through an alert and no fuse is requested.
        if (target.State == InventoryItemState.Locked)
        {
            string messageKey = StringTable.dsv(10199);
            RefObjItem? definition = target?.Record;
            AlertService.Show(string.Concat(messageKey, definition == null ? null : definition?.GetName(false), StringTable.dsv(10127)));
            return;
        }
        // Powder is only looked for when UsePowder is set and a material list exists.
        InventoryItem? material = !pickItem.UsePowder || originalMaterialItemList == null
            ? null
            : originalMaterialItemList.FirstOrDefault(item => item != null && item.Amount > 0);
        // Starts at a sentinel slot value; the log below compares against the same
        // ConstantProvider value to print a placeholder when no powder is attached.
        byte materialSlot = (byte)ConstantProvider.dtb(6);
        // Powder is attached only once the item's current OptLevel has reached PowderThreshold.
        // With a threshold of 5, an item at level 4 fuses without powder and an item at level 5
        // fuses with it.
        if (material != null && pickItem.UsePowder && pickItem.Item.OptLevel >= pickItem.PowderThreshold)
        {
            materialSlot = material.Slot;
            handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(131), ConstantProvider.dtb(37));
            handler.AppendLiteral(StringTable.dsv(10152));
            RefObjItem? materialDefinition = material?.Record;
            handler.AppendFormatted(materialDefinition == null ? null : materialDefinition?.GetName(false));
            handler.AppendLiteral(StringTable.dsv(10076));
            handler.AppendFormatted(materialSlot);
            handler.AppendLiteral(StringTable.dsv(10085));
            handler.AppendFormatted(material.Amount);
            handler.AppendLiteral(StringTable.dsv(10105));
            RefObjItem? targetDefinition = target?.Record;
            handler.AppendFormatted(targetDefinition == null ? null : targetDefinition?.GetName(false));
            handler.AppendLiteral(StringTable.dsv(10076));
            handler.AppendFormatted(target.Slot);
            handler.AppendLiteral(StringTable.dsv(10085));
            handler.AppendFormatted(target.Amount);
            handler.AppendLiteral(StringTable.dsv(9984));
            ChatLogger.Log(handler.ToStringAndClear());
        }
        else
        {
            // Explains why no powder is used: below the threshold (both levels logged), powder
            // mode on but no stack left, or powder mode off.
            string reason;
            if (pickItem.UsePowder)
            {
                if (material != null)
                {
                    handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(15), 2);
                    handler.AppendLiteral(StringTable.dsv(9998));
                    handler.AppendFormatted(pickItem.Item.OptLevel);
                    handler.AppendLiteral(StringTable.dsv(10013));
                    handler.AppendFormatted(pickItem.PowderThreshold);
                    reason = handler.ToStringAndClear();
                }
                else
                {
                    reason = StringTable.dsv(10028);
                }
            }
            else
            {
                reason = StringTable.dsv(10042);
            }
            handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(122), ConstantProvider.dtb(30));
            handler.AppendLiteral(StringTable.dsv(9932));
            handler.AppendFormatted(reason);
            handler.AppendLiteral(StringTable.dsv(9973));
            RefObjItem? targetDefinition = target?.Record;
            handler.AppendFormatted(targetDefinition == null ? null : targetDefinition?.GetName(false));
            handler.AppendLiteral(StringTable.dsv(10076));
            handler.AppendFormatted(target.Slot);
            handler.AppendLiteral(StringTable.dsv(10085));
            handler.AppendFormatted(target.Amount);
            handler.AppendLiteral(StringTable.dsv(9977));
            ChatLogger.Log(handler.ToStringAndClear());
        }
        // The final log lists the enhanced item's slot, the elixir slot and either the material
        // slot or the placeholder.
        handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(129), ConstantProvider.dtb(29));
        handler.AppendLiteral(StringTable.dsv(9856));
        handler.AppendFormatted(pickItem.Item.Slot);
        handler.AppendLiteral(StringTable.dsv(9793));
        handler.AppendFormatted(target.Slot);
        handler.AppendLiteral(StringTable.dsv(9916));
        handler.AppendFormatted(materialSlot == ConstantProvider.dtb(6) ? StringTable.dsv(9810) : materialSlot.ToString());
        ChatLogger.Log(handler.ToStringAndClear());
        this.Capture();
        // The fuse request takes the enhanced item's slot, the elixir's slot and materialSlot,
        // which is still the sentinel when no powder was chosen.
        vBot.Core.Components.AlchemyManager.TryFuseElixir(pickItem.Item.Slot, target.Slot, materialSlot);
    }

    /// <summary>
    /// Only reopens the gate; pickItem is left as it is, so a cleared pick still blocks TryEnhance.
    /// </summary>
    private void OnResume()
    {
        enhance = true;
    }

    /// <summary>
    /// Logs the item's name, level and the alchemy type, each read null-safely, then closes the
    /// gate so no further attempt follows.
    /// </summary>
    private void OnAlchemyDestroyed(InventoryItem item, AlchemyType type)
    {
        DefaultInterpolatedStringHandler handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(123), ConstantProvider.dtb(29));
        handler.AppendLiteral(StringTable.dsv(8073));
        RefObjItem? definition = item == null ? null : item?.Record;
        handler.AppendFormatted(definition == null ? null : definition?.GetName(false));
        handler.AppendLiteral(StringTable.dsv(7942));
        handler.AppendLiteral(StringTable.dsv(7941));
        byte? level = item == null ? null : item.OptLevel;
        handler.AppendFormatted(level);
        handler.AppendLiteral(StringTable.dsv(7967));
        handler.AppendFormatted(type);
        handler.AppendLiteral(StringTable.dsv(7946));
        ChatLogger.Log(handler.ToStringAndClear());
        enhance = false;
    }

    private void OnAlchemySucceeded(InventoryItem previous, InventoryItem current, AlchemyType type)
    {
        DefaultInterpolatedStringHandler handler;
        // Successes whose type, compared as an int against a ConstantProvider value, does not
        // match are logged and ignored without changing any state.
        if ((int)type != ConstantProvider.dtb(29))
        {
            handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(123), 1);
            handler.AppendLiteral(StringTable.dsv(7838));
            handler.AppendFormatted(type);
            handler.AppendLiteral(StringTable.dsv(7750));
            ChatLogger.Log(handler.ToStringAndClear());
            return;
        }
        enhance = true;
        AlertService.Show(string.Concat(StringTable.dsv(7792), current?.Record?.GetName(false)));
        handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(39), ConstantProvider.dtb(28));
        handler.AppendLiteral(StringTable.dsv(7710));
        handler.AppendFormatted(current?.Record?.GetName(false));
        handler.AppendLiteral(StringTable.dsv(7797));
        handler.AppendLiteral(StringTable.dsv(7791));
        // previous may be null; its level and durability then print as a fixed placeholder text.
        string? previousLevelText = null;
        if (previous != null)
        {
            previousLevelText = previous.OptLevel.ToString();
        }
        handler.AppendFormatted(previousLevelText ?? StringTable.dsv(7740));
        handler.AppendLiteral(StringTable.dsv(7738));
        handler.AppendFormatted(current.OptLevel);
        handler.AppendLiteral(StringTable.dsv(6599));
        handler.AppendLiteral(StringTable.dsv(6609));
        string? previousValueText = null;
        if (previous != null)
        {
            previousValueText = previous.Durability.ToString();
        }
        handler.AppendFormatted(previousValueText ?? StringTable.dsv(7740));
        handler.AppendLiteral(StringTable.dsv(7738));
        handler.AppendFormatted(current.Durability);
        ChatLogger.Log(handler.ToStringAndClear());
        Main? view = Main.Instance;
        if (view != null)
        {
            view.LogBotStatus(current?.Record?.GetName(false), StringTable.dsv(6465));
        }
        // Without a previous item nothing can be compared, and pickItem.Item is not replaced.
        if (previous == null)
        {
            return;
        }
        // Later checks overwrite earlier ones, so only the last match is logged. Example: previous
        // level 3 with durability 50 and current level 0 with durability 40 first sets the
        // durability message, then the reset message, and only the reset message is logged.
        string message = string.Empty;
        if (current.Durability < previous.Durability)
        {
            message = StringFormatting.FormatOne(Language.GetString(StringTable.dsv(6300)), current.Durability);
        }
        if (previous.OptLevel > 0 && current.OptLevel == 0)
        {
            message = Language.GetString(StringTable.dsv(6213));
        }
        if (previous.OptLevel > 0 && previous.OptLevel < current.OptLevel)
        {
            // The difference is taken against pickItem.Item before it is replaced below.
            message = StringFormatting.FormatTwo(Language.GetString(StringTable.dsv(6249)), current.OptLevel, pickItem.Item.OptLevel - current.OptLevel);
        }
        if (!string.Equals(message, string.Empty))
        {
            ChatLogger.Log(message);
        }
        // Storing the new item makes the next TryEnhance use its OptLevel for the powder threshold
        // check and its slot for the fuse request.
        if (pickItem != null)
        {
            pickItem.Item = current;
        }
    }

    /// <summary>
    /// Closes the gate whatever the action or type.
    /// </summary>
    private void OnAlchemyCanceled(AlchemyAction action, AlchemyType type)
    {
        enhance = false;
    }

    private void OnInventoryUpdated()
    {
        // Acts only when BotSession.ebn() returns a state whose Phase is 0; otherwise the
        // inventory change is ignored.
        AlchemyBotState? state = BotSession.ebn();
        if (state == null || state.Phase != 0)
        {
            return;
        }
        Player? player = Game.Player;
        CharacterInventory? inventory = player == null ? null : player?.Inventory;
        InventoryItem? item = inventory == null ? null : inventory.GetItemBySlot(clickedSlot);
        DefaultInterpolatedStringHandler handler;
        // The captured slot is empty: the handler logs a message, fires an event and, if
        // Kernel.Bot exists, stops it through BotStopper.
        if (item == null)
        {
            int category = ConstantProvider.dtb(56);
            handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(149), 1);
            handler.AppendLiteral(StringTable.dsv(6173));
            handler.AppendFormatted(clickedSlot);
            handler.AppendLiteral(StringTable.dsv(7105));
            LogWriter.Write((LogCategory)category, handler.ToStringAndClear());
            EventManager.FireEvent(StringTable.dsv(7144), Array.Empty<object>());
            vBot.Core.Bot? bot = Kernel.Bot;
            if (bot == null)
            {
                return;
            }
            BotStopper.Stop(bot);
            return;
        }
        string name = item.Record?.GetName(false);
        // A different name in the captured slot makes that item the new pickItem.Item; a matching
        // name is only logged. Both paths then reopen the gate and clear isWaitEnhanceItem.
        if (!string.Equals(name, itemName))
        {
            handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(149), ConstantProvider.dtb(8));
            handler.AppendLiteral(StringTable.dsv(7161));
            handler.AppendFormatted(itemName);
            handler.AppendLiteral(StringTable.dsv(6991));
            handler.AppendFormatted(name);
            handler.AppendLiteral(StringTable.dsv(6977));
            ChatLogger.Log(handler.ToStringAndClear());
            pickItem.Item = item;
        }
        else
        {
            ChatLogger.Log(StringTable.dsv(6997));
        }
        enhance = true;
        isWaitEnhanceItem = false;
    }

    /// <summary>
    /// Records the slot and name of pickItem.Item. Without a pick it returns and leaves the
    /// previous values in place.
    /// </summary>
    private void CaptureTargetItem()
    {
        InventoryItem? item = pickItem == null ? null : pickItem.Item;
        if (item == null)
        {
            return;
        }
        clickedSlot = item.Slot;
        itemName = item.Record?.GetName(false);
    }

    /// <summary>
    /// Builds a one-line summary of id, level, durability, attribute option value and magic
    /// options, the options written as id:value pairs joined by a separator. A null item gives a
    /// fixed text, and missing or empty options give an empty segment.
    /// </summary>
    private static string DescribeItem(InventoryItem item)
    {
        if (item == null)
        {
            return StringTable.dsv(6936);
        }
        string options;
        if (item.MagicOptions != null && item.MagicOptions.Count != 0)
        {
            string separator = StringTable.dsv(6949);
            options = string.Join(separator, item.MagicOptions.Select(option => $"{option.Id}:{option.Value}"));
        }
        else
        {
            options = string.Empty;
        }
        DefaultInterpolatedStringHandler handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(34), ConstantProvider.dtb(28));
        handler.AppendLiteral(StringTable.dsv(6969));
        handler.AppendFormatted(item.ItemId);
        handler.AppendLiteral(StringTable.dsv(6947));
        handler.AppendFormatted(item.OptLevel);
        handler.AppendLiteral(StringTable.dsv(6975));
        handler.AppendFormatted(item.Durability);
        handler.AppendLiteral(StringTable.dsv(6965));
        handler.AppendFormatted(item.AttributeMagicOption?.Value.ToString());
        handler.AppendLiteral(StringTable.dsv(6957));
        handler.AppendFormatted(options);
        return handler.ToStringAndClear();
    }

    /// <summary>
    /// Removes six handlers, one for each callback registered in SubscribeEvents.
    /// </summary>
    public void Dispose()
    {
        EventManager.UnsubscribeEvent(StringTable.dsv(6853), new Action<InventoryItem, AlchemyType>(OnAlchemyDestroyed));
        EventManager.UnsubscribeEvent(StringTable.dsv(6864), new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemyFailed));
        EventManager.UnsubscribeEvent(StringTable.dsv(6881), new Action(OnResume));
        EventManager.UnsubscribeEvent(StringTable.dsv(6903), new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemySucceeded));
        EventManager.UnsubscribeEvent(StringTable.dsv(6791), new Action<AlchemyAction, AlchemyType>(OnAlchemyCanceled));
        EventManager.UnsubscribeEvent(StringTable.dsv(6793), new Action(OnInventoryUpdated));
    }
}
