using System.Globalization;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Components.Scripting;
using vBot.Core.Event;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Party;
using vBot.Core.Objects.Skill;
using vBot.Core.Objects.Spawn;
using vBot.Default.Bundle.Loot;
using vBot.Default.Bundle.PartyBuffing;
using BuffWeaponPreparationState = vBot.Core.Components.SkillManager.BuffWeaponPreparationState;

// The Default botbase's helpers under made-up or other names: each forwards to what it stands
// for in one line, or has the plainest body its callers need.

namespace vBot.Default
{
    internal static class LocalPlayerProvider
    {
        internal static Player GetPlayer() => Game.Player;
    }

    internal static class TextValidator
    {
        internal static bool IsNullOrWhiteSpace(string text) => string.IsNullOrWhiteSpace(text);
    }

    /// <summary>A call into a window by name: the window subscribes to the event of that name.</summary>
    internal static class UiBridge
    {
        internal static void Invoke(string name, params object[] args) => EventManager.FireEvent(name, args);
    }

    internal static class Delay
    {
        internal static void Wait(int milliseconds) => Thread.Sleep(milliseconds);
    }

    /// <summary>The bot run loop of the program, and the commands the Default botbase registers.</summary>
    internal static class BotProvider
    {
        internal static List<IScriptCommand> BotCommands { get; } = new();

        internal static Bot GetBot() => Kernel.Bot;

        internal static Bot GetCurrent() => Kernel.Bot;
    }

    internal static class ReferenceManagerAccessor
    {
        internal static vBot.Core.Client.ReferenceManager GetReferenceManager() => Game.ReferenceManager;
    }

    internal static class BotController
    {
        internal static void Stop(Bot bot) => bot.Stop();
    }

    internal static class Client
    {
        internal static Player LocalPlayer => Game.Player;
    }

    /// <summary>PlayerConfig keys of the resurrection spot.</summary>
    internal static class Configurables
    {
        internal static class Resurrect
        {
            internal const string Map = "vBot.Resurrect.Map";
            internal const string X = "vBot.Resurrect.X";
            internal const string Y = "vBot.Resurrect.Y";
            internal const string Direction = "vBot.Resurrect.Direction";
            internal const string Radius = "vBot.Resurrect.Radius";
            internal const string UseSkill = "vBot.Resurrect.UseSkill";
        }
    }

    /// <summary>Numbers written by hand in scripts, with either decimal separator.</summary>
    internal static class NumberParser
    {
        internal static bool TryParse(string input, out float result) =>
            float.TryParse(input?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
    }

    /// <summary>Variables that scripts set, by name.</summary>
    internal static class ScriptVariables
    {
        internal static Dictionary<string, string> Values { get; } = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>The variable's value; an unknown name gives false and the fallback.</summary>
        internal static bool TryGetValue(string name, string fallback, out string value)
        {
            lock (Values)
            {
                if (name != null && Values.TryGetValue(name, out value))
                    return true;
            }
            value = fallback;
            return false;
        }
    }

    /// <summary>Plays a script file: its lines go to the program's script player (the event "vBot.Script.Run").</summary>
    internal static class ScriptRunner
    {
        internal static string File { get; private set; }

        internal static void Load(string path) => File = path;

        internal static void Start(bool fromStart, bool startBot) => EventManager.FireEvent("vBot.Script.Run", File);
    }

    /// <summary>Runs a helper script file of the bot's data folder through the script player.</summary>
    internal static class Commands
    {
        internal static void Python(string file)
        {
            ScriptRunner.Load(Path.Combine(Kernel.BasePath, "Scripts", file));
            ScriptRunner.Start(true, false);
        }
    }

    internal static class Tools
    {
        internal static string TranslateText(BotPlugin plugin) => plugin.DisplayName;
    }

    internal enum TranslationSets
    {
        Bot
    }

    /// <summary>The translation set each named part uses.</summary>
    internal static class TranslationContainer
    {
        internal static Dictionary<string, TranslationSets> Sets { get; } = new();

        internal static void Set(string name, TranslationSets set) => Sets[name] = set;
    }

    /// <summary>The bot's own walk (the pathfinding the botbase stops) and its resurrection area.</summary>
    internal static class AreaHelper
    {
        internal static Pathfinder Pathfinding { get; } = new();

        internal static Area ResurrectionArea => new()
        {
            Name = "Resurrect",
            Position = new Position(PlayerConfig.Get<float>(Configurables.Resurrect.X, 0f), PlayerConfig.Get<float>(Configurables.Resurrect.Y, 0f), new Region(PlayerConfig.Get<ushort>(Configurables.Resurrect.Map, 0))),
            Radius = PlayerConfig.Get<int>(Configurables.Resurrect.Radius, 0)
        };

        internal sealed class Pathfinder
        {
            /// <summary>Stops the player where he is.</summary>
            public void Stop()
            {
                var player = Game.Player;
                if (player != null && player.Movement.Moving)
                    GameData.StopMovement(player, player.Position, true, true);
            }
        }
    }


    // PartyBuffer's helpers.

    /// <summary>The buff runs on the entity already.</summary>
    internal static class Holder084
    {
        internal static bool fpf(EntityState state, SkillInfo skill, ref SkillInfo active)
        {
            lock (state.ActiveBuffsLock)
                active = state.ActiveBuffs.Find(b => b.Id == skill.Id);
            return active != null;
        }
    }


    /// <summary>A buff is a skill cast on friends: one that targets no enemy.</summary>
    internal static class Holder087
    {
        internal static bool fpl(RefSkill skill, ref string reason)
        {
            if (skill == null) { reason = "no reference data"; return false; }
            if (skill.TargetGroup_Enemy_M || skill.TargetGroup_Enemy_P) { reason = "targets enemies"; return false; }
            return true;
        }
    }

    internal static class Holder097 { internal static bool fqf(Player player) => player == null || player.State.LifeState == LifeState.Dead; }

    /// <summary>The player is busy with something that keeps him from buffing (a talk or an exchange).</summary>
    internal static class Holder098
    {
        internal static bool fqh(ref uint id, ref string text, ref int value) => Game.IsInteracting || (Game.Player?.Exchanging ?? false);
    }

    internal static class Holder099 { internal static bool fqj() => Game.Player?.Teleportation.IsTeleporting ?? true; }

    internal static class Holder106
    {
        internal static SpawnedPlayer fqx(PartyMember member) =>
            SpawnManager.TryGetEntity<SpawnedPlayer>(p => string.Equals(p.Name, member.Name, StringComparison.OrdinalIgnoreCase), out var player) ? player : null;
    }


    /// <summary>
    /// Walks the player toward the target until he is the stop distance from it; false when no
    /// walk starts (the target is beyond the follow range, or the walk is refused).
    /// </summary>
    internal static class Holder123
    {
        internal static bool fsf(Player player, Position target, string reason, float followRange, float stopDistance)
        {
            if (player == null)
                return false;
            double distance = player.Position.DistanceTo(target);
            if (distance > followRange || distance <= stopDistance)
                return false;
            float part = (float)((distance - stopDistance) / distance);
            var destination = new Position(player.Position.X + (target.X - player.Position.X) * part, player.Position.Y + (target.Y - player.Position.Y) * part, target.Region);
            Log.Debug(reason);
            return player.MoveTo(destination);
        }
    }

    /// <summary>Whether the weapon lets the skill go now.</summary>
    internal static class Holder128
    {
        internal static BuffWeaponPreparationState fsp(SkillInfo skill, ref string reason)
        {
            if (skill.CanNotBeCasted) { reason = "cannot be cast now"; return BuffWeaponPreparationState.Blocked; }
            return BuffWeaponPreparationState.Ready;
        }
    }

    /// <summary>Casts the skill on the target; false with the reason when it can not go.</summary>
    internal static class Holder130
    {
        internal static bool fst(SkillInfo skill, uint targetId, bool fast, bool awaitResponse, ref string error)
        {
            if (!skill.CanBeCasted) { error = "not castable"; return false; }
            skill.Cast(targetId, true, awaitResponse);
            return true;
        }
    }

    /// <summary>An error without a reason is passing: it is tried again on the next tick.</summary>

    /// <summary>Nothing of the buffer's own walk is kept between ticks.</summary>
    internal static class Holder133 { internal static void fsz(Player player) { } }

    internal static class Holder134 { internal static bool ftb() => Game.Player?.InAction ?? true; }
    internal static class Holder137 { internal static bool fth() => (Game.Player?.TargetId ?? 0) != 0; }
    internal static class Holder138 { internal static int ftj() => (int)(Game.Player?.TargetId ?? 0); }

    /// <summary>Drops the player's attack target, so the buffs can go.</summary>
    internal static class Holder139 { internal static void ftl() { if (Game.Player != null) Game.Player.TargetId = 0; } }

    internal static class Holder161 { internal static float fvd(float value, float min, float max) => Math.Max(min, Math.Min(max, value)); }
    internal static class Holder177 { internal static bool fwj() => Game.Ready && Game.Player != null; }

    internal static class qm { internal static float dzw(int value, int min, int max) => Math.Max(min, Math.Min(max, value)); }

    // The script commands' helpers.

    /// <summary>Writes the player's status (name, level, health, mana, place) to the log.</summary>
    internal static class ada
    {
        internal static void eyy()
        {
            var player = Game.Player;
            Log.Notify(LogCategory.Status, player == null
                ? "Not in game."
                : $"{player.Name} Lv {player.Level} HP {player.Health}/{player.MaximumHealth} MP {player.Mana}/{player.MaximumMana} at {player.Position}");
        }
    }

    internal static class adn { internal static Party ezw() => Game.Party is { IsInParty: true } party ? party : null; }

    /// <summary>Asks the server to take the player out of his party.</summary>
    internal static class ado
    {
        internal const ushort PartyLeave = 0x7061;

        internal static void ezy(Party party) => PacketManager.SendPacket(new Packet(PartyLeave), PacketDestination.Server);
    }

}

namespace vBot.Default.Components
{
    /// <summary>The log under the names this folder's commands use.</summary>
    internal static class Logger
    {
        internal static void Error(string message) => vBot.Core.Log.Error(message);

        internal static void Notify(string message) => vBot.Core.Log.Notify(message);
    }
}
