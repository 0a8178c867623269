/*
 * Node of a binary decoding tree: Left follows bit 0, Right follows bit 1.
 */
#pragma warning disable CS0675

internal sealed class HuffmanTree
{
  internal bool IsLeaf;
  internal ushort Symbol;
  internal HuffmanTree Left;
  internal HuffmanTree Right;
}
