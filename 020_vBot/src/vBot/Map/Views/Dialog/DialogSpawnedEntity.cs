/*
 * Subclass of SpawnedEntity that adds no members beyond a parameterless constructor.
 */
using vBot.Core.Objects.Spawn;

namespace vBot.Map.Views.Dialog;

public class DialogSpawnedEntity : SpawnedEntity
{
    public DialogSpawnedEntity() { }
}
