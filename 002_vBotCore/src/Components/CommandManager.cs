/*
 * Finds every concrete ICommandExecutor type in the loaded assemblies, creates one instance of
 * each, stores them in a static registry keyed by command name, and dispatches "$"-prefixed
 * strings to them. Initialize must run first, because Execute, GetExecutor and
 * GetCommandDescriptions all read the dictionary it fills. ExecuteFromPlayer logs a sender label
 * and forwards to Execute. An input is split on "$": the first piece is the command name and the
 * rest become arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using vBot.Core.Components.Command;
using ICommandExecutor = vBot.Core.Components.Command.ICommandExecutor;

namespace vBot.Core.Components
{
    public static class CommandManager
    {
        private static void AddLog(string message) => Log.Notify(message);
        private static void AddErrorLog(string message) => Log.Error(message);

        /// <summary>
        /// Stays null until Initialize runs, so GetCommandDescriptions returns a placeholder and
        /// GetExecutor throws before then.
        /// </summary>
        private static Dictionary<string, ICommandExecutor>? _commands = null;
        private static bool _isInitialized = false;
        public static void Initialize()
        {
            if (_isInitialized)
            {
                AddLog("[CommandManager] Already initialized!");
                return;
            }

            // OrdinalIgnoreCase makes names differing only in case collide, and lets any casing of
            // a name match; 10 is just the starting capacity.
            _commands = new Dictionary<string, ICommandExecutor>(10, StringComparer.OrdinalIgnoreCase);

            var type = typeof(ICommandExecutor);
            
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();

            // The filter runs inside the per-assembly guard: under mono it can throw on types of an
            // assembly that loads (Roslyn's scripting host), and only that assembly is skipped.
            var commandTypes = assemblies
                .SelectMany(s => 
                {
                    try
                    {
                        IEnumerable<Type> types;
                        try
                        {
                            types = s.GetTypes();
                        }
                        catch (ReflectionTypeLoadException e)
                        {
                            // Types that failed to load appear as null entries in e.Types, so only
                            // the loadable ones are kept.
                            types = e.Types.Where(t => t != null)!;
                        }
                        // Excluding interfaces drops ICommandExecutor itself and any interface
                        // deriving from it.
                        return types.Where(p => type.IsAssignableFrom(p) && !p.IsInterface).ToArray();
                    }
                    catch
                    {
                        return Array.Empty<Type>();
                    }
                })
                .ToArray();

            for (int i = 0; i < commandTypes.Length; i++)
            {
                var commandType = commandTypes[i];
                // Activator.CreateInstance needs a parameterless constructor; if it throws, the
                // exception leaves Initialize and _isInitialized stays false.
                var commandInstance = (ICommandExecutor)Activator.CreateInstance(commandType)!;

                // The first type found under a name keeps it; the order follows assembly and type
                // enumeration order.
                if (_commands.ContainsKey(commandInstance.CommandName))
                {
                    AddLog($"[CommandManager] Couldn't add command \"{commandInstance.CommandName}\": {commandType} uses a name that already exists!");
                    continue;
                }

                _commands.Add(commandInstance.CommandName, commandInstance);
            }

            _isInitialized = true;
            AddLog($"[CommandManager] Found {_commands.Count} command(s)!");
        }

        public static bool Execute(string command, bool silent = false)
        {
            // Text without the "$" prefix returns true, meaning nothing to run rather than a
            // failure, so callers can pass any line through.
            if (string.IsNullOrEmpty(command) || !command.StartsWith("$")) 
                return true;

            if (!_isInitialized)
            {
                AddErrorLog("[CommandManager] Initialize has not been called!");
                return false;
            }

            AddLog($"[CommandManager] Execute called - command: {command}, registered commands: {(_commands == null ? 0 : _commands.Count)}");

            if (_commands == null)
            {
                AddErrorLog($"[CommandManager] Was not initialized!");
                return false;
            }

            // Example: "$give$sword$3" gives commandStr "give" and args ["sword", "3"]; "$$give"
            // gives the same because empty entries are removed, and "$" alone gives an empty name
            // that no lookup matches, so the call returns false.
            var data = command.Split(new[] { '$' }, StringSplitOptions.RemoveEmptyEntries);
            string commandStr = data.Length > 0 ? data[0].ToLower() : string.Empty;
            var args = data.Length > 1 ? data.Skip(1).ToArray() : Array.Empty<string>();
            ICommandExecutor? executor;

            AddLog($"[CommandManager] Looking up command '{commandStr}' with {args.Length} argument(s)");
            executor = GetExecutor(commandStr);

            if (executor == null)
            {
                AddLog($"[CommandManager] No executor found for: {commandStr}");
                AddLog($"[CommandManager] Available commands: {string.Join(", ", _commands.Keys)}");
                return false;
            }

            AddLog($"[CommandManager] Executing command '{commandStr}' with {executor.GetType().FullName}");

            bool res;
            // An args-capable executor called with no arguments falls back to the parameterless
            // Execute, and any arguments are dropped for an executor without the args interface.
            if (executor is ICommandExecutorWithArgs executorWithArgs && args.Length > 0)
            {
                AddLog($"[CommandManager] Calling Execute({string.Join(", ", args)})");
                res = executorWithArgs.Execute(args, silent);
            }
            else
            {
                AddLog("[CommandManager] Calling Execute without arguments");
                res = executor.Execute(silent);
            }

            AddLog($"[CommandManager] Executed command {commandStr} with result: {res}");

            return res;
        }

        public static ICommandExecutor? GetExecutor(string commandName)
        { 
            // Relies on Initialize having filled _commands; the lookup uses the dictionary's
            // case-insensitive comparer.
            if (!_commands!.TryGetValue(commandName, out var executor))
            {
                return null;
            }

            return executor;
        }

        public static Dictionary<string, string> GetCommandDescriptions()
        {
            try
            {
                if (_commands == null)
                {
                    return new Dictionary<string, string>
                    {
                        { "hello", "Commands not initialized yet" }
                    };
                }

                // The extra slot is for the "hello" entry added ahead of the commands.
                var descriptions = new Dictionary<string, string>(_commands.Count + 1);
                
                // This dictionary uses the default case-sensitive comparer, so a command
                // registered exactly as "hello" makes Add throw, and the catch below returns the
                // error placeholder instead.
                descriptions.Add("hello", "Test entry");

                foreach (var kvp in _commands)
                {
                    if (kvp.Value != null)
                    {
                        if (!string.IsNullOrEmpty(kvp.Key))
                        {
                            // A null CommandDescription is replaced with a fixed fallback text.
                            string description = kvp.Value.CommandDescription ?? "No description available";
                            descriptions.Add(kvp.Key, description);
                        }
                    }
                }
                
                return descriptions;
            }
            catch (Exception ex)
            {
                AddErrorLog($"[CommandManager] Exception in GetCommandDescriptions: {ex.Message}");
                return new Dictionary<string, string>
                {
                    { "hello", "Error loading commands" }
                };
            }
        }

        public static bool ExecuteFromPlayer(string command, string senderName, bool silent = false)
        {
            if (string.IsNullOrEmpty(command) || !command.StartsWith("$"))
                return true;

            // The sender label is used only in the log line below; an empty or null name is shown
            // as "Server".
            var sender = string.IsNullOrEmpty(senderName) ? "Server" : senderName;

            AddLog($"[CommandManager] ExecuteFromPlayer called - command: {command}, sender: {sender}");

            // senderName is not passed on, so the result is the same as calling Execute directly.
            return Execute(command, silent);
        }
    }
}
