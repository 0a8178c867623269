// Stand-ins for the hidden tables and helpers this library calls. Their values are not known and
// are not decoded: a number table hands back the id as that number type, a string table the id as
// text; the helpers do what their call sites show (format, append, finish, name the mesh parts).
using System.Runtime.CompilerServices;
using vBot.NavMeshApi;

internal static class ConstantProvider
{
    public static int cdv(int id) => id;

    public static float cdx(int id) => id;
}

internal static class StringTable
{
    public static string cdp(int id) => id.ToString();
}

internal static class InterpolationAppender
{
    public static void clw(ref DefaultInterpolatedStringHandler handler, string value) => handler.AppendLiteral(value);
}

internal static class InterpolationFinisher
{
    public static string cmc(ref DefaultInterpolatedStringHandler handler) => handler.ToStringAndClear();
}

internal static class db
{
    public static string clu(IFormatProvider? provider, string format, object?[] args) => string.Format(provider, format, args);
}

internal static class dd
{
    public static NavMeshType cly(NavMesh mesh) => mesh.Type;
}

internal static class de
{
    public static RID cma(NavMesh mesh) => mesh.Region;
}

internal static class Logger
{
    public static void Log(string message) => System.Diagnostics.Trace.WriteLine(message);
}
