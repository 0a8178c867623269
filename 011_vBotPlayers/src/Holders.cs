using vBot.Core;
using vBot.Core.Controls;
using vBot.Core.Event;
using vBot.Core.Plugins;

namespace vBot.Players;

/// <summary>Stand-in for the part's hidden string table: returns the id as text.</summary>
internal static class StringTable
{
    internal static string GetString(int id) => id.ToString();
}

/// <summary>Stand-ins for the part's hidden number tables: return the id as the number.</summary>
internal static class ResourceData
{
    internal static int GetInt(int id) => id;
}

internal static class StateSource
{
    internal static int alp(int id) => id;
}

internal static class EventRegistry
{
    internal static void auj(string name, Action handler) => EventManager.SubscribeEvent(name, handler);
}

internal static class Logger
{
    internal static void aul(LogCategory category, string message) => Log.Notify(category, message);
}

internal static class Startup
{
    /// <summary>The trace controller's start: its packet handler and saved trace.</summary>
    internal static void aun()
    {
        BotController.RegisterHandlers();
        BotController.LoadConfig();
    }
}

internal static class PlayerValidator
{
    /// <summary>True when no player name is stored.</summary>
    internal static bool aup(string value) => string.IsNullOrWhiteSpace(value);
}

internal static class Notifier
{
    internal static void aur(string message) => Log.Notify(message);
}

internal static class PlayerLoader
{
    /// <summary>Traces the stored player again.</summary>
    internal static void aut(string name) => PlayerTraceBridge.StartTraceByName(name);
}

internal static class ViewProvider
{
    private static PlayersView view;

    internal static Control auv() => view == null || view.IsDisposed ? view = new PlayersView() : view;
}

/// <summary>A player's name to trace, the trace buttons, and the trace's state.</summary>
internal sealed class PlayersView : DoubleBufferedControl
{
    private readonly TextBox textName = new() { Width = 160 };
    private readonly Button buttonTrace = new() { Text = "Trace", AutoSize = true };
    private readonly Button buttonStop = new() { Text = "Stop trace", AutoSize = true };
    private readonly Label labelState = new() { AutoSize = true };

    public PlayersView()
    {
        Name = "Players";
        var row = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        row.Controls.AddRange(new Control[] { new Label { Text = "Player", AutoSize = true }, textName, buttonTrace, buttonStop, labelState });
        Controls.Add(row);
        buttonTrace.Click += (_, _) => { PlayerTraceBridge.StartTraceByName(textName.Text.Trim()); ShowState(); };
        buttonStop.Click += (_, _) => { PlayerTraceBridge.StopTrace(); ShowState(); };
        ShowState();
    }

    private void ShowState() => labelState.Text = BotController.IsRunning ? "Tracing " + BotController.TrackedName : "Not tracing";
}

internal static class TranslatorBinder
{
    internal static Control aux(IPlugin plugin) => plugin.View;
}

internal static class TranslationKeys
{
    internal static string auz() => Thread.CurrentThread.CurrentUICulture.Name;
}

/// <summary>The program loads no translation tables (Language hands keys back), so nothing is applied.</summary>
internal static class TranslationService
{
    internal static void avb(Control view, string language)
    {
    }
}
