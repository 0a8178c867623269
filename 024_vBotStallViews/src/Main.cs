/*
 * Builds the stall tab of the bot: a WinForms control that shows stall state, listed and sold
 * items and sales totals, and lets the user create, open, close and destroy a stall and add,
 * remove or reprice items. Most button handlers check their preconditions on the UI thread, hand
 * the StallService call to a thread-pool task, and pass the boolean result back through Invoke to
 * a matching _MethodResult method that logs and refreshes the view. Events from EventManager drive
 * the same refresh methods, each of which re-invokes itself on the UI thread when called from
 * another thread. Settings are read from and written to PlayerConfig, and a lost connection can
 * mark the stall to be rebuilt on the next character load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Controls;
using vBot.Core.Extensions;
using vBot.Core.Objects;
using vBot.Stall.Models;
using vBot.Stall.Services;
using vBot.Stall.Utils;

namespace vBot.Stall.Views
{
   [ToolboxItem(false)]
   public class Main : DoubleBufferedControl
   {
      /// <summary>
      /// Set by OnConnectionLost when cb_addOneGold is checked, and consumed (reset to false) by
      /// the next OnCharacterLoaded, which then tries to recreate and open the stall.
      /// </summary>
      private bool _restoreStallPending;
      /// <summary>
      /// True only while LoadConfig assigns control values; those assignments raise CheckedChanged
      /// and TextChanged, and SaveConfig returns early on this flag so a half-loaded form is not
      /// written back. For example, setting cb_enableAlchemy first would otherwise save the old
      /// title before the stored one is loaded.
      /// </summary>
      private bool _isLoadingConfig;
      /// <summary>
      /// Shared 16x16 icon cache for listView_items, filled lazily by SetItemImage and keyed by
      /// item code name.
      /// </summary>
      private readonly ImageList _imgList;
      private ToolTip _toolTipMain;
      #region Controls
      private System.ComponentModel.IContainer components;
      private GroupBox gb_general;
      private CheckBox cb_enableAlchemy;
      private CheckBox cb_addOneGold;
      private CheckBox cb_addOneDecimal;
      private Label lbl_stallTitle;
      private TextBox txtbox_title;
      private Button btn_createStall;
      private Button btn_destroyStall;
      private Button btn_openStall;
      private Button btn_closeStall;
      private Label lbl_stallState;
      private GroupBox gb_itemlist;
      private ListView listView_items;
      private ColumnHeader tblColHeader_name;
      private ColumnHeader tblColHeader_stack;
      private ColumnHeader tblColHeader_perPiece;
      private ColumnHeader tblColHeader_volume;
      private ColumnHeader tblColHeader_buyTurnus;
      private ColumnHeader tblColHeader_sellTurnus;
      private ColumnHeader tblColHeader_alchemy;
      private Button btn_addItem;
      private Button btn_removeItem;
      private Button btn_updatePrice;
      private Button btn_refreshList;
      private Label lbl_sorting;
      private TextBox txtbox_price;
      private GroupBox gb_edit;
      private Label lbl_slot;
      private Label lbl_count;
      private Label lbl_volume;
      private Label lbl_itemInfo;
      private Button btn_putItem;
      #endregion

      /// <summary>
      /// The image list must exist before InitializeComponent's controls are wired to it, and
      /// LoadConfig runs last so every control it fills is already created.
      /// </summary>
      public Main()
      {
         var imageList = new ImageList { ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit, ImageSize = new Size(16, 16) };
         _imgList = imageList;

         InitializeComponent();

         listView_items.SmallImageList = _imgList;
         InitializeToolTips();
         SubscribeEvents();
         LoadConfig();
      }

      private void InitializeToolTips()
      {
         // Tooltips stay up for 30 seconds, appear after 10 ms and reappear after 1 second, even
         // when the control is not focused.
         var toolTipMain = new ToolTip
         {
            AutoPopDelay = (int)TimeSpan.FromSeconds(30).TotalMilliseconds,
            InitialDelay = 10,
            ReshowDelay = (int)TimeSpan.FromSeconds(1).TotalMilliseconds,
            ShowAlways = true
         };
         _toolTipMain = toolTipMain;

         Dictionary<CheckBox, string> tooltips = new()
         {
            { cb_enableAlchemy, ResourceStrings.ToolTip_cb_enableAlchemy }
         };

         foreach (var item in tooltips)
            _toolTipMain.SetToolTip(item.Key, item.Value);
      }

      /// <summary>
      /// Handlers may be raised on non-UI threads; the refresh methods they call marshal themselves
      /// with Invoke.
      /// </summary>
      private void SubscribeEvents()
      {
         EventManager.SubscribeEvent(ResourceStrings.Event_CharacterLoaded, OnCharacterLoaded);
         EventManager.SubscribeEvent(ResourceStrings.Event_ConnectionLost, OnConnectionLost);
         EventManager.SubscribeEvent(ResourceStrings.Event_StallOpened, OnStallOpened);
         EventManager.SubscribeEvent(ResourceStrings.Event_StallClosed, OnStallClosed);
         EventManager.SubscribeEvent(ResourceStrings.Event_StallItemsChanged, OnStallItemsChanged);
         EventManager.SubscribeEvent(ResourceStrings.Event_InventoryChanged, OnInventoryChanged);
      }

      /// <summary>
      /// Runs after a character loads: reloads that character's settings, refreshes every view,
      /// then optionally rebuilds the stall. Example: the connection drops with cb_addOneGold
      /// checked, _restoreStallPending becomes true, and on the next load a non-empty title starts
      /// CreateAndOpenStallAsync.
      /// </summary>
      private void OnCharacterLoaded()
      {
         if (InvokeRequired)
         {
            Invoke(OnCharacterLoaded);
            return;
         }

         LoadConfig();
         UpdateControls();
         UpdateListView();
         UpdateInformation();

         // Continues when cb_addOneDecimal is checked or a restore is pending; the pending flag is
         // cleared either way so it triggers at most one attempt.
         if (!cb_addOneDecimal.Checked && !_restoreStallPending)
            return;

         _restoreStallPending = false;
         if (!string.IsNullOrEmpty(txtbox_title.Text))
            _ = CreateAndOpenStallAsync();
      }

      /// <summary>
      /// Only records the restore request and refreshes the state label and buttons; the stall
      /// itself is rebuilt later in OnCharacterLoaded.
      /// </summary>
      private void OnConnectionLost()
      {
         if (cb_addOneGold.Checked)
            _restoreStallPending = true;

         UpdateControls();
      }

      private void OnStallOpened()
      {
         UpdateControls();
      }

      private void OnStallClosed()
      {
         UpdateControls();
      }

      private void OnStallItemsChanged()
      {
         UpdateListView();
         UpdateInformation();
      }

      private void OnInventoryChanged()
      {
         UpdateListView();
      }

      /// <summary>
      /// The finally block guarantees the loading flag is cleared even if reading a setting throws.
      /// Each setting falls back to false or an empty title when absent.
      /// </summary>
      private void LoadConfig()
      {
         _isLoadingConfig = true;
         try
         {
            cb_enableAlchemy.Checked = PlayerConfig.Get<bool>(ResourceStrings.LocalSetting_enableAlchemy, false);
            txtbox_title.Text = PlayerConfig.Get<string>(ResourceStrings.LocalSetting_stallTitle, string.Empty);
            cb_addOneGold.Checked = PlayerConfig.Get<bool>(ResourceStrings.LocalSetting_addOneGold, false);
            cb_addOneDecimal.Checked = PlayerConfig.Get<bool>(ResourceStrings.LocalSetting_addOneDecimal, false);
         }
         finally
         {
            _isLoadingConfig = false;
         }

         // Called explicitly because CheckedChanged fires only when the value changes, so loading
         // an unchanged value would not reach StallService.
         StallService.SetAlchemyEnabled(cb_enableAlchemy.Checked);
      }

      /// <summary>
      /// Writes all four settings together on any single change, so the stored set always matches
      /// the whole form.
      /// </summary>
      private void SaveConfig()
      {
         if (_isLoadingConfig)
            return;

         PlayerConfig.Set<bool>(ResourceStrings.LocalSetting_enableAlchemy, cb_enableAlchemy.Checked);
         PlayerConfig.Set<string>(ResourceStrings.LocalSetting_stallTitle, txtbox_title.Text);
         PlayerConfig.Set<bool>(ResourceStrings.LocalSetting_addOneGold, cb_addOneGold.Checked);
         PlayerConfig.Set<bool>(ResourceStrings.LocalSetting_addOneDecimal, cb_addOneDecimal.Checked);
      }

      /// <summary>
      /// Derives a three-way state (none, open, closed) and colours the label black, green or dark
      /// red. Destroy needs a stall; Open needs a created but closed stall; Close needs a created
      /// and open one.
      /// </summary>
      private void UpdateControls()
      {
         if (InvokeRequired)
         {
            Invoke(UpdateControls);
            return;
         }

         bool isStallCreated = StallService.IsStallCreated();
         bool isStallOpen = StallService.IsStallOpen();

         if (!isStallCreated)
         {
            lbl_stallState.Text = ResourceStrings.Label_stallState_none;
            lbl_stallState.ForeColor = Color.FromArgb(0, 0, 0);
         }
         else if (isStallOpen)
         {
            lbl_stallState.Text = ResourceStrings.Label_stallState_open;
            lbl_stallState.ForeColor = Color.FromArgb(0, 128, 0);
         }
         else
         {
            lbl_stallState.Text = ResourceStrings.Label_stallState_closed;
            lbl_stallState.ForeColor = Color.FromArgb(128, 0, 0);
         }

         btn_destroyStall.Enabled = isStallCreated;
         btn_openStall.Enabled = isStallCreated && !isStallOpen;
         btn_closeStall.Enabled = isStallCreated & isStallOpen;
      }

      /// <summary>
      /// Returns false when offline or when the stall item's inventory slot is empty or has no
      /// reference data. If the stall item carries no code name there is nothing to compare, so an
      /// occupied slot counts as a match; otherwise the slot's code name must equal it, ignoring
      /// case.
      /// </summary>
      private static bool IsItemInInventory(StallItem item)
      {
         if (!PlayerUtils.IsConnected() || PlayerUtils.LocalPlayer?.Inventory == null)
            return false;

         InventoryItem inventoryItem = PlayerUtils.LocalPlayer.Inventory.TryGetItem(item.Slot);
         if (inventoryItem?.TryGetRefObjItem() == null)
            return false;

         string codeName = item.Item?.TryGetRefObjItem()?.CodeName;
         if (string.IsNullOrEmpty(codeName))
            return true;

         return string.Equals(
             inventoryItem.GetRefObjItem().CodeName,
             codeName,
             StringComparison.OrdinalIgnoreCase);
      }

      /// <summary>
      /// Rebuilds the whole list from StallService.Items (listed) and StallService.SoldItems
      /// (sold). Listed rows come first because true sorts above false in descending order, then
      /// rows sort by name. Example: listed C, sold A, listed B gives B, C, A.
      /// </summary>
      private void UpdateListView()
      {
         if (InvokeRequired)
         {
            Invoke(UpdateListView);
            return;
         }

         listView_items.Items.Clear();
         listView_items.BeginUpdate();

         List<ListingRow> rows = StallService.Items
             .Select(item => new ListingRow { Item = item, IsListed = true, IsSold = false })
             .Concat(
                 StallService.SoldItems.Select(item => new ListingRow { Item = item, IsListed = false, IsSold = true })
             )
             .OrderByDescending(row => row.IsListed)
             .ThenBy(row => row.Item.Name)
             .ToList();

         foreach (ListingRow row in rows)
         {
            StallItem singleItem = row.Item;
            // The first column holds only the icon; the ListingRow goes into Tag so the button
            // handlers can tell listed from sold rows.
            var lvItem = new ListViewItem(string.Empty) { Tag = row };
            bool isInInventory = IsItemInInventory(singleItem);

            // Sub-items fill the remaining six columns in order: name, quantity, price with
            // thousands separators, listed flag, sold flag and whether the item is still in
            // inventory.
            lvItem.SubItems.Add(singleItem.Name);
            lvItem.SubItems.Add(singleItem.Quantity.ToString());
            lvItem.SubItems.Add($"{singleItem.Price:N0}");
            lvItem.SubItems.Add(row.IsListed
                ? ResourceStrings.Stall_IsItemAbleToAdd_Yes
                : ResourceStrings.Stall_IsItemAbleToAdd_No);
            lvItem.SubItems.Add(row.IsSold
                ? ResourceStrings.Stall_IsItemAbleToAdd_Yes
                : ResourceStrings.Stall_IsItemAbleToAdd_No);
            lvItem.SubItems.Add(isInInventory
                ? ResourceStrings.Stall_IsItemAbleToAdd_Yes
                : ResourceStrings.Stall_IsItemAbleToAdd_No);

            // Falls back to the item currently in the same inventory slot when the stall item has
            // no reference data, so a row can still get an icon.
            RefObjItem refItem = singleItem.Item?.TryGetRefObjItem();
            if (refItem == null && PlayerUtils.IsConnected() && PlayerUtils.LocalPlayer?.Inventory != null)
               refItem = PlayerUtils.LocalPlayer.Inventory.TryGetItem(singleItem.Slot)?.TryGetRefObjItem();

            if (refItem != null)
               SetItemImage(lvItem, refItem);

            listView_items.Items.Add(lvItem);
         }

         listView_items.EndUpdate();
      }

      /// <summary>
      /// Fills the detail labels with sold count, sold total, listed slots out of the same limit of
      /// 10 that btn_addItem_Click checks, and the average sale price.
      /// </summary>
      private void UpdateInformation()
      {
         if (InvokeRequired)
         {
            Invoke(UpdateInformation);
            return;
         }

         int itemCount = StallService.ItemCount;

         lbl_slot.Text = $"{ResourceStrings.Label_soldCount}{StallService.SoldCount}";
         lbl_count.Text = $"Stall Volume: {StallService.SoldTotal:N0}";
         lbl_volume.Text = $"Slot: {itemCount} / {10}";

         // Integer division with a guard for zero sales. Example: SoldTotal 1000 over SoldCount 3
         // gives 333; with no sales it shows 0.
         ulong average = StallService.SoldCount > 0 ? StallService.SoldTotal / (ulong)StallService.SoldCount : 0;
         lbl_itemInfo.Text = $"{ResourceStrings.Label_averagePrice}{average:N0}";
      }

      /// <summary>
      /// Creates at most one bitmap per code name; later rows of the same item reuse it by key. A
      /// missing or zero-sized icon leaves a transparent blank image rather than no entry, so the
      /// lookup is not repeated.
      /// </summary>
      private void SetItemImage(ListViewItem lvItem, RefObjItem refItem)
      {
         string codeName = refItem.CodeName;
         if (!_imgList.Images.ContainsKey(codeName))
         {
            Image icon = refItem.GetTexturedImage();
            var bitmap = new Bitmap(16, 16);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
               graphics.Clear(Color.Transparent);
               if (icon != null && icon.Width > 0 && icon.Height > 0)
                  graphics.DrawImage(icon, new Rectangle(0, 0, 16, 16));
            }

            _imgList.Images.Add(codeName, bitmap);
         }

         lvItem.ImageKey = codeName;
      }

      /// <summary>
      /// Applies the alchemy setting to StallService at once, then persists it; during LoadConfig
      /// the save is skipped but the service call still runs.
      /// </summary>
      private void cb_enableAlchemy_CheckedChanged(object? sender, EventArgs e)
      {
         StallService.SetAlchemyEnabled(cb_enableAlchemy.Checked);
         SaveConfig();
      }

      private void cb_addOneGold_CheckedChanged(object? sender, EventArgs e)
      {
         SaveConfig();
      }

      private void cb_addOneDecimal_CheckedChanged(object? sender, EventArgs e)
      {
         SaveConfig();
      }

      private void txtbox_title_TextChanged(object? sender, EventArgs e)
      {
         SaveConfig();
      }

      /// <summary>
      /// Used only by the restore path in OnCharacterLoaded. Creation runs on the thread pool;
      /// opening is attempted only after creation succeeds and a one-second pause, and either
      /// outcome is logged before the controls refresh.
      /// </summary>
      private async Task CreateAndOpenStallAsync()
      {
         string title = txtbox_title.Text;
         if (string.IsNullOrEmpty(title))
            return;

         Logger.Write(LogCategory.Script, "[Stall] Initializing stall creation with title: " + title);

         if (!await Task.Run(() => StallService.TryCreateStall(title)))
         {
            ErrorLogger.Log(ResourceStrings.ErrorMessage_OpenSoloStall);
            return;
         }

         await Task.Delay(1000);

         if (await Task.Run(() => StallService.TrySetStallOpen(true)))
            Logger.Write(LogCategory.Script, ResourceStrings.LogMessage_StallCreatedAndOpened);
         else
            ErrorLogger.Log(ResourceStrings.ErrorMessage_CreateStall_Failed);

         // After the awaits the continuation may not be on the UI thread, so the refresh is
         // marshalled when needed.
         if (InvokeRequired)
            Invoke(UpdateControls);
         else
            UpdateControls();
      }

      /// <summary>
      /// Rejects an empty title before starting background work; the click handler returns at once
      /// without awaiting the task.
      /// </summary>
      private void CreateStall_Click(object? sender, EventArgs e)
      {
         if (string.IsNullOrEmpty(txtbox_title.Text))
         {
            ErrorLogger.Log(ResourceStrings.ErrorMessage_CreateStall_EmptyTitle);
            return;
         }

         _ = Task.Run(CreateStall);
      }

      /// <summary>
      /// Runs on the thread pool, so InvokeRequired is true and the result is handed to the UI
      /// thread; the result handler is reached only through that branch.
      /// </summary>
      private void CreateStall()
      {
         bool success = StallService.TryCreateStall(txtbox_title.Text);
         if (InvokeRequired)
            Invoke(() => CreateStall_MethodResult(success));
      }

      private void CreateStall_MethodResult(bool success)
      {
         if (success)
         {
            Logger.Write(LogCategory.Script, "[Stall] Successfully created stall: " + txtbox_title.Text);
            UpdateControls();
            return;
         }

         ErrorLogger.Log("[Stall] Failed to create stall!");
      }

      private void btn_destroyStall_Click(object? sender, EventArgs e)
      {
         _ = Task.Run(DestroyStall);
      }

      private void DestroyStall()
      {
         bool success = StallService.TryDestroyStall();
         if (InvokeRequired)
            Invoke(() => DestroyStall_MethodResult(success));
      }

      /// <summary>
      /// A successful destroy also rebuilds the list, as the listed items go with the stall.
      /// </summary>
      private void DestroyStall_MethodResult(bool success)
      {
         if (success)
         {
            Logger.Write(LogCategory.Script, "[Stall] Successfully destroyed stall");
            UpdateControls();
            UpdateListView();
            return;
         }

         ErrorLogger.Log("[Stall] Failed to destroy stall!");
      }

      private void btn_openStall_Click(object? sender, EventArgs e)
      {
         _ = Task.Run(OpenStall);
      }

      private void OpenStall()
      {
         bool success = StallService.TrySetStallOpen(true);
         if (InvokeRequired)
            Invoke(() => OpenStall_MethodResult(success));
      }

      private void OpenStall_MethodResult(bool success)
      {
         if (success)
         {
            Logger.Write(LogCategory.Script, "[Stall] Stall opened successfully");
            UpdateControls();
            return;
         }

         ErrorLogger.Log("[Stall] Failed to open stall!");
      }

      private void btn_closeStall_Click(object? sender, EventArgs e)
      {
         _ = Task.Run(CloseStall);
      }

      private void CloseStall()
      {
         bool success = StallService.TrySetStallOpen(false);
         if (InvokeRequired)
            Invoke(() => CloseStall_MethodResult(success));
      }

      private void CloseStall_MethodResult(bool success)
      {
         if (success)
         {
            Logger.Write(LogCategory.Script, "[Stall] Stall closed successfully");
            UpdateControls();
            return;
         }

         ErrorLogger.Log("[Stall] Failed to close stall!");
      }

      /// <summary>
      /// Needs a connected character with an inventory and an existing stall before the dialog
      /// opens.
      /// </summary>
      private void btn_addItem_Click(object? sender, EventArgs e)
      {
         if (!PlayerUtils.IsConnected() || PlayerUtils.LocalPlayer?.Inventory == null)
         {
            ErrorLogger.Log(ResourceStrings.ErrorMessage_CharacterIVInstanceNull);
            return;
         }

         if (!StallService.IsStallCreated())
         {
            ErrorLogger.Log(ResourceStrings.ErrorMessage_AddItem_NoOpenStall);
            return;
         }

         // Slots of both listed and sold items are passed to the dialog.
         List<byte> usedSlots = StallService.Items
             .Select(item => item.Slot)
             .Concat(StallService.SoldItems.Select(item => item.Slot))
             .ToList();

         using (var addItemDialog = new AddItemDialog(usedSlots))
         {
            if (addItemDialog.ShowDialog(this) != DialogResult.OK || addItemDialog.SelectedItem == null)
               return;

            // With 10 or more listed items the selection is not sent to the stall; it is stored as
            // a sold-list entry through AddSoldItem and logged as queued.
            if (StallService.ItemCount >= 10)
            {
               var item = new StallItem(addItemDialog.SelectedItem, 0, addItemDialog.Price, addItemDialog.Quantity);
               StallService.AddSoldItem(item);
               Logger.Write(LogCategory.Script, ResourceStrings.LogMessage_ItemQueued_Prefix + item.Name + ResourceStrings.LogMessage_ItemQueued_Suffix);
               return;
            }

            byte stallSlot = StallService.GetFreeSlot();
            // byte.MaxValue is the marker for no free stall slot.
            if (stallSlot == byte.MaxValue)
            {
               ErrorLogger.Log(ResourceStrings.ErrorMessage_AddItem_NoFreeSlot);
               return;
            }

            _ = Task.Run(() => AddItem(addItemDialog, stallSlot));
         }
      }

      /// <summary>
      /// Runs on the thread pool and sends the inventory slot, target stall slot, quantity and
      /// price chosen in the dialog.
      /// </summary>
      private void AddItem(AddItemDialog addItemDialog, byte stallSlot)
      {
         bool success = StallService.TryAddItem(
            addItemDialog.SelectedItem.Slot,
            stallSlot,
            addItemDialog.Quantity,
            addItemDialog.Price
         );

         if (InvokeRequired)
            Invoke(() => AddItem_MethodResult(success, addItemDialog));
      }

      /// <summary>
      /// Logs the item's display name, quantity and per-piece price, then refreshes both the list
      /// and the totals.
      /// </summary>
      private void AddItem_MethodResult(bool success, AddItemDialog addItemDialog)
      {
         if (success)
         {
            Logger.Write(LogCategory.Script, $"[Stall] Added {addItemDialog.SelectedItem.GetRefObjItem().GetIdName(false)} x{addItemDialog.Quantity} for {addItemDialog.Price:N0} gold each");
            UpdateListView();
            UpdateInformation();
            return;
         }

         ErrorLogger.Log("[Stall] Failed to add item to stall!");
      }

      /// <summary>
      /// Acts only on a sold row and removes it from the sold list locally; nothing is logged when
      /// RemoveSoldItem returns false.
      /// </summary>
      private void btn_refreshList_Click(object? sender, EventArgs e)
      {
         if (listView_items.SelectedItems.Count == 0)
         {
            ErrorLogger.Log(ResourceStrings.ErrorMessage_RefreshList_NoItemSelected);
            return;
         }

         if (listView_items.SelectedItems[0].Tag is not ListingRow row)
         {
            ErrorLogger.Log(ResourceStrings.ErrorMessage_RefreshList_InvalidItem);
            return;
         }

         if (!row.IsSold)
         {
            ErrorLogger.Log(ResourceStrings.ErrorMessage_RefreshList_NotSold);
            return;
         }

         if (StallService.RemoveSoldItem(row.Item))
         {
            Logger.Write(LogCategory.Script, ResourceStrings.LogMessage_SoldItemRemoved_Prefix + row.Item.Name + ResourceStrings.LogMessage_SoldItemRemoved_Suffix);
            UpdateListView();
         }
      }

      /// <summary>
      /// Checks run in order: a selection, an existing stall, a valid row, then a listed row; sold
      /// rows cannot be removed here.
      /// </summary>
      private void btn_removeItem_Click(object? sender, EventArgs e)
      {
         if (listView_items.SelectedItems.Count == 0)
         {
            ErrorLogger.Log(ResourceStrings.ErrorMessage_RemoveItem_NoItemSelected);
            return;
         }

         if (!StallService.IsStallCreated())
         {
            ErrorLogger.Log(ResourceStrings.ErrorMessage_RemoveItem_NoOpenStall);
            return;
         }

         if (listView_items.SelectedItems[0].Tag is not ListingRow row)
         {
            ErrorLogger.Log(ResourceStrings.ErrorMessage_RemoveItem_InvalidItem);
            return;
         }

         if (!row.IsListed)
         {
            ErrorLogger.Log(ResourceStrings.ErrorMessage_RemoveItem_NotListed);
            return;
         }

         StallItem item = row.Item;
         _ = Task.Run(() => RemoveItem(item));
      }

      /// <summary>
      /// Removes by the item's stall slot, not its inventory slot.
      /// </summary>
      private void RemoveItem(StallItem item)
      {
         bool success = StallService.TryRemoveItem(item.StallSlot);
         if (InvokeRequired)
            Invoke(() => RemoveItem_MethodResult(success, item));
      }

      private void RemoveItem_MethodResult(bool success, StallItem item)
      {
         if (success)
         {
            Logger.Write(LogCategory.Script, "[Stall] Removed " + item.Name + " from stall");
            UpdateListView();
            UpdateInformation();
            return;
         }

         ErrorLogger.Log("[Stall] Failed to remove item from stall!");
      }

      /// <summary>
      /// The price must parse as a ulong greater than zero; for example "0", an empty box or a
      /// 20-digit number above ulong's maximum is rejected.
      /// </summary>
      private void btn_updatePrice_Click(object? sender, EventArgs e)
      {
         if (listView_items.SelectedItems.Count == 0)
         {
            ErrorLogger.Log(ResourceStrings.ErrorMessage_UpdatePrice_NoItemSelected);
            return;
         }

         if (!ulong.TryParse(txtbox_price.Text, out ulong price) || price <= 0)
         {
            ErrorLogger.Log(ResourceStrings.ErrorMessage_UpdatePrice_TextBoxPriceNotANumber);
            return;
         }

         if (!StallService.IsStallCreated())
         {
            ErrorLogger.Log(ResourceStrings.ErrorMessage_UpdatePrice_NoOpenStall);
            return;
         }

         if (listView_items.SelectedItems[0].Tag is not ListingRow row)
         {
            ErrorLogger.Log(ResourceStrings.ErrorMessage_UpdatePrice_InvalidItem);
            return;
         }

         // Sold rows are repriced locally and synchronously; only listed rows go through the
         // background TryUpdatePrice call.
         if (row.IsSold)
         {
            StallService.SetSoldItemPrice(row.Item, price);
            Logger.Write(LogCategory.Script, $"{ResourceStrings.LogMessage_SoldPriceUpdated_Prefix}{row.Item.Name}{ResourceStrings.LogMessage_SoldPriceUpdated_Middle}{price:N0}{ResourceStrings.LogMessage_SoldPriceUpdated_Suffix}");
            UpdateListView();
            return;
         }

         StallItem item = row.Item;
         _ = Task.Run(() => UpdatePrice(item, price));
      }

      private void UpdatePrice(StallItem item, ulong price)
      {
         bool success = StallService.TryUpdatePrice(item.StallSlot, price, 0);
         if (InvokeRequired)
            Invoke(() => UpdatePrice_MethodResult(success, item, price));
      }

      private void UpdatePrice_MethodResult(bool success, StallItem item, ulong price)
      {
         if (success)
         {
            Logger.Write(LogCategory.Script, $"[Stall] Updated {item.Name} price to {price:N0} gold");
            UpdateListView();
            return;
         }

         ErrorLogger.Log("[Stall] Failed to update item price!");
      }

      /// <summary>
      /// Refreshes StallService items and the totals labels; the list view is not rebuilt here.
      /// </summary>
      private void btn_putItem_Click(object? sender, EventArgs e)
      {
         StallService.RefreshItems();
         UpdateInformation();
         Logger.Write(LogCategory.Script, ResourceStrings.LogMessage_ItemsRefreshed);
      }

      /// <summary>
      /// Lets through only digits and control keys such as Backspace; btn_updatePrice_Click still
      /// validates by parsing, since text can arrive by other means.
      /// </summary>
      private static void txtbox_price_KeyPress(object? sender, KeyPressEventArgs e)
      {
         if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            e.Handled = true;
      }

      /// <summary>
      /// One list-view row: in rows built by UpdateListView exactly one of IsListed or IsSold is
      /// true, which decides which buttons accept the row.
      /// </summary>
      internal sealed class ListingRow
      {
         public StallItem Item { get; init; }
         public bool IsListed { get; init; }
         public bool IsSold { get; init; }
      }

      #region Custom
      /// <summary>
      /// Disposes the designer container when present before the base control cleans up.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && components != null)
            components.Dispose();
         base.Dispose(disposing);
      }
      #region WindowsFormDesigner
      // Required method for Designer support - do not modify
      // the contents of this method with the code editor.
      private void InitializeComponent()
      {
         gb_general = new GroupBox();
         cb_enableAlchemy = new CheckBox();
         cb_addOneGold = new CheckBox();
         cb_addOneDecimal = new CheckBox();
         lbl_stallTitle = new Label();
         txtbox_title = new TextBox();
         btn_createStall = new Button();
         btn_destroyStall = new Button();
         btn_openStall = new Button();
         btn_closeStall = new Button();
         lbl_stallState = new Label();
         gb_itemlist = new GroupBox();
         listView_items = new ListView();
         tblColHeader_name = new ColumnHeader();
         tblColHeader_stack = new ColumnHeader();
         tblColHeader_perPiece = new ColumnHeader();
         tblColHeader_volume = new ColumnHeader();
         tblColHeader_buyTurnus = new ColumnHeader();
         tblColHeader_sellTurnus = new ColumnHeader();
         tblColHeader_alchemy = new ColumnHeader();
         btn_addItem = new Button();
         btn_removeItem = new Button();
         btn_updatePrice = new Button();
         btn_refreshList = new Button();
         lbl_sorting = new Label();
         txtbox_price = new TextBox();
         gb_edit = new GroupBox();
         lbl_slot = new Label();
         lbl_count = new Label();
         lbl_volume = new Label();
         lbl_itemInfo = new Label();
         btn_putItem = new Button();
         gb_general.SuspendLayout();
         gb_itemlist.SuspendLayout();
         gb_edit.SuspendLayout();
         SuspendLayout();
         // 
         // gb_general
         // 
         gb_general.Controls.Add(cb_enableAlchemy);
         gb_general.Controls.Add(cb_addOneGold);
         gb_general.Controls.Add(cb_addOneDecimal);
         gb_general.Controls.Add(lbl_stallTitle);
         gb_general.Controls.Add(txtbox_title);
         gb_general.Controls.Add(btn_createStall);
         gb_general.Controls.Add(btn_destroyStall);
         gb_general.Controls.Add(btn_openStall);
         gb_general.Controls.Add(btn_closeStall);
         gb_general.Controls.Add(lbl_stallState);
         gb_general.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
         gb_general.Location = new Point(10, 10);
         gb_general.Name = "gb_general";
         gb_general.Size = new Size(360, 255);
         gb_general.TabIndex = 0;
         gb_general.TabStop = false;
         gb_general.Text = "General";
         // 
         // cb_enableAlchemy
         // 
         cb_enableAlchemy.AutoSize = true;
         cb_enableAlchemy.Font = new Font("Segoe UI", 9F);
         cb_enableAlchemy.Location = new Point(15, 25);
         cb_enableAlchemy.Name = "cb_enableAlchemy";
         cb_enableAlchemy.Size = new Size(130, 19);
         cb_enableAlchemy.TabIndex = 0;
         cb_enableAlchemy.Text = "Enable Alchemy Items";
         cb_enableAlchemy.UseVisualStyleBackColor = true;
         cb_enableAlchemy.CheckedChanged += cb_enableAlchemy_CheckedChanged;
         // 
         // cb_addOneGold
         // 
         cb_addOneGold.AutoSize = true;
         cb_addOneGold.Font = new Font("Segoe UI", 9F);
         cb_addOneGold.Location = new Point(15, 47);
         cb_addOneGold.Name = "cb_addOneGold";
         cb_addOneGold.Size = new Size(200, 19);
         cb_addOneGold.TabIndex = 1;
         cb_addOneGold.Text = "Add 1 Gold Automatically to Price";
         cb_addOneGold.UseVisualStyleBackColor = true;
         cb_addOneGold.CheckedChanged += cb_addOneGold_CheckedChanged;
         // 
         // cb_addOneDecimal
         // 
         cb_addOneDecimal.AutoSize = true;
         cb_addOneDecimal.Font = new Font("Segoe UI", 9F);
         cb_addOneDecimal.Location = new Point(15, 69);
         cb_addOneDecimal.Name = "cb_addOneDecimal";
         cb_addOneDecimal.Size = new Size(200, 19);
         cb_addOneDecimal.TabIndex = 2;
         cb_addOneDecimal.Text = "Add 0.1 Gold Automatically to Price";
         cb_addOneDecimal.UseVisualStyleBackColor = true;
         cb_addOneDecimal.CheckedChanged += cb_addOneDecimal_CheckedChanged;
         // 
         // lbl_stallTitle
         // 
         lbl_stallTitle.AutoSize = true;
         lbl_stallTitle.Font = new Font("Segoe UI", 9F);
         lbl_stallTitle.Location = new Point(15, 100);
         lbl_stallTitle.Name = "lbl_stallTitle";
         lbl_stallTitle.Size = new Size(72, 15);
         lbl_stallTitle.TabIndex = 3;
         lbl_stallTitle.Text = "Stall Title:  ";
         // 
         // txtbox_title
         // 
         txtbox_title.Font = new Font("Segoe UI", 9F);
         txtbox_title.Location = new Point(95, 97);
         txtbox_title.Name = "txtbox_title";
         txtbox_title.Size = new Size(250, 23);
         txtbox_title.TabIndex = 4;
         txtbox_title.TextChanged += txtbox_title_TextChanged;
         // 
         // btn_createStall
         // 
         btn_createStall.Font = new Font("Segoe UI", 9F);
         btn_createStall.Location = new Point(15, 130);
         btn_createStall.Name = "btn_createStall";
         btn_createStall.Size = new Size(100, 30);
         btn_createStall.TabIndex = 5;
         btn_createStall.Text = "Create Stall";
         btn_createStall.UseVisualStyleBackColor = true;
         btn_createStall.Click += CreateStall_Click;
         // 
         // btn_destroyStall
         // 
         btn_destroyStall.Font = new Font("Segoe UI", 9F);
         btn_destroyStall.Location = new Point(125, 130);
         btn_destroyStall.Name = "btn_destroyStall";
         btn_destroyStall.Size = new Size(100, 30);
         btn_destroyStall.TabIndex = 6;
         btn_destroyStall.Text = "Destroy";
         btn_destroyStall.UseVisualStyleBackColor = true;
         btn_destroyStall.Click += btn_destroyStall_Click;
         // 
         // btn_openStall
         // 
         btn_openStall.Font = new Font("Segoe UI", 9F);
         btn_openStall.Location = new Point(15, 170);
         btn_openStall.Name = "btn_openStall";
         btn_openStall.Size = new Size(100, 30);
         btn_openStall.TabIndex = 7;
         btn_openStall.Text = "Open (multicast)";
         btn_openStall.UseVisualStyleBackColor = true;
         btn_openStall.Click += btn_openStall_Click;
         // 
         // btn_closeStall
         // 
         btn_closeStall.Font = new Font("Segoe UI", 9F);
         btn_closeStall.Location = new Point(125, 170);
         btn_closeStall.Name = "btn_closeStall";
         btn_closeStall.Size = new Size(100, 30);
         btn_closeStall.TabIndex = 8;
         btn_closeStall.Text = "Close (multicast)";
         btn_closeStall.UseVisualStyleBackColor = true;
         btn_closeStall.Click += btn_closeStall_Click;
         // 
         // lbl_stallState
         // 
         lbl_stallState.AutoSize = true;
         lbl_stallState.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
         lbl_stallState.Location = new Point(15, 218);
         lbl_stallState.Name = "lbl_stallState";
         lbl_stallState.Size = new Size(130, 15);
         lbl_stallState.TabIndex = 9;
         lbl_stallState.Text = "Disconnected";
         // 
         // gb_itemlist
         // 
         gb_itemlist.Controls.Add(listView_items);
         gb_itemlist.Controls.Add(btn_addItem);
         gb_itemlist.Controls.Add(btn_removeItem);
         gb_itemlist.Controls.Add(btn_refreshList);
         gb_itemlist.Controls.Add(lbl_sorting);
         gb_itemlist.Controls.Add(txtbox_price);
         gb_itemlist.Controls.Add(btn_updatePrice);
         gb_itemlist.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
         gb_itemlist.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
         gb_itemlist.Location = new Point(380, 10);
         gb_itemlist.Name = "gb_itemlist";
         gb_itemlist.Size = new Size(500, 440);
         gb_itemlist.TabIndex = 1;
         gb_itemlist.TabStop = false;
         gb_itemlist.Text = "Stall Item List";
         // 
         // listView_items
         // 
         listView_items.Columns.AddRange(new ColumnHeader[] { tblColHeader_name, tblColHeader_stack, tblColHeader_perPiece, tblColHeader_volume, tblColHeader_buyTurnus, tblColHeader_sellTurnus, tblColHeader_alchemy });
         listView_items.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
         listView_items.FullRowSelect = true;
         listView_items.HeaderStyle = ColumnHeaderStyle.Nonclickable;
         listView_items.Location = new Point(10, 25);
         listView_items.MultiSelect = false;
         listView_items.Name = "listView_items";
         listView_items.Size = new Size(480, 345);
         listView_items.TabIndex = 0;
         listView_items.View = System.Windows.Forms.View.Details;
         // 
         // tblColHeader_name
         // 
         tblColHeader_name.Text = "Name";
         tblColHeader_name.Width = 48;
         // 
         // tblColHeader_stack
         // 
         tblColHeader_stack.Text = "Stack";
         tblColHeader_stack.Width = 115;
         // 
         // tblColHeader_perPiece
         // 
         tblColHeader_perPiece.Text = "Price";
         tblColHeader_perPiece.Width = 40;
         // 
         // tblColHeader_volume
         // 
         tblColHeader_volume.Text = "Volume";
         tblColHeader_volume.Width = 60;
         // 
         // tblColHeader_buyTurnus
         // 
         tblColHeader_buyTurnus.Text = "Register Turnus";
         tblColHeader_buyTurnus.Width = 45;
         // 
         // tblColHeader_sellTurnus
         // 
         tblColHeader_sellTurnus.Text = "Sell Turnus";
         tblColHeader_sellTurnus.Width = 45;
         // 
         // tblColHeader_alchemy
         // 
         tblColHeader_alchemy.Text = "Alchemy Item";
         tblColHeader_alchemy.Width = 45;
         // 
         // btn_addItem
         // 
         btn_addItem.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
         btn_addItem.Font = new Font("Segoe UI", 9F);
         btn_addItem.Location = new Point(10, 382);
         btn_addItem.Name = "btn_addItem";
         btn_addItem.Size = new Size(90, 28);
         btn_addItem.TabIndex = 1;
         btn_addItem.Text = "Add Item";
         btn_addItem.UseVisualStyleBackColor = true;
         btn_addItem.Click += btn_addItem_Click;
         // 
         // btn_removeItem
         // 
         btn_removeItem.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
         btn_removeItem.Font = new Font("Segoe UI", 9F);
         btn_removeItem.Location = new Point(110, 382);
         btn_removeItem.Name = "btn_removeItem";
         btn_removeItem.Size = new Size(90, 28);
         btn_removeItem.TabIndex = 2;
         btn_removeItem.Text = "Remove Item";
         btn_removeItem.UseVisualStyleBackColor = true;
         btn_removeItem.Click += btn_removeItem_Click;
         // 
         // btn_refreshList
         // 
         btn_refreshList.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
         btn_refreshList.Font = new Font("Segoe UI", 9F);
         btn_refreshList.Location = new Point(210, 382);
         btn_refreshList.Name = "btn_refreshList";
         btn_refreshList.Size = new Size(132, 28);
         btn_refreshList.TabIndex = 3;
         btn_refreshList.Text = "Refersh List";
         btn_refreshList.UseVisualStyleBackColor = true;
         btn_refreshList.Click += btn_refreshList_Click;
         // 
         // lbl_sorting
         // 
         lbl_sorting.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
         lbl_sorting.AutoSize = true;
         lbl_sorting.Font = new Font("Segoe UI", 9F);
         lbl_sorting.Location = new Point(248, 388);
         lbl_sorting.Name = "lbl_sorting";
         lbl_sorting.Size = new Size(38, 15);
         lbl_sorting.TabIndex = 4;
         lbl_sorting.Text = "Filter:";
         // 
         // txtbox_price
         // 
         txtbox_price.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
         txtbox_price.Font = new Font("Segoe UI", 9F);
         txtbox_price.Location = new Point(290, 385);
         txtbox_price.MaxLength = 20;
         txtbox_price.Name = "txtbox_price";
         txtbox_price.Size = new Size(95, 23);
         txtbox_price.TabIndex = 5;
         txtbox_price.Text = "0";
         txtbox_price.KeyPress += txtbox_price_KeyPress;
         // 
         // btn_updatePrice
         // 
         btn_updatePrice.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
         btn_updatePrice.Font = new Font("Segoe UI", 9F);
         btn_updatePrice.Location = new Point(390, 382);
         btn_updatePrice.Name = "btn_updatePrice";
         btn_updatePrice.Size = new Size(100, 28);
         btn_updatePrice.TabIndex = 6;
         btn_updatePrice.Text = "Update Price";
         btn_updatePrice.UseVisualStyleBackColor = true;
         btn_updatePrice.Click += btn_updatePrice_Click;
         // 
         // gb_edit
         // 
         gb_edit.Controls.Add(lbl_slot);
         gb_edit.Controls.Add(lbl_count);
         gb_edit.Controls.Add(lbl_volume);
         gb_edit.Controls.Add(lbl_itemInfo);
         gb_edit.Controls.Add(btn_putItem);
         gb_edit.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
         gb_edit.Location = new Point(10, 275);
         gb_edit.Name = "gb_edit";
         gb_edit.Size = new Size(360, 230);
         gb_edit.TabIndex = 3;
         gb_edit.TabStop = false;
         gb_edit.Text = "Item Details";
         // 
         // lbl_slot
         // 
         lbl_slot.AutoSize = true;
         lbl_slot.Font = new Font("Segoe UI", 9F);
         lbl_slot.Location = new Point(15, 35);
         lbl_slot.Name = "lbl_slot";
         lbl_slot.Size = new Size(108, 15);
         lbl_slot.TabIndex = 0;
         lbl_slot.Text = "Not Item Selected";
         // 
         // lbl_count
         // 
         lbl_count.AutoSize = true;
         lbl_count.Font = new Font("Segoe UI", 9F);
         lbl_count.Location = new Point(15, 60);
         lbl_count.Name = "lbl_count";
         lbl_count.Size = new Size(93, 15);
         lbl_count.TabIndex = 1;
         lbl_count.Text = "Slot: 0 / 10 (max)";
         // 
         // lbl_volume
         // 
         lbl_volume.AutoSize = true;
         lbl_volume.Font = new Font("Segoe UI", 9F);
         lbl_volume.Location = new Point(15, 85);
         lbl_volume.Name = "lbl_volume";
         lbl_volume.Size = new Size(154, 15);
         lbl_volume.TabIndex = 2;
         lbl_volume.Text = "Stall Volume: 0 gold (avg)";
         // 
         // lbl_itemInfo
         // 
         lbl_itemInfo.AutoSize = true;
         lbl_itemInfo.Font = new Font("Segoe UI", 9F);
         lbl_itemInfo.Location = new Point(15, 110);
         lbl_itemInfo.Name = "lbl_itemInfo";
         lbl_itemInfo.Size = new Size(141, 15);
         lbl_itemInfo.TabIndex = 3;
         lbl_itemInfo.Text = "No item loaded to inspect.";
         // 
         // btn_putItem
         // 
         btn_putItem.Font = new Font("Segoe UI", 9F);
         btn_putItem.Location = new Point(15, 150);
         btn_putItem.Name = "btn_putItem";
         btn_putItem.Size = new Size(130, 28);
         btn_putItem.TabIndex = 4;
         btn_putItem.Text = "Update Items List";
         btn_putItem.UseVisualStyleBackColor = true;
         btn_putItem.Click += btn_putItem_Click;
         // 
         // Main
         // 
         AutoScaleDimensions = new SizeF(120F, 120F);
         AutoScaleMode = AutoScaleMode.Dpi;
         Dock = DockStyle.Fill;
         Controls.Add(gb_general);
         Controls.Add(gb_itemlist);
         Controls.Add(gb_edit);
         Name = "Main";
         Size = new Size(890, 490);
         BackColor = SystemColors.Control;
         gb_general.ResumeLayout(false);
         gb_general.PerformLayout();
         gb_itemlist.ResumeLayout(false);
         gb_itemlist.PerformLayout();
         gb_edit.ResumeLayout(false);
         gb_edit.PerformLayout();
         ResumeLayout(false);

      }
      #endregion
      #endregion
   }
}
