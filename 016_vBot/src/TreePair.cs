/*
 * Pairs the literal/length and distance decoding trees built by BuildTreePair.
 */
#pragma warning disable CS0675

internal sealed class TreePair
{
  internal HuffmanTree LiteralTree;
  internal HuffmanTree DistanceTree;
}
