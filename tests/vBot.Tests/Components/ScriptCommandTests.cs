using vBot.Core;
using vBot.Core.Components.Scripting;
using Xunit;

namespace vBot.Tests.Components;

[Collection("Bot run loop")]
public class ScriptCommandTests
{
    static IScriptCommand Create(string typeName) =>
        (IScriptCommand)Activator.CreateInstance(typeof(IScriptCommand).Assembly.GetType("vBot.Core.Components.Scripting.Commands." + typeName), true);

    [Fact]
    public void Commands_RunOnGoodArguments_AndRefuseMissingOnes()
    {
        Game.Player = null;
        var names = new[] { "DelayCommand", "ChatCommand", "InventoryItemCommand", "BionicTalkCommand", "LocationCommand", "WaitUntilStoppedCommand", "PlayerInfoCommand" };
        foreach (var name in names)
        {
            var command = Create(name);
            Assert.False(command.Execute(null), name);
            Assert.False(command.IsBusy, name);
        }

        Assert.True(Create("DelayCommand").Execute(new[] { "20" }));
        Assert.False(Create("DelayCommand").Execute(new[] { "soon" }));
        var say = Create("ChatCommand");
        Assert.Equal("Say", say.Name);
        Assert.True(say.Execute(new[] { "hello", "there" }));
        // challenge needs the code name and an item position.
        Assert.False(Create("BionicTalkCommand").Execute(new[] { "NPC_CODE" }));
    }
}
