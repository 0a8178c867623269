/*
 * Exercises the settings layer through its static entry points: GlobalConfig for the application
 * file, PlayerConfig for one file per character under Kernel.BasePath, and the server profile
 * store that ServerConfigManager fills and ServerConfig queries. Each test makes a fresh directory
 * under the system temp path and points the statics at it with Load or LoadFromFile. It then
 * writes values and loads again, so the values it reads back come from disk. Kernel and the config
 * classes are shared statics, so tests that change Kernel fields put them back in finally blocks.
 */
using System.Text.Json.Nodes;
using vBot.Core;
using Xunit;

namespace vBot.Tests.Core;

/// <summary>
/// xUnit runs tests in one collection one after another, so these tests never race other "Core
/// statics" classes on the shared config and Kernel state.
/// </summary>
[Collection("Core statics")]
public class SettingsTests
{
    /// <summary>
    /// Each call makes a new directory named with a random GUID (N format, no dashes), so no test
    /// reads files left by another.
    /// </summary>
    static string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "vbot-core-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// GlobalConfig delays writing: right after Set the file does not exist yet. After a 1.5 second
    /// wait it holds nested JSON, with the dotted key "Window.Width" split into objects and the
    /// enum stored by its name.
    /// </summary>
    [Fact]
    public void GlobalConfigValueIsOnDiskAfterTheSaveDelayAndReadBackOnNextLoad()
    {
        var file = Path.Combine(TempDir(), "settings.json");
        GlobalConfig.Load(file);
        GlobalConfig.Set("Window.Width", 800);
        GlobalConfig.Set("Client.Type", GameClientType.Vietnam193);
        Assert.False(File.Exists(file));

        Thread.Sleep(1500);
        var disk = JsonNode.Parse(File.ReadAllText(file));
        Assert.Equal(800, (int)disk["Window"]["Width"]);
        Assert.Equal("Vietnam193", (string)disk["Client"]["Type"]);

        // Loading the same path again replaces the in-memory values with the file's, so these
        // reads check the round trip through disk, not a cache.
        GlobalConfig.Load(file);
        Assert.Equal(800, GlobalConfig.Get("Window.Width", 0));
        Assert.Equal(GameClientType.Vietnam193, GlobalConfig.GetEnum("Client.Type", GameClientType.Global));
    }

    /// <summary>
    /// PlayerConfig keeps each character in Config/default_&lt;name&gt;.json under Kernel.BasePath.
    /// Once Kernel.SpecifiedCharacter is set, GlobalConfig.Get falls through to that character's
    /// keys, while GlobalConfig.Set still writes only to the application settings.
    /// </summary>
    [Fact]
    public void PlayerConfigIsPerCharacterAndCharacterModeReadsItsKeysThroughGlobalConfig()
    {
        var dir = TempDir();
        Kernel.BasePath = dir;
        try
        {
            GlobalConfig.Load(Path.Combine(dir, "settings.json"));
            PlayerConfig.Load("Alice");
            PlayerConfig.Set("Skill.Rotation", "fast");
            // Writes the pending values at once instead of waiting for the delayed save, so the
            // file can be read on the next line.
            PlayerConfig.FlushAndSuspendSave();
            Assert.Contains("fast", File.ReadAllText(Path.Combine(dir, "Config", "default_Alice.json")));

            // Bob has no file, so the default comes back; reloading Alice shows her value is read
            // from her file and not kept in memory from before.
            PlayerConfig.Load("Bob");
            Assert.Equal("none", PlayerConfig.Get("Skill.Rotation", "none"));
            PlayerConfig.Load("Alice");
            Assert.Equal("fast", PlayerConfig.Get("Skill.Rotation", "none"));

            // Without a character named at start, GlobalConfig uses only the application settings.
            Assert.Equal("app", GlobalConfig.Get("Skill.Rotation", "app"));
            // From here the character's "Skill.Rotation" wins over the default passed to
            // GlobalConfig.Get.
            Kernel.SpecifiedCharacter = "Alice";
            Assert.Equal("fast", GlobalConfig.Get("Skill.Rotation", "app"));
            GlobalConfig.Set("Theme.Name", "dark");
            Assert.True(GlobalConfig.Exists("Theme.Name"));
            Assert.False(PlayerConfig.Exists("Theme.Name"));
        }
        finally
        {
            // Restoring both Kernel fields keeps later tests from reading this test's temp
            // directory or character.
            Kernel.SpecifiedCharacter = null;
            Kernel.BasePath = AppContext.BaseDirectory;
        }
    }

    /// <summary>
    /// Profiles live in config/servers.json. Names match without regard to case ("main" finds
    /// "Main"), GetConfigNames keeps insertion order, and the last used name is kept in the
    /// application settings, not in the server file.
    /// </summary>
    [Fact]
    public void ServerProfilesAreStoredChosenByNameAndRememberTheLastUsed()
    {
        var dir = TempDir();
        var servers = Path.Combine(dir, "config", "servers.json");
        var settings = Path.Combine(dir, "settings.json");
        ServerConfigManager.LoadFromFile(servers);
        Assert.False(ServerConfig.HasConfigs());

        var main = new ServerConfig { Name = "Main", ServerType = ServerType.VSRO193, Path = "/games/sro", Version = 193 };
        main.Hosts["Default"] = new List<string> { "gw1.example", "gw2.example" };
        ServerConfigManager.AddOrUpdate(main);
        ServerConfigManager.AddOrUpdate(new ServerConfig { Name = "Backup", ServerName = "Backup Realm" });

        // Reloading from the file shows both AddOrUpdate calls wrote it.
        ServerConfigManager.LoadFromFile(servers);
        Assert.True(ServerConfig.Exists("main"));
        Assert.False(ServerConfig.Exists("Other"));
        Assert.Null(ServerConfig.Load("Other"));
        Assert.Equal(new[] { "Main", "Backup" }, ServerConfig.GetConfigNames());

        // A profile without a server name takes its first host, and the file is written again.
        var loaded = ServerConfig.Load("Main");
        Assert.Equal("gw1.example", loaded.ServerName);
        Assert.Equal("gw1.example", (string)JsonNode.Parse(File.ReadAllText(servers))["Main"]["server_name"]);
        // The other properties come from the stored fields: GatewayAddress is the first host,
        // ClientPath is Path, Version 193 becomes the string "193", and ServerType VSRO193 gives
        // the client type name Vietnam193.
        Assert.Equal("gw1.example", loaded.GatewayAddress);
        Assert.Equal("/games/sro", loaded.ClientPath);
        Assert.Equal("193", loaded.ClientVersion);
        Assert.Equal(GameClientType.Vietnam193, (GameClientType)Enum.Parse(typeof(GameClientType), loaded.ClientType));
        Assert.Equal("Backup Realm", ServerConfig.Load("Backup").DisplayName);

        // SetLastUsed writes through GlobalConfig, so Save followed by Load of the same file
        // checks that the name survives a fresh load.
        GlobalConfig.Load(settings);
        ServerConfig.SetLastUsed("Backup");
        GlobalConfig.Save();
        GlobalConfig.Load(settings);
        Assert.Equal("Backup", ServerConfig.GetLastServerName());
    }

    /// <summary>
    /// When servers.json cannot be parsed, the store starts empty. The first later write copies the
    /// unreadable text to a servers.json.*.bak file beside it before replacing servers.json.
    /// </summary>
    [Fact]
    public void AServerFileThatFailsToLoadIsKeptAsideBeforeTheNextSaveReplacesIt()
    {
        var dir = TempDir();
        var servers = Path.Combine(dir, "config", "servers.json");
        Directory.CreateDirectory(Path.GetDirectoryName(servers));
        // A truncated JSON object, so parsing fails.
        const string broken = "{ \"Main\": { \"host\": ";
        File.WriteAllText(servers, broken);
        ServerConfigManager.LoadFromFile(servers);
        Assert.False(ServerConfig.HasConfigs());

        ServerConfigManager.AddOrUpdate(new ServerConfig { Name = "New", ServerName = "New" });
        // Assert.Single requires exactly one backup for the one failed load.
        var kept = Assert.Single(Directory.GetFiles(Path.Combine(dir, "config"), "servers.json.*.bak"));
        Assert.Equal(broken, File.ReadAllText(kept));
        ServerConfigManager.LoadFromFile(servers);
        Assert.True(ServerConfig.Exists("New"));
    }

    /// <summary>A profile named on the command line is chosen without a dialog; its values land in GlobalConfig and its name is remembered.</summary>
    [Fact]
    public void NamedProfileIsChosenAndItsValuesLandInGlobalConfig()
    {
        var dir = TempDir();
        ServerConfigManager.LoadFromFile(Path.Combine(dir, "config", "servers.json"));
        GlobalConfig.Load(Path.Combine(dir, "settings.json"));
        var main = new ServerConfig { Name = "Main", ServerType = ServerType.VSRO193, Path = "/games/sro", Version = 193 };
        main.Hosts["Default"] = new List<string> { "gw1.example" };
        ServerConfigManager.AddOrUpdate(main);

        // SelectServerConfig is a private static of vBot.Launcher, so it is reached by reflection
        // and invoked with no arguments; it returns true when a profile was chosen.
        var select = typeof(vBot.Views.Main).Assembly.GetType("vBot.Launcher")!.GetMethod("SelectServerConfig", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!;
        Kernel.ServerConfig = null;
        // Kernel.ServerConfig is cleared first, so the result must come from this lowercase name,
        // which still matches "Main". The name is reset in finally so other tests start with no
        // profile named.
        Kernel.SpecifiedServerConfig = "main";
        try { Assert.True((bool)select.Invoke(null, null)); }
        finally { Kernel.SpecifiedServerConfig = null; }

        // The hidden setting names stand in as their ids (29481 gateway, 29640 client path, 29458 client type).
        Assert.Equal("Main", Kernel.ServerConfig.Name);
        Assert.Equal("gw1.example", GlobalConfig.Get<string>("29481"));
        Assert.Equal("/games/sro", GlobalConfig.Get<string>("29640"));
        Assert.Equal(GameClientType.Vietnam193, GlobalConfig.GetEnum("29458", GameClientType.Global));
        // The remembered name is the spelling given, "main", not the profile's own "Main".
        Assert.Equal("main", ServerConfig.GetLastServerName());
    }
}
