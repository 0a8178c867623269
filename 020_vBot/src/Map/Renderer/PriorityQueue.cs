namespace Map.Renderer;

/// <summary>net48 has no PriorityQueue: the served OptimizedPriorityQueue one (Enqueue, Dequeue, Count; an item may be queued several times).</summary>
public class PriorityQueue<TElement, TPriority> : Priority_Queue.SimplePriorityQueue<TElement, TPriority> where TPriority : IComparable<TPriority>
{
}
