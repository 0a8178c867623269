/*
 * Passes one monster through a global list of filter callbacks, each of which can mark the monster
 * as ignored or preferred. Filters are registered and unregistered under a single lock.
 * ApplyFilters copies the list under that lock, then runs each callback outside it on the same
 * args object, so later filters see flags set by earlier ones.
 */
using System;
using System.Collections.Generic;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Event
{
    public class TargetFilterEventArgs : EventArgs
    {
        private static readonly List<Action<TargetFilterEventArgs>> _filters = new List<Action<TargetFilterEventArgs>>();
        private static readonly object _filtersLock = new object();

        public SpawnedMonster Monster { get; }

        public bool Ignore { get; set; }

        public bool Prefer { get; set; }

        public TargetFilterEventArgs(SpawnedMonster monster)
        {
            Monster = monster;
        }

        public static void RegisterFilter(Action<TargetFilterEventArgs> filter)
        {
            lock (_filtersLock)
            {
                _filters.Add(filter);
            }
        }

        public static void UnregisterFilter(Action<TargetFilterEventArgs> filter)
        {
            lock (_filtersLock)
            {
                // Remove takes out only the first matching delegate, so a filter registered twice
                // has to be unregistered twice.
                _filters.Remove(filter);
            }
        }

        public static void ApplyFilters(TargetFilterEventArgs args)
        {
            Action<TargetFilterEventArgs>[]? snapshot;
            lock (_filtersLock)
            {
                // Running a copy lets filters register or unregister during a pass without
                // changing the set used for that pass.
                snapshot = _filters.Count > 0 ? _filters.ToArray() : null;
            }

            if (snapshot == null) return;

            foreach (var filter in snapshot)
            {
                // An exception from one filter is swallowed and the remaining filters still run;
                // any flags it set before throwing stay set.
                try
                {
                    filter(args);
                }
                catch { }
            }
        }
    }
}
