/*
 * Implements the default bot plugin. Start either runs a town script and stops the current bot
 * when the player's region Id is 0, or copies the configured marker path into the walker path.
 * Stop halts shared pathfinding under a lock. Register adds idle and condition script commands,
 * skipping any name already present.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Components.Scripting;
using vBot.Core.Objects;
using vBot.Core.Plugins;
using vBot.Default.Views;
using vBot.Default.Extensions;

namespace vBot.Default;

public partial class BotPlugin : IBotbase
{
	public string Name => "vBot.Default";
	public string DisplayName => "Default";
	public string TabText => Tools.TranslateText(this);
	public Area Area => AreaHelper.ResurrectionArea;
	public Control View => ViewState.MainView;

	public void Start()
	{
		//check for resurrection point
		if (Client.LocalPlayer.Position.Region.Id == 0)
		{
			Logger.Log("Bot-Resurrect");
			Commands.Python("townhelper.py");
			BotProvider.GetCurrent().Stop();
			return;
		}

		// An unset field reads as -1, so a value of zero or less (e.g. -1 <= 0) selects the
		// default path.
		var useDefaultPath = PlayerConfig.Get<int>("bot_marker_field", -1) <= 0;
		if (useDefaultPath)
		{
			var marker = PlayerConfig.Get<string>("bot_marker_gmp", string.Empty);
			// If bot_marker_gmp is unset, defaultWalkerPath is overwritten with an empty string.
			PlayerConfig.Set("defaultWalkerPath", marker);
		}
	}

	public void Stop()
	{
		// Locking on the shared Pathfinding object keeps this Stop from overlapping any other
		// block that locks the same object.
		lock (AreaHelper.Pathfinding)
		{
			AreaHelper.Pathfinding.Stop();
		}
	}

	public void Register()
	{
		//Register Idle Commands
		RegisterCommand(new Sell());
		RegisterCommand(new Repair());
		RegisterCommand(new Store());
		RegisterCommand(new CancelCasting());
		RegisterCommand(new HP());
		RegisterCommand(new MP());
		RegisterCommand(new SPRecovery());
		RegisterCommand(new PauseForPlayers());
		RegisterCommand(new PauseForMonsters());
		RegisterCommand(new PauseForWhispers());
		RegisterCommand(new LevelTraining());
		RegisterCommand(new Resurrect());
		RegisterCommand(new LogoutCommand());

		//Register Condition Commands
		RegisterCommand(new NullStorage());
		RegisterCommand(new ElapsedMinutes());
		RegisterCommand(new Var());
		RegisterCommand(new HasNewMail());
		RegisterCommand(new HasIllnessIcon());
		RegisterCommand(new InactiveMinutes());
		RegisterCommand(new IsInActivePath());
	}

	private static void RegisterCommand(IScriptCommand command)
	{
		var name = command.Name;
		// Names compare case-insensitively, so "sell" after "Sell" is dropped and repeated
		// Register calls add no duplicates.
		if (BotProvider.BotCommands.Any(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)))
			return;
		BotProvider.BotCommands.Add(command);
	}

	public void Translate()
	{
		TranslationContainer.Set(Name, TranslationSets.Bot);
	}
}
