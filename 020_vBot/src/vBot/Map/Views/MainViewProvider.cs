/*
 * Lazily provides one shared Main form, creating a new one when none exists or the previous one
 * was disposed.
 */
namespace vBot.Map.Views;

internal class MainViewProvider
{
    private static Main instance;

    public static Main Instance
    {
        get
        {
            if (instance == null || instance.IsDisposed)
            {
                instance = new Main();
            }

            return instance;
        }
    }
}
