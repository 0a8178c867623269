/*
 * Keeps a list of tracked inventory slots and runs an automatic dismantle loop that picks the next
 * eligible grid item and hands its slot to AlchemyManager.TryDismantle. Settings live in
 * PlayerConfig and are read fresh on every access. RunAlchemyCheck checks the preconditions, sets
 * _isRunning and starts RunLoopAsync on the thread pool. Each pass either issues one dismantle
 * request or waits DelayMs and calls itself again. After a request, the next pass is started by
 * the alchemy event handlers, which also wait DelayMs and recheck _isRunning and AutoAlchemy
 * first. When StopOnLevel is on, only items whose current slot is in _items can be chosen, so
 * SyncCachedItems runs before any lookup by slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;

namespace vBot.Alchemy.Components;

/// <summary>
/// Tracks inventory items for alchemy and drives the alchemy loop
/// </summary>
public static class AlchemyAutomation
{
	/// <summary>
	/// Represents a tracked inventory item
	/// </summary>
	internal sealed class ItemSnapshot
	{
		/// <summary>
		/// Inventory slot the item was read from; SyncCachedItems rewrites it when the same item
		/// turns up in another slot.
		/// </summary>
		public byte Code;
		/// <summary>
		/// Holds the item's ItemId, not an amount; together with Tier it is the fingerprint used to
		/// recognise the item after it moves.
		/// </summary>
		public uint Count;
		public byte Tier;
		public string Description;
	}

	/// <summary>
	/// Gates every re-entry into RunLoopAsync; clearing it lets pending delayed tasks finish
	/// without starting another pass.
	/// </summary>
	private static bool _isRunning;
	private static bool _handlersRegistered;
	/// <summary>
	/// Each Code appears at most once when entries come from the Cache methods, because both check
	/// for an existing Code before adding.
	/// </summary>
	private static List<ItemSnapshot> _items = new List<ItemSnapshot>();
	/// <summary>
	/// Throttles the idle chat message in RunLoopAsync; MinValue makes the first idle pass log
	/// straight away.
	/// </summary>
	private static DateTime _lastNotice = DateTime.MinValue;

	/// <summary>
	/// Each setting is read from and written to PlayerConfig under its own key, with a default from
	/// ConstantProvider, so callers always see the saved value.
	/// </summary>
	public static bool AutoAlchemy
	{
		get => PlayerConfig.Get<bool>(StringTable.dsv(26419), ConstantProvider.dtb(0) != 0);
		set => PlayerConfig.Set(StringTable.dsv(26419), value);
	}

	public static bool AutoDismantle
	{
		get => PlayerConfig.Get<bool>(StringTable.dsv(26262), ConstantProvider.dtb(0) != 0);
		set => PlayerConfig.Set(StringTable.dsv(26262), value);
	}

	public static bool StopOnLevel
	{
		get => PlayerConfig.Get<bool>(StringTable.dsv(25190), ConstantProvider.dtb(0) != 0);
		set => PlayerConfig.Set(StringTable.dsv(25190), value);
	}

	public static bool ConfirmUse
	{
		get => PlayerConfig.Get<bool>(StringTable.dsv(25142), ConstantProvider.dtb(0) != 0);
		set => PlayerConfig.Set(StringTable.dsv(25142), value);
	}

	/// <summary>
	/// Compared against an item's ReqLevel1 in MeetsLevelRequirement, and only when ConfirmUse is
	/// on.
	/// </summary>
	public static int MinLevel
	{
		get => PlayerConfig.Get<int>(StringTable.dsv(23944), ConstantProvider.dtb(25));
		set => PlayerConfig.Set(StringTable.dsv(23944), value);
	}

	public static int Threshold
	{
		get => PlayerConfig.Get<int>(StringTable.dsv(23811), ConstantProvider.dtb(38));
		set => PlayerConfig.Set(StringTable.dsv(23811), value);
	}

	/// <summary>
	/// Pause before every retry in RunLoopAsync and before resuming after an alchemy event.
	/// </summary>
	public static int DelayMs
	{
		get => PlayerConfig.Get<int>(StringTable.dsv(23753), ConstantProvider.dtb(109));
		set => PlayerConfig.Set(StringTable.dsv(23753), value);
	}

	public static bool IsActive { get; internal set; }

	public static int SelectedSlot { get; private set; }

	public static int PreviousSlot { get; private set; }

	/// <summary>
	/// Event raised when the tracked item list changes
	/// </summary>
	public static event Action? StateChanged;

	/// <summary>
	/// Event raised after a successful alchemy result
	/// </summary>
	public static event Action? ItemsChanged;

	/// <summary>
	/// Resets the tracked list without touching _isRunning or IsActive, so a running loop keeps
	/// going.
	/// </summary>
	public static void ClearState()
	{
		AlchemyAutomation.RefreshSnapshot();
		AlchemyAutomation.ReservedHook();
		SingletonHolder380.hhn(ConstantProvider.dtb(0));
		SingletonHolder381.hhp(ConstantProvider.dtb(0));
	}

	/// <summary>
	/// Registers alchemy callbacks once
	/// </summary>
	private static void RegisterHandlers()
	{
		// Makes registration idempotent; a second subscription would make every event start a
		// duplicate loop task.
		if (_handlersRegistered)
		{
			return;
		}

		EventManager.SubscribeEvent(StringTable.dsv(21536), new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemyResult));
		EventManager.SubscribeEvent(StringTable.dsv(22481), new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemyFailed));
		EventManager.SubscribeEvent(StringTable.dsv(22356), new Action<ushort, AlchemyType>(OnAlchemyUsed));
		EventManager.SubscribeEvent(StringTable.dsv(22387), new Action<AlchemyType>(OnAlchemyComplete));
		EventManager.SubscribeEvent(StringTable.dsv(22217), new Action(OnRefreshRequested));
		EventManager.SubscribeEvent(StringTable.dsv(22247), new Action(OnStopRequested));
		// Written only after all six subscriptions, and this is the flag the guard above reads.
		_handlersRegistered = ConstantProvider.dtb(1) != 0;
	}

	/// <summary>
	/// Unregisters alchemy callbacks
	/// </summary>
	public static void UnregisterHandlers()
	{
		if (!_handlersRegistered)
		{
			return;
		}

		EventManager.UnsubscribeEvent(StringTable.dsv(22164), new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemyResult));
		EventManager.UnsubscribeEvent(StringTable.dsv(22066), new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemyFailed));
		EventManager.UnsubscribeEvent(StringTable.dsv(20951), new Action<ushort, AlchemyType>(OnAlchemyUsed));
		EventManager.UnsubscribeEvent(StringTable.dsv(20975), new Action<AlchemyType>(OnAlchemyComplete));
		EventManager.UnsubscribeEvent(StringTable.dsv(20987), new Action(OnRefreshRequested));
		EventManager.UnsubscribeEvent(StringTable.dsv(20892), new Action(OnStopRequested));
		_handlersRegistered = ConstantProvider.dtb(0) != 0;
	}

	/// <summary>
	/// Does more than StopAutomation: it also empties the tracked list. StateChanged is raised
	/// before the holders are reset and ItemsChanged after.
	/// </summary>
	private static void OnStopRequested()
	{
		_isRunning = ConstantProvider.dtb(0) != 0;
		AlchemyAutomation.IsActive = ConstantProvider.dtb(0) != 0;
		_items.Clear();
		StateChanged?.Invoke();
		SingletonHolder380.hhn(ConstantProvider.dtb(0));
		SingletonHolder381.hhp(ConstantProvider.dtb(0));
		ItemsChanged?.Invoke();
	}

	/// <summary>
	/// Swaps in a new empty list and raises no StateChanged, unlike ClearCache.
	/// </summary>
	public static void RefreshSnapshot()
	{
		_items = new List<ItemSnapshot>();
	}

	public static void ReservedHook()
	{
	}

	/// <summary>
	/// Ignored silently when the code is already tracked or the slot has no item or record; the
	/// event and the log happen only on an actual add.
	/// </summary>
	public static void CacheItemByCode(byte code)
	{
		if (_items.Any(x => x.Code == code))
		{
			return;
		}

		var item = Game.Player?.Inventory?.GetItemBySlot(code);
		if (item == null || item?.Record == null)
		{
			return;
		}

		var entry = new ItemSnapshot
		{
			Code = code,
			Count = item.ItemId,
			Tier = item.OptLevel,
			Description = item?.Record?.GetName(ConstantProvider.dtb(0) != 0),
		};
		_items.Add(entry);
		StateChanged?.Invoke();

		LogWriter.Write((LogCategory)ConstantProvider.dtb(56),
			$"{StringTable.dsv(20850)}{item?.Record?.GetName(ConstantProvider.dtb(0) != 0)}{StringTable.dsv(18989)}{code}{StringTable.dsv(18997)}");
	}

	/// <summary>
	/// Batch form of CacheItemByCode with one StateChanged and one log for the whole batch. Because
	/// each code is checked against the growing _items, repeats inside codes are skipped. For
	/// example, codes {5, 5, 7} with slot 7 empty add one entry and log a count of 1.
	/// </summary>
	public static void CacheItemsByCodes(IEnumerable<byte> codes)
	{
		var added = ConstantProvider.dtb(0);
		foreach (var code in codes)
		{
			if (_items.Any(x => x.Code == code))
			{
				continue;
			}

			var item = Game.Player?.Inventory?.GetItemBySlot(code);
			if (item == null || item?.Record == null)
			{
				continue;
			}

			var entry = new ItemSnapshot
			{
				Code = code,
				Count = item.ItemId,
				Tier = item.OptLevel,
				Description = item?.Record?.GetName(ConstantProvider.dtb(0) != 0),
			};
			_items.Add(entry);
			added += ConstantProvider.dtb(1);
		}

		if (added > ConstantProvider.dtb(0))
		{
			StateChanged?.Invoke();
			LogWriter.Write((LogCategory)ConstantProvider.dtb(56),
				$"{StringTable.dsv(17806)}{added}{StringTable.dsv(15370)}");
		}
	}

	public static void RemoveItemsByCode(byte code)
	{
		// Removes every entry with this code; the event and the log happen only when RemoveAll
		// reports more than zero.
		if (_items.RemoveAll(x => x.Code == code) > ConstantProvider.dtb(0))
		{
			StateChanged?.Invoke();
			LogWriter.Write((LogCategory)ConstantProvider.dtb(56),
				$"{StringTable.dsv(16261)}{code}{StringTable.dsv(16283)}");
		}
	}

	/// <summary>
	/// Raises StateChanged and logs even when the list was already empty.
	/// </summary>
	public static void ClearCache()
	{
		_items.Clear();
		StateChanged?.Invoke();
		LogWriter.Write((LogCategory)ConstantProvider.dtb(56), StringTable.dsv(16297));
	}

	/// <summary>
	/// Syncs first so the returned codes match current slots; this can drop entries and show alerts
	/// as a side effect.
	/// </summary>
	public static List<byte> GetCachedCodes()
	{
		AlchemyAutomation.SyncCachedItems();
		return _items.Select(x => x.Code).ToList();
	}

	/// <summary>
	/// Re-locates tracked items that moved or changed in the inventory
	/// </summary>
	internal static void SyncCachedItems()
	{
		// The first pass marks a snapshot stale if its slot is empty, its ItemId or OptLevel
		// differ, or an earlier snapshot already claimed the slot. The second pass relocates or
		// drops each stale snapshot. seen collects every slot that has been claimed.
		var seen = new HashSet<byte>();
		if (_items.Count == 0)
		{
			return;
		}

		var player = Game.Player;
		var inventory = player == null ? null : player?.Inventory;
		if (inventory == null)
		{
			return;
		}

		var changed = ConstantProvider.dtb(0) != 0;
		var stale = new List<ItemSnapshot>();
		foreach (var snapshot in _items)
		{
			var item = inventory?.GetItemBySlot(snapshot.Code);
			// Short-circuit order matters: seen.Add runs only when the item still matches, so a
			// stale snapshot never claims its old slot. For example, two matching snapshots with
			// Code 3 leave the second one stale, and it then moves to another identical item or is
			// removed.
			if (item == null || item.ItemId != snapshot.Count || item.OptLevel != snapshot.Tier ||
			    !seen.Add(snapshot.Code))
			{
				stale.Add(snapshot);
			}
		}

		foreach (var snapshot in stale)
		{
			// Takes the first match in grid order; skipping slots already in seen stops two
			// snapshots from claiming the same item.
			var moved = inventory.GetAllGridInventoryItems().FirstOrDefault(x =>
				x != null && x?.Record != null && x.ItemId == snapshot.Count &&
				x.OptLevel == snapshot.Tier && !seen.Contains(x.Slot));

			if (moved != null && seen.Add(moved.Slot))
			{
				ChatLogger.Log(
					$"{StringTable.dsv(16145)}{snapshot.Description}{StringTable.dsv(16246)}{snapshot.Code}{StringTable.dsv(16132)}{moved.Slot}{StringTable.dsv(16180)}");
				snapshot.Code = moved.Slot;
				changed = ConstantProvider.dtb(1) != 0;
				continue;
			}

			AlertService.Show(
				$"{StringTable.dsv(16145)}{snapshot.Description}{StringTable.dsv(16012)}{snapshot.Code}{StringTable.dsv(16084)}");
			// Removing from _items here is allowed because this loop enumerates stale, not _items.
			_items.Remove(snapshot);
			changed = ConstantProvider.dtb(1) != 0;
		}

		// Raises a single StateChanged however many snapshots moved or were dropped.
		if (changed)
		{
			StateChanged?.Invoke();
		}
	}

	public static bool ContainsCode(byte code)
	{
		return _items.Any(x => x.Code == code);
	}

	/// <summary>
	/// Counts an item only when it is dismantleable and its Amount is above zero.
	/// </summary>
	public static bool HasAlchemyItems()
	{
		var player = Game.Player;
		var inventory = player == null ? null : player?.Inventory;
		if (inventory == null)
		{
			return ConstantProvider.dtb(0) != 0;
		}

		return inventory.GetAllGridInventoryItems().Any(x =>
		{
			if (x == null)
			{
				return false;
			}

			var record = x?.Record;
			return record != null && record.IsDismantleable() && (int)x.Amount > 0;
		});
	}

	/// <summary>
	/// Sums Amount over dismantleable items, so a stack of 3 plus a single item gives 4; unlike
	/// HasAlchemyItems, it does not filter on Amount.
	/// </summary>
	public static int CountAlchemyItems()
	{
		var player = Game.Player;
		var inventory = player == null ? null : player?.Inventory;
		if (inventory == null)
		{
			return ConstantProvider.dtb(0);
		}

		return inventory.GetAllGridInventoryItems()
			.Where(x =>
			{
				if (x == null)
				{
					return false;
				}

				var record = x?.Record;
				return record != null && record.IsDismantleable();
			})
			.Sum(x => (int)x.Amount);
	}

	/// <summary>
	/// Checks each precondition in turn with its own alert: AutoAlchemy, then inventory, then any
	/// candidate. It then sets both flags and starts the loop without blocking the caller.
	/// </summary>
	public static void RunAlchemyCheck()
	{
		if (!AlchemyAutomation.AutoAlchemy)
		{
			AlertService.Show(StringTable.dsv(14637));
			return;
		}

		var player = Game.Player;
		var inventory = player == null ? null : player?.Inventory;
		if (inventory == null)
		{
			AlertService.Show(StringTable.dsv(14552));
			return;
		}

		if (!AlchemyAutomation.HasAlchemyItems())
		{
			AlertService.Show(StringTable.dsv(14468));
			return;
		}

		var freeSlots = AlchemyAutomation.GetFreeSlots();
		ChatLogger.Log($"{StringTable.dsv(14383)}{freeSlots}{StringTable.dsv(14446)}");
		_isRunning = ConstantProvider.dtb(1) != 0;
		AlchemyAutomation.IsActive = ConstantProvider.dtb(1) != 0;
		LogWriter.Write((LogCategory)ConstantProvider.dtb(56), StringTable.dsv(14336));

		// Catches only what escapes RunLoopAsync, which handles its own exceptions; anything that
		// does escape stops automation.
		Task.Run(async () =>
		{
			try
			{
				await AlchemyAutomation.RunLoopAsync();
			}
			catch (Exception ex)
			{
				vBot.Core.Log.Warn(LogCategory.Alchemy, string.Concat("[Dismantle] Error: ", ExceptionText.Describe(ex)));
				AlchemyAutomation.StopAutomation();
			}
		});
	}

	/// <summary>
	/// Only clears the flags; delayed tasks already waiting see _isRunning cleared and do not
	/// restart.
	/// </summary>
	public static void StopAutomation()
	{
		_isRunning = ConstantProvider.dtb(0) != 0;
		AlchemyAutomation.IsActive = ConstantProvider.dtb(0) != 0;
		LogWriter.Write((LogCategory)ConstantProvider.dtb(56), StringTable.dsv(15171));
	}

	/// <summary>
	/// Each retry awaits another call to this method. A successful request ends the pass without
	/// any self-call, and the event handlers start the next one.
	/// </summary>
	public static async Task RunLoopAsync()
	{
		try
		{
			// Checked on every entry, so StopAutomation or turning off AutoAlchemy ends the chain
			// at the next pass.
			if (!_isRunning || !AlchemyAutomation.AutoAlchemy)
			{
				return;
			}

			var player = Game.Player;
			var inventory = player == null ? null : player?.Inventory;
			if (inventory == null)
			{
				await Task.Delay(ConstantProvider.dtb(52));
				if (_isRunning)
				{
					await AlchemyAutomation.RunLoopAsync();
				}

				return;
			}

			// While a fusion is in progress, the pass waits and retries instead of sending another
			// request.
			if (vBot.Core.Components.AlchemyManager.IsFusing)
			{
				await Task.Delay(ConstantProvider.dtb(109));
				if (_isRunning)
				{
					await AlchemyAutomation.RunLoopAsync();
				}

				return;
			}

			// A full inventory is only logged; the pass still goes on to look for a candidate.
			if ((Game.Player?.Inventory?.FreeSlots ?? 0) == 0)
			{
				ChatLogger.Log(StringTable.dsv(25074));
			}

			var item = AlchemyAutomation.FindNextCandidate();
			if (item == null)
			{
				// The idle message is shown at most once per interval of ConstantProvider.dte(1)
				// seconds, while idle retries still happen every DelayMs.
				if ((DateTime.Now - _lastNotice).TotalSeconds >= ConstantProvider.dte(1))
				{
					_lastNotice = DateTime.Now;
					// The message text depends on whether StopOnLevel filtering is on with nothing
					// tracked.
					var state = AlchemyAutomation.StopOnLevel && _items.Count == 0
						? StringTable.dsv(23888)
						: StringTable.dsv(24928);
					ChatLogger.Log(string.Concat(StringTable.dsv(23798), state, StringTable.dsv(24496)));
				}

				await Task.Delay(AlchemyAutomation.DelayMs);
				if (_isRunning)
				{
					await AlchemyAutomation.RunLoopAsync();
				}

				return;
			}

			LogWriter.Write((LogCategory)ConstantProvider.dtb(56),
				string.Concat(StringTable.dsv(24436), item?.Record?.GetName(ConstantProvider.dtb(0) != 0)));
			// On success nothing is scheduled here; the next pass comes from OnAlchemyComplete,
			// OnAlchemyFailed, OnAlchemyUsed or OnRefreshRequested.
			if (!vBot.Core.Components.AlchemyManager.TryDismantle(item.Slot))
			{
				AlertService.Show(string.Concat(StringTable.dsv(24333),
					item?.Record?.GetName(ConstantProvider.dtb(0) != 0)));
				await Task.Delay(AlchemyAutomation.DelayMs);
				if (_isRunning)
				{
					await AlchemyAutomation.RunLoopAsync();
				}
			}
		}
		catch (Exception ex)
		{
			// Logs the error and retries after a delay as long as the loop is still running.
			vBot.Core.Log.Warn(LogCategory.Alchemy, string.Concat(StringTable.dsv(24368), ExceptionText.Describe(ex)));
			await Task.Delay(ConstantProvider.dtb(52));
			if (_isRunning)
			{
				await AlchemyAutomation.RunLoopAsync();
			}
		}
	}

	/// <summary>
	/// Finds the first candidate item in the inventory
	/// </summary>
	internal static InventoryItem? FindNextCandidate()
	{
		// Returns null on any exception, so RunLoopAsync treats the failure as an idle pass.
		try
		{
			var player = Game.Player;
			var inventory = player == null ? null : player?.Inventory;
			if (inventory == null)
			{
				return null;
			}

			var candidates = inventory.GetAllGridInventoryItems().Where(x =>
			{
				if (x == null)
				{
					return false;
				}

				var record = x?.Record;
				return record != null && record.IsDismantleable();
			}).ToList();

			// With StopOnLevel, only items in tracked slots qualify; syncing first lets relocated
			// items still match.
			if (AlchemyAutomation.StopOnLevel)
			{
				AlchemyAutomation.SyncCachedItems();
				return candidates.FirstOrDefault(x =>
					x != null && x?.Record != null && AlchemyAutomation.ContainsCode(x.Slot) &&
					AlchemyAutomation.MeetsLevelRequirement(x));
			}

			return candidates.FirstOrDefault(x => AlchemyAutomation.MeetsLevelRequirement(x));
		}
		catch (Exception ex)
		{
			ChatLogger.Log(string.Concat(StringTable.dsv(15214), ExceptionText.Describe(ex)));
			return null;
		}
	}

	/// <summary>
	/// Checks whether the item meets the level requirement
	/// </summary>
	internal static bool MeetsLevelRequirement(InventoryItem? item)
	{
		// A missing item or record never qualifies.
		if (item == null || item?.Record == null)
		{
			return ConstantProvider.dtb(0) != 0;
		}

		var record = item?.Record;
		// The check applies only when ConfirmUse is on and ReqLevelType1 equals
		// ConstantProvider.dtb(1). The comparison is strict: with MinLevel 40, ReqLevel1 45 is
		// rejected and 40 is accepted.
		if (AlchemyAutomation.ConfirmUse && (int)record.ReqLevelType1 == ConstantProvider.dtb(1) && record.ReqLevel1 > AlchemyAutomation.MinLevel)
		{
			return ConstantProvider.dtb(0) != 0;
		}

		return ConstantProvider.dtb(1) != 0;
	}

	/// <summary>
	/// Uses the same filters as FindNextCandidate but returns every match, with no exception
	/// handling and no Amount check.
	/// </summary>
	public static List<InventoryItem> GetAlchemyItems()
	{
		var inventory = Game.Player?.Inventory;
		if (inventory == null)
		{
			return new List<InventoryItem>();
		}

		var items = inventory.GetAllGridInventoryItems().Where(x =>
		{
			var record = x?.Record;
			return record != null && record.IsDismantleable();
		});

		if (AlchemyAutomation.StopOnLevel)
		{
			AlchemyAutomation.SyncCachedItems();
			return items.Where(x => AlchemyAutomation.ContainsCode(x.Slot) && AlchemyAutomation.MeetsLevelRequirement(x)).ToList();
		}

		return items.Where(x => AlchemyAutomation.MeetsLevelRequirement(x)).ToList();
	}

	public static int GetFreeSlots()
	{
		return SingletonHolder407.hjp().Count;
	}

	/// <summary>
	/// Resumes only while running with AutoAlchemy and AutoDismantle on and at least one free slot.
	/// It rechecks after the delay because the state can change during the wait.
	/// </summary>
	private static void OnRefreshRequested()
	{
		if (!_isRunning || !AlchemyAutomation.AutoAlchemy)
		{
			return;
		}

		if (AlchemyAutomation.AutoDismantle && (Game.Player?.Inventory?.FreeSlots ?? 0) > 0)
		{
			Task.Run(async () =>
			{
				await Task.Delay(AlchemyAutomation.DelayMs);
				if (!_isRunning || !AlchemyAutomation.AutoAlchemy || vBot.Core.Components.AlchemyManager.IsFusing)
				{
					return;
				}

				await AlchemyAutomation.RunLoopAsync();
			});
		}
	}

	/// <summary>
	/// Handles only the AlchemyType equal to ConstantProvider.dtb(1). It sets each holder to one
	/// more than the value from zk.fnd and zl.fnf, and it does not restart the loop.
	/// </summary>
	private static void OnAlchemyResult(InventoryItem item, InventoryItem material, AlchemyType type)
	{
		if ((int)type != ConstantProvider.dtb(1))
		{
			return;
		}

		SingletonHolder380.hhn(zk.fnd() + ConstantProvider.dtb(1));
		SingletonHolder381.hhp(zl.fnf() + ConstantProvider.dtb(1));
		ItemsChanged?.Invoke();

		// With StopOnLevel on, the result item's slot stops being tracked, so FindNextCandidate
		// will no longer pick it.
		if (AlchemyAutomation.StopOnLevel && item != null)
		{
			var code = item.Slot;
			if (_items.RemoveAll(x => x.Code == code) > ConstantProvider.dtb(0))
			{
				StateChanged?.Invoke();
				ChatLogger.Log($"{StringTable.dsv(14998)}{code}{StringTable.dsv(15028)}");
			}
		}

		ChatLogger.Log($"{StringTable.dsv(14914)}{zk.fnd()}");
	}

	/// <summary>
	/// Shows an alert and then resumes the loop after DelayMs if it is still running.
	/// </summary>
	private static void OnAlchemyFailed(InventoryItem item, InventoryItem material, AlchemyType type)
	{
		if ((int)type != ConstantProvider.dtb(1))
		{
			return;
		}

		AlertService.Show(StringTable.dsv(14974));
		Task.Run(async () =>
		{
			await Task.Delay(AlchemyAutomation.DelayMs);
			if (!_isRunning || !AlchemyAutomation.AutoAlchemy)
			{
				return;
			}

			await AlchemyAutomation.RunLoopAsync();
		});
	}

	private static void OnAlchemyUsed(ushort result, AlchemyType type)
	{
		if ((int)type != ConstantProvider.dtb(1))
		{
			return;
		}

		// Two specific result codes stop automation; any other result is shown and the loop
		// resumes after DelayMs.
		if (result == ConstantProvider.dtb(139))
		{
			AlertService.Show(StringTable.dsv(14867));
			AlchemyAutomation.StopAutomation();
			return;
		}

		if (result == ConstantProvider.dtb(140))
		{
			var freeSlots = AlchemyAutomation.GetFreeSlots();
			AlertService.Show($"{StringTable.dsv(13807)}{freeSlots}{StringTable.dsv(13781)}");
			AlchemyAutomation.StopAutomation();
			return;
		}

		AlertService.Show($"{StringTable.dsv(13735)}{result}{StringTable.dsv(13759)}");
		Task.Run(async () =>
		{
			await Task.Delay(AlchemyAutomation.DelayMs);
			if (!_isRunning || !AlchemyAutomation.AutoAlchemy)
			{
				return;
			}

			await AlchemyAutomation.RunLoopAsync();
		});
	}

	/// <summary>
	/// Starts the next pass after DelayMs whenever an alchemy action of the handled type completes.
	/// </summary>
	private static void OnAlchemyComplete(AlchemyType type)
	{
		if ((int)type != ConstantProvider.dtb(1))
		{
			return;
		}

		Task.Run(async () =>
		{
			await Task.Delay(AlchemyAutomation.DelayMs);
			if (!_isRunning || !AlchemyAutomation.AutoAlchemy)
			{
				return;
			}

			await AlchemyAutomation.RunLoopAsync();
		});
	}
}
