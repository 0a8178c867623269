using System.Globalization;
using vBot.Core;
using vBot.Core.Components.Scripting;
using vBot.Core.Objects;

namespace vBot
{
    /// <summary>
    /// Plays a recorded script line by line: "move x y z" (in a dungeon "move xo yo zo rx ry")
    /// walks the player there, a comment or blank line is skipped, and any other line runs the
    /// script command named by its first word with the rest as arguments.
    /// </summary>
    internal static class ScriptManager
    {
        private static volatile bool stopRequested;
        private static IScriptCommand current;

        public static bool Running { get; private set; }

        /// <summary>
        /// Lets parts that do not reference the program play and stop scripts: the events
        /// "vBot.Script.Run" (the file's path) and "vBot.Script.Stop" (without waiting: a script's own
        /// line may ask for it).
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Attach()
        {
            vBot.Core.Event.EventManager.SubscribeEvent("vBot.Script.Run", new Action<string>(path =>
            {
                if (!System.IO.File.Exists(path))
                    Log.Warn("[Script] Not found: " + path);
                else
                    Task.Run(() => Run(System.IO.File.ReadAllLines(File = path)));
            }));
            vBot.Core.Event.EventManager.SubscribeEvent("vBot.Script.Stop", new Action(() => Stop(false)));
        }

        /// <summary>The script file last played.</summary>
        public static string File { get; set; }

        /// <summary>Raised before each command with the index of its line.</summary>
        public static event Action<IScriptCommand, int> CommandStarted;

        public static void Run(string[] lines)
        {
            Running = true;
            stopRequested = false;
            try
            {
                for (int i = 0; i < lines.Length && !stopRequested; i++)
                {
                    string[] parts = lines[i].Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0 || parts[0].StartsWith("//"))
                        continue;
                    current = parts[0] == "move" ? null : ScriptCommandRegistry.GetCommands().FirstOrDefault(c => string.Equals(c.Name, parts[0], StringComparison.OrdinalIgnoreCase));
                    CommandStarted?.Invoke(current, i);
                    if (parts[0] == "move")
                        Walk(parts);
                    else if (current != null)
                        current.Execute(parts.Skip(1).ToArray());
                    else
                        Log.Warn("[Script] Unknown command: " + parts[0]);
                }
            }
            finally
            {
                current = null;
                Running = false;
            }
        }

        public static void Stop(bool wait)
        {
            stopRequested = true;
            current?.Stop();
            while (wait && Running)
                Thread.Sleep(50);
        }

        /// <summary>Sends the walk and waits until the player is there, the script stops or a minute passes.</summary>
        private static void Walk(string[] parts)
        {
            float Number(int i) => float.Parse(parts[i], CultureInfo.InvariantCulture);
            Position target = parts.Length >= 6
                ? new Position(byte.Parse(parts[4], CultureInfo.InvariantCulture), byte.Parse(parts[5], CultureInfo.InvariantCulture), Number(1), Number(2), Number(3))
                : new Position(Number(1), Number(2)) { ZOffset = parts.Length > 3 ? Number(3) : 0 };
            Player player = Game.Player;
            if (player == null || !player.MoveTo(target))
                return;
            DateTime until = DateTime.Now.AddMinutes(1);
            while (!stopRequested && DateTime.Now < until && player.Position.DistanceTo(target) > 2)
                Thread.Sleep(100);
        }
    }

    /// <summary>The script commands of the core and of the shipped botbases and plug-ins, one instance of each.</summary>
    internal static class ScriptCommandRegistry
    {
        private static List<IScriptCommand> commands;

        public static IEnumerable<IScriptCommand> GetCommands() => commands ??= typeof(IScriptCommand).Assembly.GetTypes()
            .Concat(vBot.Core.Plugins.PluginManager.Instance.Botbases.Values.Select(b => b.GetType().Assembly).Concat(vBot.Core.Plugins.PluginManager.Instance.Plugins.Values.Select(p => p.GetType().Assembly)).Distinct().SelectMany(a => a.GetTypes()))
            .Where(t => !t.IsAbstract && !t.IsInterface && typeof(IScriptCommand).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
            .Select(t => (IScriptCommand)Activator.CreateInstance(t, true))
            .ToList();
    }
}
