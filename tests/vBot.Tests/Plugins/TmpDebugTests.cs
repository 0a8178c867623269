using Items.Views;
using vBot.Core;
using vBot.Core.Client;
using Xunit;
namespace vBot.Tests.Plugins;
[Collection("Core statics")]
public class TmpDebugTests
{
    [Fact]
    public async Task Dbg()
    {
        GlobalConfig.Load(Path.Combine(Path.GetTempPath(), "dbg-settings.json"));
        ReferenceManager.Load(InventoryTests.FindSample());
        var view = new Main();
        view.categoryCombo.SelectedIndex = 4;
        try { await view.LoadItemsAsync(); } catch (Exception ex) { Assert.Fail(ex.ToString()); }
        Assert.Fail(string.Join(",", view.items.Select(i => i.CodeName)) + " refs=" + ReferenceManager.ReferenceManagerInstance?.GetRefItems().Count());
    }
}
