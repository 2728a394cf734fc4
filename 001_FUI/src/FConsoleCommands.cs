/*
 * Console command that checks a level name, finds the matching campaign map and starts a local
 * game with it, reporting an error otherwise.
 */
using UnityEngine;

public static class FConsoleCommands
{
	#region Map Commands
	
	[ConsoleCommand("Loads the level.")]
	public static void Load(string levelName)
	{
		if (!FCoreUtil.Valid(levelName))
		{
			FConsoleCore.Error("Invalid or empty level name.");
			return;
		}

		FSalsaMap map = FSalsaCampaignManager.GetMapWithName(levelName, false);
		if (map == null)
		{
			FConsoleCore.Error("That's not a valid level name.");
			return;
		}
		FApp.StartLocalGameHook(map.Name);
	}
	#endregion
}
