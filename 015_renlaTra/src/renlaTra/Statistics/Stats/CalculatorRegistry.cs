/*
 * Finds every loaded type that implements IStatistic by reflection, then creates, initializes and
 * stores one instance of each in the shared Calculators list. RegisterAll is the entry point: it
 * logs, then runs the scan. Callers then reach the calculators through the static properties.
 */
using System.Collections.Concurrent;

namespace vBot.Statistics.Stats;

/// <summary>
/// Registry of all statistics calculators.
/// </summary>
internal static class CalculatorRegistry
{
    /// <summary>
    /// All registered calculators.
    /// </summary>
    public static List<IStatistic> Calculators { get; private set; } = [];

    /// <summary>
    /// Last formatted values for each calculator.
    /// </summary>
    public static ConcurrentDictionary<string, string> LastFormattedValues { get; } = new();

    /// <summary>
    /// Registers all calculators.
    /// </summary>
    public static void RegisterAll()
    {
        Services.LogService.Log("Registering calculators...");

        LoadCalculators();
    }

    private static void LoadCalculators()
    {
        var type = typeof(IStatistic);
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        // Only assemblies already loaded into the current AppDomain are scanned, so a calculator
        // in an assembly loaded later is not found. Interfaces, including IStatistic itself, are
        // excluded.
        var calculatorTypes = assemblies
            .SelectMany(s => s.GetTypes())
            .Where(p => type.IsAssignableFrom(p) && !p.IsInterface)
            .ToArray();

        for (var i = 0; i < calculatorTypes.Length; i++)
        {
            if (Activator.CreateInstance(calculatorTypes[i]) is not IStatistic statCalc)
                continue;

            // Initialize runs before the instance is listed, so every listed calculator has
            // already allocated its buffers and subscribed to its events. Calculators is never
            // cleared here, so calling RegisterAll again appends another instance of each type.
            statCalc.Initialize();

            Calculators.Add(statCalc);
        }

        Services.LogService.Log($"Calculators registered: {Calculators.Count}");
    }
}
