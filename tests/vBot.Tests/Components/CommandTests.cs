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
        // Plain chat is not a command and passes.
        Assert.True(CommandManager.Execute("hello"));
        Assert.Equal("Repeats its arguments", CommandManager.GetCommandDescriptions()["Echo"]);
    }
}
