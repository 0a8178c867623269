/*
 * Keeps one shared set of alchemy run counters and a run timer, created on first access through
 * Instance. Start creates the stopwatch and start time on its first call and resumes it after
 * Stop. Reset throws both away, so the next Start times from zero. The counters and the highest
 * level only grow through their Record and Increment methods until Reset sets them back to zero.
 */
using System;
using System.Diagnostics;

namespace vBot.Alchemy.Statistics
{
    public class AlchemyStatistics
    {
        private static AlchemyStatistics _instance;
        private Stopwatch _stopwatch;
        /// <summary>
        /// Set only when Start creates a new stopwatch and cleared by Reset, so it marks the first
        /// Start since the last Reset.
        /// </summary>
        private DateTime? _startTime;
        private byte _highestLevel;
        private int _craftCount;
        private int _successCount;
        private int _failureCount;
        private int _bonusCount;
        private int _refinementCount;
        private int _attemptCount;

        /// <summary>
        /// The instance is created on first access with ??=, and the private constructor leaves
        /// this as the only way to get one.
        /// </summary>
        public static AlchemyStatistics Instance => _instance ??= new AlchemyStatistics();

        /// <summary>
        /// Reads zero before the first Start and after Reset, because the stopwatch is null then;
        /// after Stop it keeps the time run so far.
        /// </summary>
        public TimeSpan Elapsed => _stopwatch?.Elapsed ?? TimeSpan.Zero;

        public bool IsRunning => _stopwatch?.IsRunning ?? false;

        public byte HighestLevel { get => _highestLevel; private set => _highestLevel = value; }

        public int CraftCount { get => _craftCount; private set => _craftCount = value; }

        public int SuccessCount { get => _successCount; private set => _successCount = value; }

        public int FailureCount { get => _failureCount; private set => _failureCount = value; }

        public int BonusCount { get => _bonusCount; private set => _bonusCount = value; }

        public int RefinementCount { get => _refinementCount; private set => _refinementCount = value; }

        public int AttemptCount { get => _attemptCount; private set => _attemptCount = value; }

        private AlchemyStatistics()
        {
        }

        public void Start()
        {
            // The stopwatch is created only when null, so Start after Stop adds to the earlier
            // time; for example, 5 s run, Stop, then 3 s more gives an Elapsed of 8 s.
            if (_stopwatch == null)
            {
                _stopwatch = new Stopwatch();
                _startTime = DateTime.Now;
            }

            if (!_stopwatch.IsRunning)
            {
                _stopwatch.Start();
            }
        }

        public void Stop()
        {
            Stopwatch stopwatch = _stopwatch;
            // Does nothing before any Start or after Reset; the stopwatch is kept, so Elapsed can
            // still be read after stopping.
            if (stopwatch == null)
            {
                return;
            }

            stopwatch.Stop();
        }

        public void RecordLevel(byte level)
        {
            // Keeps only the maximum; recording levels 3, 7 and 5 leaves 7.
            if (level > HighestLevel)
            {
                HighestLevel = level;
            }
        }

        public void IncrementCraftCount()
        {
            CraftCount++;
        }

        public void IncrementSuccessCount()
        {
            SuccessCount++;
        }

        public void IncrementFailureCount()
        {
            FailureCount++;
        }

        public void IncrementBonusCount()
        {
            BonusCount++;
        }

        public void IncrementRefinementCount()
        {
            RefinementCount++;
        }

        public void IncrementAttemptCount()
        {
            AttemptCount++;
        }

        public void Reset()
        {
            // The stopwatch is stopped and then dropped, so IsRunning reads false and the next
            // Start builds a fresh one with a new start time.
            _stopwatch?.Stop();
            _stopwatch = null;
            _startTime = null;
            HighestLevel = 0;
            CraftCount = 0;
            SuccessCount = 0;
            FailureCount = 0;
            BonusCount = 0;
            RefinementCount = 0;
            AttemptCount = 0;
        }
    }
}
