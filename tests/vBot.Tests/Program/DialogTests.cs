/*
 * Builds the program's small dialogs without showing them modally, sets their private controls
 * through reflection and calls their click handlers directly, then checks the value each dialog
 * returns. Internal types such as ConfigListDialog and ServerEntry are reached through the program
 * assembly.
 */
using System.Reflection;
using vBot.Views.Dialog;
using Xunit;

namespace vBot.Tests.Program;

/// <summary>The program's small dialogs return what the user picked.</summary>
public class DialogTests
{
    static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(owner)!;

    /// <summary>
    /// Calls a handler with the dialog itself as sender and EventArgs.Empty as arguments.
    /// </summary>
    static void Click(object owner, string handler) =>
        owner.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(owner, new object[] { owner, EventArgs.Empty });

    [Fact]
    public void RewardPickerReturnsTheZeroBasedRowOrMinusOneOnCancel()
    {
        // The null name shows that rows are numbered 1 to 3 by position, whatever their names.
        using var picker = new RewardPickerDialog(new[] { "Sword", null!, "Shield" }, "Guard");
        picker.Show();
        ListView list = Field<ListView>(picker, "listRewards");
        Assert.Equal(new[] { "1", "2", "3" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
        Assert.Equal("Guard offers a choice. Select a reward:", Field<Label>(picker, "lblPrompt").Text);

        // Row 0 is deselected so that only the third row is selected when the OK handler reads the
        // choice. Its zero-based index is 2.
        list.Items[0].Selected = false;
        list.Items[2].Selected = true;
        Click(picker, "OkButton_Click");
        Assert.Equal(2, picker.SelectedIndex);
        Assert.Equal(DialogResult.OK, picker.DialogResult);

        // Cancel gives -1 even with no selection and no shown window.
        using var cancelled = new RewardPickerDialog(new[] { "Sword" }, "");
        Click(cancelled, "CancelButton_Click");
        Assert.Equal(-1, cancelled.SelectedIndex);
    }

    [Fact]
    public void ConfigListShowsLoadAndStateAndStartReturnsTheChosenName()
    {
        Assembly program = typeof(vBot.Views.Main).Assembly;
        Type entry = program.GetType("vBot.Views.Dialog.ServerListFetcher+ServerEntry")!;
        Array entries = Array.CreateInstance(entry, 2);
        // The constructor takes an id, a name, two ushort values shown as a range, and a bool.
        // false adds " [VIP]" to the line.
        entries.SetValue(Activator.CreateInstance(entry, (ushort)1, "Alpha", (ushort)12, (ushort)50, true), 0);
        entries.SetValue(Activator.CreateInstance(entry, (ushort)2, "Beta", (ushort)0, (ushort)10, false), 1);
        using var dialog = (Form)Activator.CreateInstance(program.GetType("vBot.Views.Dialog.ConfigListDialog")!, entries)!;
        ListBox list = Field<ListBox>(dialog, "_missionList");
        Assert.Equal(new[] { "Alpha (12-50)", "Beta (0-10) [VIP]" }, list.Items.Cast<string>());

        list.SelectedIndex = 1;
        // OnClick is protected on Control, so it is invoked by reflection on AcceptButton.
        typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(dialog.AcceptButton, new object[] { EventArgs.Empty });
        Assert.Equal("Beta", dialog.GetType().GetProperty("SelectedValue")!.GetValue(dialog));
    }

    [Fact]
    public void AboutShowsProductBuildAndDescription()
    {
        Type about = typeof(vBot.Views.Main).Assembly.GetType("vBot.Views.AboutDialog")!;
        // The labels are compared with the Launcher's public static fields, so the dialog must
        // show those values unchanged. Only ProductName is pinned to "vBot".
        using var dialog = (Form)Activator.CreateInstance(about, true)!;
        Type launcher = typeof(vBot.Views.Main).Assembly.GetType("vBot.Launcher")!;
        string Value(string name) => (string)launcher.GetField(name)!.GetValue(null)!;
        Assert.Equal(Value("ProductName"), Field<Label>(dialog, "productLabel").Text);
        Assert.Equal(Value("BuildLabel"), Field<Label>(dialog, "buildLabel").Text);
        Assert.Equal(Value("Description"), Field<Label>(dialog, "descriptionLabel").Text);
        Assert.Equal("vBot", Value("ProductName"));
    }
}
