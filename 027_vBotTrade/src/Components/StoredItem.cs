using System;
using System.Collections.Generic;
using System.Linq;

namespace vBot.Trade.Components;

internal sealed class StoredItem
{
    private string name = "";
    private bool isActive;
    private int quantity;

    public string Name
    {
        get => name;
        set => name = value;
    }

    public bool IsActive
    {
        get => isActive;
        set => isActive = value;
    }

    public int Quantity
    {
        get => quantity;
        set => quantity = value;
    }

    public bool IsValid => IsActive;

    public string CodeName => Name;

    public int Amount => Quantity;

    /// <summary>
    /// Empty or whitespace input gives an empty list, never null. Entries with fewer than
    /// Constants.Get(8) fields are skipped.
    /// </summary>
    public static List<StoredItem> ParseItems(string data)
    {
        if (string.IsNullOrWhiteSpace(data))
            return new List<StoredItem>();
        var list = new List<StoredItem>();
        string[] entries = data.Split((char)Constants.Get(48), (StringSplitOptions)Constants.Get(2));
        for (int index = Constants.Get(0); index < entries.Length; index += Constants.Get(2))
        {
            string[] parts = entries[index].Split((char)Constants.Get(20), (StringSplitOptions)Constants.Get(0));
            if (parts.Length >= Constants.Get(8))
            {
                var item = new StoredItem();
                item.Name = parts[Constants.Get(0)];
                item.IsActive = parts[Constants.Get(2)] == Strings.Get(10276);
                // An unparsable quantity becomes Constants.Get(0) instead of throwing.
                item.Quantity = int.TryParse(parts[Constants.Get(1)], out int result) ? result : Constants.Get(0);
                list.Add(item);
            }
        }

        return list;
    }

    /// <summary>
    /// A null or empty list is written as "", which ParseItems turns back into an empty list. Each
    /// item is written as name, 1 or 0 for the flag, and quantity, separated by colons.
    /// </summary>
    public static string Serialize(List<StoredItem> data)
    {
        if (data == null || data.Count == 0)
            return "";

        return string.Join(Strings.Get(9436), data.Select(item => $"{item.Name}:{(item.IsActive ? "1" : "0")}:{item.Quantity}"));
    }
}
