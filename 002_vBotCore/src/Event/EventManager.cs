/*
 * Keeps a process-wide registry of named event handlers behind a single lock, with optional
 * grouping by an owner so that all of one owner's handlers can be removed together. Subscriptions
 * made inside BeginOwnerScope are recorded both in the flat listener list and under that owner.
 * Disposing the scope restores the previous owner. For OnLoad, per-handler timings are added to a
 * bag keyed by the current event id, if such a bag exists, and are later summarized to the debug
 * log. Listener counts can be read in total, per event name, or as a ranked top list.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace vBot.Core.Event;

public partial class EventManager
{
    /// <summary>
    /// Flat list of every subscription. Duplicates are kept, because subscribing never checks for
    /// an existing equal pair.
    /// </summary>
    private static readonly List<(string Name, Delegate Handler)> _listeners = [];
    private static readonly object _lock = new();
    /// <summary>
    /// Flows with the async context, so a handler's timing is credited to the OnLoad firing it runs
    /// under.
    /// </summary>
    private static readonly AsyncLocal<long> _currentOnLoadEventId = new();
    private static long _onLoadEventSequence;
    private static readonly ConcurrentDictionary<long, ConcurrentBag<OnLoadTraceEntry>> _onLoadTraces = new();
    public static event Action<string, object?[]?>? EventFired;

    /// <summary>
    /// AsyncLocal keeps an owner set in one async flow from being seen by unrelated flows.
    /// </summary>
    private static readonly AsyncLocal<string?> _currentOwner = new();
    /// <summary>
    /// Read and written only while holding _lock.
    /// </summary>
    private static readonly Dictionary<string, List<(string Name, Delegate Handler)>> _ownerSubscriptions = [];

    public static void SubscribeEvent(string name, Delegate handler)
    {
        if (handler is null)
            return;

        lock (_lock)
        {
            // Tracking the owner and adding the listener under one lock keeps both collections in
            // step.
            TrackOwnerSubscription(name, handler);
            _listeners.Add((name, handler));
        }
    }

    public static void SubscribeEvent(string name, Action handler)
    {
        if (handler is null)
            return;

        lock (_lock)
        {
            TrackOwnerSubscription(name, handler);
            _listeners.Add((name, handler));
        }
    }

    public static void UnsubscribeEvent(string name, Delegate handler)
    {
        if (string.IsNullOrWhiteSpace(name) || handler is null)
            return;

        lock (_lock)
        {
            // Delegate equality compares target and method, so an equal delegate instance also
            // matches, and every matching duplicate is removed. The owner's record keeps its
            // entry, so a later UnsubscribeByOwner for it finds nothing to remove.
            _listeners.RemoveAll(l => l.Name == name && l.Handler == handler);
        }
    }

    public static void UnsubscribeEvent(string name, Action handler)
    {
        if (string.IsNullOrWhiteSpace(name) || handler is null)
            return;

        lock (_lock)
        {
            _listeners.RemoveAll(l => l.Name == name && l.Handler == handler);
        }
    }

    /// <summary>
    /// Scopes nest: with owner A active, entering B and then disposing it returns to A. Scopes must
    /// therefore be disposed in reverse order.
    /// </summary>
    public static IDisposable BeginOwnerScope(string owner)
    {
        var previous = _currentOwner.Value;
        _currentOwner.Value = owner;
        return new OwnerScope(previous);
    }

    public static void UnsubscribeByOwner(string owner)
    {
        if (string.IsNullOrEmpty(owner))
            return;

        lock (_lock)
        {
            if (_ownerSubscriptions.TryGetValue(owner, out var subs))
            {
                foreach (var sub in subs)
                    _listeners.RemoveAll(l => l.Name == sub.Name && ReferenceEquals(l.Handler, sub.Handler));
                _ownerSubscriptions.Remove(owner);
            }
        }
    }

    private sealed class OwnerScope : IDisposable
    {
        private readonly string? _previous;
        public OwnerScope(string? previous) => _previous = previous;
        public void Dispose() => _currentOwner.Value = _previous;
    }

    private static void TrackOwnerSubscription(string name, Delegate handler)
    {
        var owner = _currentOwner.Value;
        // With no active owner, the subscription exists only in _listeners and can be removed only
        // by name and handler.
        if (string.IsNullOrEmpty(owner))
            return;

        if (!_ownerSubscriptions.TryGetValue(owner, out var list))
        {
            list = [];
            _ownerSubscriptions[owner] = list;
        }

        list.Add((name, handler));
    }

    private static void TrackOnLoadTrace(string eventName, string handlerName, int elapsedMs)
    {
        if (!eventName.Equals(Keys.OnLoad, StringComparison.Ordinal))
            return;

        var eventId = _currentOnLoadEventId.Value;
        // Zero is the AsyncLocal default, meaning no OnLoad firing is in progress.
        if (eventId <= 0)
            return;

        // If no bag exists for this id, for example because it was already summarized, the timing
        // is dropped.
        if (_onLoadTraces.TryGetValue(eventId, out var bag))
            bag.Add(new OnLoadTraceEntry(handlerName, elapsedMs));
    }

    private static void SummarizeOnLoadTrace(long eventId)
    {
        // TryRemove frees the bag and makes the summary run at most once per id.
        if (!_onLoadTraces.TryRemove(eventId, out var bag))
            return;

        try
        {
            var entries = bag.ToArray();
            if (entries.Length == 0)
                return;

            // Example: A 5ms, A 12ms and B 7ms give "A max=12ms count=2, B max=7ms count=1". At
            // most eight handlers are listed.
            var grouped = entries
                .GroupBy(e => e.HandlerName)
                .Select(g => new
                {
                    Name = g.Key,
                    MaxMs = g.Max(x => x.ElapsedMs),
                    Count = g.Count()
                })
                .OrderByDescending(x => x.MaxMs)
                .Take(8)
                .ToList();

            var summary = string.Join(", ", grouped.Select(t => $"{t.Name} max={t.MaxMs}ms count={t.Count}"));
            Logger.Debug($"[EventManager] {Keys.OnLoad} trace #{eventId} top: {summary}");
        }
        catch (Exception ex)
        {
            Logger.Debug($"[EventManager] {Keys.OnLoad} trace #{eventId} summary failed: {ex.Message}");
        }
    }

    private readonly record struct OnLoadTraceEntry(string HandlerName, int ElapsedMs);

    public static int GetListenerCount()
    {
        lock (_lock)
            return _listeners.Count;
    }

    public static int GetListenerCount(string eventName)
    {
        if (string.IsNullOrWhiteSpace(eventName))
            return 0;

        lock (_lock)
            return _listeners.Count(l => l.Name.Equals(eventName, StringComparison.Ordinal));
    }

    public static IReadOnlyList<(string Event, int Count)> GetTopListenerCounts(int top = 10)
    {
        // A negative top is clamped to zero, which yields an empty list. Ties in count are ordered
        // by name, ordinally.
        if (top < 0)
            top = 0;

        lock (_lock)
        {
            return _listeners
                .GroupBy(l => l.Name, StringComparer.Ordinal)
                .Select(g => (Event: g.Key, Count: g.Count()))
                .OrderByDescending(x => x.Count)
                .ThenBy(x => x.Event, StringComparer.Ordinal)
                .Take(top)
                .ToList();
        }
    }
}
