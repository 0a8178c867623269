using vBot.Core.Event;

namespace vBot.Default.Components
{
	internal partial class ScriptCommandBase
	{
		/// <summary>
		/// Stops the running script (the program's script player, event "vBot.Script.Stop") after
		/// its current line; the player has no thread of its own to kill, so --force changes nothing.
		/// </summary>
		public bool Execute(string[] args = null)
		{
			try
			{
				IsBusy = true;
				EventManager.FireEvent("vBot.Script.Stop");
				return true;
			}
			finally
			{
				IsBusy = false;
			}
		}
	}
}
