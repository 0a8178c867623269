namespace vBot.Default.Components
{
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using vBot.Core;
    using vBot.Core.Objects;
    using vBot.Core.Objects.Spawn;

    internal partial class MoveToNpcCommand
    {
        /// <summary>
        /// Arguments: the NPC's code name and the X and Y to walk to. Walks there when the NPC is
        /// not near, waits while the player walks (at most a minute), and succeeds when the NPC is
        /// within 40 units.
        /// </summary>
        public bool Execute(string[] args = null)
        {
            if (args == null || args.Length != 3
                || !float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                || !float.TryParse(args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
            {
                Log.Warn($"[{Name}] Usage: {Name} <npc code name> <x> <y>");
                return false;
            }

            try
            {
                IsBusy = true;
                Approach(args[0], new Position(x, y));
                var until = DateTime.Now.AddMinutes(1);
                while (IsBusy && DateTime.Now < until && (Game.Player?.Movement.Moving ?? false))
                    Thread.Sleep(100);

                if (SpawnManager.TryGetEntities<SpawnedNpcNpc>(m => m.Record?.CodeName == args[0], out var npcs) && npcs.Any(m => m.DistanceToPlayer <= 40d))
                    return true;

                Log.Warn($"[{Name}] '{args[0]}' not found nearby.");
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
