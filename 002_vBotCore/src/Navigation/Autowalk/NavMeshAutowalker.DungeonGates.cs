/*
 * Picks a single dungeon gate or door to walk through when the current region and the destination
 * region are on opposite sides of a known transition, and hands that gate to
 * TryAutowalkSingleStepAsync. The checks run in a fixed order: region 113, then the wild cave
 * levels from Banuta, then region 517. The first case that matches returns. Each matched case
 * moves at most one transition per call, so a trip across several cave levels needs repeated
 * calls. A result with Handled false tells the caller that no gate rule applied.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using vBot.Core.Objects;
using vBot.NavMeshApi.NavGraph;

namespace vBot.Core.Navigation.Autowalk
{
	public sealed partial class NavMeshAutowalker
	{
		/// <summary>
		/// Handled is true once a gate has been chosen and the step attempted, whatever the step's
		/// outcome. The returned Result is then the step's own result, and it is null only when
		/// Handled is false.
		/// </summary>
		private async Task<(bool Handled, AutowalkResult Result)> TryTravelDungeonGateAsync(Position destination, AutowalkOptions options, CancellationToken ct)
		{
			ushort sourceId = Core.Instance.Movement.Source.Region.Id;
			ushort destinationId = destination.Region.Id;
			// Entering region 113 does not check whether the source is a dungeon, so this rule
			// wins over every later rule.
			if (sourceId != (ushort)113 && destinationId == (ushort)113)
			{
				RuntimeDebug.Log($"[Autowalk] Attempting DW gate using BrokenTower entry ({NavMeshAutowalker.DwCaveEntryGate}).");
				AutowalkResult gateResult = await TryAutowalkSingleStepAsync(NavMeshAutowalker.DwCaveEntryGate, (ushort)113, destination, options, ct);
				return (true, gateResult);
			}
			// If the destination is a dungeon, this rule is skipped and control falls through to
			// the wild cave checks below.
			if (sourceId == (ushort)113 && destinationId != (ushort)113)
			{
				Region arg = new Region(destinationId);
				// A copy is made into a local because IsDungeon takes its Region by ref.
				if (!RegionExtensions.IsDungeon(ref arg))
				{
					RuntimeDebug.Log($"[Autowalk] Attempting DW gate using known cave exit ({NavMeshAutowalker.DwCaveExitGate}).");
					AutowalkResult dwAutowalkResult = await TryAutowalkSingleStepAsync(NavMeshAutowalker.DwCaveExitGate, (ushort)0, destination, options, ct);
					return (true, dwAutowalkResult);
				}
			}
			bool isSourceWildCave = Banuta.IsWildCave(sourceId);
			bool isDestinationWildCave = Banuta.IsWildCave(destinationId);
			// Only wild cave levels reported by Banuta reach this block, and each branch below
			// handles one direction.
			if (isSourceWildCave || isDestinationWildCave)
			{
				Region arg;
				// Entering a wild cave from outside always uses the single entry gate with door
				// 512, whatever the destination level is.
				if (!isSourceWildCave && isDestinationWildCave)
				{
					arg = new Region(sourceId);
					if (!RegionExtensions.IsDungeon(ref arg))
					{
						RuntimeDebug.Log($"[Autowalk] Attempting JG gate using known cave entry ({NavMeshAutowalker.JgCaveEntryGate}).");
						AutowalkResult result = await TryAutowalkSingleStepAsync(NavMeshAutowalker.JgCaveEntryGate, (ushort)512, destination, options, ct);
						return (true, result);
					}
				}
				if (isSourceWildCave && !isDestinationWildCave)
				{
					arg = new Region(destinationId);
					if (!RegionExtensions.IsDungeon(ref arg))
					{
						// Leaving a wild cave only takes the direct exit from level 1. Deeper
						// levels step up one level toward it, so a full exit takes several calls.
						int level = Banuta.GetWildCaveLevel(sourceId);
						if (level == 1)
						{
							RuntimeDebug.Log($"[Autowalk] Attempting JG gate using known wild cave exit ({NavMeshAutowalker.JgCaveExitGate}).");
							AutowalkResult result2 = await TryAutowalkSingleStepAsync(NavMeshAutowalker.JgCaveExitGate, (ushort)0, destination, options, ct);
							return (true, result2);
						}
						// Levels outside 1–4 match nothing here and fall through to the next
						// rules.
						if (level >= 2 && level <= 4)
						{
							ValueTuple<Position, ushort> valueTuple;
							// The switch is offset by 2. For example, level 3 gives case 1, which
							// selects JgB3ToB2Gate with door 511. The default arm cannot run,
							// because the range check above limits the level to 2–4.
							switch (level - 2)
							{
							case 2:
								valueTuple = new ValueTuple<Position, ushort>(Banuta.GetB3UpGate(isDestinationDw: false), (ushort)111);
								break;
							case 1:
								valueTuple = new ValueTuple<Position, ushort>(NavMeshAutowalker.JgB3ToB2Gate, (ushort)511);
								break;
							case 0:
								valueTuple = new ValueTuple<Position, ushort>(NavMeshAutowalker.JgB2ToB1Gate, (ushort)512);
								break;
							default:
								valueTuple = default(ValueTuple<Position, ushort>);
								break;
							}
							ValueTuple<Position, ushort> valueTuple2 = valueTuple;
							Position gatePos = valueTuple2.Item1;
							ushort doorId = valueTuple2.Item2;
							RuntimeDebug.Log($"[Autowalk] Attempting door from B{level} for wild cave destination using gate ({gatePos}), door {doorId}.");
							AutowalkResult result3 = await TryAutowalkSingleStepAsync(gatePos, doorId, destination, options, ct);
							return (true, result3);
						}
					}
				}
				// Moving between two cave levels steps one level toward the destination, not
				// straight to it.
				if (isSourceWildCave && isDestinationWildCave && sourceId != destinationId)
				{
					int sourceLevel = Banuta.GetWildCaveLevel(sourceId);
					int destinationLevel = Banuta.GetWildCaveLevel(destinationId);
					// A level of 0 or less, meaning Banuta did not classify it, ends this rule.
					if (sourceLevel > 0 && destinationLevel > 0 && sourceLevel != destinationLevel)
					{
						ValueTuple<Position, ushort> valueTuple3;
						Position gatePos;
						ushort doorId;
						// Going deeper, the switch is offset by 1. Level 1 uses the B1-to-B2 gate
						// with door 511, and level 3 uses the B3 up gate toward region 112.
						if (sourceLevel < destinationLevel)
						{
							switch (sourceLevel - 1)
							{
							case 0:
								valueTuple3 = new ValueTuple<Position, ushort>(NavMeshAutowalker.JgB1ToB2Gate, (ushort)511);
								break;
							case 1:
								valueTuple3 = new ValueTuple<Position, ushort>(NavMeshAutowalker.JgB2ToB3Gate, (ushort)111);
								break;
							case 2:
								valueTuple3 = new ValueTuple<Position, ushort>(Banuta.GetB3UpGate(isDestinationDw: true), (ushort)112);
								break;
							default:
								valueTuple3 = default(ValueTuple<Position, ushort>);
								break;
							}
							ValueTuple<Position, ushort> valueTuple4 = valueTuple3;
							gatePos = valueTuple4.Item1;
							doorId = valueTuple4.Item2;
						}
						else
						{
							ValueTuple<Position, ushort> valueTuple;
							// Going up mirrors the exit ladder used above. Here sourceLevel is at
							// least 2, because it is greater than a destination level above 0.
							switch (sourceLevel - 2)
							{
							case 2:
								valueTuple = new ValueTuple<Position, ushort>(Banuta.GetB3UpGate(isDestinationDw: false), (ushort)111);
								break;
							case 1:
								valueTuple = new ValueTuple<Position, ushort>(NavMeshAutowalker.JgB3ToB2Gate, (ushort)511);
								break;
							case 0:
								valueTuple = new ValueTuple<Position, ushort>(NavMeshAutowalker.JgB2ToB1Gate, (ushort)512);
								break;
							default:
								valueTuple = default(ValueTuple<Position, ushort>);
								break;
							}
							ValueTuple<Position, ushort> valueTuple4 = valueTuple;
							gatePos = valueTuple4.Item1;
							doorId = valueTuple4.Item2;
						}
						// The default switch arms leave doorId at 0, for example level 4 going
						// deeper or level 5 going up. A door of 0 means no known gate, so the rule
						// falls through.
						if (doorId != 0)
						{
							RuntimeDebug.Log($"[Autowalk] Attempting door from B{sourceLevel} to B{destinationLevel} using gate ({gatePos}), door {doorId}.");
							AutowalkResult result = await TryAutowalkSingleStepAsync(gatePos, doorId, destination, options, ct);
							return (true, result);
						}
					}
				}
			}
			// Reaching region 517 is delegated to TryAutowalkTempleExitAsync, which picks the
			// transition itself.
			if (sourceId != (ushort)517 && destinationId == (ushort)517)
			{
				Region arg = new Region(sourceId);
				if (!RegionExtensions.IsDungeon(ref arg))
				{
					RuntimeDebug.Log("[Autowalk] Attempting Temple exit using nearest known Temple transition.");
					AutowalkResult templeResult = await TryAutowalkTempleExitAsync(destination, options, ct);
					return (true, templeResult);
				}
			}
			// Leaving region 517 picks the nearer of the two known exits by straight-line distance
			// from the current source position.
			if (sourceId == (ushort)517 && destinationId != (ushort)517)
			{
				Region arg = new Region(destinationId);
				if (!RegionExtensions.IsDungeon(ref arg))
				{
					double distanceToHunter = Core.Instance.Movement.Source.DistanceTo(NavMeshAutowalker.TempleMerchantHunterExit);
					double distanceToThief = Core.Instance.Movement.Source.DistanceTo(NavMeshAutowalker.TempleThiefExit);
					// On a tie, the merchant/hunter exit is chosen, because the comparison uses
					// <=.
					Position targetGate = ((!(distanceToHunter <= distanceToThief)) ? NavMeshAutowalker.TempleThiefExit : NavMeshAutowalker.TempleMerchantHunterExit);
					RuntimeDebug.Log($"[Autowalk] Attempting Temple entry using known transition ({targetGate}).");
					AutowalkResult templeResult = await TryAutowalkSingleStepAsync(targetGate, (ushort)0, destination, options, ct);
					return (true, templeResult);
				}
			}
			// No rule matched, so the caller should fall back to its normal routing.
			return (Handled: false, Result: (AutowalkResult?)null);
		}
	}
}
