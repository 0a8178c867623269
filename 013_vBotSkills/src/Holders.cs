using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Event;
using vBot.Core.Network;
using vBot.Core.Objects.Skill;
using vBot.Skills.Components;
using vBot.Skills.Views;

// The Skills plug-in's helpers under made-up or other names: each forwards to what it stands for
// in one line, or has the plainest body its callers need.

namespace vBot.Skills
{
    /// <summary>What the plug-in does once when the program first initializes it.</summary>
    internal static class PluginStartup
    {
        private static int started;

        /// <summary>Auto levelling follows the character: its settings load with the character, a level up runs it.</summary>
        internal static void Run()
        {
            if (Interlocked.Exchange(ref started, 1) != 0)
                return;

            EventManager.SubscribeEvent("OnLoadCharacter", new Action(() => SkillAutomation.LoadSkillConfig(Game.Player?.Name)));
            EventManager.SubscribeEvent("OnLevelUp", new Action<byte>(_ => SkillAutomation.RunMasteryUpdateAsync()));
            PacketManager.Register(new MasteryLevelUpHandler());
        }
    }

    /// <summary>The plug-in's one view (the Skills view with the masteries tree in it), made on first use.</summary>
    internal static class PluginViewProvider
    {
        private static Views.Main view;

        /// <summary>The view follows the character: filled when it enters the game, the masteries tree emptied when it leaves.</summary>
        internal static Control GetView()
        {
            if (view != null)
                return view;

            var main = new Views.Main();
            EventManager.SubscribeEvent("OnEnterGame", new Action(() => OnUi(main, main.OnEnterGame)));
            EventManager.SubscribeEvent("OnLeaveGame", new Action(() => OnUi(main, main.Masteries.ResetForCharacterLifecycle)));
            if (Game.Player != null)
                main.OnEnterGame();
            return view = main;
        }

        private static void OnUi(Control control, Action action)
        {
            if (control.IsHandleCreated && control.InvokeRequired)
                control.BeginInvoke(action);
            else
                action();
        }
    }

    internal static class PluginOwnerResolver
    {
        internal static IPluginOwner Resolve(SkillPlugin plugin) => new IPluginOwner(plugin);
    }

    internal sealed class IPluginOwner
    {
        internal IPluginOwner(SkillPlugin plugin) => Plugin = plugin;

        internal SkillPlugin Plugin { get; }
    }

    internal static class TranslationCatalog
    {
        internal static string GetCurrent() => PlayerConfig.Get<string>("vBot.Language", "en");
    }

    /// <summary>No language data ships with the program, so the texts stay as they are.</summary>
    internal static class PluginTranslationRunner
    {
        internal static void Translate(IPluginOwner owner, string language) { }
    }

    /// <summary>The skill reference data (Game.ReferenceManager).</summary>
    internal static class Reference
    {
        internal static Dictionary<uint, RefSkill> AllSkills => Game.ReferenceManager?.Skills ?? new Dictionary<uint, RefSkill>();

        internal static RefSkill GetSkill(uint id) => Game.ReferenceManager?.GetRefSkill(id);
    }

    internal static class Mastery
    {
        internal static MasteryInfo Get(List<MasteryInfo> masteries, uint id) => masteries?.FirstOrDefault(m => m.Id == id);
    }

    internal static class RefSkillHelper
    {
        /// <summary>The skills that need this mastery.</summary>
        internal static IEnumerable<RefSkill> GetMasterySkills(uint masteryId) =>
            Reference.AllSkills.Values.Where(s => s.ReqCommon_Mastery1 == masteryId || s.ReqCommon_Mastery2 == masteryId);

        /// <summary>Skills the reference data does not know are never levelled.</summary>
        internal static bool IsIgnored(RefSkill skill) => skill == null;
    }

    /// <summary>Opcodes the plug-in sends.</summary>
    internal enum ClientOpcode : ushort
    {
        /// <summary>Learn a skill: [uint skill id].</summary>
        SkillbarUseSkill = 0x70A1,

        /// <summary>Raise a mastery: [uint mastery id, byte levels].</summary>
        MasteryLevelUp = 0x70A2,
    }

    internal static class SkillActions
    {
        internal static void UpgradeMastery(uint masteryId)
        {
            var packet = new Packet((ushort)ClientOpcode.MasteryLevelUp);
            packet.WriteUInt(masteryId);
            packet.WriteByte(1);
            packet.Send(PacketDestination.Server);
        }

        /// <summary>The mastery window is the game client's; the proxy has nothing to open.</summary>
        internal static void OpenMasteryWindow(ushort id) { }
    }

    /// <summary>The masteries tab's choices: SkillAutomation's state under the tab's names.</summary>
    internal static class SkillSettings
    {
        internal static void SetMasteryEnabled(uint id, bool enabled, bool persist) => SkillAutomation.SetAutoSkillState(id, enabled, persist);

        internal static void SetSkillEnabled(uint id, bool enabled, bool persist) => SkillAutomation.UpdateMastery(id, enabled, persist);

        internal static void SetMasteryUpgradeAll(uint id, bool enabled) => SkillAutomation.SetFullUpgrade(id, enabled);

        internal static bool IsMasteryUpgradeAll(uint id) => SkillAutomation.IsFullUpgradeSkill(id);

        internal static void ClearMastery(uint id) => SkillAutomation.ResetSkill(id);

        internal static void RequestMasteryLevelUp(uint id) => SkillActions.UpgradeMastery(id);
    }

    /// <summary>The bot run state (Kernel.Bot).</summary>
    internal static class Bot
    {
        internal static bool Running => Kernel.Bot?.Running == true;

        internal static bool Paused => Kernel.Bot?.Paused == true;
    }
}

// Namespaces the part's files name; their members are in this part.
namespace vBot.Core.Cavebot.Tools { }

namespace vBot.Core.Helpers { }
