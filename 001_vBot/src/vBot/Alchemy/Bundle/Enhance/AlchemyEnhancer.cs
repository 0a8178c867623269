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
    private EnhanceOptions? pickItem;

    /// <summary>
    /// Gate for TryEnhance. Cancel, destroy and Stop clear it; resume, success, the constructor and
    /// Start set it.
    /// </summary>
    private bool enhance;

    private bool isWaitEnhanceItem;

    /// <summary>
    /// Null means no material is ever chosen in TryEnhance.
    /// </summary>
    private IEnumerable<InventoryItem>? originalMaterialItemList;

    /// <summary>
    /// Slot read by OnInventoryUpdated; set only by CaptureTargetItem.
    /// </summary>
    private byte clickedSlot;

    private string itemName = string.Empty;

    public AlchemyEnhancer()
    {
        SingletonHolder513.hrt(this);
        enhance = true;
    }

    /// <summary>
    /// Clearing pickItem as well makes TryEnhance log and return until a new pick is set.
    /// </summary>
    public void Stop()
    {
        enhance = false;
        pickItem = null;
        SingletonHolder261.gyj();
    }

    public void Start()
    {
        enhance = true;
    }

    private void SubscribeEvents()
    {
        SingletonHolder174.grr(StringTable.dsv(22580), new Action<InventoryItem, AlchemyType>(OnAlchemyDestroyed));
        SingletonHolder174.grr(StringTable.dsv(23432), new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemyFailed));
        ClientEventHub.evz(StringTable.dsv(23508), new Action(OnResume));
        SingletonHolder174.grr(StringTable.dsv(23520), new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemySucceeded));
        SingletonHolder174.grr(StringTable.dsv(23479), new Action<AlchemyAction, AlchemyType>(OnAlchemyCanceled));
        ClientEventHub.evz(StringTable.dsv(23268), new Action(OnInventoryUpdated));
    }

    private void TryEnhance()
    {
        DefaultInterpolatedStringHandler handler;
        // Nothing is sent unless a pick exists, enhancing is on, and hrx(pickItem) yields at least
        // one entry. The log records which of these failed, with the item count left null when
        // there is no pick.
        if (pickItem == null || !enhance || !SingletonHolder515.hrx(pickItem).Any())
        {
            // The two constructor arguments only size the buffer, so the text does not depend on
            // them.
            handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(148), ConstantProvider.dtb(29));
            handler.AppendLiteral(StringTable.dsv(9397));
            handler.AppendFormatted(pickItem == null ? StringTable.dsv(9304) : StringTable.dsv(9309));
            handler.AppendLiteral(StringTable.dsv(9317));
            handler.AppendFormatted(enhance);
            handler.AppendLiteral(StringTable.dsv(9321));
            IEnumerable<InventoryItem>? items = pickItem == null ? null : SingletonHolder034.ggx(pickItem);
            int? itemCount = items == null ? null : items.Count();
            handler.AppendFormatted(SingletonHolder119.gnl(ref itemCount));
            ChatLogger.ebx(handler.ToStringAndClear());
            return;
        }
        InventoryItem? target = SingletonHolder285.haf(InventoryItemSource.eix(GameSession.eit()), ItemCountReader.epx(SingletonHolder515.hrx(pickItem).First()));
        if (target == null)
        {
            handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(131), 1);
            handler.AppendLiteral(StringTable.dsv(9339));
            handler.AppendFormatted(ItemCountReader.epx(SingletonHolder515.hrx(pickItem).First()));
            handler.AppendLiteral(StringTable.dsv(9260));
            ChatLogger.ebx(handler.ToStringAndClear());
            return;
        }
        // When this check holds, the user gets an alert and no attempt is made for this target.
        if (ItemStateChecker.esb(target))
        {
            string messageKey = StringTable.dsv(10199);
            RefObjItem? definition = ItemDefinitionLookup.ejd(target);
            AlertService.ezj(ConfirmationTextBuilder.eyx(messageKey, definition == null ? null : OptionFormatter.ejf(definition, false), StringTable.dsv(10127)));
            return;
        }
        // Material is only looked for in material mode with a stored list. It takes the first
        // non-null entry whose quantity is above zero, so used-up stacks are skipped, and it stays
        // null when none is left.
        InventoryItem? material = !MaterialModeChecker.fkj(pickItem) || originalMaterialItemList == null
            ? null
            : originalMaterialItemList.FirstOrDefault(item => item != null && ItemQuantityReader.ftu(item) > 0);
        // This starting value marks "no material". The log below compares against the same
        // ConstantProvider.dtb(6) value, and hal receives the slot unchanged, so both must stay in
        // step with this default.
        byte materialSlot = (byte)ConstantProvider.dtb(6);
        // A material slot is used only when a material exists and the value read from
        // hrv(pickItem) has reached fkl(pickItem). Otherwise the attempt goes ahead with the
        // no-material value and the else branch logs why.
        if (material != null && MaterialModeChecker.fkj(pickItem) && ItemByteReader.ejr(SingletonHolder514.hrv(pickItem)) >= TargetLevelReader.fkl(pickItem))
        {
            materialSlot = ItemKeys.erz(material);
            handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(131), ConstantProvider.dtb(37));
            handler.AppendLiteral(StringTable.dsv(10152));
            RefObjItem? materialDefinition = ItemDefinitionLookup.ejd(material);
            handler.AppendFormatted(materialDefinition == null ? null : OptionFormatter.ejf(materialDefinition, false));
            handler.AppendLiteral(StringTable.dsv(10076));
            handler.AppendFormatted(materialSlot);
            handler.AppendLiteral(StringTable.dsv(10085));
            handler.AppendFormatted(ItemQuantityReader.ftu(material));
            handler.AppendLiteral(StringTable.dsv(10105));
            RefObjItem? targetDefinition = ItemDefinitionLookup.ejd(target);
            handler.AppendFormatted(targetDefinition == null ? null : OptionFormatter.ejf(targetDefinition, false));
            handler.AppendLiteral(StringTable.dsv(10076));
            handler.AppendFormatted(ItemKeys.erz(target));
            handler.AppendLiteral(StringTable.dsv(10085));
            handler.AppendFormatted(ItemQuantityReader.ftu(target));
            handler.AppendLiteral(StringTable.dsv(9984));
            ChatLogger.ebx(handler.ToStringAndClear());
        }
        else
        {
            string reason;
            if (MaterialModeChecker.fkj(pickItem))
            {
                if (material != null)
                {
                    handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(15), 2);
                    handler.AppendLiteral(StringTable.dsv(9998));
                    handler.AppendFormatted(ItemByteReader.ejr(SingletonHolder514.hrv(pickItem)));
                    handler.AppendLiteral(StringTable.dsv(10013));
                    handler.AppendFormatted(TargetLevelReader.fkl(pickItem));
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
            RefObjItem? targetDefinition = ItemDefinitionLookup.ejd(target);
            handler.AppendFormatted(targetDefinition == null ? null : OptionFormatter.ejf(targetDefinition, false));
            handler.AppendLiteral(StringTable.dsv(10076));
            handler.AppendFormatted(ItemKeys.erz(target));
            handler.AppendLiteral(StringTable.dsv(10085));
            handler.AppendFormatted(ItemQuantityReader.ftu(target));
            handler.AppendLiteral(StringTable.dsv(9977));
            ChatLogger.ebx(handler.ToStringAndClear());
        }
        handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(129), ConstantProvider.dtb(29));
        handler.AppendLiteral(StringTable.dsv(9856));
        handler.AppendFormatted(ItemKeys.erz(SingletonHolder514.hrv(pickItem)));
        handler.AppendLiteral(StringTable.dsv(9793));
        handler.AppendFormatted(ItemKeys.erz(target));
        handler.AppendLiteral(StringTable.dsv(9916));
        handler.AppendFormatted(materialSlot == ConstantProvider.dtb(6) ? StringTable.dsv(9810) : SingletonHolder037.ghd(ref materialSlot));
        ChatLogger.ebx(handler.ToStringAndClear());
        // Everything is logged before hsb and hal run. hal gets the slot from hrv(pickItem), the
        // target's slot and the material slot, in that order.
        SingletonHolder517.hsb(this);
        SingletonHolder288.hal(ItemKeys.erz(SingletonHolder514.hrv(pickItem)), ItemKeys.erz(target), materialSlot);
    }

    private void OnResume()
    {
        enhance = true;
    }

    /// <summary>
    /// A destroyed item turns enhancing off; the item may be null, and the log then shows no name
    /// or level.
    /// </summary>
    private void OnAlchemyDestroyed(InventoryItem item, AlchemyType type)
    {
        DefaultInterpolatedStringHandler handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(123), ConstantProvider.dtb(29));
        handler.AppendLiteral(StringTable.dsv(8073));
        RefObjItem? definition = item == null ? null : ObjectCaster.fob(item);
        handler.AppendFormatted(definition == null ? null : OptionFormatter.ejf(definition, false));
        handler.AppendLiteral(StringTable.dsv(7942));
        handler.AppendLiteral(StringTable.dsv(7941));
        byte? level = item == null ? null : AttributeValueProvider.ftm(item);
        handler.AppendFormatted(level);
        handler.AppendLiteral(StringTable.dsv(7967));
        handler.AppendFormatted(type);
        handler.AppendLiteral(StringTable.dsv(7946));
        ChatLogger.ebx(handler.ToStringAndClear());
        enhance = false;
    }

    private void OnAlchemySucceeded(InventoryItem previous, InventoryItem current, AlchemyType type)
    {
        DefaultInterpolatedStringHandler handler;
        // Results of any other AlchemyType are only logged. The enhance flag is left as it was and
        // nothing else happens.
        if ((int)type != ConstantProvider.dtb(29))
        {
            handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(123), 1);
            handler.AppendLiteral(StringTable.dsv(7838));
            handler.AppendFormatted(type);
            handler.AppendLiteral(StringTable.dsv(7750));
            ChatLogger.ebx(handler.ToStringAndClear());
            return;
        }
        enhance = true;
        AlertService.ezj(AlertTextBuilder.exz(StringTable.dsv(7792), OptionFormatter.ejf(ItemDefinitionLookup.ejd(current), false)));
        handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(39), ConstantProvider.dtb(28));
        handler.AppendLiteral(StringTable.dsv(7710));
        handler.AppendFormatted(OptionFormatter.ejf(ItemDefinitionLookup.ejd(current), false));
        handler.AppendLiteral(StringTable.dsv(7797));
        handler.AppendLiteral(StringTable.dsv(7791));
        string? previousLevelText = null;
        if (previous != null)
        {
            byte previousLevel = AttributeValueProvider.ftm(previous);
            previousLevelText = SingletonHolder037.ghd(ref previousLevel);
        }
        handler.AppendFormatted(previousLevelText ?? StringTable.dsv(7740));
        handler.AppendLiteral(StringTable.dsv(7738));
        handler.AppendFormatted(ItemByteReader.ejr(current));
        handler.AppendLiteral(StringTable.dsv(6599));
        handler.AppendLiteral(StringTable.dsv(6609));
        string? previousValueText = null;
        if (previous != null)
        {
            uint previousValue = SingletonHolder503.hqz(previous);
            previousValueText = SingletonHolder112.gmx(ref previousValue);
        }
        handler.AppendFormatted(previousValueText ?? StringTable.dsv(7740));
        handler.AppendLiteral(StringTable.dsv(7738));
        handler.AppendFormatted(SingletonHolder510.hrn(current));
        ChatLogger.ebx(handler.ToStringAndClear());
        Main? view = ViewLocator.ebl();
        if (view != null)
        {
            SingletonHolder502.hqx(view, OptionFormatter.ejf(ItemDefinitionLookup.ejd(current), false), StringTable.dsv(6465));
        }
        // With no previous item the level and value are logged with placeholder text, and the
        // change message and the gin update are skipped.
        if (previous == null)
        {
            return;
        }
        string message = string.Empty;
        if (SingletonHolder510.hrn(current) < SingletonHolder510.hrn(previous))
        {
            message = StringFormatting.FormatOne(SingletonHolder177.grx(ClientAccess.ekf(), StringTable.dsv(6300)), SingletonHolder510.hrn(current));
        }
        if (ItemByteReader.ejr(previous) > 0 && ItemByteReader.ejr(current) == 0)
        {
            message = SingletonHolder177.grx(ClientAccess.ekf(), StringTable.dsv(6213));
        }
        // The three checks run in order and each match replaces the message, so a level rise wins
        // over a drop to zero, which wins over a lower value. A previous level of 0 never counts
        // as a rise. The second number is the gap to the level read from hrv(pickItem), e.g. 10
        // there and 7 now gives 3.
        if (ItemByteReader.ejr(previous) > 0 && ItemByteReader.ejr(previous) < ItemByteReader.ejr(current))
        {
            message = StringFormatting.FormatTwo(SingletonHolder177.grx(ClientAccess.ekf(), StringTable.dsv(6249)), ItemByteReader.ejr(current), ItemByteReader.ejr(SingletonHolder514.hrv(pickItem)) - ItemByteReader.ejr(current));
        }
        if (NameComparer.ewt(message, string.Empty))
        {
            ChatLogger.ebx(message);
        }
        if (pickItem != null)
        {
            SingletonHolder055.gin(pickItem, current);
        }
    }

    /// <summary>
    /// Any cancel turns enhancing off, whatever the action or type.
    /// </summary>
    private void OnAlchemyCanceled(AlchemyAction action, AlchemyType type)
    {
        enhance = false;
    }

    private void OnInventoryUpdated()
    {
        AlchemyBotState? state = BotSession.ebn();
        // Inventory updates are ignored unless a bot state exists and hrh reports 0.
        if (state == null || (int)SingletonHolder507.hrh(state) != 0)
        {
            return;
        }
        Player? player = GameSession.eit();
        CharacterInventory? inventory = player == null ? null : CharacterInventoryLocator.eiv(player);
        InventoryItem? item = inventory == null ? null : SingletonHolder245.gxd(inventory, clickedSlot);
        DefaultInterpolatedStringHandler handler;
        // An empty clickedSlot ends here: it logs, calls gsd, and hands the bot to gsb when one
        // exists. The enhance and isWaitEnhanceItem flags are left untouched on this path.
        if (item == null)
        {
            int category = ConstantProvider.dtb(56);
            handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(149), 1);
            handler.AppendLiteral(StringTable.dsv(6173));
            handler.AppendFormatted(clickedSlot);
            handler.AppendLiteral(StringTable.dsv(7105));
            LogWriter.eyn((LogCategory)category, handler.ToStringAndClear());
            SingletonHolder180.gsd(StringTable.dsv(7144), Array.Empty<object>());
            vBot.Core.Bot? bot = BotProvider.ebb();
            if (bot == null)
            {
                return;
            }
            SingletonHolder179.gsb(bot);
            return;
        }
        string name = SingletonHolder519.hsf(item);
        if (NameComparer.ewt(name, itemName))
        {
            handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(149), ConstantProvider.dtb(8));
            handler.AppendLiteral(StringTable.dsv(7161));
            handler.AppendFormatted(itemName);
            handler.AppendLiteral(StringTable.dsv(6991));
            handler.AppendFormatted(name);
            handler.AppendLiteral(StringTable.dsv(6977));
            ChatLogger.ebx(handler.ToStringAndClear());
            SingletonHolder055.gin(pickItem, item);
        }
        else
        {
            ChatLogger.ebx(StringTable.dsv(6997));
        }
        // Once the slot holds an item, enhancing is re-enabled and the wait flag is cleared,
        // whether or not the name check matched.
        enhance = true;
        isWaitEnhanceItem = false;
    }

    /// <summary>
    /// Records the slot and name that OnInventoryUpdated later checks. With no item the previous
    /// values stay, and clickedSlot is 0 until the first capture.
    /// </summary>
    private void CaptureTargetItem()
    {
        InventoryItem? item = pickItem == null ? null : SingletonHolder520.hsh(pickItem);
        if (item == null)
        {
            return;
        }
        clickedSlot = ItemKeys.erz(item);
        itemName = SingletonHolder519.hsf(item);
    }

    /// <summary>
    /// A null item gives a fixed text. Options are listed as "key:id" pairs only when the option
    /// list is non-null and hrl on it is not 0.
    /// </summary>
    private static string DescribeItem(InventoryItem item)
    {
        if (item == null)
        {
            return StringTable.dsv(6936);
        }
        string options;
        if (ItemOptionSource.fbt(item) != null && SingletonHolder509.hrl(ItemOptionSource.fbt(item)) != 0)
        {
            string separator = StringTable.dsv(6949);
            options = StringFormatter.ewp(separator, ItemOptionSource.fbt(item).Select(option => $"{OptionKeyReader.fbz(option)}:{OptionIds.fcd(option)}"));
        }
        else
        {
            options = string.Empty;
        }
        DefaultInterpolatedStringHandler handler = new DefaultInterpolatedStringHandler(ConstantProvider.dtb(34), ConstantProvider.dtb(28));
        handler.AppendLiteral(StringTable.dsv(6969));
        handler.AppendFormatted(ItemCountReader.epx(item));
        handler.AppendLiteral(StringTable.dsv(6947));
        handler.AppendFormatted(ItemByteReader.ejr(item));
        handler.AppendLiteral(StringTable.dsv(6975));
        handler.AppendFormatted(SingletonHolder510.hrn(item));
        handler.AppendLiteral(StringTable.dsv(6965));
        ItemAttributesInfo attributes = ItemAttributeReader.fcl(item);
        handler.AppendFormatted(SingletonHolder511.hrp(ref attributes));
        handler.AppendLiteral(StringTable.dsv(6957));
        handler.AppendFormatted(options);
        return handler.ToStringAndClear();
    }

    /// <summary>
    /// Each handler is built from the same method and instance as in SubscribeEvents, and such
    /// delegates compare equal. Keep this list and the subscriptions in step.
    /// </summary>
    public void Dispose()
    {
        SingletonHolder182.gsh(StringTable.dsv(6853), new Action<InventoryItem, AlchemyType>(OnAlchemyDestroyed));
        SingletonHolder182.gsh(StringTable.dsv(6864), new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemyFailed));
        SingletonHolder362.hgd(StringTable.dsv(6881), new Action(OnResume));
        SingletonHolder182.gsh(StringTable.dsv(6903), new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemySucceeded));
        SingletonHolder182.gsh(StringTable.dsv(6791), new Action<AlchemyAction, AlchemyType>(OnAlchemyCanceled));
        SingletonHolder362.hgd(StringTable.dsv(6793), new Action(OnInventoryUpdated));
    }
}
