/*
 * Defines a script command named forcestop whose Arguments list a single --force flag and whose
 * Stop only clears IsBusy; NamedCommand reuses all of it under the name forcestopall.
 */
using System.Collections.Generic;
using vBot.Core.Components.Scripting;

namespace vBot.Default.Components
{
	internal partial class ScriptCommandBase : IScriptCommand
	{
		#region Implementation of IScriptCommand

		public virtual string Name => "forcestop";
		public bool IsBusy { get; private set; }
		public Dictionary<string, string> Arguments
		{
			get
			{
				var args = new Dictionary<string, string>();
				args.Add("--force", "Forces the Script to forcefully kill the thread (hack mode).");
				return args;
			}
		}

		public void Stop()
		{
			IsBusy = false;
		}
		#endregion
	}

	internal class NamedCommand : ScriptCommandBase
	{
		public override string Name => "forcestopall";
	}
}
