/*
 * Drives the developer console and the script evaluator through the shared Game harness. Each test
 * starts a fresh game with Game.NewGame and then sends command strings in one of two ways.
 * Game.Console enters them in the console, and its results show up in Game.Log and in the console
 * widgets read by Game.Shown. Calling Evaluate on the evaluator from PM2GameController.GetScripty
 * with the "devconsole" context skips the widgets and hands back the returned values. The
 * assertions then read the log text, shown widget text, game variables and quest state that these
 * commands leave behind.
 */
using System.IO;
using K;
using PM2;
using UnityEngine;
using Xunit;

namespace Teldelin.Tests
{
	// Dev console, script commands, autorun, cheats, debug overlays, screenshots (J18-J23, J89).
	public class ConsoleTests
	{
		[Fact]
		public void J18_ConsoleRunsCommandsShowsTheirOutputAndRecallsHistory()
		{
			Game.NewGame();
			// The empty line and the unknown FOO exercise the evaluator's no-op and
			// undefined-command paths. DOOR_UNLOCK with no door name triggers the
			// minimum-parameter message. All of these lines go into the console history that the
			// later clicks walk back through.
			Game.Console("CFG_GET AUDIO.Volume", "LOG \"two words\"", "", "FOO", "DOOR_UNLOCK");
			Assert.Contains("RETURNED: 1", Game.Log);
			Assert.Contains("Scripty[devconsole] Log: \"two words\"", Game.Log);
			Assert.Contains("Scripty [devconsole] undefined command: FOO", Game.Log);
			Assert.Contains("Uncregonized Command: FOO", Game.Log);
			Assert.Contains("not enough params (min 2 for command: DOOR_UNLOCK", Game.Log);
			// Any failed command in the batch leaves the output label in red markup.
			Assert.Contains("lblOutput: [color red]", Game.Shown());
			// History is walked newest first: one step back gives DOOR_UNLOCK, the last line
			// entered, and a second step gives FOO.
			Game.Do("click btnHistoryPrev");
			Assert.Contains("txtCommand: DOOR_UNLOCK", Game.Shown());
			Game.Do("click btnHistoryPrev");
			Assert.Contains("txtCommand: FOO", Game.Shown());
		}

		[Fact]
		public void EveryScriptCommandReachesItsHandler()
		{
			Game.NewGame();
			// The list holds one call per script command. Some arguments name things that do not
			// exist, such as nospawner and nobody, because this test checks only that each command
			// reaches a handler, not that it succeeds.
			string[] commands = {
				"LOG x", "CFG_LOGALL", "QUEST_LOGALL", "CFG_GET AUDIO.Volume", "CFG_SET AUDIO.Volume 1", "DOOR_UNLOCK door_office",
				"DOOR_UNLOCKOPEN door_office", "DOOR_LOCK door_office", "SPAWN nospawner", "QUEST_IS_QUEST_ACTIVE MainPlot",
				"QUEST_IS_QUEST_INACTIVE MainPlot", "QUEST_IS_QUEST_DONE MainPlot", "QUEST_IS_QUEST_ON_STAGE MainPlot 10_10_ReportToRadio",
				"QUEST_IS_STAGE_DONE MainPlot 10_10_ReportToRadio", "QUEST_IS_TASK_DONE TheOpening 0 TalkToRadio",
				"QUEST_IS_TASK_ACTIVE TheOpening 0 TalkToRadio", "QUEST_GET_QUEST_STAGE TheOpening", "QUEST_ADD FixTheShip",
				"QUEST_COMPLETE FixTheShip", "QUEST_FAIL FixTheShip", "QUEST_TASK_ACTIVATE TheOpening 0 TalkToRadio",
				"QUEST_TASK_COMPLETE TheOpening 0 TalkToRadio", "QUEST_TASK_FAIL TheOpening 0 TalkToRadio",
				"QUEST_TASK_SHOW_LOC_CLUE TheOpening 0 TalkToRadio", "GV_LOGALL", "GV_GET Player.IsMale", "GV_GETSWITCH Player.IsMale",
				"GV_SET Player.IsMale true", "GV_ADDNUM Story.CharConvoStage 1", "GV_IFTRUE Player.IsMale", "GV_IFFALSE Player.IsMale",
				"CHARVAR_GET x", "CHARVAR_SET x 1", "CHARVAR_ADDNUM x 1", "CHARVAR_LOGALL", "GET_MY_ATTITUDE_TO_PLAYER",
				"ADD_MY_ATTITUDE_TO_PLAYER 1", "ADD_NPC_DRUNKNESS nobody 1", "GET_NPC_DRUNKNESS", "BRIBE_COST_GET_CURRENT",
				"BRIBE_COST_PLAYER_HAS_ENOUGH", "BRIBE_COST_PLAYER_PAY", "HANDLE_GUARD_CAUGHT_PLAYER", "HANDLE_TUTORIAL_GUARD_CAUGHT_PLAYER",
				"HANDLE_GUARD_BRIBED", "HANDLE_PLAYER_CAUGHT_TRESPASSING", "HANDLE_NPC_BRIBED_ILLICIT", "PLAYER_HAS_ITEM item_booze",
				"PLAYER_REMOVE_ITEM item_booze", "ITEM_SPAWN_TO_PLAYER item_booze", "PLAYER_GIVE_ITEM item_booze", "PLAYER_GET_LOOT",
				"ILLICIT_GET_PLAYER_SUSPICION", "ILLICIT_GET_PLAYER_SUSPICION_HIGHEST", "ILLICIT_ADD_PLAYER_SUSPICION 1",
				"ILLICIT_SET_PLAYER_SUSPICION 1", "PLAYER_VIEWED_VIG vig_bar", "PLAYER_MET borovik", "PLAYER_SET_HAS_MET borovik true",
				"DB_MET_ALL", "DB_METALL", "KAR_DO_SUSPECTMEETING", "WS_SEND" };
			foreach (string c in commands)
			{
				KScriptEvaluator.CParamList vals;
				// The last argument true runs the command in the verify mode shown in the next
				// test. Evaluate must return true for every name in the list, and the command text
				// is passed as the failure message so a failing entry names itself.
				Assert.True(PM2GameController.GetScripty().Evaluate("devconsole", c, out vals, true), c);
			}
			// An unrecognised name would have logged "undefined command", so this catches a
			// command that returned true without reaching a handler.
			Assert.DoesNotContain("undefined command", Game.Log);
		}

		[Fact]
		public void ArgumentsSplitOnSpacesOutsideQuotesAndVerifyOnlyChangesNothing()
		{
			Game.NewGame();
			KScriptEvaluator.CParamList vals;
			// The quoted argument stays a single value, space included, and because the verify
			// flag is false the variable is actually set.
			PM2GameController.GetScripty().Evaluate("devconsole", "GV_SET Player.FirstName \"Ada Lynn\"", out vals, false);
			Assert.Equal("Ada Lynn", Game.Vars.GetStr("Player.FirstName"));
			// With the verify flag true, the same command parses but leaves the variable as it
			// was.
			PM2GameController.GetScripty().Evaluate("devconsole", "GV_SET Player.FirstName Vera", out vals, true);
			Assert.Equal("Ada Lynn", Game.Vars.GetStr("Player.FirstName"));
			PM2GameController.GetScripty().Evaluate("devconsole", "GV_GET Player.FirstName", out vals, true);
			// In verify mode even a getter hands back no values.
			Assert.Empty(vals);
			PM2GameController.GetScripty().Evaluate("devconsole", "KAR_DO_SUSPECTMEETING", out vals, true);
			// Verify mode must not run the meeting's effects, so the MainPlot stage
			// 20_40_ReportBack stays open.
			Assert.False(PM2SceneLogicMain.Get().GetQuestManager().IsQuestStageCompletedOrFailed("MainPlot", "20_40_ReportBack"));
		}

		[Fact]
		public void CompareGameVarsOperators()
		{
			// The expected string may lead with an operator (>=, >, <, ==, !=). Here 5 >= 5 holds
			// and 4 > 4 fails.
			Assert.True(KScriptEvaluator.CompareGameVars("5", ">=5", false));
			Assert.False(KScriptEvaluator.CompareGameVars("4", ">4", false));
			// Values compare as decimals, so 4 < 4.5 holds and 0.1 == 0.1 holds.
			Assert.True(KScriptEvaluator.CompareGameVars("4", "<4.5", false));
			Assert.True(KScriptEvaluator.CompareGameVars("0.1", "==0.1", false));
			Assert.True(KScriptEvaluator.CompareGameVars("true", "!=false", false));
			// With no operator the values are compared for equality, and the third argument makes
			// that comparison case-sensitive. Text differing only in case matches when the
			// argument is false and fails when it is true.
			Assert.True(KScriptEvaluator.CompareGameVars("Boyel", "boyel", false));
			Assert.False(KScriptEvaluator.CompareGameVars("Boyel", "boyel", true));
		}

		[Fact]
		public void J19_AutorunRunsWhenTheLevelStarts()
		{
			Game.NewGame();
			// The autorun script runs as part of level start, so a new game alone is enough for
			// its LOG line to appear.
			Assert.Contains("AUTORUN: autorun.ini file found, executting...", Game.Log);
			Assert.Contains("autorun.ini: welcome aboard", Game.Log);
		}

		[Fact]
		public void J20_ACheatMarksThePlaythroughAndStopsAchievements()
		{
			Game.NewGame();
			// PLAYER_GIVE_LOOT still adds the 50 loot but counts as a cheat. It flags the scenario
			// data and turns achievement tracking off for the rest of the playthrough.
			Game.Console("PLAYER_GIVE_LOOT 50");
			Assert.Contains("What! You cheater", Game.Log);
			Assert.True(PM2GameController.GetScenarioData()._HasCheated);
			Assert.Equal(50, Game.Inventory.GetLootAmount());
			Assert.False(PM2GameController.GetAchievements().ShouldTrackAchievements());
		}

		[Fact]
		public void J21_OverlaysToggle()
		{
			Game.NewGame();
			// Both commands are toggles. While the HUD manager is off, the FPS label stays hidden
			// even though DB_FPS switched it on, and turning the HUD back on reveals it. Closing
			// the console and waiting gives the GUI time to update.
			Game.Console("DB_FPS", "DB_HUD");
			Game.Do("click btnClose", "wait 1.5");
			Assert.False(Game.Obj("guiKarHUD(Clone)").GetComponent<dfGUIManager>().enabled);
			Assert.DoesNotContain("lblFPS", Game.Shown());
			Game.Console("DB_HUD");
			Game.Do("click btnClose", "wait 1.5");
			string shownFps = Game.Shown();
			// Shown text writes newlines as a literal backslash-n, hence the doubled backslashes.
			// The label holds two numbers, then 1, then 1280/720.
			Assert.Matches(@"lblFPS: \d+\\n\d+\\n1\\n1280/720", shownFps);
			Game.Console("DB_FPS");
			Game.Do("click btnClose", "wait 0.5");
			Assert.DoesNotContain("lblFPS", Game.Shown());
		}

		[Fact]
		public void J22_F10WritesAScreenshotAndNotifiesItsPath()
		{
			Game.NewGame();
			Game.Do("key F10", "wait 0.3");
			// Screenshots go into a screenshots folder under the executable path, and the
			// notification prints a path beginning /screenshot_.
			string dir = Unity.GetExecutablePath() + "screenshots/";
			Assert.NotEmpty(Directory.GetFiles(dir, "*.png"));
			Assert.Contains("lblNotifications: Took screenshot to: /screenshot_", Game.Shown());
		}

		[Fact]
		public void J23_EndingPreviewIsLogged()
		{
			Game.NewGame();
			Game.Console("DB_ENDMSG");
			Assert.Contains("Generated Endgame Text:", Game.Log);
		}

		[Fact]
		public void J89_GameVariableCommands()
		{
			Game.NewGame();
			// Worked numbers: setting 3 and adding 2 gives 5, which GV_GET echoes as "RETURNED:
			// 5". GV_IFTRUE on the variable just set to true returns true. GV_ADDNUM with the
			// non-number x reports that it needs a numeric value.
			Game.Console("GV_SET Story.CharConvoStage 3", "GV_ADDNUM Story.CharConvoStage 2", "GV_GET Story.CharConvoStage", "GV_SET Player.IsMale true",
				"GV_IFTRUE Player.IsMale", "GV_ADDNUM Player.IsMale x");
			Assert.Equal(5, Game.Vars.GetInt("Story.CharConvoStage", 0));
			Assert.Contains("RETURNED: 5", Game.Log);
			Assert.Contains("RETURNED: true", Game.Log);
			Assert.Contains("Command needs a numeric value", Game.Log);
		}
	}
}
