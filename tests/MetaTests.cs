/*
 * Covers achievements, the web stats sender and tag localization. FreshGame starts a new game,
 * clears the persisted achievement state and relocks three pickup achievements, because unlocks
 * are saved between runs and would otherwise carry over from earlier tests. An unlock is checked
 * three ways: in the log, in the on-screen popup, and in the PlayerPrefs.txt file under the
 * executable path. The web stats test points the config URL at a local server started by the
 * harness, then at a port with none.
 */
using System.IO;
using K;
using PM2;
using PM2.Achievements;
using UnityEngine;
using Xunit;

namespace Teldelin.Tests
{
	// Achievements, web stats and localization (J75, J78, J79).
	public class MetaTests
	{
		static PM2AchievementController Achievements { get { return PM2GameController.GetAchievements(); } }

		static void FreshGame()
		{
			Game.NewGame();
			// The persisted state is cleared here, and the loop below relocks the in-memory
			// entries for the achievements these tests unlock.
			Achievements.ClearPersistentAchievementState();
			foreach (string id in new[] { "PickupPrybar", "PickupCamera", "PickupSlippers" }) Achievements._Achievements[id].Unlocked = false;
		}

		[Fact]
		public void J75_PickingUpThePrybarUnlocksItsAchievementKeptAcrossRuns()
		{
			FreshGame();
			// Spawning the item straight into the inventory counts as picking it up, and the
			// five-second wait gives the unlock time to be announced.
			Game.Story("ITEM_SPAWN_TO_PLAYER item_prybar0");
			Game.Do("wait 5");
			// If the check fails, the message lists only the log lines about achievements or the
			// prybar.
			Assert.True(Game.Log.Contains("Achievement Unlocked: ACH_PickupPrybar"), string.Join("\n", System.Array.FindAll(Game.Log.Split((char)10), l => l.Contains("chiev") || l.Contains("rybar"))));
			Game.Showing("lblAchievementName: Pickup Prybar");
			Assert.DoesNotContain("ACH_PlotDisalignWithRadio", Game.Log);
			// Quitting to the menu must write PlayerPrefs.txt with the unlocked flag, and the
			// reloaded menu must see the achievement as unlocked.
			Game.Do("key Escape", "wait 0.5", "click btnQuit", "click btnYes", "wait 0.5");
			Assert.True(File.Exists(Unity.GetExecutablePath() + "PlayerPrefs.txt"), string.Join("\n", System.Array.FindAll(Game.Log.Split((char)10), l => l.Contains("ersistent") || l.Contains("xception") || l.Contains("quitting"))));
			Assert.Contains("PickupPrybar_unlocked=1;", File.ReadAllText(Unity.GetExecutablePath() + "PlayerPrefs.txt"));
			Game.Menu();
			Assert.True(Achievements._Achievements["PickupPrybar"].Unlocked);
			// and when the program ends in play
			Game.Do("click btnStart", "wait 4");
			Game.Story("ITEM_SPAWN_TO_PLAYER item_camera0");
			Game.Do("wait 5");
			// Running the player host on empty input ends the program in the middle of play, and
			// the camera unlock must still reach the file.
			Player.Run(new StringReader(""));
			Assert.Contains("PickupCamera_unlocked=1;", File.ReadAllText(Unity.GetExecutablePath() + "PlayerPrefs.txt"));
		}

		[Fact]
		public void UnlocksAreAnnouncedApart()
		{
			FreshGame();
			// Two unlocks arriving together are announced one after the other: at one second only
			// the first is logged, and the second appears within another 4.5 seconds.
			PM2SceneLogicMain.Get().SpawnItemToPlayer("item_camera0", false);
			PM2SceneLogicMain.Get().SpawnItemToPlayer("item_slippers", false);
			Game.Do("wait 1");
			Assert.Contains("Achievement Unlocked: ACH_PickupCamera", Game.Log);
			Assert.DoesNotContain("Achievement Unlocked: ACH_PickupSlippers", Game.Log);
			Game.Do("wait 4.5");
			Assert.Contains("Achievement Unlocked: ACH_PickupSlippers", Game.Log);
		}

		[Fact]
		public void NoTrackingAfterACheatInTheDemoOrWhenOff()
		{
			FreshGame();
			// DB_NOCLIP counts as a cheat, so the pickup that follows unlocks nothing.
			Game.Story("DB_NOCLIP", "ITEM_SPAWN_TO_PLAYER item_prybar0");
			Game.Do("wait 5.5");
			Assert.False(Achievements._Achievements["PickupPrybar"].Unlocked);
			// Starting with --demo turns tracking off, a normal new game turns it on again, and
			// the ACHIEVEMENTS.Enabled setting turns it off at once.
			Game.Menu("--demo");
			Game.Do("click btnStart", "wait 4");
			Assert.False(Achievements.ShouldTrackAchievements());
			Game.NewGame();
			Assert.True(Achievements.ShouldTrackAchievements());
			Globals.sCfg.SetBool("ACHIEVEMENTS.Enabled", false);
			Assert.False(Achievements.ShouldTrackAchievements());
		}

		[Fact]
		public void J78_GameStateGoesToTheStatsServer()
		{
			Game.NewGame();
			Game.StatsServerAt(18767, "WEBSTATS.URL", "/webstats");
			// WS_SEND posts the game state under the given event name, and the log shows the
			// received Kar_Event field and the success line.
			Game.Console("WS_SEND test 0 0 0 0 0");
			Game.Do("wait 1");
			Assert.Contains("Kar_Event = test", Game.Log);
			Assert.Contains("WEBSTATS: Teldelin Request [TeldelinGameState] Sent Succesfully!", Game.Log);
			Game.Do("click btnClose", "wait 0.5");
			PM2SceneLogicMain.Get().GetQuestManager().QuestAdd("MainPlot");
			// Moving MainPlot to a stage sends a stat by itself, named plotpoint_ followed by the
			// stage id in lower case.
			PM2SceneLogicMain.Get().GetQuestManager().SetQuestStage("MainPlot", "10_20_GoToCrewDeck");
			Game.Do("wait 1");
			Assert.Contains("Kar_Event = plotpoint_10_20_gotocrewdeck", Game.Log);
			// With no server on this port, the send logs an ERROR line instead.
			Globals.sCfg.SetStr("WEBSTATS.URL", "http://127.0.0.1:18768/webstats");
			Game.Console("WS_SEND down");
			Game.Do("wait 1");
			Assert.Contains("WEBSTATS: Teldelin Request [TeldelinGameState] ERROR", Game.Log);
		}

		[Fact]
		public void J79_TagsAreReplacedAndAPlaqueIsLocalized()
		{
			Game.NewGame();
			Game.Vars.SetBool("Player.IsMale", false);
			// $var$ is replaced by a game variable, #file@key# by a localized string, $COMMAND
			// args$ by a script result, and [[Input.Action]] by a binding sprite. The unparseable
			// $Nope$ is logged. With IsMale false, HeOrShe gives "she".
			string text = PM2GameController.Get().LocalizeTags("$Player.HeOrShe$ is $Player.FirstName$; #gui@Yes#; $QUEST_IS_QUEST_ACTIVE TheOpening$; [[Input.Interact]]; $Nope$");
			Assert.StartsWith("she is Ada; Yes; true; [sprite \"Mouse_White", text);
			Assert.Contains("GameController LocalizeTags failed to parse script token $Nope$", Game.Log);
			// The wall plaque's text mesh holds the localized sign text.
			Assert.Equal("ENGINE ROOM - CREW ONLY", Game.Obj("wallplaque_engineroom").GetComponentInChildren<TextMesh>().text);
		}
	}
}
