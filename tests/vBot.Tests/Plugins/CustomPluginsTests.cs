/*
 * Opens the Custom Plugins view in a real WinForms window over the ScriptEngine singleton. It
 * loads a folder holding one valid script and one that does not compile, then checks the list's
 * status column and the panel tab the valid script creates. Controls are found by a recursive
 * search, and the window's messages are pumped by hand until each expected state appears or the
 * wait runs out.
 */
using vBot.Scripting;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>The Custom Plugins view (006) over the script engine, in a window under Xvfb.</summary>
[Collection("Core statics")]
public class CustomPluginsTests
{
    /// <summary>
    /// Depth-first search: a child that is a T and matches is returned, otherwise the first match
    /// in its subtree; null when nothing matches.
    /// </summary>
    private static T Find<T>(Control root, Func<T, bool> match) where T : Control =>
        root.Controls.Cast<Control>().Select(c => c as T is T t && match(t) ? t : Find(c, match)).FirstOrDefault(c => c != null);

    /// <summary>
    /// Up to 300 rounds of DoEvents plus 50 ms (about 15 s). The result is one final check of the
    /// condition.
    /// </summary>
    private static bool Pump(Func<bool> condition)
    {
        for (var i = 0; i < 300 && !condition(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
        return condition();
    }

    [Fact]
    public void ListShowsEachScriptsStatusAndReloadAllLoadsTheFolderWithAPanelTab()
    {
        var dir = Path.Combine(Path.GetTempPath(), "vbot-view-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        ScriptingTests.Write(dir, "view_ok.csx", "GUI.CreatePanel(\"view_ok\").CreateLabel(\"in the panel\", 0, 0);");
        ScriptingTests.Write(dir, "view_bad.csx", "not C# at all");
        // Hot reload is turned off before Initialize, leaving the loading to the Reload All click.
        ScriptEngine.Instance.HotReloadEnabled = false;
        ScriptEngine.Instance.Initialize(dir);

        // The view's awaits resume on the thread pool, not on the test runner's busy context; the
        // view marshals its updates to the window's thread itself.
        var context = SynchronizationContext.Current;
        // With AutoInstall off, creating the Form does not install a
        // WindowsFormsSynchronizationContext on this thread. Both settings are restored in
        // finally.
        WindowsFormsSynchronizationContext.AutoInstall = false;
        SynchronizationContext.SetSynchronizationContext(null);
        using var form = new Form { Width = 800, Height = 500 };
        var view = new vBot.CustomPlugins.Views.Main { Dock = DockStyle.Fill };
        form.Controls.Add(view);
        form.Show();
        try
        {
            var list = Find<ListView>(view, _ => true);
            // Column 1 of a row is the status; null when the script has no row.
            string Status(string name) => list.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == name)?.SubItems[1].Text;
            // After Initialize the scripts are listed but not yet loaded.
            Assert.True(Pump(() => Status("view_ok.csx") == "Not Loaded"));

            Find<Button>(view, b => b.Text == "Reload All").PerformClick();
            // The valid script loads, and the other reports CompileError instead of stopping the
            // reload.
            Assert.True(Pump(() => Status("view_ok.csx") == "Loaded" && Status("view_bad.csx") == "CompileError"));
            var tabs = Find<TabControl>(view, _ => true);
            Assert.True(Pump(() => tabs.TabPages.Cast<TabPage>().Any(t => t.Text == "view_ok" && Find<Label>(t, l => l.Text == "in the panel") != null)));
        }
        finally
        {
            form.Close();
            SynchronizationContext.SetSynchronizationContext(context);
            WindowsFormsSynchronizationContext.AutoInstall = true;
            // Unloaded in finally, so the shared engine does not carry these scripts into other
            // tests.
            ScriptEngine.Instance.UnloadScript("view_ok.csx");
            ScriptEngine.Instance.UnloadScript("view_bad.csx");
        }
    }
}
