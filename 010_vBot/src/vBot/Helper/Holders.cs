using System.Globalization;
using vBot.Core;
using vBot.Core.Plugins;

namespace vBot.Helper;

/// <summary>Runs an action on the UI thread (the first open form's), or here when there is none.</summary>
internal static class UIThreadInvoke
{
    internal static void Invoke(Action action)
    {
        Form? form = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
        if (form != null && form.InvokeRequired)
            form.Invoke(action);
        else
            action();
    }
}

internal static class LocaleHelpers
{
    /// <summary>"en_US" style names become the UI culture of the calling thread.</summary>
    internal static void SetCulture(string name) => Thread.CurrentThread.CurrentUICulture = new CultureInfo(name.Replace('_', '-'));

    /// <summary>The program loads no translation tables (Language hands keys back), so nothing is applied.</summary>
    internal static void TranslateForm(IPlugin plugin, string language)
    {
    }
}

internal static class Translations
{
    internal static string Current => Thread.CurrentThread.CurrentUICulture.Name;
}
