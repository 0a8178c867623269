namespace vBot.Alchemy.Views;

public partial class ManufactureView
{
    /// <summary>Puts the materials the queue still needs (name, needed, available) on the clipboard.</summary>
    private void CopyShoppingList()
    {
        UpdateMaterialRequirements();
        var lines = lvwMaterials.Items.Cast<ListViewItem>().Select(row => string.Join("\t", row.SubItems.Cast<ListViewItem.ListViewSubItem>().Take(3).Select(s => s.Text)));
        var text = string.Join(Environment.NewLine, lines);
        if (text.Length > 0)
            Clipboard.SetText(text);
    }
}
