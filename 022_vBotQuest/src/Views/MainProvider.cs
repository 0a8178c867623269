/*
 * Keeps one shared Main form and a settable reference to the active quest view, and builds a new
 * Main on first access after the old one is null or disposed.
 */
using vBot.Core;

namespace vBot.Quest.Views
{
    internal class MainProvider
    {
        public static Main Current
        {
            get
            {
                // A disposed form cannot be shown again, so a caller that keeps the returned
                // instance may later hold a dead form.
                if (_current == null || _current.IsDisposed)
                {
                    _current = new Main();
                }

                return _current;
            }
        }

        public static IQuestView ActiveView
        {
            get
            {
                return _activeView;
            }

            internal set
            {
                _activeView = value;
            }
        }

        private static Main _current = new Main();
        private static IQuestView _activeView = null;
    }
}
