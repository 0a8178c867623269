namespace vBot.Core.Client.ReferenceObjects;

// One-line helpers RefObjItem calls under made-up names; each forwards to the member it stands for.

internal static class StringTable { internal static string zmh(ReferenceManager references, string key) => references?.GetTranslation(key) ?? key; }
