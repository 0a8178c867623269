using vBot.Core.Client.ReferenceObjects;

namespace vBot.Core.Objects;

// What the Skills view asks of a character.
public partial class Player
{
    public static uint GetCharacterId(Player player) => player?.UniqueId ?? 0;

    public static ObjectCountry GetVocation(Player player) => player?.Race ?? default;
}
