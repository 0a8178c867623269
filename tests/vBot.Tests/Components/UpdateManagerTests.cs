/*
 * Runs UpdateManager against a local update server that serves a temp folder. The update check
 * must refuse an unsigned manifest. A download whose hash doesn't match must fail with a status
 * message. A matching download must be extracted under temp_update and handed to the replacer
 * program. Here the replacer is a shell script that writes its arguments to a file, so the
 * hand-off can be checked.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using vBot.Core.Components;
using vBot.Update.Core.Models;
using Xunit;

namespace vBot.Tests.Components;

public class UpdateManagerTests
{
    [Fact]
    public async Task RemoteUpdate_DownloadsFromStandIn_ChecksHash_AndLaunchesReplacer()
    {
        var served = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vbot-upd-" + Guid.NewGuid().ToString("N"))).FullName;
        var basePath = Directory.CreateDirectory(Path.Combine(served, "app")).FullName;
        File.WriteAllText(Path.Combine(served, "a.txt"), "abc");
        // The replacer stand-in for this test records the arguments it was started with.
        var argsFile = Path.Combine(served, "replacer-args.txt");
        var replacer = Path.Combine(basePath, "vBot.Replacer.exe");
        // The replacer is a shell script made executable with chmod, so this test needs a
        // Unix-like system.
        File.WriteAllText(replacer, $"#!/bin/sh\necho \"$@\" > '{argsFile}'\n");
        Process.Start("chmod", $"+x \"{replacer}\"")!.WaitForExit();

        // Port 0 lets the OS pick a free port, which is released for the update server to bind.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var server = vBot.Stubs.UpdateServer.Program.Start(port, served);
        Environment.SetEnvironmentVariable("VBOT_UPDATE_URL", $"http://127.0.0.1:{port}");
        // The override flag is set together with the URL, and both are cleared in finally.
        Environment.SetEnvironmentVariable("VBOT_UPDATE_URL_OVERRIDE", "1");
        try
        {
            var manager = new UpdateManager(basePath);
            var status = new List<string>();
            manager.OnStatusChanged += status.Add;
            // The lowercase hex SHA-256 of "abc", the content of a.txt written above.
            var good = "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad";

            // The stand-in serves a manifest it cannot sign for the embedded key: refused.
            vBot.Update.Core.Services.ConfigService.SaveManifest(Path.Combine(served, "update-manifest.json"), new UpdateManifest { Version = "9.9.9" });
            var check = await manager.CheckForUpdateAsync("1.0.0");
            Assert.Equal("Invalid update manifest signature", check.Error);
            Assert.False(check.IsUpdateAvailable);

            // A hash of 64 zeros doesn't match the served content, so the apply step fails and
            // reports the file in a status message.
            var bad = new UpdateManifest { Files = { new UpdateFile { RelativePath = "a.txt", Hash = new string('0', 64), Action = UpdateAction.Update } } };
            Assert.False(await manager.DownloadAndApplyUpdateAsync(bad, "vBot.exe"));
            Assert.Contains("Update failed: hash mismatch for a.txt.", status);

            var manifest = new UpdateManifest { Files = { new UpdateFile { RelativePath = "a.txt", Hash = good, Action = UpdateAction.Update } } };
            Assert.True(await manager.DownloadAndApplyUpdateAsync(manifest, "vBot.exe"));
            var package = Path.Combine(basePath, "temp_update", "extracted_files");
            Assert.Equal("abc", File.ReadAllText(Path.Combine(package, "a.txt")));
            Assert.True(SpinWait.SpinUntil(() => File.Exists(argsFile) && File.ReadAllText(argsFile).Length > 0, 5000));
            // The replacer gets this process's id, the extracted folder, the install folder, the
            // executable name that was passed in, and --atomic, in that order.
            Assert.Equal($"{Process.GetCurrentProcess().Id} {package} {basePath} vBot.exe --atomic", File.ReadAllText(argsFile).Trim());
        }
        finally
        {
            Environment.SetEnvironmentVariable("VBOT_UPDATE_URL_OVERRIDE", null);
            Environment.SetEnvironmentVariable("VBOT_UPDATE_URL", null);
            server.Stop();
        }
    }
}
