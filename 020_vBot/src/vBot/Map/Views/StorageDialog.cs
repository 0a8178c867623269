/*
 * Shows a window next to a storage NPC that lists the player's inventory and the NPC storage side
 * by side. It moves items and gold between them by sending packets to the server. When the form is
 * shown, OpenStorageAsync runs OpenStorage on a worker thread, which walks the character near the
 * NPC, requests the storage and waits for its data. Only when that succeeds are the controls
 * enabled and _isTalking set. Each button handler disables the controls, runs its blocking packet
 * exchange through Task.Run, pauses briefly, then re-enables the controls and rebuilds both grids
 * from Me().Inventory and Me().Storage. Closing the form sends the close request, clears the local
 * storage and talk state and disposes the cached icons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using vBot.Core.Api;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Inventory;
using vBot.Core.Objects.Spawn;
using static vBot.Core.Api.Core;
using static vBot.Core.Api.Game;
using TalkOption = vBot.Core.TalkOption;

namespace vBot.Map.Views
{
    public class StorageDialog : Form
    {
        /// <summary>
        /// Held for the dialog's lifetime; every request sent from here carries its UniqueId.
        /// </summary>
        private readonly SpawnedNpcNpc _npc;

        // UI Controls
        private DataGridView _inventoryGrid;
        private DataGridView _storageGrid;
        private Label _lblWalletTiqn;
        private Label _lblStorageTiqn;
        private NumericUpDown _goldNumericUpDown;
        private Button _btnDeposit;
        private Button _btnWithdraw;
        private Button _btnDepositItems;
        private Button _btnWithdrawItems;
        private Button _btnStackItems;
        private Label _lblStatus;
        private Label _lblInventoryTitle;
        private Label _lblStorageTitle;
        /// <summary>
        /// Set true only after the storage has opened and false on close; the item and stack
        /// handlers return at once while it is false.
        /// </summary>
        private bool _isTalking;

        /// <summary>
        /// Icons are keyed by the record's CodeName, or by its ID as text when CodeName is null.
        /// Images are reused across refreshes and disposed in OnFormClosed.
        /// </summary>
        private readonly Dictionary<string, Image> _iconCache = new(StringComparer.Ordinal);

        public StorageDialog(SpawnedNpcNpc npc)
        {
            _npc = npc;
            InitializeComponent();
        }

        /// <summary>
        /// Builds a fixed 920x570 layout by hand: the inventory grid on the left, the storage grid
        /// on the right, the &gt;&gt; and &lt;&lt; transfer buttons between them, gold controls
        /// under the inventory and a status line across the bottom.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();

            // Form setup
            Text = "Storage - " + _npc.Record.GetRealName(false);
            ClientSize = new Size(920, 570);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            _lblInventoryTitle = new Label
            {
                Text = "Inventory",
                Location = new Point(12, 9),
                AutoSize = true,
                Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold)
            };

            _lblStorageTitle = new Label
            {
                Text = "Storage",
                Location = new Point(490, 9),
                AutoSize = true,
                Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold)
            };

            _inventoryGrid = new DataGridView
            {
                Location = new Point(12, 32),
                Size = new Size(400, 420)
            };

            _storageGrid = new DataGridView
            {
                Location = new Point(490, 32),
                Size = new Size(400, 420)
            };
            ConfigureDataGridView(_inventoryGrid);
            ConfigureDataGridView(_storageGrid);

            _btnDepositItems = new Button
            {
                Text = ">>",
                Location = new Point(418, 180),
                Size = new Size(66, 30),
                Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Bold)
            };

            _btnWithdrawItems = new Button
            {
                Text = "<<",
                Location = new Point(418, 216),
                Size = new Size(66, 30),
                Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Bold)
            };

            _btnDepositItems.Click += DepositItemsClick;
            _btnWithdrawItems.Click += WithdrawItemsClick;

            _lblWalletTiqn = new Label
            {
                Text = "Tiqn: 0",
                Location = new Point(12, 456),
                AutoSize = true,
                Font = new Font("Microsoft Sans Serif", 9f),
            };

            _lblStorageTiqn = new Label
            {
                Text = "Tiqn: 0",
                Location = new Point(490, 456),
                AutoSize = true,
                Font = new Font("Microsoft Sans Serif", 9f),
            };

            _goldNumericUpDown = new NumericUpDown
            {
                Location = new Point(12, 480),
                Size = new Size(180, 25),
                Minimum = 0,
                Maximum = ulong.MaxValue,
                Value = 0,
                ThousandsSeparator = true,
            };

            _btnDeposit = new Button
            {
                Text = "Deposit",
                Location = new Point(200, 478),
                Size = new Size(100, 28),
                Font = new Font("Microsoft Sans Serif", 9f),
            };

            _btnWithdraw = new Button
            {
                Text = "Withdraw",
                Location = new Point(308, 478),
                Size = new Size(104, 28),
                Font = new Font("Microsoft Sans Serif", 9f),
            };

            _btnDeposit.Click += DepositGoldClick;
            _btnWithdraw.Click += WithdrawGoldClick;

            _btnStackItems = new Button
            {
                Text = "Stack Items",
                Location = new Point(816, 478),
                Size = new Size(74, 28),
                Font = new Font("Microsoft Sans Serif", 9f),
            };
            _btnStackItems.Click += StackItemsClick;

            _lblStatus = new Label
            {
                Text = "Ready",
                Location = new Point(12, 512),
                Size = new Size(880, 20),
                Font = new Font("Microsoft Sans Serif", 9f),
                ForeColor = System.Drawing.SystemColors.AppWorkspace,
            };

            Controls.Add(_lblInventoryTitle);
            Controls.Add(_lblStorageTitle);
            Controls.Add(_inventoryGrid);
            Controls.Add(_storageGrid);
            Controls.Add(_btnDepositItems);
            Controls.Add(_btnWithdrawItems);
            Controls.Add(_lblWalletTiqn);
            Controls.Add(_lblStorageTiqn);
            Controls.Add(_goldNumericUpDown);
            Controls.Add(_btnDeposit);
            Controls.Add(_btnWithdraw);
            Controls.Add(_btnStackItems);
            Controls.Add(_lblStatus);

            SetControlsEnabled(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Gives both grids the same columns so AddItemRow can fill them by position: icon, slot,
        /// name, amount, plus, and a hidden Item column that holds the InventoryItem itself.
        /// </summary>
        private static void ConfigureDataGridView(DataGridView grid)
        {
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.RowHeadersVisible = false;
            // Full-row selection with MultiSelect lets the transfer buttons collect every selected
            // row through SelectedRows.
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.ReadOnly = true;
            grid.MultiSelect = true;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            grid.BackgroundColor = Color.White;
            grid.RowTemplate.Height = 24;

            // Columns
            grid.Columns.Add(new DataGridViewImageColumn
            {
                Name = "Icon",
                HeaderText = "",
                Width = 36,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
                ImageLayout = DataGridViewImageCellLayout.Zoom
            });
            grid.Columns.Add("Slot", "Slot");
            grid.Columns.Add("Name", "Name");
            grid.Columns.Add("Amount", "Amount");
            grid.Columns.Add("Plus", "+");
            grid.Columns.Add("Item", "Item");
            grid.Columns["Slot"].Width = 50;
            grid.Columns["Slot"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            grid.Columns["Amount"].Width = 60;
            grid.Columns["Amount"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            grid.Columns["Plus"].Width = 40;
            grid.Columns["Plus"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            // The hidden Item column is how the click handlers get back to the InventoryItem
            // object behind a row, instead of looking it up by slot.
            grid.Columns["Item"].Visible = false;
        }

        /// <summary>
        /// Opening starts only once the form is visible, so the status label can show progress.
        /// Because this is async void, an exception from OpenStorageAsync is not returned to any
        /// caller.
        /// </summary>
        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            await OpenStorageAsync();
        }

        /// <summary>
        /// Sends the close request for the NPC and waits up to 5 seconds for a 0xB04B reply whose
        /// first byte is 1, returning whether that reply arrived. OnFormClosed ignores the returned
        /// value.
        /// </summary>
        private bool CloseStorage()
        {
            bool closed;

            try
            {
                var packet = new Packet(0x704B);
                packet.WriteUInt(_npc.UniqueId);
                // EndTalk is called before the close packet is sent.
                Game.EndTalk(_npc.UniqueId);

                var callback = new AwaitCallback(response =>
                    response.ReadByte() != 1 ? AwaitCallbackResult.Fail : AwaitCallbackResult.Success, 0xB04B);
                PacketManager.SendPacket(packet, PacketDestination.Server, callback);
                callback.AwaitResponse(5000);
                closed = callback.IsCompleted;
            }
            catch
            {
                // Any exception during the send or wait is reported as not closed rather than
                // thrown, since this runs inside OnFormClosed.
                closed = false;
            }
            finally
            {
                // Local state is reset whether or not the server answered: storage is cleared, the
                // NPC is deselected only if it is still the selected entity, and TalkingNpc is
                // cleared.
                if (Me() != null)
                {
                    Me().Storage = null;
                }

                // When nothing is selected, selectedId is null and the comparison with the NPC's
                // id is false.
                uint? selectedId = Game.SelectedEntity?.UniqueId;
                if (selectedId == _npc.UniqueId)
                {
                    Game.SelectedEntity = null;
                }

                if (Me()?.State != null)
                {
                    Me().State.TalkingNpc = null;
                }
            }

            return closed;
        }

        /// <summary>
        /// Runs the blocking OpenStorage on a thread-pool thread, then resumes on the UI thread to
        /// update the form.
        /// </summary>
        private async Task OpenStorageAsync()
        {
            _lblStatus.Text = "Opening storage...";

            var (success, message) = await Task.Run(() => OpenStorage());

            // The user may close the form while the worker is still waiting, and touching controls
            // after disposal would throw.
            if (IsDisposed) return;

            if (!success)
            {
                _lblStatus.Text = message ?? "Failed to open storage window";
                return;
            }

            _isTalking = true;
            SetControlsEnabled(true);
            // A short pause before reading Me().Storage, so that the grids pick up data that
            // arrived with the reply.
            await Task.Delay(250);
            RefreshGrids();
            _lblStatus.Text = "Storage opened";
        }

        /// <summary>
        /// Rebuilds both grids from scratch using the current Me() state and must run on the UI
        /// thread. When Me().Storage is null, the storage labels keep their previous text.
        /// </summary>
        private void RefreshGrids()
        {
            _inventoryGrid.Rows.Clear();
            _storageGrid.Rows.Clear();

            foreach (var item in Me().Inventory.Items)
            {
                AddItemRow(_inventoryGrid, item);
            }

            var storage = Me().Storage;

            if (storage != null)
            {
                // Storage is walked by index from 0 to Count-1, and empty (null) entries are
                // skipped.
                for (int i = 0; i < storage.Count; i++)
                {
                    var item = storage[i];

                    if (item == null) continue;

                    AddItemRow(_storageGrid, item);
                }

                _lblStorageTiqn.Text = $"Tiqn: {storage.Gold:N0}";
                // Count and Capacity come from the Storage object; for example, 37 and 150 give
                // "Storage (37/150)".
                _lblStorageTitle.Text = $"Storage ({storage.Count}/{storage.Capacity})";
            }

            _lblWalletTiqn.Text = $"Tiqn: {Me().Gold:N0}";
            _lblInventoryTitle.Text = $"Inventory ({Me().Inventory.Items.Count()})";
        }

        /// <summary>
        /// Row values follow the column order from ConfigureDataGridView, and the last argument
        /// fills the hidden Item column.
        /// </summary>
        private void AddItemRow(DataGridView grid, InventoryItem item)
        {
            // An OptLevel of 0 or below gives an empty cell; an OptLevel of 7 gives "+7".
            var plusText = item.OptLevel <= 0
                ? ""
                : $"+{item.OptLevel}";

            // A null Record shows as "ID " followed by item.ID, with a blank 24x24 icon.
            grid.Rows.Add(
                GetCachedImage(item.Record),
                item.Slot,
                item.Record?.GetRealName(false) ?? $"ID {item.ID}",
                item.Amount,
                plusText,
                item
            );
        }

        /// <summary>
        /// Returns a shared image for a record, loading it with UI.GetResource once per key. A null
        /// record or a missing resource yields a blank 24x24 bitmap.
        /// </summary>
        private Image GetCachedImage(RefObjCommon item)
        {
            // This bitmap is not cached, so each row with a null record gets its own.
            if (item == null) return new Bitmap(24, 24);

            string key = item.CodeName ?? item.ID.ToString();

            if (_iconCache.TryGetValue(key, out var cachedImage))
            {
                return cachedImage;
            }

            var img = UI.GetResource(item);
            // The blank replacement is cached too, so a missing resource is not looked up again.
            if (img == null) img = new Bitmap(24, 24);

            _iconCache[key] = img;
            return img;
        }

        /// <summary>
        /// Collects the InventoryItem objects of the selected inventory rows and deposits them one
        /// at a time on a worker thread, pausing 300 ms between them.
        /// </summary>
        private async void DepositItemsClick(object sender, EventArgs e)
        {
            if (!_isTalking) return;

            var items = new List<InventoryItem>();
            foreach (DataGridViewRow row in _inventoryGrid.SelectedRows)
            {
                if (row.Cells["Item"].Value is InventoryItem item)
                {
                    items.Add(item);
                }
            }

            if (items.Count == 0)
            {
                _lblStatus.Text = "No items selected";
                return;
            }

            SetControlsEnabled(false);
            int deposited = 0;
            int failed = 0;
            bool storageFull = false;

            foreach (var item in items)
            {
                // Returning here leaves the controls disabled, but the form is already gone.
                if (IsDisposed) return;

                _lblStatus.Text = $"Depositing {item.Record?.GetRealName(false)} ({deposited + 1}/{items.Count})...";

                var result = await Task.Run(() => DepositItem(item));

                // DepositItem gives Failed when no free storage slot exists. The loop stops there
                // and the remaining items are not tried.
                if (result == TransferResult.Failed)
                {
                    storageFull = true;
                    break;
                }

                // DepositItem returns Unknown when the server reply completed the callback, so
                // Unknown is counted as a deposit and any other value as a failure.
                if (result == TransferResult.Unknown)
                {
                    deposited++;
                }
                else
                {
                    failed++;
                }

                await Task.Delay(300);
            }

            if (IsDisposed) return;

            if (storageFull)
            {
                _lblStatus.Text = $"Storage is full, deposited {deposited} item(s)";
            }
            else if (failed > 0)
            {
                _lblStatus.Text = $"Deposited {deposited} item(s), {failed} failed";
            }
            else
            {
                _lblStatus.Text = $"Deposited {deposited} item(s)";
            }

            SetControlsEnabled(true);
            RefreshGrids();
        }

        /// <summary>
        /// Mirrors DepositItemsClick for the storage grid, using WithdrawItem.
        /// </summary>
        private async void WithdrawItemsClick(object sender, EventArgs e)
        {
            if (!_isTalking) return;

            var items = new List<InventoryItem>();
            foreach (DataGridViewRow row in _storageGrid.SelectedRows)
            {
                if (row.Cells["Item"].Value is InventoryItem item)
                {
                    items.Add(item);
                }
            }

            if (items.Count == 0)
            {
                _lblStatus.Text = "No items selected";
                return;
            }

            SetControlsEnabled(false);
            int withdrawn = 0;
            int failed = 0;
            bool inventoryFull = false;

            foreach (var item in items)
            {
                if (IsDisposed) return;

                _lblStatus.Text = $"Withdrawing {item.Record?.GetRealName(false)} ({withdrawn + 1}/{items.Count})...";

                var result = await Task.Run(() => WithdrawItem(item));

                // WithdrawItem gives Skipped when the inventory reports no free slot, and the loop
                // stops there.
                if (result == TransferResult.Skipped)
                {
                    inventoryFull = true;
                    break;
                }

                // As with deposits, Unknown marks a completed reply.
                if (result == TransferResult.Unknown)
                {
                    withdrawn++;
                }
                else
                {
                    failed++;
                }

                await Task.Delay(300);
            }

            if (IsDisposed) return;

            if (inventoryFull)
            {
                _lblStatus.Text = $"Inventory is full, withdrew {withdrawn} item(s)";
            }
            else if (failed > 0)
            {
                _lblStatus.Text = $"Withdrew {withdrawn} item(s), {failed} failed";
            }
            else
            {
                _lblStatus.Text = $"Withdrew {withdrawn} item(s)";
            }

            SetControlsEnabled(true);
            RefreshGrids();
        }

        /// <summary>
        /// Merges partial stacks inside storage on a worker thread and reports how many move
        /// requests the server answered.
        /// </summary>
        private async void StackItemsClick(object sender, EventArgs e)
        {
            if (!_isTalking) return;

            var storage = Me().Storage;

            // There is nothing to stack before the storage data has loaded.
            if (storage == null) return;

            SetControlsEnabled(false);
            _lblStatus.Text = "Stacking...";

            int stacked = await Task.Run(() => MergeStacks(storage));

            if (IsDisposed) return;

            await Task.Delay(250);

            // Zero answered moves shows the no-duplicates message, even when groups existed but no
            // reply came.
            _lblStatus.Text = stacked <= 0
                ? "No duplicate items found"
                : $"Stacked {stacked} items successfully";
            SetControlsEnabled(true);
            RefreshGrids();
        }

        /// <summary>
        /// Blocks the calling thread, so it is run through Task.Run. It groups partial stacks by
        /// item ID and, in each group of two or more, moves the smaller stacks into the largest
        /// one.
        /// </summary>
        private int MergeStacks(Storage storage)
        {
            int stacked = 0;

            // Candidates are non-null, stackable items below MaxStack; full stacks are left out
            // because they cannot take more.
            var stackableGroups = storage
                .Where(i => i != null &&
                            i.Record != null &&
                            i.Record.Stackable &&
                            i.Amount < i.Record.MaxStack)
                .GroupBy(i => i.ID)
                .Where(g => g.Count() >= 2)
                .ToList();

            foreach (var group in stackableGroups)
            {
                // The largest stack becomes the target. OrderByDescending is stable, so stacks
                // with equal amounts keep their grouping order.
                var items = group.OrderByDescending(i => i.Amount).ToList();
                var target = items[0];

                for (int i = 1; i < items.Count; i++)
                {
                    // Example: with MaxStack 100, a target of 80 and a source of 50,
                    // availableSpace is 20 and amount is Math.Min(50, 20) = 20.
                    var source = items[i];

                    // Calculate available space (MaxStack - CurrentAmount)
                    int availableSpace = target.Record.MaxStack - target.Amount;
                    // The break ends the loop for this group only; the other groups are still
                    // processed.
                    if (availableSpace <= 0) break;

                    // Calculate amount to move (Min of Available Space or Source Amount)
                    ushort amount = (ushort)Math.Min(source.Amount, availableSpace);

                    // The packet carries subtype byte 1, then the source slot, target slot, ushort
                    // quantity and NPC id, in the order written below.
                    var stackPacket = new Packet(0x7034);

                    // Move/Stack Command
                    stackPacket.WriteByte(1);

                    // Source slot
                    stackPacket.WriteByte(source.Slot);

                    // Destination slot
                    stackPacket.WriteByte(target.Slot);

                    // Quantity to stack
                    stackPacket.WriteUShort(amount);

                    // Storage NPC
                    stackPacket.WriteUInt(_npc.UniqueId);

                    // No handler is given, so completion depends only on a 0xB034 reply arriving
                    // within 5 seconds.
                    var callback = new AwaitCallback(null, 0xB034);
                    PacketManager.SendPacket(stackPacket, PacketDestination.Server, callback);
                    callback.AwaitResponse(5000);

                    // A timeout is not counted, and the loop moves on to the next source without
                    // the pause.
                    if (callback.IsCompleted)
                    {
                        stacked++;
                        Thread.Sleep(200); // Wait for server to process!
                    }
                }
            }

            return stacked;
        }

        /// <summary>
        /// Sends subtype 2 to move an inventory slot into the first free storage slot, then waits
        /// up to 5 seconds for the matching reply.
        /// </summary>
        private TransferResult DepositItem(InventoryItem item)
        {
            var storage = Me().Storage;

            // With no storage data loaded it returns Success without sending anything, which
            // DepositItemsClick counts as a failure.
            if (storage == null)
            {
                return TransferResult.Success;
            }

            byte inventorySlot = item.Slot;
            byte storageSlot = storage.GetFreeSlot();

            // GetFreeSlot reports a full storage as byte.MaxValue here.
            if (storageSlot == byte.MaxValue)
            {
                return TransferResult.Failed;
            }

            var packet = new Packet(0x7034);
            packet.WriteByte(2);
            packet.WriteByte(inventorySlot);
            packet.WriteByte(storageSlot);
            packet.WriteUInt(_npc.UniqueId);

            // A first byte other than 1 fails the callback. A reply for another subtype or other
            // slots returns None, so only the echo of this exact move completes it.
            var callback = new AwaitCallback(response =>
            {
                if (response.ReadByte() != 1) return AwaitCallbackResult.Fail;
                if (response.ReadByte() != 2) return AwaitCallbackResult.None;

                byte source = response.ReadByte();
                byte destination = response.ReadByte();

                if (source != inventorySlot || destination != storageSlot) return AwaitCallbackResult.None;

                return AwaitCallbackResult.Success;
            }, 0xB034);
            PacketManager.SendPacket(packet, PacketDestination.Server, callback);
            callback.AwaitResponse(5000);

            // A completed callback maps to Unknown, and a timeout or failure maps to Success;
            // DepositItemsClick reads the values in that sense.
            return callback.IsCompleted ? TransferResult.Unknown : TransferResult.Success;
        }

        /// <summary>
        /// The same exchange as DepositItem in the other direction: subtype 3, from the item's
        /// storage slot to a free inventory slot.
        /// </summary>
        private TransferResult WithdrawItem(InventoryItem item)
        {
            byte storageSlot = item.Slot;
            byte inventorySlot = Me().Inventory.GetFreeSlot();

            // Here a free-slot value of 0 is taken as meaning there is no free slot.
            if (inventorySlot == 0)
            {
                return TransferResult.Skipped;
            }

            var packet = new Packet(0x7034);
            packet.WriteByte(3);
            packet.WriteByte(storageSlot);
            packet.WriteByte(inventorySlot);
            packet.WriteUInt(_npc.UniqueId);

            var callback = new AwaitCallback(response =>
            {
                if (response.ReadByte() != 1) return AwaitCallbackResult.Fail;
                if (response.ReadByte() != 3) return AwaitCallbackResult.None;

                byte source = response.ReadByte();
                byte destination = response.ReadByte();

                if (source != storageSlot || destination != inventorySlot) return AwaitCallbackResult.None;

                return AwaitCallbackResult.Success;
            }, 0xB034);
            PacketManager.SendPacket(packet, PacketDestination.Server, callback);
            callback.AwaitResponse(5000);

            return callback.IsCompleted ? TransferResult.Unknown : TransferResult.Success;
        }

        /// <summary>
        /// Sends subtype 12 with the amount as a ulong and waits up to 5 seconds for a reply that
        /// echoes both. It has no _isTalking check, but the button stays disabled until the storage
        /// opens.
        /// </summary>
        private async void DepositGoldClick(object sender, EventArgs e)
        {
            // The NumericUpDown is bounded to 0 through ulong.MaxValue, which keeps its value in
            // range for the cast. A zero amount sends nothing.
            var amount = (ulong)_goldNumericUpDown.Value;

            if (amount == 0) return;

            SetControlsEnabled(false);
            _lblStatus.Text = $"Depositing {amount:N0} gold...";

            var success = await Task.Run(() =>
            {
                if (Me().Storage == null) return false;

                var packet = new Packet(0x7034);
                packet.WriteByte(12);
                packet.WriteULong(amount);

                var callback = new AwaitCallback(response =>
                {
                    if (response.ReadByte() != 1) return AwaitCallbackResult.Fail;
                    if (response.ReadByte() != 12) return AwaitCallbackResult.None;
                    // A reply echoing a different amount is not taken as this deposit.
                    if (response.ReadULong() != amount) return AwaitCallbackResult.None;

                    return AwaitCallbackResult.Success;
                }, 0xB034);
                PacketManager.SendPacket(packet, PacketDestination.Server, callback);
                callback.AwaitResponse(5000);

                return callback.IsCompleted;
            });

            if (IsDisposed) return;

            await Task.Delay(250);

            _lblStatus.Text = success
                ? $"Deposited {amount:N0} gold"
                : "Gold deposit failed";
            SetControlsEnabled(true);
            RefreshGrids();
        }

        /// <summary>
        /// Works the same way as DepositGoldClick, using subtype 11 to withdraw gold.
        /// </summary>
        private async void WithdrawGoldClick(object sender, EventArgs e)
        {
            var amount = (ulong)_goldNumericUpDown.Value;

            if (amount == 0) return;

            SetControlsEnabled(false);
            _lblStatus.Text = $"Withdrawing {amount:N0} gold...";

            var success = await Task.Run(() =>
            {
                if (Me().Storage == null) return false;

                var packet = new Packet(0x7034);
                packet.WriteByte(11);
                packet.WriteULong(amount);

                var callback = new AwaitCallback(response =>
                {
                    if (response.ReadByte() != 1) return AwaitCallbackResult.Fail;
                    if (response.ReadByte() != 11) return AwaitCallbackResult.None;
                    if (response.ReadULong() != amount) return AwaitCallbackResult.None;

                    return AwaitCallbackResult.Success;
                }, 0xB034);
                PacketManager.SendPacket(packet, PacketDestination.Server, callback);
                callback.AwaitResponse(5000);

                return callback.IsCompleted;
            });

            if (IsDisposed) return;

            await Task.Delay(250);

            _lblStatus.Text = success
                ? $"Withdrew {amount:N0} gold"
                : "Gold withdraw failed";
            SetControlsEnabled(true);
            RefreshGrids();
        }

        /// <summary>
        /// Disables every control that can start a request, so only one packet exchange runs at a
        /// time; the status label stays active.
        /// </summary>
        private void SetControlsEnabled(bool enabled)
        {
            _inventoryGrid.Enabled = enabled;
            _storageGrid.Enabled = enabled;
            _goldNumericUpDown.Enabled = enabled;
            _btnDeposit.Enabled = enabled;
            _btnWithdraw.Enabled = enabled;
            _btnDepositItems.Enabled = enabled;
            _btnWithdrawItems.Enabled = enabled;
            _btnStackItems.Enabled = enabled;
        }

        /// <summary>
        /// CloseStorage runs on the UI thread and can block it for up to 5 seconds while awaiting
        /// the close reply.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _isTalking = false;
            CloseStorage();

            foreach (var image in _iconCache.Values)
            {
                // Disposal errors are swallowed so that one bad image does not stop the rest from
                // being released.
                try
                {
                    image?.Dispose();
                }
                catch
                {
                }
            }

            // Emptied so that no disposed image stays reachable from the cache.
            _iconCache.Clear();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Runs the blocking open sequence and returns success together with an optional status
        /// message.
        /// </summary>
        private (bool, string) OpenStorage()
        {
            try
            {
                // Clears any previous storage so that the later Me().Storage checks only see data
                // from this opening.
                Me().Storage = null;
                Game.SelectedEntity = null;
                Me().State.TalkingNpc = null;
                Thread.Sleep(500);

                // Beyond 5 units the character walks to the NPC, polling every 250 ms; it gives up
                // once waited passes 15000, which happens after the 61st poll at 15250 ms.
                if (_npc.Movement.Source.DistanceTo(Me().Movement.Source) > 5f)
                {
                    Me().MoveTo(_npc.Movement.Source, true, false);
                    int waited = 0;

                    while (_npc.Movement.Source.DistanceTo(Me().Movement.Source) > 5f)
                    {
                        Thread.Sleep(250);
                        waited += 250;

                        if (waited > 15000)
                        {
                            return (false, "Distance from storage is too big, can't open a window");
                        }
                    }

                    Thread.Sleep(250);
                }

                if (!NPCIsValid(_npc))
                {
                    return (false, "NPC is not valid");
                }

                // Registered before any request is sent, so a 0x3049 that arrives early is still
                // caught.
                var storageLoaded = new AwaitCallback(null, 0x3049);
                PacketManager.RegisterCallback(storageLoaded);

                var storageResponse = new AwaitCallback(null, 0x3047);

                // Registered up front and awaited in the finally block before client packets are
                // unblocked, which gives a 0xB046 reply up to 3 more seconds to arrive.
                var talkProbe = new AwaitCallback(response =>
                    response.ReadByte() != 1 ? AwaitCallbackResult.Fail : AwaitCallbackResult.Success, 0xB046);
                PacketManager.RegisterCallback(talkProbe);

                // Client packets stay blocked for the whole request sequence, and the finally
                // block turns this off on every path.
                PacketManager.BlockClientPackets = true;

                try
                {
                    // The first attempt sends 0x703C with the NPC id and a zero byte, then waits 2
                    // seconds for 0x3047.
                    var request = new Packet(0x703C);
                    request.WriteValue(_npc.UniqueId);
                    request.WriteByte(0);
                    PacketManager.SendPacket(request, PacketDestination.Server, storageResponse);
                    storageResponse.AwaitResponse(2000);

                    // Only when neither reply has arrived does it fall back to the talk route:
                    // BeginTalk with the storage option, then 0x7046 with the NPC id and byte 3.
                    if (!storageResponse.IsCompleted && !storageLoaded.IsCompleted)
                    {
                        Game.BeginTalk(_npc.UniqueId, TalkOption.Storage);

                        var talkResponse = new AwaitCallback(response =>
                            response.ReadByte() != 1 ? AwaitCallbackResult.Fail : AwaitCallbackResult.Success, 0xB046);

                        var talkPacket = new Packet(0x7046);
                        talkPacket.WriteUInt(_npc.UniqueId);
                        talkPacket.WriteByte(3);
                        PacketManager.SendPacket(talkPacket, PacketDestination.Server, talkResponse);
                        talkResponse.AwaitResponse(3000);

                        // If 0x3049 still has not come, it waits up to 5 seconds more for a 0x3047
                        // on a fresh callback, whose result is not checked here.
                        if (!storageLoaded.IsCompleted)
                        {
                            var storageData = new AwaitCallback(null, 0x3047);
                            PacketManager.RegisterCallback(storageData);
                            storageData.AwaitResponse(5000);
                        }
                    }
                }
                finally
                {
                    if (!talkProbe.IsCompleted)
                    {
                        talkProbe.AwaitResponse(3000);
                    }

                    PacketManager.BlockClientPackets = false;
                }

                // A further wait of up to 10 seconds for 0x3049, after client packets are
                // unblocked.
                if (!storageLoaded.IsCompleted)
                {
                    storageLoaded.AwaitResponse(10000);
                }

                // Success depends on storage data being present on Me(). A missing 0x3049 is not
                // treated as failure once Storage has been filled, so the final return also
                // succeeds.
                if (storageLoaded.IsCompleted && Me().Storage != null)
                {
                    return (true, null);
                }

                if (Me().Storage == null)
                {
                    return (false, "Failed to open storage window");
                }

                return (true, null);
            }
            catch (Exception ex)
            {
                // Clears TalkingNpc and turns the exception into the status message shown by
                // OpenStorageAsync.
                if (Me()?.State != null)
                {
                    Me().State.TalkingNpc = null;
                }

                return (false, "Exception while opening storage: " + ex.Message);
            }
        }

        /// <summary>
        /// The item handlers decide what each value means through their own checks: Unknown counts
        /// as transferred, Success as failed, Failed ends a deposit run as storage full, and
        /// Skipped ends a withdraw run as inventory full.
        /// </summary>
        internal enum TransferResult
        {
            Unknown = 0,
            Success = 1,
            Failed = 2,
            Skipped = 3,
        }
    }
}
