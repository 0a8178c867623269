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
    /// Empty or whitespace input gives an empty list, never null. Reads what Serialize writes:
    /// entries joined by its separator, fields name:flag:quantity; entries with fewer fields are skipped.
    /// </summary>
    public static List<StoredItem> ParseItems(string data)
    {
        if (string.IsNullOrWhiteSpace(data))
            return new List<StoredItem>();
        var list = new List<StoredItem>();
        string[] entries = data.Split(new[] { Strings.Get(9436) }, StringSplitOptions.RemoveEmptyEntries);
        for (int index = 0; index < entries.Length; index++)
        {
            string[] parts = entries[index].Split(':');
            if (parts.Length >= 3)
            {
                var item = new StoredItem();
                item.Name = parts[0];
                item.IsActive = parts[1] == "1";
                // An unparsable quantity becomes 0 instead of throwing.
                item.Quantity = int.TryParse(parts[2], out int result) ? result : 0;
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
