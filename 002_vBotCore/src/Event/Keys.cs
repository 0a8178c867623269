namespace vBot.Core.Event;

/// <summary>Event names EventManager treats specially.</summary>
internal static class Keys
{
    /// <summary>The character-load event, whose handlers' times are traced.</summary>
    public const string OnLoad = "OnLoadCharacter";
}
