using vBot.Statistics.Stats;

namespace vBot.Statistics.Views;

/// <summary>
/// The statistics view: each registered statistic's label and value, read once a second (the
/// rolling averages take one sample per read), and a Reset button.
/// </summary>
internal class Main : UserControl
{
    private readonly ListView _list;
    private readonly Button _resetButton;
    private readonly System.Windows.Forms.Timer _timer;

    public Main()
    {
        _list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
        _list.Columns.Add("Statistic", 200);
        _list.Columns.Add("Value", 200);
        _resetButton = new Button { Text = "Reset", Dock = DockStyle.Bottom, Height = 28 };
        _resetButton.Click += (_, _) => ResetAll();
        Controls.Add(_list);
        Controls.Add(_resetButton);
        Text = "Statistics";

        _timer = new System.Windows.Forms.Timer { Interval = 1000 };
        _timer.Tick += (_, _) => RefreshValues();
        _timer.Start();
    }

    /// <summary>Reads every statistic and shows its label and formatted value.</summary>
    public void RefreshValues()
    {
        foreach (var statistic in CalculatorRegistry.Calculators)
        {
            var text = Format(statistic, statistic.GetValue());
            CalculatorRegistry.LastFormattedValues[statistic.Name] = text;
            var item = _list.Items[statistic.Name] ?? _list.Items.Add(statistic.Name, statistic.Label, -1);
            if (item.SubItems.Count < 2)
                item.SubItems.Add(text);
            else
                item.SubItems[1].Text = text;
        }
    }

    public void ResetAll()
    {
        foreach (var statistic in CalculatorRegistry.Calculators)
            statistic.Reset();
        RefreshValues();
    }

    /// <summary>A format with "{0}" is a composite format; any other is the value's format string.</summary>
    internal static string Format(IStatistic statistic, object value)
    {
        if (statistic.ValueFormat.Contains("{0}"))
            return string.Format(statistic.ValueFormat, value);
        return value is IFormattable formattable ? formattable.ToString(statistic.ValueFormat, null) : value?.ToString();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            _timer.Dispose();
        base.Dispose(disposing);
    }
}
