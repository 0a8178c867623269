/*
 * Gives PartyBuffer two entry points that forward to its own reset and save steps, and defines the
 * party member the buffer serves, which is parsed from one text entry and written back in the same
 * form.
 */
namespace vBot.Default.Bundle.PartyBuffing
{
    /// <summary>A routine the botbase runs on each tick.</summary>
    internal abstract class BotRoutine
    {
    }

    internal partial class PartyBuffer : IWorker
    {
        internal void ResetRoutine() => ResetState();

        internal void SaveRoutine() => SaveMembers();
    }
}

namespace vBot.Default
{
    /// <summary>A party member the buffer serves, saved as "name:group:id,id,...;".</summary>
    internal class BuffingPartyMember
    {
        public string Name { get; set; }
        public string Group { get; set; }
        public List<uint> Buffs { get; set; } = new();

        public BuffingPartyMember(string entry)
        {
            var parts = entry.Split(':');
            Name = parts[0];
            Group = parts[1];
            // Takes the third field, drops trailing ';' and splits on commas with empty pieces
            // skipped, so "Ann:g1:10,20;" gives Name "Ann", Group "g1" and Buffs [10, 20]. An
            // entry with fewer than three ':' fields throws IndexOutOfRangeException, and a
            // non-numeric id throws FormatException.
            Buffs = parts[2].TrimEnd(';').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).ToList();
        }

        /// <summary>
        /// Writes the form the constructor reads back; an empty Buffs list gives "Ann:g1:;", which
        /// parses back to an empty list.
        /// </summary>
        public string Serialize() => $"{Name}:{Group}:{string.Join(",", Buffs)};";
    }
}
