/*
 * Parses a map, position and radius from the arguments, saves them as the resurrect location in
 * player config, walks the player there, and keeps the resurrect skill flag on until no living
 * monster has been within the radius for five seconds. Execute runs the whole flow on the calling
 * thread: it validates arguments, saves the location, calls MoveThenPause, then polls SpawnManager
 * through a SearchContext filter. Stop can be called from another thread; it sets the volatile
 * cancelled flag, which both polling loops check before each sleep.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using vBot.Core;
using vBot.Core.Components;
using vBot.Core.Components.Scripting;
using vBot.Core.Constants;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;

#nullable enable

namespace vBot.Default.Components
{
	internal class PositionCommand : IScriptCommand
	{
		#region Implementation of IScriptCommand

		public string Name => "resurrect";
		public bool IsBusy { get; private set; }
		public Dictionary<string, string> Arguments
		{
			get
			{
				var args = new Dictionary<string, string>();
				args.Add("--force", "Resurrects even if unable to reach the configured location.");
				args.Add("<map-id> <x> <y> <direction>", "Sets the Resurrect location before executing.");
				args.Add("--radius <distance>", "Sets the radius to use when checrking for enemies nearby (default is 4).");
				return args;
			}
		}

		/// <summary>
		/// How long the area must stay free of matching monsters before Execute finishes, measured
		/// with Environment.TickCount.
		/// </summary>
		private const int PauseTimeoutMs = 5000;
		/// <summary>
		/// Sleep between polls in both loops, so a Stop takes effect within about this long.
		/// </summary>
		private const int PauseDelayMs = 500;

		private volatile bool cancelled;

		/// <summary>
		/// Holds the values shared with the monster filter during the execution of the script.
		/// </summary>
		internal sealed class SearchContext
		{
			/// <summary>
			/// Filled directly by int.TryParse in Execute and also saved as the configured radius.
			/// </summary>
			public int Range;
			public Position Origin;
			public Func<SpawnedMonster, bool>? Filter;

			/// <summary>
			/// A monster matches only if it is alive and its current position is within Range of
			/// Origin; the comparison is inclusive, so a monster exactly Range away counts.
			/// </summary>
			internal bool MatchesTarget(SpawnedMonster monster)
			{
				return monster.State.LifeState == LifeState.Alive && monster.Movement.Source.DistanceFrom(Origin) <= Range;
			}
		}

		public bool Execute(string[]? args = null)
		{
			Region? region = null;
			float? direction = null;
			var scope = new SearchContext();

			// Three arguments are read as x y radius, and five as map x y direction radius; for
			// example "1A 100 200 90 4" gives map 0x1A, x 100, y 200, direction 90 and radius 4.
			if (args is null || (args.Length != 3 && args.Length != 5))
			{
				Logger.Error("[resurrect] USAGE: resurrect [--force] <map-id> <x> <y> <direction> [--radius <radius>]");
				return false;
			}

			int index = 0;
			if (args.Length == 5)
			{
				// The map ID is parsed as hex, so "10" means 16.
				if (!ushort.TryParse(args[0], NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out ushort map) ||
					!float.TryParse(args[3], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out float direct))
				{
					Logger.Error($"[resurrect] Invalid value for --map, expected a valid map ID value (in hex format).");
					return false;
				}

				region = new Region(map);
				direction = direct;
				// Shifts x and y past the map argument.
				index = 1;
			}

			int radiusIndex = args.Length == 5 ? 4 : 2;
			if (!float.TryParse(args[index], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out float x) ||
				!float.TryParse(args[index + 1], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out float y) ||
				!int.TryParse(args[radiusIndex], NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out scope.Range))
			{
				Logger.Error($"[resurrect] Invalid X, Y, or Direction (deg) value was given.");
				return false;
			}

			try
			{
				IsBusy = true;
				cancelled = false;

				var player = LocalPlayerProvider.GetPlayer();
				// With no local player, the saved resurrect location supplies the fallback region
				// and direction, and each of those settings defaults to zero.
				Position origin = player is null
					? new(new Region(PlayerConfig.Get<ushort>(Configurables.Resurrect.Map, 0)), PlayerConfig.Get<float>(Configurables.Resurrect.X, 0f), PlayerConfig.Get<float>(Configurables.Resurrect.Y, 0f),
					PlayerConfig.Get<float>(Configurables.Resurrect.Direction, 0f))
					: player.Position;

				Region spawnRegion = region.HasValue ? region.Value : origin.Region;
				float spawnDirection = direction.HasValue ? direction.Value : origin.Direction;

				// Outside dungeons the target gets the default region rather than the parsed or
				// current one.
				Position target = spawnRegion.IsDungeon ? new(x, y, spawnRegion) : new(x, y, default(Region));

				target.Direction = spawnDirection;
				// The location is saved before the move, so it stays saved even if the move is
				// cancelled.
				PlayerConfig.Set(Configurables.Resurrect.Map, target.Region);
				PlayerConfig.Set(Configurables.Resurrect.X, target.X);
				PlayerConfig.Set(Configurables.Resurrect.Y, target.Y);
				PlayerConfig.Set(Configurables.Resurrect.Direction, target.Direction);
				PlayerConfig.Set(Configurables.Resurrect.Radius, scope.Range);
				Log.Debug("[resurrect] Location saved.");
				Log.Notice($"[resurrect] Set location to X:{x} Y:{y} Dir:{target.Direction} Map:{scope.Range}");

				scope.Origin = target;
				MoveThenPause(scope.Origin, scope.Range);

				// Checked after the move so that a Stop during walking ends the run without
				// enabling the skill.
				if (cancelled)
					return false;

				PlayerConfig.Set(Configurables.Resurrect.UseSkill, true);

				// A value of -1 means the area is not clear; it is reset whenever a match appears,
				// so the five seconds must be continuous.
				int clearSinceMs = -1;
				while (!cancelled && BotProvider.GetBot().Running && Game.IsInGame)
				{
					// Filter is assigned once and reused, and it reads Range and Origin from the
					// context on each call.
					scope.Filter ??= scope.MatchesTarget;
					if (SpawnManager.Any(scope.Filter))
					{
						clearSinceMs = -1;
					}
					else
					{
						if (clearSinceMs < 0)
							clearSinceMs = Environment.TickCount;

						// For example, if the area is first seen clear at tick 10000, the loop
						// breaks at the first poll at or after 15000, which is about ten sleeps
						// later.
						if (Environment.TickCount - clearSinceMs >= PauseTimeoutMs)
						{
							Log.Notice($"[resurrect] No enemies near the location for {PauseTimeoutMs / 1000} s.");
							break;
						}
					}

					Thread.Sleep(PauseDelayMs);
				}

				// Also returns true when the loop ends because the bot stopped or the game was
				// left, not only after the clear period.
				return true;
			}
			finally
			{
				// Runs on every exit from the try, including the early return after a cancelled
				// move, so the skill flag is turned off.
				PlayerConfig.Set(Configurables.Resurrect.UseSkill, false);
				IsBusy = false;
			}
		}

		public void Stop()
		{
			// Only sets the flag; Execute notices it at its next check, and its finally block then
			// clears the same state again.
			cancelled = true;
			PlayerConfig.Set(Configurables.Resurrect.UseSkill, false);
			IsBusy = false;
		}

		/// <summary>
		/// Walks the player to the target, then polls every 500 ms until he is within radius.
		/// </summary>
		private void MoveThenPause(Position target, int radius)
		{
			// With no player, no move is sent, but the loop still waits until a player is within
			// range or the run ends.
			LocalPlayerProvider.GetPlayer()?.MoveTo(target);
			while (!cancelled && BotProvider.GetBot().Running && Game.IsInGame)
			{
				var player = LocalPlayerProvider.GetPlayer();
				if (player is not null && player.Movement.Source.DistanceFrom(target) <= radius)
					break;

				Thread.Sleep(PauseDelayMs);
			}
		}

		#endregion
	}
}
