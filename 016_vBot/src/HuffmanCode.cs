#pragma warning disable CS0675

/// <summary>
/// One symbol's code: fin holds the code value (most significant bit first) and fio its length in bits.
/// </summary>
internal struct HuffmanCode
{
  internal int fin;
  internal int fio;
}
