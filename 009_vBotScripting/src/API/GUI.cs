/*
 * Keeps script-created panels keyed by title and tags each one with the owning script, taken from
 * an owner scope that flows with async calls. It raises events when panels appear or are removed
 * so a host UI can show or drop them. Invoke and BeginInvoke move work onto the UI thread once
 * Initialize has supplied a control, and run it inline before that. Removal by owner and queue
 * draining let the host tear down one script's panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace vBot.Scripting.API
{
    public static class GUI
    {
        /// <summary>
        /// Title to panel. Titles are unique, so a second panel with the same title replaces and
        /// disposes the first.
        /// </summary>
        private static readonly Dictionary<string, ScriptPanel> _panels = new();
        private static readonly object _panelsLock = new();
        private static Control _uiInvoker;
        /// <summary>
        /// Owner key that flows with the execution context, so work started inside a script scope
        /// keeps its owner.
        /// </summary>
        private static readonly AsyncLocal<string> _currentOwner = new();

        public static event Action<string, ScriptPanel> PanelCreated;
        public static event Action<string> PanelRemoved;

        internal static string CurrentOwner => _currentOwner.Value;

        /// <summary>UI thread control used to marshal panel mutations from worker threads.</summary>
        public static void Initialize(Control uiInvoker)
        {
            _uiInvoker = uiInvoker;
        }

        /// <summary>
        /// Synchronous. Off the UI thread it marshals the action there and waits; on the UI thread,
        /// or with no live invoker, it runs the action inline on the caller.
        /// </summary>
        public static void Invoke(Action action)
        {
            if (action == null) return;
            var invoker = _uiInvoker;
            if (invoker == null || invoker.IsDisposed)
            {
                action();
                return;
            }

            if (invoker.InvokeRequired)
                invoker.Invoke(action);
            else
                action();
        }

        /// <summary>
        /// Queues the action without waiting only when marshaling is needed. On the UI thread, or
        /// with no live invoker, it runs the action immediately and synchronously.
        /// </summary>
        public static void BeginInvoke(Action action)
        {
            if (action == null) return;
            var invoker = _uiInvoker;
            if (invoker == null || invoker.IsDisposed)
            {
                action();
                return;
            }

            if (invoker.InvokeRequired)
                invoker.BeginInvoke(action);
            else
                action();
        }

        /// <summary>
        /// Sets the owner for the current flow and restores the previous one on dispose, so nested
        /// scopes unwind correctly when disposed in reverse order.
        /// </summary>
        internal static IDisposable BeginScriptScope(string ownerKey)
        {
            var prev = _currentOwner.Value;
            _currentOwner.Value = ownerKey;
            return new Scope(() => _currentOwner.Value = prev);
        }

        /// <summary>
        /// A panel created outside any scope gets a null owner, so RemovePanelsForOwner never
        /// matches it. A replaced panel is disposed outside the lock with its errors ignored, and
        /// then PanelCreated fires on the caller's thread.
        /// </summary>
        public static ScriptPanel CreatePanel(string title, string description = "")
        {
            var panel = new ScriptPanel(title, description)
            {
                OwnerKey = _currentOwner.Value
            };

            ScriptPanel toDispose = null;
            lock (_panelsLock)
            {
                _panels.TryGetValue(title, out toDispose);
                _panels[title] = panel;
            }

            if (toDispose != null)
            {
                try
                {
                    toDispose.Dispose();
                }
                catch
                {
                    // ignore
                }
            }

            PanelCreated?.Invoke(title, panel);
            return panel;
        }

        public static IEnumerable<ScriptPanel> GetAllPanels()
        {
            lock (_panelsLock)
                return _panels.Values.ToArray();
        }

        public static ScriptPanel GetPanel(string title)
        {
            if (string.IsNullOrWhiteSpace(title)) return null;
            lock (_panelsLock)
                return _panels.TryGetValue(title, out var panel) ? panel : null;
        }

        /// <summary>
        /// Empties the registry under the lock and disposes panels outside it. PanelRemoved is
        /// raised for every title, even when that panel's disposal throws.
        /// </summary>
        internal static void ClearPanels()
        {
            KeyValuePair<string, ScriptPanel>[] snapshot;
            lock (_panelsLock)
            {
                snapshot = _panels.ToArray();
                _panels.Clear();
            }

            foreach (var entry in snapshot)
            {
                try
                {
                    entry.Value.Dispose();
                }
                catch
                {
                    // ignore
                }
                PanelRemoved?.Invoke(entry.Key);
            }
        }

        internal static void RemovePanel(string title)
        {
            ScriptPanel panel;
            lock (_panelsLock)
            {
                if (!_panels.TryGetValue(title, out panel))
                    return;
                _panels.Remove(title);
            }
            panel.Dispose();
            PanelRemoved?.Invoke(title);
        }

        /// <summary>
        /// Matches owners case-insensitively and collects the titles first. It then removes each
        /// one through RemovePanel, which takes the lock again for each title.
        /// </summary>
        internal static void RemovePanelsForOwner(string ownerKey)
        {
            if (string.IsNullOrWhiteSpace(ownerKey)) return;
            List<string> keys;
            lock (_panelsLock)
            {
                keys = _panels
                    .Where(kv => string.Equals(kv.Value?.OwnerKey, ownerKey, StringComparison.OrdinalIgnoreCase))
                    .Select(kv => kv.Key)
                    .ToList();
            }
            foreach (var key in keys)
                RemovePanel(key);
        }

        /// <summary>Block until the UI thread has pumped its queue once.</summary>
        internal static void DrainUiQueue()
        {
            var invoker = _uiInvoker;
            if (invoker == null || invoker.IsDisposed)
                return;
            try
            {
                // Returns at once when called on the UI thread. Otherwise the empty delegate
                // returns only after the messages queued before it have run.
                if (invoker.InvokeRequired)
                    invoker.Invoke((Action)(() => { }));
            }
            catch
            {
                // shutting down
            }
        }

        private sealed class Scope : IDisposable
        {
            private readonly Action _onDispose;
            public Scope(Action onDispose) => _onDispose = onDispose;
            public void Dispose() => _onDispose?.Invoke();
        }
    }
}
