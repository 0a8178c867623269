using System.Collections.Concurrent;

namespace vBot.Core.Event;

public partial class EventManager
{
    /// <summary>
    /// Calls every handler subscribed under the name, in subscription order, then raises
    /// EventFired. Each handler gets the leading arguments its signature takes (missing ones are
    /// null or zero); a handler that throws is logged and the rest still run. The handlers of
    /// Keys.OnLoad are timed and summarised.
    /// </summary>
    public static void FireEvent(string name, params object[] args)
    {
        args ??= Array.Empty<object>();
        List<Delegate> handlers;
        lock (_lock)
            handlers = _listeners.Where(l => string.Equals(l.Name, name, StringComparison.Ordinal)).Select(l => l.Handler).ToList();

        long traceId = 0;
        if (string.Equals(name, Keys.OnLoad, StringComparison.Ordinal))
        {
            traceId = Interlocked.Increment(ref _onLoadEventSequence);
            _onLoadTraces[traceId] = new ConcurrentBag<OnLoadTraceEntry>();
            _currentOnLoadEventId.Value = traceId;
        }

        try
        {
            for (int i = 0; i < handlers.Count; i++)
            {
                var handler = handlers[i];
                var started = Environment.TickCount;
                try
                {
                    var count = handler.GetType().GetMethod("Invoke").GetParameters().Length;
                    handler.DynamicInvoke(count == args.Length ? args : Enumerable.Range(0, count).Select(i => i < args.Length ? args[i] : null).ToArray());
                }
                catch (Exception ex)
                {
                    Logger.Error($"[EventManager] {name} handler {handler.Method.Name} failed: {(ex.InnerException ?? ex).Message}");
                }
                TrackOnLoadTrace(name, $"{handler.Method.DeclaringType?.Name}.{handler.Method.Name}", Environment.TickCount - started);

                // A view that an earlier handler created (the character sidebar on OnLoadCharacter)
                // subscribes while the event runs, and gets it too.
                if (i == handlers.Count - 1)
                    lock (_lock)
                        handlers.AddRange(_listeners.Where(l => string.Equals(l.Name, name, StringComparison.Ordinal) && !handlers.Contains(l.Handler)).Select(l => l.Handler).ToList());
            }
        }
        finally
        {
            if (traceId > 0)
            {
                _currentOnLoadEventId.Value = 0;
                SummarizeOnLoadTrace(traceId);
            }
        }

        EventFired?.Invoke(name, args);
    }
}
