using vBot.Alchemy.Queue;

namespace vBot.Alchemy
{
    /// <summary>A run the view starts and stops (the elixir, magic-stone and attribute-stone runs).</summary>
    public interface IBundleRunner
    {
        /// <summary>True once the user picked what the run needs.</summary>
        bool IsConfigured { get; }

        void Start();

        void Stop();
    }

    /// <summary>The view's model: the queue and the run that works it.</summary>
    internal static class Program
    {
        internal static AlchemyViewModel Vm { get; } = new();
    }

    internal sealed class AlchemyViewModel
    {
        public QueueModel Queue { get; } = new(CraftQueue.Instance);

        public IBundleRunner ActiveBundle { get; set; } = new QueueProcessor();

        public bool IsRunning { get; private set; }

        public bool AutoRetry { get; set; }

        public void StartProcessing()
        {
            IsRunning = true;
            ActiveBundle.Start();
            Views.Main.Instance?.RefreshQueue();
        }

        public void StopProcessing()
        {
            IsRunning = false;
            ActiveBundle.Stop();
            Views.Main.Instance?.RefreshQueue();
        }
    }

    /// <summary>The queue under the names the view calls it by.</summary>
    internal sealed class QueueModel(CraftQueue queue)
    {
        public CraftQueue Items => queue;

        public IReadOnlyList<QueueItem> GetQueue() => queue.ReadOnlyItems;

        public int Count => queue.ItemCount;

        public int PendingCount => queue.PendingCount;

        public void AddItemToQueue(QueueItem item) => queue.Enqueue(item);

        public void AddItemsToQueue(IEnumerable<QueueItem> items) => queue.EnqueueRange(items);

        public bool RemoveItemFromQueue(QueueItem item) => queue.Remove(item);

        public void Clear() => queue.Reset();

        /// <summary>Before a run: entries whose item left the inventory are marked failed.</summary>
        public void Reset() => queue.ValidateItems();
    }

    /// <summary>Another name of the queue the view reads.</summary>
    internal static class AlchemyService
    {
        internal static CraftQueue Instance => CraftQueue.Instance;
    }
}
