/*
 * Keeps elements in a list laid out as a binary heap, where index i has children at 2i+1 and 2i+2.
 * Entries are ordered by TPriority's default comparer, so the smallest priority sits at index 0.
 * Enqueue appends and sifts up; Dequeue moves the last entry to the root and sifts down. Entries
 * with equal priority come out in no guaranteed order.
 */
namespace vBot.Core.Navigation;

/// <summary>
/// The open list of the A* search: a binary min-heap by priority (net48 has no
/// System.Collections.Generic.PriorityQueue); only the members the search uses.
/// </summary>
internal sealed class PriorityQueue<TElement, TPriority>
{
    private readonly List<(TElement Element, TPriority Priority)> _heap = new();
    private readonly IComparer<TPriority> _comparer = Comparer<TPriority>.Default;

    public int Count => _heap.Count;

    public void Enqueue(TElement element, TPriority priority)
    {
        _heap.Add((element, priority));
        for (var i = _heap.Count - 1; i > 0;)
        {
            var parent = (i - 1) / 2;
            // The sift stops at an equal priority, so a new entry never climbs past a parent with
            // the same priority.
            if (_comparer.Compare(_heap[i].Priority, _heap[parent].Priority) >= 0)
                break;
            (_heap[i], _heap[parent]) = (_heap[parent], _heap[i]);
            i = parent;
        }
    }

    public TElement Dequeue()
    {
        if (_heap.Count == 0)
            throw new InvalidOperationException("The queue is empty.");

        var top = _heap[0].Element;
        // With one element, this copies the entry onto itself and then removes it, leaving an
        // empty heap; the loop below then ends at once.
        _heap[0] = _heap[_heap.Count - 1];
        _heap.RemoveAt(_heap.Count - 1);
        for (var i = 0; ;)
        {
            var smallest = i;
            // For example, at i = 1 the children are 3 and 4; an index at or past Count is
            // skipped.
            foreach (var child in new[] { 2 * i + 1, 2 * i + 2 })
            {
                if (child < _heap.Count && _comparer.Compare(_heap[child].Priority, _heap[smallest].Priority) < 0)
                    smallest = child;
            }

            if (smallest == i)
                break;
            (_heap[i], _heap[smallest]) = (_heap[smallest], _heap[i]);
            i = smallest;
        }

        return top;
    }
}
