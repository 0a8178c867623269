/*
 * Static, process-wide plugin state: the current session, an untyped shared object, and a cached
 * main view rebuilt when unusable.
 */
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Components.Scripting;
using vBot.Core.Objects;
using vBot.Core.Plugins;
using vBot.Default.Views;

namespace vBot.Default;

internal static class ViewState
{
    private static Main _mainView;
    private static Bot.Session _bot;

    public static Bot.Session CurrentSession
    {
        get => _bot;
        set => _bot = value;
    }

    public static Main MainView
    {
        get
        {
            // The negated pattern also matches null, so first access creates the view, as does any
            // disposed or disposing one.
            if (_mainView is not { IsDisposed: false, Disposing: false })
                _mainView = new Main();
            return _mainView;
        }
    }

    private static object _sharedObject;
    public static object SharedState
    {
		get => _sharedObject;
		set => _sharedObject = value;
    }
}
