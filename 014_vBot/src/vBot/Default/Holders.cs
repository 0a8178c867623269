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
        internal static Player dfa() => Game.Player;

        internal static Player GetPlayer() => Game.Player;
    }

    internal static class EntityPositionConverter
    {
        internal static Position dfs(SpawnedEntity entity) => entity.Position;

        internal static Position dfs(Player player) => player.Position;
    }

    internal static class DistanceCalculator
    {
        /// <summary>Distance from the player to the position.</summary>
        internal static double dfq(ref Position position) => position.DistanceToPlayer();
    }

    internal static class TextValidator
    {
        internal static bool dpi(string text) => string.IsNullOrWhiteSpace(text);

        internal static bool IsNullOrWhiteSpace(string text) => string.IsNullOrWhiteSpace(text);
    }

    /// <summary>Named events with no arguments (EventManager).</summary>
    internal static class EventHub
    {
        internal static void dms(string name, Action handler) => EventManager.SubscribeEvent(name, handler);
    }

    /// <summary>Named events with arguments (EventManager).</summary>
    internal static class EventBus
    {
        internal static void dmu(string name, Delegate handler) => EventManager.SubscribeEvent(name, handler);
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

    internal static class Holder292 { internal static LootSettings gfg() => new(); }
    internal static class Holder293 { internal static void gfi(LootSettings s, bool value) => s.AutoLoot = value; }
    internal static class Holder294 { internal static void gfk(LootSettings s, bool value) => s.LootGold = value; }
    internal static class Holder295 { internal static void gfm(LootSettings s, bool value) => s.LootItems = value; }
    internal static class Holder296 { internal static void gfo(LootSettings s, bool value) => s.LootCorpses = value; }
    internal static class Holder297 { internal static void gfq(LootController controller, LootSettings s) => controller.Apply(s); }
    internal static class Holder298 { internal static void gfs() => Bundle.Loot.LootController.Pending.Clear(); }

    // PartyBuffer's helpers.
    internal static class Holder009 { internal static int fjk() => Environment.TickCount; }
    internal static class Holder021 { internal static RefSkill fki(SkillInfo skill) => skill.Record; }
    internal static class Holder029 { internal static bool fky(Player player) => player.InCombat; }
    internal static class Holder050 { internal static HashSet<uint> fmo() => new(); }
    internal static class Holder072 { internal static Skills fog(Player player) => player.Skills; }
    internal static class Holder073 { internal static SkillInfo foi(Skills skills, uint id) => skills.GetSkillById(id); }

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

    internal static class Holder086 { internal static RefSkill fpj(SkillInfo skill) => skill.Record; }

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

    internal static class Holder088 { internal static string fpn(RefSkill skill) => skill.GetRealName(); }
    internal static class Holder090 { internal static Dictionary<string, int> fpr() => new(); }
    internal static class Holder091 { internal static Dictionary<string, bool> fpt() => new(); }
    internal static class Holder092 { internal static HashSet<string> fpv() => new(); }
    internal static class Holder093 { internal static Dictionary<uint, (int, bool, string)> fpx() => new(); }
    internal static class Holder096 { internal static List<PartyMember> fqd(Party party) => party.Members; }
    internal static class Holder097 { internal static bool fqf(Player player) => player == null || player.State.LifeState == LifeState.Dead; }

    /// <summary>The player is busy with something that keeps him from buffing (a talk or an exchange).</summary>
    internal static class Holder098
    {
        internal static bool fqh(ref uint id, ref string text, ref int value) => Game.IsInteracting || (Game.Player?.Exchanging ?? false);
    }

    internal static class Holder099 { internal static bool fqj() => Game.Player?.Teleportation.IsTeleporting ?? true; }
    internal static class Holder105 { internal static string fqv(Player player) => player.Name; }

    internal static class Holder106
    {
        internal static SpawnedPlayer fqx(PartyMember member) =>
            SpawnManager.TryGetEntity<SpawnedPlayer>(p => string.Equals(p.Name, member.Name, StringComparison.OrdinalIgnoreCase), out var player) ? player : null;
    }

    internal static class Holder115 { internal static bool frp(SkillInfo skill) => skill.HasCooldown; }
    internal static class Holder117 { internal static bool frt(SkillInfo skill) => skill.IsPassive; }
    internal static class Holder122 { internal static float fsd(float a, float b) => Math.Max(a, b); }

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
    internal static class Holder131 { internal static bool fsv(string error) => string.IsNullOrEmpty(error); }

    /// <summary>Nothing of the buffer's own walk is kept between ticks.</summary>
    internal static class Holder133 { internal static void fsz(Player player) { } }

    internal static class Holder134 { internal static bool ftb() => Game.Player?.InAction ?? true; }
    internal static class Holder135 { internal static bool ftd() => Game.Ready; }
    internal static class Holder136 { internal static bool ftf() => Game.IsInteracting; }
    internal static class Holder137 { internal static bool fth() => (Game.Player?.TargetId ?? 0) != 0; }
    internal static class Holder138 { internal static int ftj() => (int)(Game.Player?.TargetId ?? 0); }

    /// <summary>Drops the player's attack target, so the buffs can go.</summary>
    internal static class Holder139 { internal static void ftl() { if (Game.Player != null) Game.Player.TargetId = 0; } }

    internal static class Holder140 { internal static List<BuffingPartyMember> ftn() => new(); }
    internal static class Holder141 { internal static BuffingPartyMember ftp(string entry) => new(entry); }
    internal static class Holder143 { internal static void ftt(PartyBuffer buffer) => buffer.ResetRoutine(); }
    internal static class Holder149 { internal static void fuf() => SkillInfo.ClearSharedCooldowns(); }
    internal static class Holder155 { internal static void fur(PartyBuffer buffer) => buffer.ResetRoutine(); }
    internal static class Holder161 { internal static float fvd(float value, float min, float max) => Math.Max(min, Math.Min(max, value)); }
    internal static class Holder168 { internal static void fvr(PartyBuffer buffer) => buffer.SaveRoutine(); }
    internal static class Holder169 { internal static string fvt(BuffingPartyMember member) => member.Serialize(); }
    internal static class Holder177 { internal static bool fwj() => Game.Ready && Game.Player != null; }
    internal static class Holder180 { internal static bool fwp(SkillInfo skill) => skill.HasCooldown; }

    internal static class gc { internal static EntityState dfm(SpawnedEntity entity) => entity.State; internal static EntityState dfm(Player player) => player.State; }
    internal static class gd { internal static LifeState dfo(EntityState state) => state.LifeState; }
    internal static class ia { internal static void dji(string message) => Log.Debug(LogCategory.Party, message); }
    internal static class kk { internal static Player dnw() => Game.Player; }
    internal static class ly { internal static void dqy(LogCategory category, string message) => Log.Write(category, message); }
    internal static class px { internal static void dys(string message) => Log.Notify(LogCategory.Party, message); }
    internal static class qm { internal static float dzw(int value, int min, int max) => Math.Max(min, Math.Min(max, value)); }
    internal static class qz { internal static string eaw(Exception ex) => ex.ToStringShortAndInner(); }
    internal static class vx { internal static double eks(ref Position from, Position to) => from.DistanceTo(to); }
    internal static class yu { internal static void eqm(int milliseconds) => Thread.Sleep(milliseconds); }

    // The script commands' helpers.
    internal static class aah { internal static string etm(RefObjItem item, bool displayRarity) => item.GetRealName(displayRarity); }
    internal static class abe { internal static bool evg(Player player, Position target, bool sleep, bool wait) => player.MoveTo(target); }
    internal static class abh { internal static uint evm(SpawnedEntity entity) => entity.UniqueId; }
    internal static class abs { internal static AwaitCallbackResult ewi(AwaitCallback callback, int timeoutMs) => callback.AwaitResponse(timeoutMs); }
    internal static class abt { internal static bool ewk(AwaitCallback callback) => callback.IsCompleted; }
    internal static class aby { internal static void ewu(Packet packet, uint value) => packet.WriteUInt(value); }
    internal static class abz { internal static void eww(Packet packet, byte value) => packet.WriteByte(value); }
    internal static class aca { internal static void ewy(Packet packet, PacketDestination destination, AwaitCallback[] callbacks) => PacketManager.SendPacket(packet, destination, callbacks); }
    internal static class acj { internal static void exq(Packet packet, PacketDestination destination) => PacketManager.SendPacket(packet, destination); }
    internal static class acl { internal static byte exu(Packet packet) => packet.ReadByte(); }
    internal static class acv { internal static RefObjChar eyo(SpawnedBionic entity) => entity.Record; }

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

    internal static class adc { internal static string ezc(string[] args, int index) => Components.CommandArguments.JoinArgumentsFrom(args, index); }
    internal static class adf { internal static bool ezg(InventoryItem item, bool secondary, uint target) => item.UseTo(target); }
    internal static class adg { internal static RefObjItem ezi(InventoryItem item) => item.Record; }
    internal static class adi { internal static CharacterInventory ezm(Player player) => player.Inventory; }
    internal static class adj { internal static List<InventoryItem> ezo(CharacterInventory inventory, Func<InventoryItem, bool> predicate) => inventory.GetItems(predicate); }
    internal static class adn { internal static Party ezw() => Game.Party is { IsInParty: true } party ? party : null; }

    /// <summary>Asks the server to take the player out of his party.</summary>
    internal static class ado
    {
        internal const ushort PartyLeave = 0x7061;

        internal static void ezy(Party party) => PacketManager.SendPacket(new Packet(PartyLeave), PacketDestination.Server);
    }

    internal static class adv { internal static SpawnedEntity fam() => Game.SelectedEntity; }
    internal static class aea { internal static void faw(uint npcUniqueId, TalkOption option) => EventManager.FireEvent("OnTalkNpc", npcUniqueId, option); }
    internal static class aeb { internal static void fay(bool value) => Game.IsInteracting = value; }
}

namespace vBot.Default.Components
{
    /// <summary>The log under the names this folder's commands use.</summary>
    internal static class Logger
    {
        internal static void dgq(string message) => vBot.Core.Log.Warn(message);

        internal static void Error(string message) => vBot.Core.Log.Error(message);

        internal static void Notify(string message) => vBot.Core.Log.Notify(message);
    }
}
