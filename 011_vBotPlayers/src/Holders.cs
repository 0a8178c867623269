using vBot.Core;
using vBot.Core.Controls;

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

/// <summary>The program loads no translation tables (Language hands keys back), so nothing is applied.</summary>
internal static class TranslationService
{
    internal static void avb(Control view, string language)
    {
    }
}
