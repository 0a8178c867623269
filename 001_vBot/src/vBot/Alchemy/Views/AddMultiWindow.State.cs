namespace vBot.Alchemy.Views
{
	public partial class AddMultiWindow : Form
	{
		/// <summary>The window takes the program's theme once its lists are filled.</summary>
		private void InitializeState() => vBot.Core.Theming.VBotThemeManager.ApplyTheme(this);
	}
}
