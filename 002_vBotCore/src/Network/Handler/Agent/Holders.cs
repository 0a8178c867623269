using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;
using vBot.Core.Objects.Skill;
using vBot.Core.Objects.Spawn;

// Helper classes the action and entity handlers call and no file declares; each forwards to what
// its callers show it stands for.

namespace vBot.Core.Network
{
    internal static class App
    {
        internal static class Core
        {
            internal static class Logger
            {
                public static void Development(string format, params object[] args) => Log.Debug(args.Length == 0 ? format : string.Format(format, args));
                public static void Warning(string message) => Log.Warn(message);
            }

            internal static class ChatManager
            {
                public static void Push(string message) => vBot.Core.ChatManager.AddChatMessage(message);
            }
        }
    }

    /// <summary>The entity the game screen is set to show; nothing draws it in this build.</summary>
    internal sealed class GraphicsHelper
    {
        public static readonly GraphicsHelper Instance = new();

        public object Screen { get; private set; }

        public void SetScreen(object screen) => Screen = screen;
    }

    internal static class ConsoleIO
    {
        public static void WriteLineFormatted(string format, params object[] args) => Log.Debug(args.Length == 0 ? format : string.Format(format, args));
    }

    /// <summary>The player's pets.</summary>
    internal static class SharedSlot305 { public static IEnumerable<Objects.Cos.Cos> vtx(Player player) => new Objects.Cos.Cos[] { player?.Transport, player?.JobTransport, player?.Growth, player?.Fellow }.Where(c => c != null); }
    /// <summary>Nothing of the player's own walk is kept apart from its position, which the caller sets next.</summary>
    internal static class SharedSlot302 { public static void vtr() { } }
    /// <summary>A notice line for the chat; the chat shows notices from their own packet, so nothing more is done.</summary>
    internal static class SharedSlot439 { public static void wef(int chatType, byte color) { } }
    /// <summary>No packet of the zero-status is known to the model, so nothing is read from it.</summary>
    internal static class PlayerFactory { public static void Process(Packet packet) { } }

    internal static class SpawnedEntityManager
    {
        /// <summary>The spawned entity of the player's pet, or null.</summary>
        public static SpawnedBionic GetBionic() => Game.Player?.Cos?.Bionic;
    }

    internal static class ReferenceManagerSkillExtensions
    {
        public static RefSkill GetRefSkill(this ReferenceManager references, SkillInfo skill) => references.GetRefSkill(skill.Id);
    }
}

namespace vBot.Core.Network.Core
{
    /// <summary>The player, its skills and the cancel of a skill, as the action handlers reach them.</summary>
    internal static class Bot
    {
        public static Player Player => Game.Player;

        internal static class Character
        {
            public static SkillInfo GetOwnedSkill(uint skillId) => Game.Player?.Skills.GetSkillById(skillId);
        }

        internal static class Skill
        {
            /// <summary>The buff is over: it leaves the player's running buffs and its timer is reset.</summary>
            public static void Cancel(SkillInfo skill)
            {
                var state = Game.Player?.State;
                if (state != null)
                    lock (state.ActiveBuffsLock)
                        state.ActiveBuffs.RemoveAll(b => b.Id == skill.Id);
                skill.Reset();
            }
        }
    }
}

namespace vBot.Core.API
{
    internal static class ObjectManager
    {
        public static Player Player => Game.Player;
    }

    internal static class Movement
    {
        /// <summary>The server put the entity at the position: its walk is over.</summary>
        public static void LocalPosition(Player player, Position position) => Stop(player.Movement, position);

        public static void LocalPosition(SpawnedEntity entity, Position position) => Stop(entity.Movement, position);

        private static void Stop(PlayerMovement movement, Position position)
        {
            movement.Source = position;
            movement.Moving = false;
            movement.HasDestination = false;
        }
    }
}
