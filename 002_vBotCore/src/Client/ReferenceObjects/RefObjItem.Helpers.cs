namespace vBot.Core.Client.ReferenceObjects;

// One-line helpers RefObjItem calls under made-up names; each forwards to the member it stands for.


internal static class CodeNameComparer { internal static bool swc(string a, string b) => string.Equals(a, b); }
internal static class StringEmptyChecker { internal static bool nqk(string value) => string.IsNullOrEmpty(value); }
internal static class StringChecks { internal static bool nui(string value) => string.IsNullOrEmpty(value); }
internal static class StringChecker { internal static int nzi(string value) => value?.Length ?? 0; }
internal static class StringReplacer { internal static string nzk(string value, int start) => value.Substring(start); }
internal static class RadiusParser { internal static bool nzm(string text, ref int value) => int.TryParse(text, out value); }
internal static class StringFormatter { internal static string nti(string a, string b, string c, string d) => string.Concat(a, b, c, d); }
internal static class ClientLocale { internal static ReferenceManager ont() => ReferenceManager.ReferenceManagerInstance; }
internal static class StringTable { internal static string zmh(ReferenceManager references, string key) => references?.GetTranslation(key) ?? key; }
