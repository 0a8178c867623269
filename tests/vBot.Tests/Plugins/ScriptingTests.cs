/*
 * Runs user .csx scripts through the shared ScriptEngine singleton from a fresh temporary folder,
 * and checks loading, caching, hot reload, event delivery and per-script config. Script output is
 * observed through EventManager.EventFired: the listener collects each "[Script] ..." line into
 * _log, and Logged then looks for an exact line. ScriptEngine, EventManager and GUI are static, so
 * each test sets HotReloadEnabled and calls Initialize with its folder before loading anything.
 * Dispose unloads every script, detaches the listener and turns hot reload back on for the next
 * test.
 */
using System.Security.Cryptography;
using System.Text;
using vBot.Core;
using vBot.Core.Event;
using vBot.Scripting;
using vBot.Scripting.API;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>User scripts (*.csx) run by the script engine the program starts, in a folder the test writes.</summary>
[Collection("Core statics")]
public class ScriptingTests : IDisposable
{
    /// <summary>
    /// The folder name is unique per test instance, so one run's cached assemblies and config files
    /// never meet another's.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "vbot-scripts-" + Guid.NewGuid().ToString("N"));
    private readonly List<string> _log = new();
    private readonly Action<string, object[]> _onFired;

    public ScriptingTests()
    {
        Directory.CreateDirectory(_dir);
        // Only a string first argument starting with "[Script]" is kept. Adding and reading both
        // happen under a lock on _log, because the hot-reload test polls Logged while script lines
        // are arriving.
        _onFired = (name, args) => { if (args?.Length > 0 && args[0] is string s && s.StartsWith("[Script]")) lock (_log) _log.Add(s); };
        EventManager.EventFired += _onFired;
    }

    public void Dispose()
    {
        EventManager.EventFired -= _onFired;
        foreach (var script in ScriptEngine.Instance.GetLoadedScripts())
            ScriptEngine.Instance.UnloadScript(script.FileName);
        ScriptEngine.Instance.HotReloadEnabled = true;
    }

    internal static string Write(string dir, string name, string code)
    {
        var path = Path.Combine(dir, name);
        File.WriteAllText(path, code);
        return path;
    }

    /// <summary>
    /// Matches the whole line, so the given text must equal the script's output exactly once the
    /// "[Script] " prefix is added here.
    /// </summary>
    private bool Logged(string text) { lock (_log) return _log.Contains("[Script] " + text); }

    /// <summary>
    /// Polls up to 200 times with a 100 ms sleep between checks, about 20 seconds in all. It then
    /// returns one last check, so a condition that turns true during the final sleep still passes.
    /// </summary>
    private static bool WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
            Thread.Sleep(100);
        return condition();
    }

    [Fact]
    public async Task AScriptRunsWithItsPanelAndIsCachedByItsHashWhileACompileErrorDoesNotRun()
    {
        // No player is loaded, so Masteries.GetAll() is empty and the script logs "run-a 0".
        var code = "Log.Info(\"run-a \" + Masteries.GetAll().Count); GUI.CreatePanel(\"run_a\").CreateLabel(\"x\", 0, 0);";
        var ok = Write(_dir, "run_a.csx", code);
        var broken = Write(_dir, "run_b.csx", "Log.Info(\"run-b\"); this is not C#");
        // With hot reload off, scripts run only from the explicit load calls below.
        ScriptEngine.Instance.HotReloadEnabled = false;
        ScriptEngine.Instance.Initialize(_dir);

        var info = await ScriptEngine.Instance.LoadScriptAsync(ok);
        Assert.Equal(ScriptStatus.Loaded, info.Status);
        Assert.True(Logged("run-a 0"));
        Assert.NotNull(GUI.GetPanel("run_a"));
        // The cache key is the SHA-256 of the script's UTF-8 text, written as lower-case hex
        // without dashes. The assembly is stored as .cache/<hash>.dll under the scripts folder.
        var hash = BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(code))).Replace("-", "").ToLowerInvariant();
        var cached = Path.Combine(_dir, ".cache", hash + ".dll");
        Assert.True(File.Exists(cached));

        // Unloading drops the script's panel.
        var removed = new List<string>();
        Action<string> onRemoved = removed.Add;
        GUI.PanelRemoved += onRemoved;
        // Unloading by file name raises PanelRemoved once with the panel's name, and afterwards
        // GUI.GetPanel returns null.
        ScriptEngine.Instance.UnloadScript("run_a.csx");
        GUI.PanelRemoved -= onRemoved;
        Assert.Equal(new[] { "run_a" }, removed);
        Assert.Null(GUI.GetPanel("run_a"));
        // Loaded again so that run_a.csx is known to the engine for the reload at the end.
        await ScriptEngine.Instance.LoadScriptAsync(ok);

        // A compile error runs nothing at all. Even the Log.Info placed before the bad text does
        // not run, as the missing "run-b" line shows.
        var bad = await ScriptEngine.Instance.LoadScriptAsync(broken);
        Assert.Equal(ScriptStatus.CompileError, bad.Status);
        Assert.False(string.IsNullOrEmpty(bad.ErrorMessage));
        Assert.False(Logged("run-b"));

        // A reload of the same text runs the assembly cached under the text's hash: here the
        // cached assembly of another script put in its place.
        var other = "Log.Info(\"from-cache \" + Environment.TickCount);";
        await ScriptEngine.Instance.LoadScriptAsync(Write(_dir, "run_c.csx", other));
        var otherHash = BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(other))).Replace("-", "").ToLowerInvariant();
        // Overwrites run_a's cached assembly with run_c's. The reload can then print "from-cache"
        // only if it takes the cache file instead of recompiling.
        File.Copy(Path.Combine(_dir, ".cache", otherHash + ".dll"), cached, true);
        await Task.Delay(50);
        Assert.Equal(ScriptStatus.Loaded, (await ScriptEngine.Instance.ReloadScriptAsync("run_a.csx")).Status);
        // Expects two lines: one from loading run_c.csx and one from reloading run_a.csx through
        // the swapped cache file.
        Assert.Equal(2, _log.Count(l => l.StartsWith("[Script] from-cache")));
    }

    [Fact]
    public async Task EditingAScriptReloadsItAndDeletingItUnloadsItsSubscriptions()
    {
        // With hot reload on, writing the file after Initialize is enough to load it; no load call
        // is made.
        ScriptEngine.Instance.HotReloadEnabled = true;
        ScriptEngine.Instance.Initialize(_dir);
        var path = Path.Combine(_dir, "hot.csx");
        Write(_dir, "hot.csx", "Log.Info(\"hot-1\"); vBot.Core.Event.EventManager.SubscribeEvent(\"HotTestEvent\", (Action)(() => Log.Info(\"hot-event \" + Environment.TickCount)));");
        Assert.True(WaitFor(() => Logged("hot-1")));
        // The script's subscription counts as exactly one listener on HotTestEvent.
        Assert.Equal(1, EventManager.GetListenerCount("HotTestEvent"));

        await Task.Delay(700);
        File.WriteAllText(path, "Log.Info(\"hot-2\"); vBot.Core.Event.EventManager.SubscribeEvent(\"HotTestEvent\", (Action)(() => Log.Info(\"hot-event \" + Environment.TickCount)));");
        Assert.True(WaitFor(() => Logged("hot-2")));
        Assert.True(WaitFor(() => ScriptEngine.Instance.GetScript("hot.csx")?.Status == ScriptStatus.Loaded));
        // There is still one listener after the edit, so the old version's subscription was
        // removed when the new version loaded. Keeping it would give 2.
        Assert.Equal(1, EventManager.GetListenerCount("HotTestEvent"));

        File.Delete(path);
        // Deleting the file unloads the script, and its subscription goes with it, bringing the
        // count to 0.
        Assert.True(WaitFor(() => ScriptEngine.Instance.GetScript("hot.csx") == null));
        Assert.Equal(0, EventManager.GetListenerCount("HotTestEvent"));
    }

    [Fact]
    public async Task GameEventsReachTheScriptsThatHandleThem()
    {
        ScriptHost.Initialize();
        ScriptEngine.Instance.HotReloadEnabled = false;
        ScriptEngine.Instance.Initialize(_dir);
        await ScriptEngine.Instance.LoadScriptAsync(Write(_dir, "ev_chat.csx", "OnChatMessage += (t, n, m) => Log.Info($\"chat {t} {n} {m}\");"));
        await ScriptEngine.Instance.LoadScriptAsync(Write(_dir, "ev_spawn.csx", "OnEntitySpawn += (id, n, kind, job, suit) => Log.Info($\"spawn {id} {kind}\");"));
        await ScriptEngine.Instance.LoadScriptAsync(Write(_dir, "ev_pick.csx", "OnItemPickup += (n, amount, rare) => Log.Info($\"pick {amount}\");"));

        // The three events are delivered before the call returns: the assertions follow with no
        // waiting.
        ChatManager.Receive("bob", "hi there", vBot.Core.Objects.ChatType.Private);
        EventManager.FireEvent("OnSpawnMonster", new vBot.Core.Objects.Spawn.SpawnedMonster { UniqueId = 77 });
        EventManager.FireEvent("OnPickupItem", new vBot.Core.Objects.InventoryItem { ItemId = 5, Amount = 3 });

        // The chat type reaches the script as the number 2 for ChatType.Private. A SpawnedMonster
        // arrives with kind 2.
        Assert.True(Logged("chat 2 bob hi there"));
        Assert.True(Logged("spawn 77 2"));
        Assert.True(Logged("pick 3"));
        // A single line each shows that every game event reached its handler exactly once.
        Assert.Single(_log, l => l.StartsWith("[Script] chat"));
        Assert.Single(_log, l => l.StartsWith("[Script] spawn"));
    }

    [Fact]
    public async Task ConfigValuesSavedByAScriptAreThereOnItsNextLoad()
    {
        var basePath = Kernel.BasePath;
        // Redirected so that Config writes under _dir/User/PluginConfig. It is restored in finally
        // because Kernel.BasePath is static.
        Kernel.BasePath = _dir;
        try
        {
            ScriptEngine.Instance.HotReloadEnabled = false;
            ScriptEngine.Instance.Initialize(_dir);
            var code = "Config.Load(\"cfg.csx\"); var n = Config.Get<int>(\"cfg.csx\", \"runs\", 0) + 1; Config.Set(\"cfg.csx\", \"runs\", n); Config.Save(\"cfg.csx\"); Log.Info(\"cfg runs \" + n);";
            await ScriptEngine.Instance.LoadScriptAsync(Write(_dir, "cfg.csx", code));
            // The reload runs the script again, which reads back the saved 1 and logs "cfg runs
            // 2".
            await ScriptEngine.Instance.ReloadScriptAsync("cfg.csx");
            Assert.True(Logged("cfg runs 1"));
            Assert.True(Logged("cfg runs 2"));
            // Both runs share one file matching script_cfg_*.json.
            Assert.Single(Directory.GetFiles(Path.Combine(_dir, "User", "PluginConfig"), "script_cfg_*.json"));
        }
        finally
        {
            Kernel.BasePath = basePath;
        }
    }
}
