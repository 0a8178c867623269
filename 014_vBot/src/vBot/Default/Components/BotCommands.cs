using vBot.Core;
using vBot.Core.Components;
using vBot.Core.Components.Scripting;
using vBot.Core.Event;
using vBot.Core.Network;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;

// The idle and condition commands the Default botbase registers (BotPlugin.Register). Each is a
// named script command; one the program has nothing behind yet logs so and fails.

namespace vBot.Default
{
    internal abstract class BotCommand : IScriptCommand
    {
        private readonly Func<string[], bool> run;

        protected BotCommand(string name, Func<string[], bool> run)
        {
            Name = name;
            this.run = run;
        }

        public string Name { get; }
        public bool IsBusy { get; private set; }
        public Dictionary<string, string> Arguments => new();

        public bool Execute(string[] args = null)
        {
            try
            {
                IsBusy = true;
                return Run(args ?? Array.Empty<string>());
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void Stop() => IsBusy = false;

        protected virtual bool Run(string[] args) => run(args);

        protected static bool Unavailable(string name)
        {
            Log.Warn($"[{name}] Not available in this build.");
            return false;
        }

        /// <summary>The first argument as a number; the fallback when there is none.</summary>
        protected static int Number(string[] args, int fallback) => args.Length > 0 && int.TryParse(args[0], out int n) ? n : fallback;

        /// <summary>Waits while the condition holds, the bot runs and the command is not stopped.</summary>
        protected bool WaitWhile(Func<bool> condition)
        {
            while (IsBusy && Kernel.Bot.Running && condition())
                Thread.Sleep(500);
            return true;
        }

        /// <summary>When the bot started; ElapsedMinutes and InactiveMinutes count from it.</summary>
        internal static DateTime Started { get; set; } = DateTime.Now;
    }

    internal class Sell : BotCommand { public Sell() : base("Sell", _ => { EventManager.FireEvent("vBot.Inventory.StartSelling"); return true; }) { } }
    internal class Repair : BotCommand { public Repair() : base("Repair", _ => Unavailable("Repair")) { } }
    internal class Store : BotCommand { public Store() : base("Store", _ => Unavailable("Store")) { } }
    internal class CancelCasting : BotCommand { public CancelCasting() : base("CancelCasting", _ => { if (Game.Player != null) Game.Player.InAction = false; return true; }) { } }
    internal class HP : BotCommand { public HP() : base("HP", _ => Game.Player?.UseHealthPotion() ?? false) { } }
    internal class MP : BotCommand { public MP() : base("MP", _ => Game.Player?.UseManaPotion() ?? false) { } }
    internal class SPRecovery : BotCommand { public SPRecovery() : base("SPRecovery", _ => Game.Player?.UseVigorPotion() ?? false) { } }

    /// <summary>Waits while another player is within the range (first argument, 20 by default).</summary>
    internal class PauseForPlayers : BotCommand
    {
        public PauseForPlayers() : base("PauseForPlayers", null) { }

        protected override bool Run(string[] args) => WaitWhile(() => SpawnManager.Any<SpawnedPlayer>(p => p.DistanceToPlayer <= Number(args, 20)));
    }

    /// <summary>Waits while a live monster is within the range (first argument, 20 by default).</summary>
    internal class PauseForMonsters : BotCommand
    {
        public PauseForMonsters() : base("PauseForMonsters", null) { }

        protected override bool Run(string[] args) => WaitWhile(() => SpawnManager.Any<SpawnedMonster>(m => m.IsAlive && m.DistanceToPlayer <= Number(args, 20)));
    }

    internal class PauseForWhispers : BotCommand { public PauseForWhispers() : base("PauseForWhispers", _ => Unavailable("PauseForWhispers")) { } }
    internal class LevelTraining : BotCommand { public LevelTraining() : base("LevelTraining", _ => Unavailable("LevelTraining")) { } }
    /// <summary>One pass of the party resurrection (its name keeps clear of the "resurrect" script command).</summary>
    internal class Resurrect : BotCommand { public Resurrect() : base("ResurrectParty", _ => { ResurrectionManager.Tick(); return true; }) { } }

    internal class LogoutCommand : BotCommand
    {
        public LogoutCommand() : base("Logout", _ =>
        {
            var packet = new Packet(Opcodes.Logout);
            packet.WriteByte(1);
            PacketManager.SendPacket(packet, PacketDestination.Server);
            return true;
        }) { }
    }

    internal class NullStorage : BotCommand { public NullStorage() : base("NullStorage", _ => Unavailable("NullStorage")) { } }
    internal class ElapsedMinutes : BotCommand { public ElapsedMinutes() : base("ElapsedMinutes", a => (DateTime.Now - Started).TotalMinutes >= Number(a, 0)) { } }

    /// <summary>"Var name value" sets a script variable (LogValueCommand prints it).</summary>
    internal class Var : BotCommand
    {
        public Var() : base("Var", a =>
        {
            if (a.Length < 2)
                return false;
            lock (ScriptVariables.Values)
                ScriptVariables.Values[a[0]] = string.Join(" ", a.Skip(1));
            return true;
        }) { }
    }

    internal class HasNewMail : BotCommand { public HasNewMail() : base("HasNewMail", _ => Unavailable("HasNewMail")) { } }
    internal class HasIllnessIcon : BotCommand { public HasIllnessIcon() : base("HasIllnessIcon", _ => (Game.Player?.BadEffects ?? BadEffect.None) != BadEffect.None) { } }
    internal class InactiveMinutes : BotCommand { public InactiveMinutes() : base("InactiveMinutes", a => !Kernel.Bot.Running && (DateTime.Now - Started).TotalMinutes >= Number(a, 0)) { } }
    internal class IsInActivePath : BotCommand { public IsInActivePath() : base("IsInActivePath", _ => Kernel.Bot.IsAutowalking) { } }
}
