// Stand-in for a hidden string table: the real texts are not in the checkout, so each entry is
// returned as its own name (DeobfStrings.pr11 gives "pr11").
namespace vBot.Core.Protocol.Shared;

/// <summary>
/// Every member is a const string, so its text is copied into each caller when that caller is
/// built. Changing a value therefore means rebuilding the callers too. The class holds no other
/// state and needs no initialization.
/// </summary>
public static class DeobfStrings
{
    public const string pr11 = "pr11";
    public const string pr12 = "pr12";
    public const string pr13 = "pr13";
    public const string pr14 = "pr14";
    public const string pr15 = "pr15";
    public const string pr16 = "pr16";
    public const string pr17 = "pr17";
    public const string pr18 = "pr18";
    public const string pr19 = "pr19";
    public const string pr20 = "pr20";
    public const string pr21 = "pr21";
    public const string pr22 = "pr22";
    public const string pr23 = "pr23";
    public const string pr24 = "pr24";
    public const string pr25 = "pr25";
    public const string pr26 = "pr26";
    public const string pr27 = "pr27";
    public const string pr29 = "pr29";
    public const string pr30 = "pr30";
    public const string pr31 = "pr31";
    public const string pr32 = "pr32";
    public const string pr33 = "pr33";
    public const string pr34 = "pr34";
    public const string pr35 = "pr35";
    public const string pr36 = "pr36";
    public const string pr37 = "pr37";
    public const string pr38 = "pr38";
    public const string pr39 = "pr39";
    public const string pr40 = "pr40";
    public const string pr41 = "pr41";
    public const string pr42 = "pr42";
    public const string pr43 = "pr43";
    public const string pr44 = "pr44";
}
