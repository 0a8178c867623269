/*
 * Holds one reference row that pairs a Link value with a SkillId, filled by reading those two
 * fields in order from a ReferenceParser.
 */
using System.Runtime.CompilerServices;
using vBot.Core.Broker.Pipeline;
using vBot.Core.Broker.Pipeline.Elements;
using vBot.Core.Objects;
using vBot.Core.Scheduling;
using vBot.Core.Utilities;
using vBot.Core.Utilities.Extensions;

namespace vBot.Core.Client.ReferenceObjects;

public class RefSkillByItemOptLevel : ILoadable
{
    public int Link;
    public uint SkillId;

    public bool Load(ReferenceParser parser)
    {
        parser.Read(ReferenceObjectFields.SkillByItemOptLevel.Link, out Link);
        parser.Read(ReferenceObjectFields.SkillByItemOptLevel.SkillID, out SkillId);
        // Returns true without checking the results of either Read, so Load never rejects a row.
        return true;
    }
}
