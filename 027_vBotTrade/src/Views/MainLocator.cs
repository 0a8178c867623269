/*
 * Hands out a single Main instance and creates a new one when none exists or the current one is
 * disposed or being disposed.
 */
namespace vBot.Trade.Views;

internal class MainLocator
{
    private static Main main;

    public static Main CurrentMain
    {
        get
        {
            if (main == null || main.IsDisposed || main.Disposing)
                main = new Main();
            return main;
        }
    }
}
