/*
 * Runs the updater's replace step end to end on throwaway folders: MakeUpdate builds an installed
 * app folder and a zipped package, WriteManifest saves a manifest that describes that package, and
 * each test then calls the replacer's entry point and inspects the folder it leaves behind. Every
 * test works under its own temporary root, which it deletes at the end. The tests cover a full
 * successful apply, a hash failure that must keep a backup, and bad input that must change
 * nothing.
 */
using System.IO.Compression;
using System.Reflection;
using vBot.Update.Core.Models;
using vBot.Update.Core.Services;
using Xunit;

namespace vBot.Tests.Update;

public class ReplacerTests
{
    /// <summary>
    /// Loads the vBot.Replacer assembly by name and calls its non-public static Main through
    /// reflection, blocking on the returned task so the exit code comes back as a plain int.
    /// </summary>
    static int RunReplacer(params string[] args) =>
        ((Task<int>)Assembly.Load("vBot.Replacer").GetType("vBot.Replacer.Program")
            .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { args })).Result;

    // A target folder holding old files and a package zip with the new ones; returns (root, target, zip).
    static (string, string, string) MakeUpdate()
    {
        // A fresh GUID per call gives every test its own root, so tests never share or clobber
        // each other's files.
        var root = Path.Combine(Path.GetTempPath(), "vbot-replacer-test-" + Guid.NewGuid().ToString("N"));
        var target = Path.Combine(root, "app");
        var package = Path.Combine(root, "pkg");
        Directory.CreateDirectory(Path.Combine(target, "User"));
        Directory.CreateDirectory(Path.Combine(package, "User"));
        Directory.CreateDirectory(Path.Combine(package, "sub"));
        File.WriteAllText(Path.Combine(target, "a.txt"), "old");
        // The target's own User file, which the success test expects to survive the update
        // unchanged.
        File.WriteAllText(Path.Combine(target, "User", "settings.txt"), "mine");
        // Only the DELETE post command removes this file, because the manifest never lists it.
        File.WriteAllText(Path.Combine(target, "obsolete.dll"), "x");
        // Only the manifest entry with Action Delete removes this file.
        File.WriteAllText(Path.Combine(target, "stale.dll"), "x");
        File.WriteAllText(Path.Combine(package, "a.txt"), "new");
        File.WriteAllText(Path.Combine(package, "sub", "b.txt"), "added");
        // The package carries a different User file, so the test can tell whether the replacer
        // skipped the User folder.
        File.WriteAllText(Path.Combine(package, "User", "settings.txt"), "theirs");
        var zip = Path.Combine(root, "update.zip");
        // CreateFromDirectory leaves out the base folder by default, so entries are stored as
        // a.txt, sub/b.txt and User/settings.txt, relative to the target.
        ZipFile.CreateFromDirectory(package, zip);
        return (root, target, zip);
    }

    /// <summary>
    /// The hash for a.txt is a parameter, so one test can pass the real hash and another a wrong
    /// one. The hash for sub/b.txt is always computed from "added", so that entry always verifies.
    /// </summary>
    static string WriteManifest(string root, string aHash, params string[] postCommands)
    {
        var manifest = new UpdateManifest
        {
            Version = "2.0.0",
            ReleaseNotes = "notes",
            PostCommands = postCommands.ToList(),
            Files =
            {
                new UpdateFile { RelativePath = "a.txt", Hash = aHash },
                new UpdateFile { RelativePath = "sub/b.txt", Hash = HashService.ComputeHash(System.Text.Encoding.UTF8.GetBytes("added")) },
                new UpdateFile { RelativePath = "stale.dll", Action = UpdateAction.Delete }
            }
        };
        var path = Path.Combine(root, "update-manifest.json");
        ConfigService.SaveManifest(path, manifest);
        return path;
    }

    [Fact]
    public void AppliesPackage_SkipsUserFolder_RunsDeleteCommands_AndRepairsDeleteEntries()
    {
        var (root, target, zip) = MakeUpdate();
        // The hash of "new" matches the packaged a.txt, and "DELETE:obsolete.dll" is passed as a
        // post command.
        var manifest = WriteManifest(root, HashService.ComputeHash(System.Text.Encoding.UTF8.GetBytes("new")), "DELETE:obsolete.dll");

        // "--headless" and "--no-restart" follow the four positional arguments, and exit code 0
        // means success.
        Assert.Equal(0, RunReplacer("0", zip, target, "vBot.exe", "--manifest", manifest, "--headless", "--no-restart"));

        Assert.Equal("new", File.ReadAllText(Path.Combine(target, "a.txt")));
        Assert.Equal("added", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
        Assert.Equal("mine", File.ReadAllText(Path.Combine(target, "User", "settings.txt")));
        Assert.False(File.Exists(Path.Combine(target, "obsolete.dll")));
        Assert.False(File.Exists(Path.Combine(target, "stale.dll")));
        // The manifest's release notes are written into pending-changelog.json in the target
        // folder.
        Assert.Contains("notes", File.ReadAllText(Path.Combine(target, "pending-changelog.json")));
        // After a successful apply, the _backup folder must be gone.
        Assert.False(Directory.Exists(Path.Combine(target, "_backup")));
        Directory.Delete(root, true);
    }

    [Fact]
    public void FailedVerification_KeepsBackupOfOldFiles_LogsAndExits1()
    {
        var (root, target, zip) = MakeUpdate();
        // Any hash that differs from the packaged a.txt's makes verification fail.
        var manifest = WriteManifest(root, new string('0', 64));

        Assert.Equal(1, RunReplacer("0", zip, target, "vBot.exe", "--manifest", manifest, "--headless", "--no-restart"));

        // When verification fails, the old a.txt is still in _backup.
        Assert.Equal("old", File.ReadAllText(Path.Combine(target, "_backup", "a.txt")));
        // The log is written to Dump/update-replacer.log under the target, and it names the file
        // whose hash failed.
        Assert.Contains("a.txt hash mismatch", File.ReadAllText(Path.Combine(target, "Dump", "update-replacer.log")));
        Directory.Delete(root, true);
    }

    [Fact]
    public void BadArgumentCountOrMissingPackage_LogsAndExits1()
    {
        var (root, target, _) = MakeUpdate();
        var log = Path.Combine(target, "Dump", "update-replacer.log");

        // With only three arguments the replacer logs its usage text, and the log still goes to
        // the target's Dump folder.
        Assert.Equal(1, RunReplacer("--headless", "update.zip", target));
        Assert.Contains("Usage", File.ReadAllText(log));

        Assert.Equal(1, RunReplacer("0", Path.Combine(root, "missing.zip"), target, "vBot.exe", "--headless", "--no-restart"));
        Assert.Contains("missing.zip", File.ReadAllText(log));
        // A missing package must leave the installed files untouched.
        Assert.Equal("old", File.ReadAllText(Path.Combine(target, "a.txt")));
        Directory.Delete(root, true);
    }
}
