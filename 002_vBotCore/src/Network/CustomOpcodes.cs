/*
 * Holds three client opcodes with built-in defaults, which Initialize may replace with hexadecimal
 * values read from language strings. Each opcode is resolved at most once, because its set flag
 * stops later calls from reading the string again. When TypeForm._LARGE_OPCODES_ is true, Trade
 * and Teleport return their built-in values whatever was resolved, while Select always returns the
 * resolved value.
 */
using System;
using System.Windows.Forms;

namespace vBot.Core.Network;

public static class CustomOpcodes
{
    private const ushort OriginalSelect = 28741;
    private const ushort OriginalTrade = 28724;
    private const ushort OriginalTeleport = 28762;

    private static ushort _select = OriginalSelect;
    private static ushort _trade = OriginalTrade;
    private static ushort _teleport = OriginalTeleport;
    private static bool _selectSet;
    private static bool _tradeSet;
    private static bool _teleportSet;

    public static ushort Select =>
        _select;

    public static ushort Trade =>
        TypeForm._LARGE_OPCODES_ ? OriginalTrade : _trade;

    public static ushort Teleport =>
        TypeForm._LARGE_OPCODES_ ? OriginalTeleport : _teleport;

    public static void Initialize()
    {
        TryResolve("CLIENT_OPCODE_SELECT", ref _select, ref _selectSet);
        TryResolve("CLIENT_OPCODE_PLAYERTELEPORT", ref _teleport, ref _teleportSet);
        TryResolve("CLIENT_OPCODE_TRADE", ref _trade, ref _tradeSet);
    }

    private static void TryResolve(string key, ref ushort value, ref bool wasSet)
    {
        // Once a value has parsed, repeated Initialize calls keep it.
        if (wasSet)
            return;

        try
        {
            var raw = Lang.GetString(key);

            if (!string.IsNullOrWhiteSpace(raw))
            {
                // Parsed as base 16, so "7045" gives 28741; text that is not hex or exceeds 0xFFFF
                // throws, leaving the default in place and the flag false.
                value = Convert.ToUInt16(raw, 16);
                wasSet = true;
            }
        }
        catch
        {
            // If parsing fails, keep the current defaults.
        }
    }
}
