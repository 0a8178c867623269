/*
 * Part of a script command with three named arguments. The shown part holds its name, its busy
 * flag and a helper that moves the player toward a position unless an NPC with a given code name
 * is already close.
 */
namespace vBot.Default.Components
{
    using System.Collections.Generic;
    using System.Linq;
    using vBot.Core;
    using vBot.Core.Components;
    using vBot.Core.Components.Scripting;
    using vBot.Core.Objects;
    using vBot.Core.Objects.Spawn;

    internal partial class MoveToNpcCommand : IScriptCommand
    {
        public virtual string Name => LocalizedStrings.cwo(18223);

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            private set => _isBusy = value;
        }

        public Dictionary<string, string> Arguments => new Dictionary<string, string>
        {
            { LocalizedStrings.cwo(20922), LocalizedStrings.cwo(20898) },
            { LocalizedStrings.cwo(20880), LocalizedStrings.cwo(20845) },
            { LocalizedStrings.cwo(23534), LocalizedStrings.cwo(23387) }
        };

        public void Stop() => IsBusy = false;

        /// <summary>
        /// Movement is skipped when any NPC whose code name equals the name is within 40 units of
        /// the player, when there is no player, or when the movement source is already within the
        /// first distance. A move is issued only inside the second distance, so farther targets are
        /// left alone.
        /// </summary>
        private static void Approach(string name, Position target)
        {
            if (SpawnManager.TryGetEntities<SpawnedNpcNpc>(m => m.Record?.CodeName == name, out var result) && result.Any(m =>
            {
                var position = m.Position;
                return position.DistanceToPlayer() <= 40d;
            }))
                return;

            if (Game.Player == null)
                return;

            var source = Game.Player.Movement.Source;
            if (source.DistanceTo(target) <= IntDecoder.cwx(6))
                return;

            if (source.DistanceTo(target) <= IntDecoder.cwx(7))
            {
                Game.Player.MoveTo(target);
                Thread.Sleep(IntDecoder.cwu(61));
            }
        }
    }
}
