/*
 * Loads plugin DLLs from a Plugins folder under the application's base directory, but only files
 * whose names are in a fixed list. It creates an instance of each concrete IPlugin class and keeps
 * them in Extensions, keyed by InternalName and re-sorted by Index. LoadAssemblies drives the work
 * and calls GetExtensionsFromAssembly once per accepted file. That method also registers the
 * assembly's packet handlers and hooks with PacketManager when the file yields a plugin. The type
 * names found in each file are kept for DumpDiagnostics and for a JSON dump written while a
 * debugger is attached.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;
using vBot.Core.Network;

namespace vBot.Core.Plugins;

public partial class PluginManager
{
    /// <summary>
    /// Only the bare file name is matched, and case is ignored, so "headshot.DLL" is accepted and a
    /// path never has to match.
    /// </summary>
    private static readonly HashSet<string> _allowedPluginDlls = new(StringComparer.OrdinalIgnoreCase)
    {
        "AccountLogin.dll",
        "IslandScavenger.dll",
        "HeadShot.dll",
        "BreakMyBank.dll",
        "CollectEvery3Hours.dll",
        "Doraa.dll",
        "ExtemeAutofarm.v2.dll",
        "GemsPerHour.dll",
        "GodReborn.dll",
        "ForestHunter.dll",
        "OrchidMemberOrchid.v3.dll",
        "tovin_MockNetworkHandler.dll",
        "ProQuestMerenquests.dll",
        "galvinSimpleAFK.dll",
        "QL_Validator.dll",
        "rask_icycave.dll",
        "Ferno_Followweaponmaster.dll",
        "Ferno_AntProquest.dll",
        "Ferno_Doraquest.dll",
        "Ferno_DoraForestQuest.dll",
        "CapPlugin.dll",
        "CapQLPlugin.dll",
        "CapPerPlugin.dll",
        "Quillan_Tower_of_Challenges.dll",
        "Quillan_Follow_Nulgath.dll"
    };

    /// <summary>
    /// Maps each accepted file's full path to the IPlugin type names found in it. LoadAssemblies
    /// fills it and the diagnostics output reads it.
    /// </summary>
    private readonly Dictionary<string, List<string>> _inspectedPluginTypes = new(
        StringComparer.OrdinalIgnoreCase);

    public string InitialDirectory
    {
        // Gives the parent of the executing directory, one level above where Libs is looked for.
        get { return Path.GetDirectoryName(AppHelper.GetExecutingDirectory()); }
    }

    public string ComputedPluginDirectory
    {
        // Built from the AppDomain base directory rather than the executing directory that Libs
        // uses, so the two folders can sit under different roots.
        get { return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins")); }
    }

    /// <summary>
    /// Stays null until LoadAssemblies first runs, and that null test is what keeps loading to a
    /// single run.
    /// </summary>
    public Dictionary<string, IPlugin> Extensions { get; private set; }

    public bool LoadAssemblies()
    {
        // A second call returns false without reloading. This also holds after a failed first run,
        // because Extensions was already set below.
        if (Extensions != null) return false;

        Extensions = new Dictionary<string, IPlugin>();
        try
        {
            var libsPath = Path.Combine(AppHelper.GetExecutingDirectory(), "Libs");

            // The resolver is attached only if Libs exists at load time. The lambda captures that
            // path for every later resolve request.
            if (Directory.Exists(libsPath))
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => LibsPath_AssemblyResolve(libsPath, args);

            var pluginfiles = Directory.Exists(ComputedPluginDirectory)
                ? Directory.GetFiles(ComputedPluginDirectory)
                : Array.Empty<string>();
            foreach (var file in pluginfiles)
                try
                {
                    var fileInfo = new FileInfo(file);
                    if (!fileInfo.Extension.Equals(".dll", StringComparison.OrdinalIgnoreCase)) continue;


                    if (!_allowedPluginDlls.Contains(fileInfo.Name))
                    {
                        Logger.Log($"[PluginSecurity] Blocked unauthorized plugin: {fileInfo.Name}");
                        continue;
                    }

                    List<string> discoveredTypes;
                    // A file that is not a valid assembly throws here and is caught by the
                    // per-file catch. Only that file is skipped and the loop goes on.
                    var pluginsFromAssembly = GetExtensionsFromAssembly(file, out discoveredTypes);
                    try
                    {
                        _inspectedPluginTypes[file] = discoveredTypes ?? new List<string>();
                    }
                    catch
                    {
                    }

                    // When two files expose the same InternalName, the file enumerated first keeps
                    // the slot and the later one is only logged.
                    foreach (var plugin in pluginsFromAssembly)
                        if (!Extensions.ContainsKey(plugin.Key))
                        {
                            Extensions.Add(plugin.Key, plugin.Value);
                            Logger.Log($"Loaded '{plugin.Value.InternalName}' from file {Path.GetFileName(file)}");
                        }
                        else
                        {
                            Logger.Log(
                                $"Duplicate plugin type '{plugin.Key}' from file '{file}' is already loaded.");
                        }
                }
                catch (Exception ex)
                {
                    var errorLevel = LogLevel.Error;
                    Logger.Log(errorLevel, $"The library {file} could not be loaded, strating it: {ex}");
                    continue;
                }

            // The dictionary is rebuilt by inserting entries in ascending Index order, so a plugin
            // with Index 1 is added before one with Index 5.
            Extensions = Extensions.OrderBy(entry => entry.Value.Index).ToDictionary(x => x.Key, x => x.Value);
            Extensions = Extensions.OrderBy(entry => entry.Value.Index).ToDictionary(x => x.Key, x => x.Value);
            if (Debugger.IsAttached)
                try
                {
                    var root = AppHelper.GetExecutingDirectory();
                    Logger.EnsureDirectory(root);
                    // The file holds the path-to-type-names map as JSON and goes next to the
                    // executing assembly. Any failure writing it is ignored.
                    File.WriteAllText(Path.Combine(root, "plugins.debug.txt"),
                        _inspectedPluginTypes.ToPrettyJson<object>());
                }
                catch
                {
                }

            Logger.Log($"Plugin load finalized. Total loaded plugins: {Extensions.Count}.");
            return true;
        }
        catch (Exception ex)
        {
            // Reached only for errors outside the per-file loop, such as listing the Plugins
            // folder. Extensions keeps whatever was added before the error.
            var level = LogLevel.Error;
            Logger.Log(level, $"An exception occurred while loading libraries. {ex}");
            return false;
        }
    }

    private static Assembly LibsPath_AssemblyResolve(string libsPath, ResolveEventArgs args)
    {
        var dllName = new AssemblyName(args.Name).Name;
        var dllPath = Path.Combine(libsPath, $"{dllName}.dll");

        if (!File.Exists(dllPath))
        {
            return null;
        }

        return Assembly.LoadFrom(dllPath);
    }

    public void DumpDiagnostics(string phase)
    {
        // Builds nothing unless a debugger is attached.
        if (!Debugger.IsAttached)
            return;

        try
        {
            var pluginsDir = ComputedPluginDirectory;
            var assemblyDir = AppHelper.GetExecutingDirectory();

            var sb = new StringBuilder();
            sb.AppendLine($"[PluginDiag] Phase: {phase} at {DateTime.UtcNow:o}");
            sb.AppendLine($"[PluginDiag] BaseDirectory: {AppDomain.CurrentDomain.BaseDirectory}");
            sb.AppendLine($"[PluginDiag] AssemblyDirectory: {assemblyDir}");
            sb.AppendLine($"[PluginDiag] PluginsDirectory: {pluginsDir}");

            var pluginFiles = Array.Empty<string>();
            try
            {
                pluginFiles = Directory.Exists(pluginsDir) ? Directory.GetFiles(pluginsDir) : Array.Empty<string>();
            }
            catch
            {
            }

            sb.AppendLine($"[PluginDiag] Discovered plugin files: {pluginFiles.Length}");
            foreach (var f in pluginFiles.OrderBy(Path.GetFileName))
                sb.AppendLine($"[PluginDiag] File: {Path.GetFileName(f)}");

            // Safe to call before loading: a null Extensions is reported as zero loaded instances.
            var loadedNames = Extensions?.Keys?.ToArray() ?? Array.Empty<string>();
            sb.AppendLine($"[PluginDiag] Loaded plugin instances: {loadedNames.Length}");
            foreach (var name in loadedNames)
                sb.AppendLine($"[PluginDiag] Loaded: {name}");

            if (_inspectedPluginTypes.Count > 0)
            {
                sb.AppendLine("[PluginDiag] Inspected plugin types:");
                foreach (var k in _inspectedPluginTypes.OrderBy(k => Path.GetFileName(k.Key)))
                {
                    sb.AppendLine($"[PluginDiag] Assembly: {Path.GetFileName(k.Key)}");
                    if (k.Value == null || k.Value.Count == 0)
                    {
                        sb.AppendLine("[PluginDiag]   (none)");
                        continue;
                    }

                    foreach (var t in k.Value)
                        sb.AppendLine($"[PluginDiag]   Type: {t}");
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Reuses an assembly already in the AppDomain with the same full name, so the same identity is
    /// not loaded a second time.
    /// </summary>
    private static Dictionary<string, IPlugin> GetExtensionsFromAssembly(string file, out List<string> discoveredTypes)
    {
        var plugins = new Dictionary<string, IPlugin>();
        var assemblyName = AssemblyName.GetAssemblyName(file);
        var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a =>
            string.Equals(a.GetName().FullName, assemblyName.FullName));
        if (assembly == null) assembly = Assembly.LoadFrom(file);

        discoveredTypes = new List<string>();

        try
        {
            var types = Array.Empty<Type>();
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException rtle)
            {
                // When some types cannot load, the ones that did load are still used instead of
                // failing the whole file.
                types = rtle.Types.Where(t => t != null).ToArray();
            }

            var pluginTypes = types
                .Where(type => type.IsClass && !type.IsAbstract && type.GetInterface("IPlugin") != null).ToArray();

            discoveredTypes = pluginTypes.Select(t => t.FullName).Where(n => !string.IsNullOrEmpty(n)).Distinct()
                .ToList();
            // Each type needs a usable parameterless constructor. If Activator throws, the catch
            // below stops processing this file.
            var instances = pluginTypes.Select(t => Activator.CreateInstance(t)).OfType<IPlugin>();

            foreach (var instance in instances)
                plugins.Add(instance.InternalName, instance);

            //Register packet handlers and hooks
            if (plugins.Count > 0)
            {
                var packetHandlerType = typeof(IPacketHandler);
                var packetHookType = typeof(IPacketHook);

                // Interfaces count as abstract, so the handler interface itself is excluded and
                // only concrete types are created.
                var handlerTypes = types
                    .Where(p => packetHandlerType.IsAssignableFrom(p) && !p.IsAbstract)
                    .ToArray();

                for (var i = 0; i < handlerTypes.Length; i++)
                    PacketManager.Register((IPacketHandler)Activator.CreateInstance(handlerTypes[i]));


                var hookTypes = types
                    .Where(p => packetHookType.IsAssignableFrom(p) && !p.IsAbstract)
                    .ToArray();

                for (var i = 0; i < hookTypes.Length; i++)
                    PacketManager.RegisterHook((IPacketHook)Activator.CreateInstance(hookTypes[i]));
            }
        }
        catch (Exception ex)
        {
            var logLevel = LogLevel.Error;
            Logger.Log(logLevel, $"Failed to load extensions from assembly {file}: {ex}");
        }

        // Returns whatever was collected, which may be partial or empty after a caught error.
        return plugins;
    }
}
