// Stand-in for the part's string resource, whose values are lost: each member hands back its own
// name as text (not decoded).

namespace vBot.Stall;

/// <summary>
/// Every member returns its own identifier through nameof, so its text is the member name itself, a
/// compile-time constant. Renaming a member changes the text any caller shows or logs.
/// </summary>
internal static class ResourceStrings
{
    /// <summary>
    /// Each property is expression-bodied and holds no state; every access yields the same string.
    /// </summary>
    internal static string ErrorMessage_AddItem_NoFreeSlot => nameof(ErrorMessage_AddItem_NoFreeSlot);
    internal static string ErrorMessage_AddItem_NoOpenStall => nameof(ErrorMessage_AddItem_NoOpenStall);
    internal static string ErrorMessage_CharacterIVInstanceNull => nameof(ErrorMessage_CharacterIVInstanceNull);
    internal static string ErrorMessage_CreateStall_EmptyTitle => nameof(ErrorMessage_CreateStall_EmptyTitle);
    internal static string ErrorMessage_CreateStall_Failed => nameof(ErrorMessage_CreateStall_Failed);
    internal static string ErrorMessage_OpenSoloStall => nameof(ErrorMessage_OpenSoloStall);
    internal static string ErrorMessage_RefreshList_InvalidItem => nameof(ErrorMessage_RefreshList_InvalidItem);
    internal static string ErrorMessage_RefreshList_NoItemSelected => nameof(ErrorMessage_RefreshList_NoItemSelected);
    internal static string ErrorMessage_RefreshList_NotSold => nameof(ErrorMessage_RefreshList_NotSold);
    internal static string ErrorMessage_RemoveItem_InvalidItem => nameof(ErrorMessage_RemoveItem_InvalidItem);
    internal static string ErrorMessage_RemoveItem_NoItemSelected => nameof(ErrorMessage_RemoveItem_NoItemSelected);
    internal static string ErrorMessage_RemoveItem_NoOpenStall => nameof(ErrorMessage_RemoveItem_NoOpenStall);
    internal static string ErrorMessage_RemoveItem_NotListed => nameof(ErrorMessage_RemoveItem_NotListed);
    internal static string ErrorMessage_UpdatePrice_InvalidItem => nameof(ErrorMessage_UpdatePrice_InvalidItem);
    internal static string ErrorMessage_UpdatePrice_NoItemSelected => nameof(ErrorMessage_UpdatePrice_NoItemSelected);
    internal static string ErrorMessage_UpdatePrice_NoOpenStall => nameof(ErrorMessage_UpdatePrice_NoOpenStall);
    internal static string ErrorMessage_UpdatePrice_TextBoxPriceNotANumber => nameof(ErrorMessage_UpdatePrice_TextBoxPriceNotANumber);
    /// <summary>
    /// Like the rest, these hand back their names unchanged; nothing here is looked up at run time.
    /// </summary>
    internal static string Event_CharacterLoaded => nameof(Event_CharacterLoaded);
    internal static string Event_ConnectionLost => nameof(Event_ConnectionLost);
    internal static string Event_InventoryChanged => nameof(Event_InventoryChanged);
    internal static string Event_StallClosed => nameof(Event_StallClosed);
    internal static string Event_StallItemsChanged => nameof(Event_StallItemsChanged);
    internal static string Event_StallOpened => nameof(Event_StallOpened);
    internal static string Label_averagePrice => nameof(Label_averagePrice);
    internal static string Label_soldCount => nameof(Label_soldCount);
    internal static string Label_stallState_closed => nameof(Label_stallState_closed);
    internal static string Label_stallState_none => nameof(Label_stallState_none);
    internal static string Label_stallState_open => nameof(Label_stallState_open);
    internal static string LocalSetting_addOneDecimal => nameof(LocalSetting_addOneDecimal);
    internal static string LocalSetting_addOneGold => nameof(LocalSetting_addOneGold);
    internal static string LocalSetting_enableAlchemy => nameof(LocalSetting_enableAlchemy);
    internal static string LocalSetting_stallTitle => nameof(LocalSetting_stallTitle);
    /// <summary>
    /// The _Prefix, _Middle and _Suffix members are separate strings, each equal to its own name.
    /// </summary>
    internal static string LogMessage_ItemQueued_Prefix => nameof(LogMessage_ItemQueued_Prefix);
    internal static string LogMessage_ItemQueued_Suffix => nameof(LogMessage_ItemQueued_Suffix);
    internal static string LogMessage_ItemsRefreshed => nameof(LogMessage_ItemsRefreshed);
    internal static string LogMessage_SoldItemRemoved_Prefix => nameof(LogMessage_SoldItemRemoved_Prefix);
    internal static string LogMessage_SoldItemRemoved_Suffix => nameof(LogMessage_SoldItemRemoved_Suffix);
    internal static string LogMessage_SoldPriceUpdated_Middle => nameof(LogMessage_SoldPriceUpdated_Middle);
    internal static string LogMessage_SoldPriceUpdated_Prefix => nameof(LogMessage_SoldPriceUpdated_Prefix);
    internal static string LogMessage_SoldPriceUpdated_Suffix => nameof(LogMessage_SoldPriceUpdated_Suffix);
    internal static string LogMessage_StallCreatedAndOpened => nameof(LogMessage_StallCreatedAndOpened);
    internal static string Stall_IsItemAbleToAdd_No => nameof(Stall_IsItemAbleToAdd_No);
    internal static string Stall_IsItemAbleToAdd_Yes => nameof(Stall_IsItemAbleToAdd_Yes);
    internal static string ToolTip_cb_enableAlchemy => nameof(ToolTip_cb_enableAlchemy);
}
