namespace vBot.NavMeshApi.NavGraph;

/// <summary>
/// IEEE 754 half-precision value as the V2 graph files store it (net48 has no System.Half); read
/// only, converted to float.
/// </summary>
internal readonly struct Half
{
    private readonly ushort _bits;

    public static explicit operator float(Half value)
    {
        int sign = (value._bits >> 15) & 1;
        int exponent = (value._bits >> 10) & 0x1F;
        int mantissa = value._bits & 0x3FF;
        float magnitude = exponent switch
        {
            0 => mantissa * (1f / (1 << 24)),
            0x1F => mantissa == 0 ? float.PositiveInfinity : float.NaN,
            _ => (1f + mantissa / 1024f) * (float)Math.Pow(2, exponent - 15)
        };
        return sign == 1 ? -magnitude : magnitude;
    }
}
