using vBot.Core.Components;
using vBot.Core.Components.Command;
using Xunit;

namespace vBot.Tests.Components;

public class EchoCommand : ICommandExecutorWithArgs
{
    public static string[] LastArgs;
    public string CommandName => "Echo";
    public string CommandDescription => "Repeats its arguments";
    public bool Execute(bool silent = false) { LastArgs = new string[0]; return true; }
    public bool Execute(string[] args, bool silent = false) { LastArgs = args; return true; }
}

public class CommandTests
{
    [Fact]
    public void ChatCommand_RunsRegisteredExecutorWithArguments_UnknownIsRefused()
    {
        CommandManager.Initialize();

        Assert.True(CommandManager.ExecuteFromPlayer("$echo$a$b", "Player"));
        Assert.Equal(new[] { "a", "b" }, EchoCommand.LastArgs);
        Assert.True(CommandManager.Execute("$ECHO"));
        Assert.Empty(EchoCommand.LastArgs);

        Assert.False(CommandManager.Execute("$nosuchcommand$x"));
        // The prefix alone names no command.
        Assert.False(CommandManager.ExecuteFromPlayer("$", "Player"));
        // Plain chat is not a command and passes.
        Assert.True(CommandManager.Execute("hello"));
        Assert.Equal("Repeats its arguments", CommandManager.GetCommandDescriptions()["Echo"]);
    }
}

[Collection("Bot run loop")]
public class ChatCommandTests
{
    /// <summary>A user script's command, found beside Roslyn's scripting types (which throw on a look under mono).</summary>
    [Fact]
    public void DollarLineTypedInGameChat_RunsAUserScriptsCommand_AndAnUnknownOneIsReported()
    {
        var dir = Path.Combine(Path.GetTempPath(), "vbot-command-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var script = vBot.Tests.Plugins.ScriptingTests.Write(dir, "ping.csx", "public class PingCommand : vBot.Core.Components.Command.ICommandExecutorWithArgs { " +
            "public string CommandName => \"ping\"; public string CommandDescription => \"pong\"; public bool Execute(bool silent = false) => false; " +
            "public bool Execute(string[] args, bool silent = false) { vBot.Core.Log.Notify(\"pong \" + string.Join(\" \", args)); return true; } }");
        vBot.Scripting.ScriptEngine.Instance.HotReloadEnabled = false;
        vBot.Scripting.ScriptEngine.Instance.Initialize(dir);
        Assert.Equal(vBot.Scripting.ScriptStatus.Loaded, vBot.Scripting.ScriptEngine.Instance.LoadScriptAsync(script).Result.Status);
        // The program finds the commands at the first one typed, after its scripts have loaded.
        typeof(CommandManager).GetField("_isInitialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.SetValue(null, false);
        CommandManager.Initialize();
        ushort gateway = Network.ProxyTests.FreePort(), agent = Network.ProxyTests.FreePort();
        var servers = vBot.Stubs.GameServer.Program.Start(gateway, agent);
        var proxy = vBot.Core.Kernel.Proxy = new vBot.Core.Network.Proxy("127.0.0.1", gateway, Network.ProxyTests.FreePort());
        var lines = new List<string>();
        Action<string, object[]> onFired = (name, args) => { if (args?.Length > 0 && args[0] is string line) lock (lines) lines.Add(line); };
        vBot.Core.Event.EventManager.EventFired += onFired;
        try
        {
            proxy.Start();
            var session = new vBot.Stubs.GameClient.Program.Session("alice", "ecila", "alice_2");
            session.Connect(proxy.Port);
            Assert.True(session.InWorld.Wait(10000));

            session.Whisper("alice_1", "$ping$a$b");
            Assert.True(SpinWait.SpinUntil(() => { lock (lines) return lines.Any(l => l.Contains("pong a b")); }, 5000));

            session.Whisper("alice_1", "$nosuch");
            Assert.True(SpinWait.SpinUntil(() => { lock (lines) return lines.Any(l => l.Contains("No executor found for: nosuch")); }, 5000));
        }
        finally
        {
            vBot.Core.Event.EventManager.EventFired -= onFired;
            vBot.Scripting.ScriptEngine.Instance.UnloadScript("ping.csx");
            vBot.Scripting.ScriptEngine.Instance.HotReloadEnabled = true;
            proxy.Stop();
            foreach (var server in servers)
                server.Stop();
        }
    }
}
