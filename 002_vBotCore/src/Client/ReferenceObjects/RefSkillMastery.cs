/*
 * Loads a skill mastery reference row keyed by its ID, reading the ID, name code, description and
 * icon columns in order. It resolves the display name through the game's name table when Name is
 * read.
 */
using System.Runtime.CompilerServices;
using vBot.Core.Broker.Pipeline;
using vBot.Core.Broker.Pipeline.Elements;
using vBot.Core.Objects;
using vBot.Core.Scheduling;
using vBot.Core.Utilities;
using vBot.Core.Utilities.Extensions;

namespace vBot.Core.Client.ReferenceObjects;

public class RefSkillMastery : IKeyedLoadable<uint>
{
    public uint ID;
    public string NameCode;
    public string DescriptionID;
    public string Icon;

    public bool Load(ReferenceParser parser)
    {
        parser.Read(ReferenceObjectFields.SkillMastery.ID, out ID);

        // At SERVER_LEVEL 10 or above, Next still consumes the name-code column so the later
        // fields stay aligned, but NameCode is left unassigned.
        if (Config.Get<byte>("SERVER_LEVEL") >= 10)
            parser.Next();
        else parser.Read(ReferenceObjectFields.SkillMastery.NameCode, out NameCode);

        parser.Read(ReferenceObjectFields.SkillMastery.DescriptionID, out DescriptionID);
        parser.ReadOrEnd(ReferenceObjectFields.SkillMastery.Icon, out Icon);
        return true;
    }

    /// <summary>
    /// Looked up again on each access rather than stored at load time.
    /// </summary>
    public string Name => Game.Ref.Names.GetString(NameCode);

    public uint PrimaryKey => ID;
}
