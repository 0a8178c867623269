namespace vBot.Core.Client.ReferenceObjects;

// One-line helpers RefObjItem calls under made-up names; each forwards to the member it stands for.

internal static class SingletonHolder2413 { internal static bool aequ(RefObjItem item, ReferenceParser parser) => item.LoadCommon(parser); }
internal static class SingletonHolder2433 { internal static bool aeqy(ReferenceParser parser, int field, ref string value) => parser.Read(field, out value); }
internal static class UShortFieldReader { internal static bool aepw(ReferenceParser parser, int field, ref ushort value) => parser.Read(field, out value); }
internal static class ByteFieldReader { internal static bool aepo(ReferenceParser parser, int field, ref byte value) => parser.Read(field, out value); }
internal static class ShortFieldReader { internal static bool aeqw(ReferenceParser parser, int field, ref short value) => parser.Read(field, out value); }
internal static class IntFieldReader { internal static bool aepk(ReferenceParser parser, int field, ref int value) => parser.Read(field, out value); }

internal static class CodeNameComparer { internal static bool swc(string a, string b) => string.Equals(a, b); }
internal static class StringEmptyChecker { internal static bool nqk(string value) => string.IsNullOrEmpty(value); }
internal static class StringChecks { internal static bool nui(string value) => string.IsNullOrEmpty(value); }
internal static class StringChecker { internal static int nzi(string value) => value?.Length ?? 0; }
internal static class StringReplacer { internal static string nzk(string value, int start) => value.Substring(start); }
internal static class RadiusParser { internal static bool nzm(string text, ref int value) => int.TryParse(text, out value); }
internal static class StringFormatter { internal static string nti(string a, string b, string c, string d) => string.Concat(a, b, c, d); }
internal static class ClientLocale { internal static ReferenceManager ont() => ReferenceManager.ReferenceManagerInstance; }
internal static class StringTable { internal static string zmh(ReferenceManager references, string key) => references?.GetTranslation(key) ?? key; }
