/*
 * Drives the running game through scripted input to check saving, autosaving, loading and erasing
 * against the save folder on disk. Each test first empties that folder with ClearSaves, so file
 * counts start from zero. It then acts through the Game helpers and checks both the on-screen text
 * from Game.Shown and the log from Game.Log. The last test writes hand-made save files to check
 * list order and the errors logged while parsing.
 */
using System.IO;
using K;
using PM2;
using PM2.Interactable;
using PM2.Quest;
using Teldelin.Interactable;
using UnityEngine;
using Xunit;

namespace Teldelin.Tests
{
	// Save, autosave, load and delete (J9-J12).
	public class SaveTests
	{
		/// <summary>
		/// Recomputed on every read from the executable path, in the same form the menu test in
		/// StartTests uses to check that the folder exists.
		/// </summary>
		static string SaveDir { get { return Unity.GetExecutablePath() + "saves/"; } }

		/// <summary>
		/// Deletes only the files and leaves the folder itself. A missing folder is skipped rather
		/// than created, so a test that writes files directly must create it first, as the list
		/// test does.
		/// </summary>
		static void ClearSaves()
		{
			if (Directory.Exists(SaveDir))
				foreach (string f in Directory.GetFiles(SaveDir)) File.Delete(f);
		}

		/// <summary>
		/// Opens the pause menu, presses save and confirms; the waits let each screen open before
		/// the next click.
		/// </summary>
		static void SaveFromPauseMenu()
		{
			Game.Do("key Escape", "wait 0.5", "click btnSave", "wait 0.3", "click btnYes", "wait 0.3");
		}

		[Fact]
		public void J9_J11_SaveThenLoadRestoresTheLevelAndItsState()
		{
			ClearSaves();
			Game.NewGame();
			// Builds state the save must carry: the office key is picked up, the office door is
			// opened, and booze and coins are taken, so after loading both items must be held and
			// their scene objects gone.
			Game.StandAt(5, -2);
			Game.Interact("item_key_office");
			Game.StandAt(0, 0);
			Game.Interact("door_office");
			Game.Interact("item_booze");
			Game.Interact("loot_coins");
			// Sets a story variable and adds a quest directly, so the load can be checked for
			// both.
			Game.Story("GV_SET Story.SuspectChosen boyel", "QUEST_ADD FixTheShip");
			// Holds D briefly to move the player, so the saved position is not the spawn point and
			// the position check after load means something.
			Game.Do("wait 0.2", "hold D", "wait 0.3", "release D", "wait 0.3");
			Vector3 savedAt = Game.PlayerGO.transform.position;
			SaveFromPauseMenu();
			string shown = Game.Shown();
			Assert.Contains("lblProgress: Game saved.", shown);
			Assert.Contains("lblSaveName: [default] Ada Morrow EngySmall on ", shown);
			string[] files = Directory.GetFiles(SaveDir);
			// One save writes two files, one of which ends in .sav; only that file's text is
			// checked below.
			Assert.Equal(2, files.Length);
			string sav = File.ReadAllText(System.Array.Find(files, f => f.EndsWith(".sav")));
			Assert.StartsWith("SaveName:\nAutoSave: 0\nDemo: 0\nVersion:0.7\n", sav);
			Assert.Contains("SceneName:EngySmall\n", sav);
			Assert.Contains("DATA_START\n", sav);

			// Goes back to the main menu through pause, quit and confirm, then opens the load
			// screen.
			Game.Do("click btnClose", "wait 0.3", "click btnQuit", "click btnYes", "wait 1", "click btnLoad", "wait 1");
			Assert.Contains("SaveGameListbox: *[default] Ada Morrow EngySmall", Game.Shown());
			Game.Do("click btnLoad", "wait 4");
			Assert.Contains("Restoring Player State and Location from save...", Game.Log);
			Assert.Contains("autorun_onloadgame.ini: welcome back", Game.Log);
			Assert.Equal("EngySmall", Application.loadedLevelName);
			// Player must be within 0.1 units of where the save was made.
			Assert.True((Game.PlayerGO.transform.position - savedAt).magnitude < 0.1f);
			Assert.True(Game.Inventory.HasItemOfID("item_booze"));
			Assert.True(Game.Inventory.HasItemOfID("item_key_office"));
			Assert.Equal(1, Game.Inventory.GetItemCountOfID("item_battery0"));
			Assert.Equal(5, Game.Inventory.GetLootAmount());
			Assert.Equal("boyel", Game.Vars.GetStr("Story.SuspectChosen"));
			Assert.True(PM2SceneLogicMain.Get().GetQuestManager().IsQuestActive("FixTheShip"));
			PM2InteractableDoorLogic door = Game.Get<PM2InteractableDoorLogic>("door_office");
			Assert.True(door.IsOpen());
			Assert.False(door.IsLocked());
			// Picked-up objects must not reappear in the reloaded level.
			Assert.Null(GameObject.Find("item_booze"));
			Assert.Null(GameObject.Find("loot_coins"));
		}

		[Fact]
		public void J9_J10_J12_TravelAutosavesSaveAddsARowAndEraseRemovesTheSaves()
		{
			ClearSaves();
			Game.NewGame();
			// Using door_to_decka travels to DeckA and autosaves there; the six-second wait covers
			// the level change.
			Game.Do("lookat door_to_decka", "key Mouse0", "wait 6");
			Assert.Contains("Autosaving...", Game.Log);
			Game.Story("CFG_SET GAME.SaveAnywhere true");
			Game.Do("key Escape", "wait 0.5", "click btnLoad", "wait 1");
			Assert.Contains("SaveGameListbox: *[default] [AUTO] Ada Morrow DeckA", Game.Shown());
			// The autosave alone leaves two files; the manual save below adds two more, for four.
			Assert.Equal(2, Directory.GetFiles(SaveDir).Length);
			Game.Do("click btnSave", "wait 0.3");
			Assert.Contains("SaveGameListbox: *[default] Ada Morrow DeckA", Game.Shown());
			Assert.Equal(4, Directory.GetFiles(SaveDir).Length);
			// Erase is pressed twice, once per listed save, after which the folder is empty and
			// neither the erase button nor the autosave row is shown.
			Game.Do("click btnErase", "wait 0.3", "click btnErase", "wait 0.3");
			Assert.Empty(Directory.GetFiles(SaveDir));
			string shown = Game.Shown();
			Assert.DoesNotContain("btnErase", shown);
			Assert.DoesNotContain("[AUTO]", shown);
		}

		[Fact]
		public void SaveListIsNewestFirstAndReportsABrokenFile()
		{
			ClearSaves();
			Directory.CreateDirectory(SaveDir);
			// Placeholder 0 is the timestamp, 1 the last digit of Time and 2 the last name; the
			// doubled braces become a literal {} as the data after DATA_START. The line without a
			// colon makes the parser log the delimiter warning checked below.
			string header = "SaveName:\nAutoSave: 0\nDemo: 0\nVersion:0.7\nPGUID:x\nTimestamp:{0}\nTime:1/1/2026 10:00:0{1}\nPlayerProfile:default\n" +
				"PlayerCharFirstName:Ada\nPlayerCharLastName:{2}\nScenario:Tel\nScenarioVersion:0.7\nSceneName:DeckA\nGameTime:65\nno delimiter here\nDATA_START\n{{}}";
			// Older gets timestamp 100 and newer 200, so the newer row must come first; GameTime
			// 65 is expected to show as 01:05 in both rows.
			File.WriteAllText(SaveDir + "Tel_old.sav", string.Format(header, 100, 1, "Older"));
			File.WriteAllText(SaveDir + "Tel_new.sav", string.Format(header, 200, 2, "Newer"));
			// Has no DATA_START line, so reading the list logs an error for it.
			File.WriteAllText(SaveDir + "Tel_broken.sav", "SaveName:x\nno data at all\n");
			Game.Menu();
			Game.Do("click btnLoad", "wait 1");
			string shown = Game.Shown();
			Assert.True(shown.IndexOf("Ada Newer DeckA, 01:05") < shown.IndexOf("Ada Older DeckA, 01:05"));
			Assert.Contains("does not have DATA_START indicator!", Game.Log);
			Assert.Contains("but it's header contains a line without the : delimiter: no delimiter here", Game.Log);
			// Index 99 is past the three files, so the load is refused with a log line and no
			// exception.
			PM2GameController.Get()._SaveGame.LoadSaveAt(99);
			Assert.Contains("SaveGame: Trying to Load save at invalid index: 99", Game.Log);
			// Removes the hand-written files so later tests start from an empty folder.
			ClearSaves();
		}
	}
}
