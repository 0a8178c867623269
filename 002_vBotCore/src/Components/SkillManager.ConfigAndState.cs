using vBot.Core.Objects;
using vBot.Core.Objects.Skill;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Components
{
    public static partial class SkillManager
    {
        /// <summary>
        /// The configured skill list of each monster rarity (slot 0 the basic attack); every rarity
        /// is present from the start, so SetSkills only replaces lists.
        /// </summary>
        public static Dictionary<MonsterRarity, List<SkillInfo>> SkillConfig { get; } =
            Enum.GetValues(typeof(MonsterRarity)).Cast<MonsterRarity>().Distinct().ToDictionary(r => r, _ => new List<SkillInfo>());

        /// <summary>The slot the skill order goes on from.</summary>
        private static int _skillOrderIndex = 1;

        /// <summary>Skill ids that give way to the configured basic attack; none are known here.</summary>
        private static readonly HashSet<uint> _baseSkills = new();

        /// <summary>The combat target chosen by the running botbase.</summary>
        public static Func<SpawnedEntity> GetCombatSelection { get; set; }

        private static Player Character => Game.Player;

        /// <summary>A pet's items are being moved to the player; casting waits meanwhile.</summary>
        public static bool PetTransferInProgress { get; set; }

        /// <summary>Asks the server to cancel the character's current action (0x7074 [2]).</summary>
        public static void CancelAction()
        {
            var packet = new Network.Packet(Network.Protocol.Opcodes.Action);
            packet.WriteByte(2);
            Network.PacketManager.SendPacket(packet, Network.PacketDestination.Server);
        }

        /// <summary>Whether the weapon lets a buff go now: Ready, Blocked (not now), RedHold (held back, counted as a failure).</summary>
        public enum BuffWeaponPreparationState
        {
            Ready,
            Blocked,
            RedHold
        }
    }

    /// <summary>The training settings of the character ("vBot.Training.*").</summary>
    internal static class Training
    {
        public static bool UseSkillOrder => PlayerConfig.Get("vBot.Training.UseSkillOrder", true);
    }
}
