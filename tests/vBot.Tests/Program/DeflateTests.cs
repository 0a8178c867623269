/*
 * Tests the internal DeflateTables type of the program's assembly, reached by reflection, against
 * the deflate format of RFC 1951. CreateCodes builds canonical Huffman codes from code lengths,
 * FixedLiteralCodes and FixedDistanceCodes hold the fixed-block codes, and FixedTrees decodes
 * them. Each code entry is read through Code from its private fin and fio fields. The tests
 * compare built codes with the tables, hand-encode a fixed block that .NET's DeflateStream must
 * inflate, and walk the decoding tree.
 */
using System.IO.Compression;
using System.Reflection;
using Xunit;

namespace vBot.Tests.Program;

/// <summary>The program's Deflate helper (internal, reached by reflection) against the deflate format.</summary>
public class DeflateTests
{
    static readonly Type Tables = typeof(vBot.Views.Main).Assembly.GetType("DeflateTables")!;

    static object Call(string name, params object[] args) => Tables.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, args)!;

    /// <summary>
    /// Returns fin as the code and fio as its bit length.
    /// </summary>
    static (int Code, int Length) Code(Array codes, int i)
    {
        object c = codes.GetValue(i)!;
        return ((int)c.GetType().GetField("fin", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(c)!,
                (int)c.GetType().GetField("fio", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(c)!);
    }

    [Fact]
    public void CanonicalCodesFollowTheLengthsAsRfc1951Shows()
    {
        // RFC 1951 3.2.2: lengths (3,3,3,3,3,2,4,4) give 010 011 100 101 110 00 1110 1111.
        Array codes = (Array)Call("CreateCodes", new[] { 3, 3, 3, 3, 3, 2, 4, 4 });
        // Counting the lengths gives one 2-bit, five 3-bit and two 4-bit codes. The first code of
        // each length is 0, then (0+1)<<1 = 2, then (2+5)<<1 = 14, and codes within a length are
        // handed out in symbol order.
        Assert.Equal(new[] { 2, 3, 4, 5, 6, 0, 14, 15 }, Enumerable.Range(0, 8).Select(i => Code(codes, i).Code));

        // The fixed literal/length table is the canonical code of lengths 8 x144, 9 x112, 7 x24, 8 x8.
        int[] fixedLengths = Enumerable.Repeat(8, 144).Concat(Enumerable.Repeat(9, 112)).Concat(Enumerable.Repeat(7, 24)).Concat(Enumerable.Repeat(8, 8)).ToArray();
        Array built = (Array)Call("CreateCodes", fixedLengths);
        Array table = (Array)Tables.GetField("FixedLiteralCodes", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null)!;
        // All 288 entries, symbols 0 to 287, must match the table in both code and length.
        Assert.All(Enumerable.Range(0, 288), i => Assert.Equal(Code(built, i), Code(table, i)));
    }

    [Fact]
    public void AFixedBlockWrittenWithTheTablesInflates()
    {
        Array literals = (Array)Tables.GetField("FixedLiteralCodes", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null)!;
        Array distances = (Array)Tables.GetField("FixedDistanceCodes", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null)!;
        var bits = new List<bool>();
        // Extra bits are written least significant bit first and Huffman codes most significant
        // bit first, which is how deflate packs them.
        void Extra(int value, int count) { for (int i = 0; i < count; i++) bits.Add(((value >> i) & 1) != 0); }
        void Huffman((int Code, int Length) c) { for (int i = c.Length - 1; i >= 0; i--) bits.Add(((c.Code >> i) & 1) != 0); }

        Extra(1, 1); Extra(1, 2); // last block, fixed codes
        foreach (char ch in "abc") Huffman(Code(literals, ch));
        // "abcabcabcab": a match of length 8 at distance 3.
        var args = new object[] { 8, 0, 0, 0 };
        // GetLengthSymbol fills its out parameters: args[1] is the length symbol, args[2] the
        // extra-bit value and args[3] the number of extra bits. For length 8 that is symbol 262
        // with no extra bits.
        Tables.GetMethod("GetLengthSymbol", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, args);
        Huffman(Code(literals, (int)args[1])); Extra((int)args[2], (int)args[3]);
        args = new object[] { 3, 0, 0, 0 };
        // Distance 3 is distance code 2, with no extra bits.
        Tables.GetMethod("GetDistanceSymbol", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, args);
        Huffman(Code(distances, (int)args[1])); Extra((int)args[2], (int)args[3]);
        // Symbol 256 ends the block.
        Huffman(Code(literals, 256));

        // The block is 46 bits: 3 header bits, three 8-bit literals, a 7-bit length code, a 5-bit
        // distance code and a 7-bit end code. That rounds up to 6 bytes with zero padding.
        byte[] data = new byte[(bits.Count + 7) / 8];
        // Bit i goes into bit i % 8 of byte i / 8, the order in which deflate reads.
        for (int i = 0; i < bits.Count; i++) if (bits[i]) data[i / 8] |= (byte)(1 << (i % 8));
        using var inflate = new StreamReader(new DeflateStream(new MemoryStream(data), CompressionMode.Decompress));
        Assert.Equal("abcabcabcab", inflate.ReadToEnd());
    }

    [Fact]
    public void FixedTreeDecodesEachCodeToItsSymbol()
    {
        object trees = Tables.GetField("FixedTrees", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null)!;
        object root = trees.GetType().GetField("LiteralTree", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(trees)!;
        Array literals = (Array)Tables.GetField("FixedLiteralCodes", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null)!;
        object Field(object node, string name) => node.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(node)!;
        // These are the symbols at both ends of each fixed length range: 0-143 (8 bits), 144-255
        // (9), 256-279 (7) and 280-287 (8).
        foreach (int symbol in new[] { 0, 143, 144, 255, 256, 279, 280, 287 })
        {
            var (code, length) = Code(literals, symbol);
            object node = root;
            // Starting at the root with the code's most significant bit, a 1 goes Right and a 0
            // goes Left. After length steps the node must be the leaf for that symbol.
            for (int i = length - 1; i >= 0; i--)
                node = Field(node, ((code >> i) & 1) != 0 ? "Right" : "Left");
            Assert.True((bool)Field(node, "IsLeaf"));
            Assert.Equal(symbol, (ushort)Field(node, "Symbol"));
        }
    }
}
