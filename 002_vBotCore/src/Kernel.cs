namespace vBot.Core;

/// <summary>
/// The program's shared state: what the command line named, the chosen server profile, and the
/// application's end.
/// </summary>
public static partial class Kernel
{
    /// <summary>Server profile named on the command line, or null.</summary>
    public static string SpecifiedServerConfig { get; set; }

    /// <summary>Character named on the command line, or null.</summary>
    public static string SpecifiedCharacter { get; set; }

    /// <summary>The chosen server profile.</summary>
    public static ServerConfig ServerConfig { get; set; }

    public static ServerConfig ActiveServerConfig { get => ServerConfig; set => ServerConfig = value; }

    /// <summary>The proxy between the game client and the game servers.</summary>
    public static Network.Proxy Proxy { get; set; }

    public static Objects.Player Player => Game.Player;

    /// <summary>The bot run loop the main window starts and stops.</summary>
    public static Bot Bot { get; } = new Bot();

    public static string BasePath { get; set; } = AppContext.BaseDirectory;

    /// <summary>The game client's folder of the chosen profile.</summary>
    public static string ServerPath => ServerConfig?.ClientPath;

    /// <summary>Writes the settings; runs when the application exits.</summary>
    public static void Shutdown()
    {
        GlobalConfig.Save();
        Dump.DiagnosticLog.Shutdown();
    }

    /// <summary>Ends the process after a fault, keeping the settings.</summary>
    public static void Terminate()
    {
        Shutdown();
        Environment.Exit(1);
    }
}
