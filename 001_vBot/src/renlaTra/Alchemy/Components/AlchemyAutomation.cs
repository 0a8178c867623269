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
		public byte Code;
		public uint Count;
		public byte Tier;
		public string Description;
	}

	private static bool _isRunning;
	private static bool _handlersRegistered;
	private static List<ItemSnapshot> _items = new List<ItemSnapshot>();
	private static DateTime _lastNotice = DateTime.MinValue;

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

	public static void ClearState()
	{
		SingletonHolder378.hhj();
		SingletonHolder379.hhl();
		SingletonHolder380.hhn(ConstantProvider.dtb(0));
		SingletonHolder381.hhp(ConstantProvider.dtb(0));
	}

	/// <summary>
	/// Registers alchemy callbacks once
	/// </summary>
	private static void RegisterHandlers()
	{
		if (_handlersRegistered)
		{
			return;
		}

		SingletonHolder174.grr(StringTable.dsv(21536), new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemyResult));
		SingletonHolder174.grr(StringTable.dsv(22481), new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemyFailed));
		SingletonHolder174.grr(StringTable.dsv(22356), new Action<ushort, AlchemyType>(OnAlchemyUsed));
		SingletonHolder174.grr(StringTable.dsv(22387), new Action<AlchemyType>(OnAlchemyComplete));
		ClientEventHub.evz(StringTable.dsv(22217), new Action(OnRefreshRequested));
		ClientEventHub.evz(StringTable.dsv(22247), new Action(OnStopRequested));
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

		SingletonHolder182.gsh(StringTable.dsv(22164), new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemyResult));
		SingletonHolder182.gsh(StringTable.dsv(22066), new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemyFailed));
		SingletonHolder182.gsh(StringTable.dsv(20951), new Action<ushort, AlchemyType>(OnAlchemyUsed));
		SingletonHolder182.gsh(StringTable.dsv(20975), new Action<AlchemyType>(OnAlchemyComplete));
		SingletonHolder362.hgd(StringTable.dsv(20987), new Action(OnRefreshRequested));
		SingletonHolder362.hgd(StringTable.dsv(20892), new Action(OnStopRequested));
		_handlersRegistered = ConstantProvider.dtb(0) != 0;
	}

	private static void OnStopRequested()
	{
		_isRunning = ConstantProvider.dtb(0) != 0;
		SingletonHolder382.hhr(ConstantProvider.dtb(0) != 0);
		SingletonHolder383.hht(_items);
		StateChanged?.Invoke();
		SingletonHolder380.hhn(ConstantProvider.dtb(0));
		SingletonHolder381.hhp(ConstantProvider.dtb(0));
		ItemsChanged?.Invoke();
	}

	public static void RefreshSnapshot()
	{
		_items = new List<ItemSnapshot>();
	}

	public static void ReservedHook()
	{
	}

	public static void CacheItemByCode(byte code)
	{
		if (_items.Any(x => x.Code == code))
		{
			return;
		}

		var item = zv.fnz(InventoryItemSource.eix(GameSession.eit()), code);
		if (item == null || ObjectCaster.fob(item) == null)
		{
			return;
		}

		var entry = new ItemSnapshot
		{
			Code = code,
			Count = ItemCountReader.epx(item),
			Tier = ItemByteReader.ejr(item),
			Description = OptionFormatter.ejf(ItemDefinitionLookup.ejd(item), ConstantProvider.dtb(0) != 0),
		};
		SingletonHolder387.hib(_items, entry);
		StateChanged?.Invoke();

		LogWriter.eyn((LogCategory)ConstantProvider.dtb(56),
			$"{StringTable.dsv(20850)}{OptionFormatter.ejf(ItemDefinitionLookup.ejd(item), ConstantProvider.dtb(0) != 0)}{StringTable.dsv(18989)}{code}{StringTable.dsv(18997)}");
	}

	public static void CacheItemsByCodes(IEnumerable<byte> codes)
	{
		var added = ConstantProvider.dtb(0);
		foreach (var code in codes)
		{
			if (_items.Any(x => x.Code == code))
			{
				continue;
			}

			var item = zv.fnz(InventoryItemSource.eix(GameSession.eit()), code);
			if (item == null || ObjectCaster.fob(item) == null)
			{
				continue;
			}

			var entry = new ItemSnapshot
			{
				Code = code,
				Count = ItemCountReader.epx(item),
				Tier = ItemByteReader.ejr(item),
				Description = OptionFormatter.ejf(ItemDefinitionLookup.ejd(item), ConstantProvider.dtb(0) != 0),
			};
			SingletonHolder387.hib(_items, entry);
			added += ConstantProvider.dtb(1);
		}

		if (added > ConstantProvider.dtb(0))
		{
			StateChanged?.Invoke();
			LogWriter.eyn((LogCategory)ConstantProvider.dtb(56),
				$"{StringTable.dsv(17806)}{added}{StringTable.dsv(15370)}");
		}
	}

	public static void RemoveItemsByCode(byte code)
	{
		if (SingletonHolder392.hil(_items, x => x.Code == code) > ConstantProvider.dtb(0))
		{
			StateChanged?.Invoke();
			LogWriter.eyn((LogCategory)ConstantProvider.dtb(56),
				$"{StringTable.dsv(16261)}{code}{StringTable.dsv(16283)}");
		}
	}

	public static void ClearCache()
	{
		SingletonHolder383.hht(_items);
		StateChanged?.Invoke();
		LogWriter.eyn((LogCategory)ConstantProvider.dtb(56), StringTable.dsv(16297));
	}

	public static List<byte> GetCachedCodes()
	{
		SingletonHolder393.hin();
		return _items.Select(x => x.Code).ToList();
	}

	/// <summary>
	/// Re-locates tracked items that moved or changed in the inventory
	/// </summary>
	internal static void SyncCachedItems()
	{
		var seen = new HashSet<byte>();
		if (SingletonHolder395.hir(_items) == 0)
		{
			return;
		}

		var player = GameSession.eit();
		var inventory = player == null ? null : CharacterInventoryLocator.eiv(player);
		if (inventory == null)
		{
			return;
		}

		var changed = ConstantProvider.dtb(0) != 0;
		var stale = new List<ItemSnapshot>();
		foreach (var snapshot in _items)
		{
			var item = zv.fnz(inventory, snapshot.Code);
			if (item == null || ItemCountReader.epx(item) != snapshot.Count || ItemByteReader.ejr(item) != snapshot.Tier ||
			    !SingletonHolder399.hiz(seen, snapshot.Code))
			{
				SingletonHolder387.hib(stale, snapshot);
			}
		}

		foreach (var snapshot in stale)
		{
			var moved = SingletonHolder145.gpl(inventory).FirstOrDefault(x =>
				x != null && ObjectCaster.fob(x) != null && ItemCountReader.epx(x) == snapshot.Count &&
				ItemByteReader.ejr(x) == snapshot.Tier && !ade.fuq(seen, ItemKeys.erz(x)));

			if (moved != null && SingletonHolder399.hiz(seen, ItemKeys.erz(moved)))
			{
				ChatLogger.ebx(
					$"{StringTable.dsv(16145)}{snapshot.Description}{StringTable.dsv(16246)}{snapshot.Code}{StringTable.dsv(16132)}{ItemKeys.erz(moved)}{StringTable.dsv(16180)}");
				snapshot.Code = ItemKeys.erz(moved);
				changed = ConstantProvider.dtb(1) != 0;
				continue;
			}

			AlertService.ezj(
				$"{StringTable.dsv(16145)}{snapshot.Description}{StringTable.dsv(16012)}{snapshot.Code}{StringTable.dsv(16084)}");
			SingletonHolder402.hjf(_items, snapshot);
			changed = ConstantProvider.dtb(1) != 0;
		}

		if (changed)
		{
			StateChanged?.Invoke();
		}
	}

	public static bool ContainsCode(byte code)
	{
		return _items.Any(x => x.Code == code);
	}

	public static bool HasAlchemyItems()
	{
		var player = GameSession.eit();
		var inventory = player == null ? null : CharacterInventoryLocator.eiv(player);
		if (inventory == null)
		{
			return ConstantProvider.dtb(0) != 0;
		}

		return SingletonHolder145.gpl(inventory).Any(x =>
		{
			if (x == null)
			{
				return false;
			}

			var record = ObjectCaster.fob(x);
			return record != null && SingletonHolder411.hjx(record) && acs.ftu(x) > 0;
		});
	}

	public static int CountAlchemyItems()
	{
		var player = GameSession.eit();
		var inventory = player == null ? null : CharacterInventoryLocator.eiv(player);
		if (inventory == null)
		{
			return ConstantProvider.dtb(0);
		}

		return SingletonHolder145.gpl(inventory)
			.Where(x =>
			{
				if (x == null)
				{
					return false;
				}

				var record = ObjectCaster.fob(x);
				return record != null && SingletonHolder411.hjx(record);
			})
			.Sum(x => acs.ftu(x));
	}

	public static void RunAlchemyCheck()
	{
		if (!rg.ewv())
		{
			AlertService.ezj(StringTable.dsv(14637));
			return;
		}

		var player = GameSession.eit();
		var inventory = player == null ? null : CharacterInventoryLocator.eiv(player);
		if (inventory == null)
		{
			AlertService.ezj(StringTable.dsv(14552));
			return;
		}

		if (!SingletonHolder404.hjj())
		{
			AlertService.ezj(StringTable.dsv(14468));
			return;
		}

		var freeSlots = SingletonHolder405.hjl();
		ChatLogger.ebx($"{StringTable.dsv(14383)}{freeSlots}{StringTable.dsv(14446)}");
		_isRunning = ConstantProvider.dtb(1) != 0;
		SingletonHolder382.hhr(ConstantProvider.dtb(1) != 0);
		LogWriter.eyn((LogCategory)ConstantProvider.dtb(56), StringTable.dsv(14336));

		SingletonHolder406.hjn(async () =>
		{
			try
			{
				await SingletonHolder418.hkl();
			}
			catch (Exception ex)
			{
				abu.fry(rv.exz("[Dismantle] Error: ", ru.exx(ex)));
				yx.fmd();
			}
		});
	}

	public static void StopAutomation()
	{
		_isRunning = ConstantProvider.dtb(0) != 0;
		SingletonHolder382.hhr(ConstantProvider.dtb(0) != 0);
		LogWriter.eyn((LogCategory)ConstantProvider.dtb(56), StringTable.dsv(15171));
	}

	public static async Task RunLoopAsync()
	{
		try
		{
			if (!_isRunning || !rg.ewv())
			{
				return;
			}

			var player = GameSession.eit();
			var inventory = player == null ? null : CharacterInventoryLocator.eiv(player);
			if (inventory == null)
			{
				await SingletonHolder276.gzn(ConstantProvider.dtb(52));
				if (_isRunning)
				{
					await SingletonHolder418.hkl();
				}

				return;
			}

			if (gr.ecb())
			{
				await SingletonHolder276.gzn(ConstantProvider.dtb(109));
				if (_isRunning)
				{
					await SingletonHolder418.hkl();
				}

				return;
			}

			if (SingletonHolder422.hkt(InventoryItemSource.eix(GameSession.eit())) == 0)
			{
				ChatLogger.ebx(StringTable.dsv(25074));
			}

			var item = SingletonHolder423.hkv();
			if (item == null)
			{
				var elapsed = SingletonHolder425.hkz(SingletonHolder424.hkx(), _lastNotice);
				if (sr.ezr(ref elapsed) >= ConstantProvider.dte(1))
				{
					_lastNotice = SingletonHolder424.hkx();
					var state = ri.ewz() && SingletonHolder395.hir(_items) == 0
						? StringTable.dsv(23888)
						: StringTable.dsv(24928);
					ChatLogger.ebx(ConfirmationTextBuilder.eyx(StringTable.dsv(23798), state, StringTable.dsv(24496)));
				}

				await SingletonHolder276.gzn(ro.exl());
				if (_isRunning)
				{
					await SingletonHolder418.hkl();
				}

				return;
			}

			LogWriter.eyn((LogCategory)ConstantProvider.dtb(56),
				rv.exz(StringTable.dsv(24436), OptionFormatter.ejf(ItemDefinitionLookup.ejd(item), ConstantProvider.dtb(0) != 0)));
			if (!SingletonHolder426.hlb(ItemKeys.erz(item)))
			{
				AlertService.ezj(rv.exz(StringTable.dsv(24333),
					OptionFormatter.ejf(ItemDefinitionLookup.ejd(item), ConstantProvider.dtb(0) != 0)));
				await SingletonHolder276.gzn(ro.exl());
				if (_isRunning)
				{
					await SingletonHolder418.hkl();
				}
			}
		}
		catch (Exception ex)
		{
			abu.fry(rv.exz(StringTable.dsv(24368), ru.exx(ex)));
			await SingletonHolder276.gzn(ConstantProvider.dtb(52));
			if (_isRunning)
			{
				await SingletonHolder418.hkl();
			}
		}
	}

	/// <summary>
	/// Finds the first candidate item in the inventory
	/// </summary>
	internal static InventoryItem? FindNextCandidate()
	{
		try
		{
			var player = GameSession.eit();
			var inventory = player == null ? null : CharacterInventoryLocator.eiv(player);
			if (inventory == null)
			{
				return null;
			}

			var candidates = SingletonHolder145.gpl(inventory).Where(x =>
			{
				if (x == null)
				{
					return false;
				}

				var record = ObjectCaster.fob(x);
				return record != null && SingletonHolder412.hjz(record);
			}).ToList();

			if (ri.ewz())
			{
				SingletonHolder393.hin();
				return candidates.FirstOrDefault(x =>
					x != null && ObjectCaster.fob(x) != null && SingletonHolder413.hkb(ItemKeys.erz(x)) &&
					SingletonHolder414.hkd(x));
			}

			return candidates.FirstOrDefault(x => SingletonHolder414.hkd(x));
		}
		catch (Exception ex)
		{
			ChatLogger.ebx(rv.exz(StringTable.dsv(15214), ru.exx(ex)));
			return null;
		}
	}

	/// <summary>
	/// Checks whether the item meets the level requirement
	/// </summary>
	internal static bool MeetsLevelRequirement(InventoryItem? item)
	{
		if (item == null || ObjectCaster.fob(item) == null)
		{
			return ConstantProvider.dtb(0) != 0;
		}

		var record = ItemDefinitionLookup.ejd(item);
		if (rj.exb() && (int)record.ReqLevelType1 == ConstantProvider.dtb(1) && record.ReqLevel1 > rk.exd())
		{
			return ConstantProvider.dtb(0) != 0;
		}

		return ConstantProvider.dtb(1) != 0;
	}

	public static List<InventoryItem> GetAlchemyItems()
	{
		var inventory = InventoryItemSource.eix(GameSession.eit());
		if (inventory == null)
		{
			return lz.eml();
		}

		var items = SingletonHolder145.gpl(inventory).Where(x =>
		{
			var record = ItemDefinitionLookup.ejd(x);
			return record != null && SingletonHolder412.hjz(record);
		});

		if (ri.ewz())
		{
			SingletonHolder393.hin();
			return items.Where(x => SingletonHolder413.hkb(ItemKeys.erz(x)) && SingletonHolder414.hkd(x)).ToList();
		}

		return items.Where(x => SingletonHolder414.hkd(x)).ToList();
	}

	public static int GetFreeSlots()
	{
		return ListChecker.fcz(SingletonHolder407.hjp());
	}

	private static void OnRefreshRequested()
	{
		if (!_isRunning || !rg.ewv())
		{
			return;
		}

		if (rh.ewx() && SingletonHolder408.hjr(InventoryItemSource.eix(GameSession.eit())))
		{
			SingletonHolder406.hjn(async () =>
			{
				await SingletonHolder276.gzn(ro.exl());
				if (!_isRunning || !rg.ewv() || gr.ecb())
				{
					return;
				}

				await SingletonHolder418.hkl();
			});
		}
	}

	private static void OnAlchemyResult(InventoryItem item, InventoryItem material, AlchemyType type)
	{
		if ((int)type != ConstantProvider.dtb(1))
		{
			return;
		}

		SingletonHolder380.hhn(zk.fnd() + ConstantProvider.dtb(1));
		SingletonHolder381.hhp(zl.fnf() + ConstantProvider.dtb(1));
		ItemsChanged?.Invoke();

		if (ri.ewz() && item != null)
		{
			var code = ItemKeys.erz(item);
			if (SingletonHolder392.hil(_items, x => x.Code == code) > ConstantProvider.dtb(0))
			{
				StateChanged?.Invoke();
				ChatLogger.ebx($"{StringTable.dsv(14998)}{code}{StringTable.dsv(15028)}");
			}
		}

		ChatLogger.ebx($"{StringTable.dsv(14914)}{zk.fnd()}");
	}

	private static void OnAlchemyFailed(InventoryItem item, InventoryItem material, AlchemyType type)
	{
		if ((int)type != ConstantProvider.dtb(1))
		{
			return;
		}

		AlertService.ezj(StringTable.dsv(14974));
		SingletonHolder406.hjn(async () =>
		{
			await SingletonHolder276.gzn(ro.exl());
			if (!_isRunning || !rg.ewv())
			{
				return;
			}

			await SingletonHolder418.hkl();
		});
	}

	private static void OnAlchemyUsed(ushort result, AlchemyType type)
	{
		if ((int)type != ConstantProvider.dtb(1))
		{
			return;
		}

		if (result == ConstantProvider.dtb(139))
		{
			AlertService.ezj(StringTable.dsv(14867));
			yx.fmd();
			return;
		}

		if (result == ConstantProvider.dtb(140))
		{
			var freeSlots = SingletonHolder405.hjl();
			AlertService.ezj($"{StringTable.dsv(13807)}{freeSlots}{StringTable.dsv(13781)}");
			yx.fmd();
			return;
		}

		AlertService.ezj($"{StringTable.dsv(13735)}{result}{StringTable.dsv(13759)}");
		SingletonHolder406.hjn(async () =>
		{
			await SingletonHolder276.gzn(ro.exl());
			if (!_isRunning || !rg.ewv())
			{
				return;
			}

			await SingletonHolder418.hkl();
		});
	}

	private static void OnAlchemyComplete(AlchemyType type)
	{
		if ((int)type != ConstantProvider.dtb(1))
		{
			return;
		}

		SingletonHolder406.hjn(async () =>
		{
			await SingletonHolder276.gzn(ro.exl());
			if (!_isRunning || !rg.ewv())
			{
				return;
			}

			await SingletonHolder418.hkl();
		});
	}
}
