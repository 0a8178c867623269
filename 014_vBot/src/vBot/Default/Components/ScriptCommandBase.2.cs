using vBot.Core.Event;

namespace vBot.Default.Components
{
	internal partial class ScriptCommandBase
	{
		/// <summary>
		/// Stops the running script (the program's script player, event "vBot.Script.Stop");
		/// with --force it does not wait for the current line to end.
		/// </summary>
		public bool Execute(string[] args = null)
		{
			try
			{
				IsBusy = true;
				EventManager.FireEvent("vBot.Script.Stop", args != null && args.Contains("--force"));
				return true;
			}
			finally
			{
				IsBusy = false;
			}
		}
	}
}
