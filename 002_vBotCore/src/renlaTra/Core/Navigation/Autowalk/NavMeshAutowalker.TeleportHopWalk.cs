/*
 * Runs, as a hand-written async state machine, a walk that can use a teleport hop. It reads the
 * player's job, checks the inventory for a usable item and picks a list of teleport key pairs by
 * job. For each pair it finds the source building in the teleport graph, walks near it, teleports,
 * then waits and walks to the final destination. Each await either completes inline or parks its
 * awaiter in a field, saves State and returns; on resume, the saved State is mapped back to a
 * step. A failed pair moves on to the next, and every exit clears result4, stopwatch,
 * teleportGraph and hopResult.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using renlaTra.Core.Navigation.DynamicWorld;
using renlaTra.Core.Objects;

namespace renlaTra.Core.Navigation.Autowalk;

public sealed partial class NavMeshAutowalker
{
	private partial struct AutowalkStateMachine2 : IAsyncStateMachine
	{
		void IAsyncStateMachine.MoveNext()
		{
			// Step numbers drive the inner dispatch loop and are separate from the State values 0
			// to 5 saved across awaits.
			const int Begin = 0;
			const int CheckPair = 1;
			const int LegWalked = 2;
			const int AfterLeg = 3;
			const int WaitBeforeWalk = 4;
			const int Waited = 5;
			const int FinalWalked = 6;
			const int Teleport = 7;
			const int Hopped = 8;
			const int NextPair = 9;
			const int Done = 10;

			int num = State;
			NavMeshAutowalker navMeshAutowalker = Owner;
			AutowalkResult result = null;
			try
			{
				TaskAwaiter<AutowalkResult> walkAwaiter = default;
				TaskAwaiter waitAwaiter = default;
				TaskAwaiter<TeleportHopResult> teleportAwaiter = default;
				// States 4 and 5 are only saved after a successful hop, so recomputing the flag
				// here restores it after a resume. It only chooses 4/5 over 1/2, which resume at
				// the same steps.
				bool afterTeleport = num == 4 || num == 5;
				int step;
				// Each resume case moves the parked awaiter into a local, clears the field and
				// sets State to -1 while running. Any other State value starts at Begin.
				switch (num)
				{
				case 0:
					walkAwaiter = autowalkAwaiter;
					autowalkAwaiter = default;
					num = State = -1;
					step = LegWalked;
					break;
				case 1:
				case 4:
					waitAwaiter = awaiter;
					awaiter = default;
					num = State = -1;
					step = Waited;
					break;
				case 2:
				case 5:
					walkAwaiter = autowalkAwaiter;
					autowalkAwaiter = default;
					num = State = -1;
					step = FinalWalked;
					break;
				case 3:
					teleportAwaiter = hopAwaiter;
					hopAwaiter = default;
					num = State = -1;
					step = Hopped;
					break;
				default:
					step = Begin;
					break;
				}

				while (step != Done)
				{
					switch (step)
					{
					case Begin:
					{
						result4 = SingletonHolder0662.yrt();
						stopwatch = NavigationState.uig();
						Player player = Game.Player;
						JobType? playerJob;
						if (player == null)
						{
							playerJob = null;
						}
						else
						{
							JobInfo jobInfo = SingletonHolder1612.zbx(player);
							playerJob = jobInfo == null ? null : SingletonHolder0712.ysd(jobInfo);
						}
						// zbz turns the possibly null job into a JobType, and JobType.None ends
						// the walk with a message, elapsed time and a Notify log.
						jobType = SingletonHolder1622.zbz(ref playerJob);
						if (jobType == JobType.None)
						{
							SingletonHolder0682.yrx(result4, StringTable.ndx(7134));
							SingletonHolder0692.yrz(result4, ElapsedReader.xgd(stopwatch));
							Log.Notify((LogCategory)ConstantProvider.ned(0), string.Concat(StringTable.ndx(6768), SingletonHolder1362.yzf(result4)));
							result = result4;
							step = Done;
							break;
						}

						Player inventoryOwner = Game.Player;
						bool missingItem;
						if (inventoryOwner == null)
						{
							missingItem = true;
						}
						else
						{
							CharacterInventory inventory = CharacterInventoryGetter.sqh(inventoryOwner);
							bool? hasItem;
							if (inventory == null)
							{
								hasItem = null;
							}
							else
							{
								ICollection<InventoryItem> items = SingletonHolder1632.zcb(inventory);
								if (items == null)
								{
									hasItem = null;
								}
								else
								{
									// The predicate is cached in a static field, so the lambda is
									// created once and reused on later calls.
									DelegateCache.isItemPresent ??= (InventoryItem item) => InventoryItemGetter.scs(item) != null && ItemUsabilityChecker.tjk(InventoryItemGetter.scs(item));
									hasItem = items.Any(DelegateCache.isItemPresent);
								}
							}
							// A null inventory or item collection leaves hasItem null, which zcd
							// resolves; a missing player counts as a missing item.
							missingItem = !SingletonHolder1642.zcd(ref hasItem);
						}
						if (missingItem)
						{
							SingletonHolder0682.yrx(result4, StringTable.ndx(6724));
							SingletonHolder0692.yrz(result4, ElapsedReader.xgd(stopwatch));
							Log.Notify((LogCategory)ConstantProvider.ned(0), string.Concat(StringTable.ndx(6768), SingletonHolder1362.yzf(result4)));
							result = result4;
							step = Done;
							break;
						}

						(uint, uint)[] pairs;
						// Thief gets its own key pair, and every other job shares the other pair.
						if (jobType != JobType.Thief)
						{
							pairs = new (uint, uint)[ConstantProvider.ned(0)];
							pairs[ConstantProvider.ned(1)] = ((uint)ConstantProvider.ned(477), (uint)ConstantProvider.ned(156));
						}
						else
						{
							pairs = new (uint, uint)[ConstantProvider.ned(0)];
							pairs[ConstantProvider.ned(1)] = ((uint)ConstantProvider.ned(481), (uint)ConstantProvider.ned(519));
						}
						teleportGraph = TeleportGraphSource.xgh();
						// A missing graph ends the walk with a message and elapsed time but,
						// unlike the earlier exits, without a Notify log.
						if (teleportGraph == null)
						{
							SingletonHolder0682.yrx(result4, StringTable.ndx(6884));
							SingletonHolder0692.yrz(result4, ElapsedReader.xgd(stopwatch));
							result = result4;
							step = Done;
							break;
						}
						// hopCost comes from config with nef(49) as the fallback and feeds the
						// per-building arrival tolerance below.
						hopCost = GlobalConfig.Get<float>(StringTable.ndx(9533), ConstantProvider.nef(49));
						hopResult = null;
						teleportPairs = pairs;
						hopIndex = ConstantProvider.ned(1);
						step = CheckPair;
						break;
					}
					case CheckPair:
					{
						// The pair list is exhausted. If no hop ever ran, failure and details are
						// null, and string concatenation turns them into empty text in the
						// message.
						if (hopIndex >= teleportPairs.Length)
						{
							teleportPairs = null;
							AutowalkResult failedResult = result4;
							TeleportHopFailure? failure = hopResult == null ? null : SingletonHolder1732.zcv(hopResult);
							string details = hopResult == null ? null : SingletonHolder1742.zcx(hopResult);
							SingletonHolder0682.yrx(failedResult, StringTable.ndx(18055) + failure + StringTable.ndx(18165) + details);
							SingletonHolder0692.yrz(result4, ElapsedReader.xgd(stopwatch));
							SingletonHolder0962.yut(SingletonHolder1362.yzf(result4));
							result = result4;
							step = Done;
							break;
						}
						(fromKey, toKey) = teleportPairs[hopIndex];
						// Cancellation is checked before each pair is tried.
						CancellationGuard.xgb(ref ct);
						TeleportGraph.Building building = default;
						// The building is looked up relative to the player's current source
						// position; a miss skips to the next pair.
						if (!TeleportGraphLookup.xgn(teleportGraph, fromKey, Game.Player.Movement.Source, ref building))
						{
							SingletonHolder0962.yut(StringTable.ndx(9582) + fromKey + StringTable.ndx(10101));
							step = NextPair;
							break;
						}
						currentPosition = PositionFactory.xgz(BuildingZoneReader.xgr(building), BuildingXReader.xgt(building), BuildingYReader.xgv(building), BuildingZReader.xgx(building));
						SingletonHolder0962.yut(StringTable.ndx(9781) + fromKey + StringTable.ndx(9760) + BuildingNameReader.xhd(building) + StringTable.ndx(9813) + SingletonHolder1012.yvj(currentPosition) + StringTable.ndx(9770) + jobType);
						distance = ArrivalToleranceCalculator.wtj(hopCost, BuildingContextReader.xhn(building));
						// If the player is already within tolerance of the building, the walk leg
						// is skipped entirely.
						if (!(Game.Player.Movement.Source.DistanceTo(currentPosition) > distance))
						{
							step = AfterLeg;
							break;
						}
						AutowalkOptions legOptions = SingletonHolder1282.yyn();
						SingletonHolder1292.yyp(legOptions, distance);
						walkAwaiter = SingletonHolder1312.yyt(SingletonHolder1372.yzh(navMeshAutowalker, currentPosition, legOptions, ct));
						// If the walk is not yet complete, State 0 and the awaiter are saved and
						// MoveNext returns; the next call resumes at LegWalked.
						if (!SingletonHolder1322.yyv(ref walkAwaiter))
						{
							num = State = 0;
							autowalkAwaiter = walkAwaiter;
							Builder.AwaitUnsafeOnCompleted(ref walkAwaiter, ref this);
							return;
						}
						step = LegWalked;
						break;
					}
					case LegWalked:
					{
						AutowalkResult legResult = SingletonHolder1332.yyx(ref walkAwaiter);
						double remaining = Game.Player.Movement.Source.DistanceTo(currentPosition);
						step = AfterLeg;
						// A leg reported as unsuccessful still counts if the player ended within
						// tolerance. Otherwise the pair is abandoned.
						if (!SingletonHolder1342.yyz(legResult))
						{
							if (remaining <= distance)
							{
								SingletonHolder0962.yut(StringTable.ndx(9933) + remaining.ToString(StringTable.ndx(8461)) + StringTable.ndx(8245));
							}
							else
							{
								SingletonHolder0962.yut(StringTable.ndx(8297) + remaining.ToString(StringTable.ndx(8461)) + StringTable.ndx(8341));
								step = NextPair;
							}
						}
						break;
					}
					case AfterLeg:
						// Inside region ned(517) the teleport is skipped, and the flow goes
						// straight to the wait and final walk.
						if (Game.Player.Movement.Source.Region.Id != ConstantProvider.ned(517))
						{
							step = Teleport;
							break;
						}
						SingletonHolder0962.yut(StringTable.ndx(8399));
						step = WaitBeforeWalk;
						break;
					case WaitBeforeWalk:
						waitAwaiter = AwaiterProvider.nop(SingletonHolder1382.yzj(ct));
						if (!AwaitCompletionChecker.nor(ref waitAwaiter))
						{
							// State 4 rather than 1 records that a teleport already happened, so
							// the flag survives the resume.
							num = State = afterTeleport ? 4 : 1;
							awaiter = waitAwaiter;
							Builder.AwaitUnsafeOnCompleted(ref waitAwaiter, ref this);
							return;
						}
						step = Waited;
						break;
					case Waited:
						AwaitResultGetter.nou(ref waitAwaiter);
						// The final walk to finalDestination with options gives the method's
						// result unchanged.
						walkAwaiter = SingletonHolder1312.yyt(SingletonHolder1372.yzh(navMeshAutowalker, finalDestination, options, ct));
						if (!SingletonHolder1322.yyv(ref walkAwaiter))
						{
							num = State = afterTeleport ? 5 : 2;
							autowalkAwaiter = walkAwaiter;
							Builder.AwaitUnsafeOnCompleted(ref walkAwaiter, ref this);
							return;
						}
						step = FinalWalked;
						break;
					case FinalWalked:
						result = SingletonHolder1332.yyx(ref walkAwaiter);
						step = Done;
						break;
					case Teleport:
					{
						NavMeshAutowalker walker = navMeshAutowalker;
						// A lambda in a struct cannot capture this, so the owner is copied to a
						// local first. Each call of the delegate starts a new
						// ArrivalCheckStateMachine for the given x, z, tolerance and token and
						// returns its Task<bool>.
						DynamicTeleportService teleportService = SingletonHolder1652.zcf((float x, float z, float arrivalTolerance, CancellationToken token) =>
						{
							ArrivalCheckStateMachine stateMachine = default;
							stateMachine.builder = AsyncTaskMethodBuilder<bool>.Create();
							stateMachine.owner = walker;
							stateMachine.x = x;
							stateMachine.z = z;
							stateMachine.arrivalTolerance = arrivalTolerance;
							stateMachine.token = token;
							stateMachine.state = -1;
							stateMachine.builder.Start(ref stateMachine);
							return stateMachine.builder.Task;
						});
						SingletonHolder0962.yut(StringTable.ndx(9071) + fromKey + StringTable.ndx(9142) + toKey);
						teleportAwaiter = SingletonHolder1672.zcj(SingletonHolder1662.zch(teleportService, fromKey, toKey, ct));
						if (!SingletonHolder1682.zcl(ref teleportAwaiter))
						{
							num = State = 3;
							hopAwaiter = teleportAwaiter;
							Builder.AwaitUnsafeOnCompleted(ref teleportAwaiter, ref this);
							return;
						}
						step = Hopped;
						break;
					}
					case Hopped:
						hopResult = SingletonHolder1692.zcn(ref teleportAwaiter);
						// On success, afterTeleport is set and the flow continues into the wait
						// and final walk. On failure, the reason is logged and hopResult is kept
						// for the exhaustion message.
						if (SingletonHolder1702.zcp(hopResult))
						{
							SingletonHolder0962.yut(StringTable.ndx(9172));
							afterTeleport = true;
							step = WaitBeforeWalk;
							break;
						}
						SingletonHolder0962.yut(StringTable.ndx(11035) + SingletonHolder1712.zcr(hopResult) + StringTable.ndx(14599) + SingletonHolder1722.zct(hopResult) + StringTable.ndx(10101));
						step = NextPair;
						break;
					case NextPair:
						// The index advances by the ned(0) constant before the bounds check in
						// CheckPair.
						hopIndex += ConstantProvider.ned(0);
						step = CheckPair;
						break;
					}
				}
			}
			catch (Exception exception)
			{
				// State -2 marks the machine finished. Reference fields are cleared before the
				// builder's task is faulted with the exception.
				State = -2;
				result4 = null;
				stopwatch = null;
				teleportGraph = null;
				hopResult = null;
				SingletonHolder1392.yzl(ref Builder, exception);
				return;
			}
			State = -2;
			result4 = null;
			stopwatch = null;
			teleportGraph = null;
			hopResult = null;
			SingletonHolder1402.yzn(ref Builder, result);
		}

		/// <summary>
		/// Forwards to the builder, which is the standard hook for boxing the state machine.
		/// </summary>
		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			SingletonHolder1412.yzp(ref Builder, stateMachine);
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private partial struct MoveLoopStateMachine : IAsyncStateMachine
	{
		public int State;

		/// <summary>
		/// Produces the Task&lt;MoveResult&gt; that callers await.
		/// </summary>
		public AsyncTaskMethodBuilder<MoveResult> Builder;

		public CancellationToken ct;

		public Position target;

		public float arrivalTolerance;

		public NavMeshAutowalker Owner;

		/// <summary>
		/// Attempts and StartTicks are private fields, so they keep their values only within this
		/// state machine across suspensions.
		/// </summary>
		private int Attempts;

		private long StartTicks;

		/// <summary>
		/// These are the awaiter slots for a plain task and for a task returning WaitResult, the
		/// two awaited types this machine declares.
		/// </summary>
		private TaskAwaiter MoveAwaiter;

		private TaskAwaiter<WaitResult> WaitAwaiter;
	}
}
