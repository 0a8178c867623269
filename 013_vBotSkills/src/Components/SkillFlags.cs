/*
 * Combinable bit flags for a skill, each named option on its own bit.
 */
namespace vBot.Skills.Components
{
    using System;

    [Flags]
    internal enum SkillFlags
    {
        /// <summary>
        /// HasFlag(None) is always true, so check for no flags by comparing with None.
        /// </summary>
        None = 0,

        Queued = 1 << 0,

        Chained = 1 << 1,

        Guarded = 1 << 2,

        Persistent = 1 << 3,

        Enabled = 1 << 4,

        Update = 1 << 5,

        Refresh = 1 << 6,

        Check = 1 << 7,
    }
}
