/*
 * Fetches the server list from a stub gateway through a vBot assembly method reached by
 * reflection, and reads the Task's Result the same way.
 */
using System.Reflection;
using Xunit;

namespace vBot.Tests.Network;

[Collection("Bot run loop")]
public class ServerListTests
{
    /// <summary>
    /// Arguments follow the method's declared order: host and port, then 1, false, 12000 and no
    /// cancellation.
    /// </summary>
    static Task Fetch(ushort port) =>
        (Task)Assembly.Load("vBot").GetType("vBot.Views.Dialog.ServerListFetcher")
            .GetMethod("FetchServerListAsync")!.Invoke(null, new object[] { "127.0.0.1", (int)port, 1, false, 12000, CancellationToken.None });

    [Fact]
    public async Task ServerListIsFetchedFromTheGateway()
    {
        var gateway = ProxyTests.FreePort();
        var servers = Stubs.GameServer.Program.Start(gateway, ProxyTests.FreePort());
        var task = Fetch(gateway);
        await task;
        foreach (var server in servers)
            server.Stop();

        var entry = ((System.Collections.IEnumerable)task.GetType().GetProperty("Result")!.GetValue(task)).Cast<object>().Single();
        Assert.Equal("ServerEntry { Id = 1, Name = Stand-in, PlayerCount = 0, MaxPlayers = 1000, IsOnline = True }", entry.ToString());
        // With the stub servers stopped, a second fetch from the same port fails with
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Fetch(gateway));
    }
}
