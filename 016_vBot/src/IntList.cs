/*
 * Growable int list that collects the output of RunLengthEncode. Add doubles the array when it is
 * full, starting at 16 slots, and returns the new item's index; ToArray copies exactly Count items
 * into a new array.
 */
#pragma warning disable CS0675

internal class IntList
{
  private int[] items;
  private int count;
  public int Count { get { return count; } }
  public int this[int index] { get { return items[index]; } }

  public IntList()
  {
    items = new int[16];
  }
  public int Add(int value)
  {
    if (count == items.Length)
    {
      int i;
      int[] grown = new int[count * 2];
      for (i = 0; i < count; i++)
      {
        grown[i] = items[i];
      }
      items = grown;
    }

    items[count] = value;
    return count++;
  }
  public int[] ToArray()
  {
    int[] result = new int[count];
    int i;
    for (i = 0; i < count; i++)
    {
      result[i] = items[i];
    }
    return result;
  }
}
