/*
 * Builds the Deflate constant tables and the Huffman helpers that use them. The static constructor
 * fills the length, distance and code-length-order tables, then turns the fixed codes into one
 * shared TreePair. Other codes move from frequencies to lengths (BuildLengthsLimited,
 * BuildLengthsMax15), then to canonical bits (CreateCodes), then to trees (BuildTreePair,
 * BuildTree). Further helpers map lengths and distances to symbols plus extra bits, price symbol
 * counts under the fixed codes, and run-length encode code lengths.
 */
using System;

#pragma warning disable CS0675

internal sealed class DeflateTables
{
  /// <summary>
  /// Fixed codes indexed by symbol: fin receives the code bits and fio the bit count.
  /// </summary>
  internal static HuffmanCode[] FixedLiteralCodes;
  internal static HuffmanCode[] FixedDistanceCodes;
  internal static TreePair FixedTrees;

  /// <summary>
  /// Order in which the 19 code-length-alphabet lengths appear in a dynamic block header.
  /// </summary>
  internal static readonly int[] CodeLengthOrder;
  /// <summary>
  /// Parallel arrays indexed by length symbol minus 257; LengthBase must stay ascending for the
  /// binary search in GetLengthSymbol.
  /// </summary>
  internal static readonly int[] LengthBase;
  internal static readonly int[] LengthExtraBits;
  internal static readonly int[] DistanceBase;
  internal static readonly int[] DistanceExtraBits;
  static DeflateTables()
  {
    int i;
    int extraBits;
    DeflateTables.CodeLengthOrder = new int[] {
      16,
      17,
      18,
      0,
      8,
      7,
      9,
      6,
      10,
      5,
      11,
      4,
      12,
      3,
      13,
      2,
      14,
      1,
      15
    };
    DeflateTables.LengthBase = new int[]
    {
      3,
      4,
      5,
      6,
      7,
      8,
      9,
      10,
      11,
      13,
      15,
      17,
      19,
      23,
      27,
      31,
      35,
      43,
      51,
      59,
      67,
      83,
      99,
      115,
      131,
      163,
      195,
      227,
      258,
    };
    DeflateTables.LengthExtraBits = new int[]
    {
      0,
      0,
      0,
      0,
      0,
      0,
      0,
      0,
      1,
      1,
      1,
      1,
      2,
      2,
      2,
      2,
      3,
      3,
      3,
      3,
      4,
      4,
      4,
      4,
      5,
      5,
      5,
      5,
      0,
    };
    DeflateTables.DistanceBase = new int[] {
      1,
      2,
      3,
      4,
      5,
      7,
      9,
      13,
      17,
      25,
      33,
      49,
      65,
      97,
      129,
      193,
      257,
      385,
      513,
      769,
      1025,
      1537,
      2049,
      3073,
      4097,
      6145,
      8193,
      12289,
      16385,
      24577
    };
    // Indices 0 to 3 stay 0; each even index from 4 adds one bit, so 4 and 5 get 1 and 28 and 29
    // get 13.
    DeflateTables.DistanceExtraBits = new int[30];
    extraBits = 0;
    for (i = 4; i < 30; i++)
    {
      if (i % 2 == 0)
      {
        extraBits++;
      }
      DistanceExtraBits[i] = extraBits;
    }
    // Symbols 0 to 143 get 8-bit codes from 48, 144 to 255 get 9-bit codes from 400, 256 to 279
    // get 7-bit codes from 0, and 280 to 287 get 8-bit codes from 192.
    DeflateTables.FixedLiteralCodes = new HuffmanCode[288];
    i = 0;
    do
    {
      DeflateTables.FixedLiteralCodes[i].fin = 48 + i;
      DeflateTables.FixedLiteralCodes[i].fio = 8;
      i++;
    }
    while (i <= 143);
    i = 144;
    do
    {
      DeflateTables.FixedLiteralCodes[i].fin = 400 + i - 144;
      DeflateTables.FixedLiteralCodes[i].fio = 9;
      i++;
    }
    while (i <= 255);
    i = 256;
    do
    {
      DeflateTables.FixedLiteralCodes[i].fin = i - 256;
      DeflateTables.FixedLiteralCodes[i].fio = 7;
      i++;
    }
    while (i <= 279);
    i = 280;
    do
    {
      DeflateTables.FixedLiteralCodes[i].fin = 192 + i - 280;
      DeflateTables.FixedLiteralCodes[i].fio = 8;
      i++;
    }
    while (i <= 287);
    // Every distance symbol gets the 5-bit code equal to its index.
    DeflateTables.FixedDistanceCodes = new HuffmanCode[32];
    i = 0;
    do
    {
      DeflateTables.FixedDistanceCodes[i].fin = i;
      DeflateTables.FixedDistanceCodes[i].fio = 5;
      i++;
    }
    while (i <= 31);
    DeflateTables.FixedTrees = DeflateTables.BuildTreePair(DeflateTables.FixedLiteralCodes, DeflateTables.FixedDistanceCodes);
  }
  /// <summary>
  /// counts must not be longer than weights.
  /// </summary>
  internal static int WeightedSum(int[] counts, int[] weights)
  {
    int i;
    int sum = 0;
    for (i = 0; i < counts.Length; i++)
    {
      sum += counts[i] * weights[i];
    }
    return sum;
  }
  /// <summary>
  /// Bits needed to code these symbol counts with the fixed codes, extra bits excluded; at most 288
  /// literal and 32 distance counts fit.
  /// </summary>
  internal static int TotalCost(int[] literalCounts, int[] distanceCounts)
  {
    int i, j;
    int sum = 0;
    for (i = 0; i < literalCounts.Length; i++)
    {
      sum += literalCounts[i] * DeflateTables.FixedLiteralCodes[i].fio;
    }
    for (j = 0; j < distanceCounts.Length; j++)
    {
      sum += distanceCounts[j] * DeflateTables.FixedDistanceCodes[j].fio;
    }
    return sum;
  }
  internal static HuffmanCode[] CreateCodes(int[] lengths)
  {
    int i;
    HuffmanCode[] codes = new HuffmanCode[lengths.Length];
    for (i = 0; i < lengths.Length; i++)
    {
      codes[i].fio = lengths[i];
    }
    DeflateTables.AssignCanonicalCodes(codes);
    return codes;
  }
  /// <summary>
  /// Counts codes per length, derives the first code of each length, then numbers equal-length
  /// symbols in index order; zero lengths get no code. Lengths 2,1,3,3 give first codes 0, 2, 6, so
  /// the symbols get 2, 0, 6, 7. codes[0] is read first, so the array must not be empty.
  /// </summary>
  internal static void AssignCanonicalCodes(HuffmanCode[] codes)
  {
    var code = 0;
    int i, j, maxLength = codes[0].fio;
    for (i = 1; i < codes.Length; i++)
    {
      if (maxLength < codes[i].fio)
      {
        maxLength = codes[i].fio;
      }
    }
    var lengthCounts = new int[maxLength + 1];
    for (j = 0; j < codes.Length; j++)
    {
      lengthCounts[codes[j].fio]++;
    }
    var nextCodes = new int[maxLength + 1];
    lengthCounts[0] = 0;
    for (var bits = 1; bits <= maxLength; bits++)
    {
      code = (code + lengthCounts[bits - 1]) << 1;
      nextCodes[bits] = code;
    }
    for (var k = 0; k < codes.Length; k++)
    {
      int length = codes[k].fio;
      if (length != 0)
      {
        codes[k].fin = nextCodes[length];
        nextCodes[length]++;
      }
    }
  }
  internal static TreePair BuildTreePair(HuffmanCode[] literalCodes, HuffmanCode[] distanceCodes)
  {
    var pair = new TreePair();
    pair.LiteralTree = DeflateTables.BuildTree(literalCodes);
    pair.DistanceTree = DeflateTables.BuildTree(distanceCodes);
    return pair;
  }
  /// <summary>
  /// Only symbols with a nonzero length enter; the array index becomes the leaf Symbol.
  /// </summary>
  internal static HuffmanTree BuildTree(HuffmanCode[] codes)
  {
    int count = 0;
    DeflateTables.SortEntry entry;
    DeflateTables.SortEntry[] entries = new DeflateTables.SortEntry[codes.Length];
    for (int i = 0; i < codes.Length; i++)
    {
      if (codes[i].fio > 0)
      {
        entry = new DeflateTables.SortEntry();
        entry.Node = codes[i];
        entry.Index = (ushort)i;
        entries[count++] = entry;
      }
    }
    return DeflateTables.BuildSubtree(entries, count, 0, 0);
  }
  /// <summary>
  /// Partitions entries by their bit at this depth, counted from the most significant end: 0 goes
  /// Left and 1 goes Right, each with that bit appended to prefix. A node becomes a leaf with no
  /// children when an entry's length equals depth and its code equals prefix.
  /// </summary>
  private static HuffmanTree BuildSubtree(DeflateTables.SortEntry[] entries, int count, int prefix, int depth)
  {
    DeflateTables.SortEntry[] zeroEntries = new DeflateTables.SortEntry[count];
    DeflateTables.SortEntry[] oneEntries = new DeflateTables.SortEntry[count];
    int oneCount, zeroCount;
    DeflateTables.SortEntry entry;
    HuffmanTree tree = new HuffmanTree();
    tree.IsLeaf = false;
    oneCount = zeroCount = 0;
    for (int i = 0; i < count; i++)
    {
      entry = entries[i];
      if (entry.Node.fio == depth && entry.Node.fin == prefix)
      {
        tree.IsLeaf = true;
        tree.Symbol = entry.Index;
      }
      else if (((entry.Node.fin >> entry.Node.fio - depth - 1) & 1) != 0)
      {
        oneEntries[oneCount++] = entry;
      }
      else
      {
        zeroEntries[zeroCount++] = entry;
      }
    }
    if (!tree.IsLeaf)
    {
      if (zeroCount > 0)
      {
        tree.Left = DeflateTables.BuildSubtree(zeroEntries, zeroCount, prefix << 1, depth + 1);
      }
      if (oneCount > 0)
      {
        tree.Right = DeflateTables.BuildSubtree(oneEntries, oneCount, prefix << 1 | 1, depth + 1);
      }
    }
    return tree;
  }
  /// <summary>
  /// symbol must be 257 to 285.
  /// </summary>
  internal static void GetLengthBaseAndExtra(int symbol, out int baseLength, out int extraBits)
  {
    baseLength = DeflateTables.LengthBase[symbol - 257];
    extraBits = DeflateTables.LengthExtraBits[symbol - 257];
  }
  /// <summary>
  /// A BinarySearch miss returns the complement of the next larger index, so ~index - 1 is the
  /// largest base not above length. Length 20 gives index 12, symbol 269, extraValue 1 and 2 extra
  /// bits.
  /// </summary>
  internal static void GetLengthSymbol(int length, out int symbol, out int extraValue, out int extraBits)
  {
    int index = Array.BinarySearch<int>(DeflateTables.LengthBase, length);
    if (index < 0)
    {
      index = ~index - 1;
    }
    symbol = index + 257;
    extraValue = length - DeflateTables.LengthBase[index];
    extraBits = DeflateTables.LengthExtraBits[index];
  }
  /// <summary>
  /// Distance 100 lies between bases 97 and 129, giving symbol 13, extraValue 3 and 5 extra bits.
  /// </summary>
  internal static void GetDistanceSymbol(int distance, out int symbol, out int extraValue, out int extraBits)
  {
    int index = Array.BinarySearch<int>(DeflateTables.DistanceBase, distance);
    if (index < 0)
    {
      index = ~index - 1;
    }
    symbol = index;
    extraValue = distance - DeflateTables.DistanceBase[index];
    extraBits = DeflateTables.DistanceExtraBits[index];
  }
  internal static int[] BuildLengthsLimited(int[] frequencies, int maxLength)
  {
    return DeflateTables.LengthBuilder.ComputeCodeLengths(frequencies, maxLength);
  }
  internal static int[] BuildLengthsMax15(int[] frequencies)
  {
    return DeflateTables.LengthBuilder.ComputeCodeLengths(frequencies, 15);
  }
  /// <summary>
  /// Extra bits after code-length symbols 16, 17 and 18.
  /// </summary>
  internal static int GetRepeatCodeBits(int code)
  {
    switch (code)
    {
      case 16:
        return 2;
      case 17:
        return 3;
      case 18:
        return 7;
      default:
        return 0;
    }
  }
  /// <summary>
  /// Each repeat symbol is followed by its extra value as a separate entry. Zero runs stop at 138:
  /// one or two zeros stay plain, 3 to 10 become 17 with run minus 3, and longer runs become 18
  /// with run minus 11. A nonzero length is written once, and 3 to 6 following copies become 16
  /// with copies minus 3, so 5,5,5,5,5 gives 5, 16, 1.
  /// </summary>
  internal static int[] RunLengthEncode(int[] lengths, int offset, int count)
  {
    IntList result = new IntList();
    var position = 0;
    while (position < count)
    {
      if (lengths[offset + position] == 0)
      {
        var zeros = 0;
        do
        {
          zeros++;
        }
        while (position + zeros < count && zeros < 138 && lengths[offset + position + zeros] == 0);
        if (zeros < 3)
        {
          if (zeros >= 1)
          {
            result.Add(0);
          }
          if (zeros >= 2)
          {
            result.Add(0);
          }
        }
        else if (zeros < 11)
        {
          result.Add(17);
          result.Add(zeros - 3);
        }
        else
        {
          result.Add(18);
          result.Add(zeros - 11);
        }
        position += zeros;
      }
      else
      {
        var value = lengths[offset + position++];
        result.Add(value);
        var repeats = 0;
        while (position + repeats < count && repeats < 6 && lengths[offset + position + repeats] == value)
        {
          repeats++;
        }
        if (repeats >= 3)
        {
          result.Add(16);
          result.Add(repeats - 3);
          position += repeats;
        }
      }
    }
    return result.ToArray();
  }
  private sealed class LengthBuilder
  {
    /// <summary>
    /// Sorts a copy of frequencies together with their indices, drops zeros, and writes the lengths
    /// back to their original positions, leaving 0 for unused symbols; a lone used symbol gets
    /// length 1.
    /// </summary>
    internal static int[] ComputeCodeLengths(int[] frequencies, int maxLength)
    {
      int i, firstUsed, j;
      int[] indices = new int[frequencies.Length];
      for (i = 0; i < indices.Length; i++)
      {
        indices[i] = i;
      }
      var sorted = new int[frequencies.Length];
      Array.Copy(frequencies, sorted, frequencies.Length);
      Array.Sort<int, int>(sorted, indices);
      firstUsed = 0;
      while (firstUsed < sorted.Length)
      {
        if (sorted[firstUsed] != 0)
        {
          break;
        }
        else
        {
          firstUsed++;
        }
      }
      var used = new int[sorted.Length - firstUsed];
      Array.Copy(sorted, firstUsed, used, 0, used.Length);
      int[] lengths;
      if (used.Length == 0)
      {
        lengths = new int[0];
      }
      else if (used.Length == 1)
      {
        lengths = new int[] { 1 };
      }
      else
      {
        lengths = PackageMerge(used, maxLength);
      }
      int[] result = new int[frequencies.Length];
      for (j = 0; j < lengths.Length; j++)
      {
        result[indices[j + firstUsed]] = lengths[j];
      }
      return result;
    }
    /// <summary>
    /// Each level merges pair sums from the level below with the original ascending weights;
    /// scanning from the top, every selected original weight adds one to its symbol's length.
    /// Weights 1,1,2 with maxLength 2 give levels [1,1,2] and [1,1,2,2] and lengths 2, 2, 1.
    /// </summary>
    private static int[] PackageMerge(int[] weights, int maxLength)
    {
      int i;
      int[][] levels = new int[maxLength][];
      int[] packages = new int[weights.Length / 2];
      int count = weights.Length;
      levels[0] = weights;
      for (i = 0; i < packages.Length; i++)
      {
        packages[i] = weights[i * 2] + weights[i * 2 + 1];
      }
      for (var level = 1; level < maxLength; level++)
      {
        var merged = DeflateTables.LengthBuilder.Merge(packages, weights);
        levels[level] = merged;
        packages = new int[merged.Length / 2];
        for (var j = 0; j < packages.Length; j++)
        {
          packages[j] = merged[j * 2] + merged[j * 2 + 1];
        }
      }
      var lengths = new int[count];
      var active = count - 1;
      var current = maxLength - 1;
      while (current >= 0)
      {
        var items = levels[current];
        int k, packageCount = 0, symbol = 0;
        // Only the first 2 * active items are selected; those not matched to the next weight are
        // packages, and their count sets how many pairs the level below yields.
        for (k = 0; k < active * 2; k++)
        {
          if (symbol < weights.Length && weights[symbol] == items[k])
          {
            lengths[symbol]++;
            symbol++;
            continue;
          }
          packageCount++;
        }
        active = packageCount;
        current--;
      }
      return lengths;
    }
    /// <summary>
    /// On ties the element of second comes first, so an original weight precedes an equal package,
    /// as the matching scan expects.
    /// </summary>
    private static int[] Merge(int[] first, int[] second)
    {
      int i, j, k;
      int[] result = new int[first.Length + second.Length];
      k = 0;
      i = 0;
      j = 0;
      while (i < first.Length && j < second.Length)
      {
        if (first[i] < second[j])
        {
          result[k++] = first[i++];
          continue;
        }
        result[k++] = second[j++];
      }
      while (i < first.Length)
      {
        result[k++] = first[i++];
      }
      while (j < second.Length)
      {
        result[k++] = second[j++];
      }
      return result;
    }
  }
  /// <summary>
  /// Carries a code and its symbol index through BuildSubtree.
  /// </summary>
  private struct SortEntry
  {
    internal HuffmanCode Node;
    internal ushort Index;
  }
}
