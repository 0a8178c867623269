/*
 * Lazily creates the shared Main instance. A new one is created whenever the held instance is
 * missing or disposed.
 */
namespace vBot.Statistics.Views;

internal class MainInstanceProvider
{
    private static Main? _instance;

    public static Main Instance
    {
        get
        {
            if (_instance == null || _instance.IsDisposed)
                _instance = new Main();

            return _instance;
        }
    }
}
