/*
 * Checks the framework rules that the game's jobs rest on, by calling framework objects directly
 * instead of playing through scenes. Tests that need the running game boot it first with Game.Menu
 * or Game.NewGame, and the other tests build their objects by hand. The screen test keeps its
 * evidence in a static list of callback names that all RecordingScreen instances share. The
 * conversation test writes a temporary file into the localized conversation directory and deletes
 * it in a finally block, so no later test finds it.
 */
using System.Collections.Generic;
using System.IO;
using K;
using K.Achievements;
using K.Convo;
using K.Gui;
using PM2;
using PM2.Char;
using Teldelin.Host;
using UnityEngine;
using Xunit;

namespace Teldelin.Tests
{
	// The rules the jobs rest on: the screen stack, achievements, conversations (K); the walker, the libraries'
	// saved states and suspicion (PM2).
	public class FrameworkTests
	{
		/// <summary>
		/// Each lifecycle callback appends the screen's name and the event to the shared static
		/// sCalls, so one list holds the order of events across every screen.
		/// </summary>
		public class RecordingScreen : KGuiScreenLogic
		{
			public static List<string> sCalls = new List<string>();
			public override void HandlePushedOnStack() { base.HandlePushedOnStack(); sCalls.Add(name + ".pushed"); }
			public override void HandlePoppedOffStack() { sCalls.Add(name + ".popped"); }
			public override void HandleReturningToStackTop() { sCalls.Add(name + ".top"); }
		}

		/// <summary>
		/// The prefab carries the given name, and the assertions below compare screen names against
		/// these strings.
		/// </summary>
		static GameObject Screen(string name) { return Player.Prefab(name, go => go.AddComponent<RecordingScreen>()); }

		[Fact]
		public void ScreenStackPushesPopsAndDelaysInOrder()
		{
			Game.Menu();
			KGuiManager gm = PM2GameController.GetGuiManager();
			// Empties whatever the menu left on the stack so that A becomes the bottom screen, and
			// then clears the record so only the calls made below are compared.
			gm.PopAll();
			RecordingScreen.sCalls.Clear();
			gm.PushScreenPrefab(Screen("A"));
			gm.PushScreenPrefab(Screen("B"));
			Assert.Equal("B", gm.GetTopScreenLogic().name);
			// The delayed push is only queued, so the top stays B until UpdateGuiScreens runs, and
			// C is pushed then.
			gm.PushScreenPrefab_Delayed(Screen("C"));
			Assert.True(gm.HasPendingScreenToPush());
			Assert.Equal("B", gm.GetTopScreenLogic().name);
			gm.UpdateGuiScreens();
			Assert.Equal("C", gm.GetTopScreenLogic().name);
			// The first pop removes the top screen and the second removes a screen by reference,
			// and both must notify the screen that becomes the top.
			gm.PopTopScreen();
			gm.PopScreen(gm.GetTopScreenLogic());
			Assert.Equal("A", gm.GetTopScreenLogic().name);
			gm.PopAll();
			Assert.False(gm.IsShowingAnyScreen());
			// Pushing a screen never notifies the one beneath it, and popping notifies the one
			// revealed; PopAll with only A left yields A.popped and no further top call.
			Assert.Equal(new[] { "A.pushed", "B.pushed", "C.pushed", "C.popped", "B.top", "B.popped", "A.top", "A.popped" }, RecordingScreen.sCalls);
		}

		[Fact]
		public void AchievementUnlocksOnceOnReachingItsGoal()
		{
			// With a goal of 10, progress 4 gives 4 / 10 = 0.4, which is compared to three
			// decimals.
			CAchievement ach = new CAchievement { _ID = "ReadVigs10", _Goal = 10 };
			Assert.False(ach.SetProgress(4));
			Assert.Equal(0.4f, ach.GetProgressPercent(), 3);
			// The state is read before the unlock, and the test requires this snapshot to stay
			// locked afterwards and to restore the locked state when assigned back.
			CAchievementState snapshot = ach.State;
			Assert.True(ach.SetProgress(10));
			Assert.True(ach.Unlocked);
			// Progress past the goal must return false, so the unlock is reported only once.
			Assert.False(ach.SetProgress(11));
			Assert.False(snapshot._Unlocked);
			ach.State = snapshot;
			Assert.False(ach.Unlocked);
		}

		[Fact]
		public void ConversationFileIsReadIntoThreadsAndResponsesLeadOn()
		{
			Game.Menu();
			// The file name is appended directly, so this path is expected to end in a separator
			// once backslashes are turned into slashes.
			string dir = Lang.sLocalizationManager.GetLocalizedConvoDir().Replace('\\', '/');
			Directory.CreateDirectory(dir);
			// The file has two entry points, two threads and two responses; r_more carries both an
			// action and a goto, and goto=END maps to KConversation.sEnd.
			File.WriteAllText(dir + "test_convo.ini",
				"# a test\n[entry Default]\ngoto=hello\n[entry Trespassing]\ngoto=out\n" +
				"[thread hello]\ntext=Hello, #gui@Yes#.\nreply=r_more\nreply=r_bye\n" +
				"[thread out]\ntext=Out!\nreply=r_bye\n" +
				"[response r_more]\ntext=More?\ndo=LOG more\ngoto=out\n[response r_bye]\ntext=Bye.\ngoto=END\n");
			try
			{
				// _ConvoFile names the file without its .ini extension.
				KConversation convo = new GameObject("npc").Add<KConversation>(c => c._ConvoFile = "test_convo");
				Assert.True(convo.HasEntryPoint("Trespassing"));
				Assert.False(convo.HasEntryPoint("Picklocking"));
				// With a null argument the Default entry is taken, which leads to the hello
				// thread.
				CNodeThread hello = convo.GetEntryThread(null);
				// The #gui@Yes# markup is reduced to its plain text.
				Assert.Equal("Hello, Yes.", hello.GetParsedText());
				CNodeResponse more = convo.GetResponse(hello._ResponseIDs[0]);
				Assert.Equal("Out!", convo.GetThread(more._Goto).GetParsedText());
				Assert.Equal(KConversation.sEnd, convo.GetResponse("r_bye")._Goto);
			}
			finally { File.Delete(dir + "test_convo.ini"); }
		}

		[Fact]
		public void WalkerReachesItsDestinationAndStopsButRefusesAPointOffTheFloor()
		{
			Game.NewGame();
			// The walker starts at (2,0,2) with speed 2, so the target (5,0,2) lies 3 m away,
			// about 1.5 s of walking: it is still walking 0.5 s in and has arrived 2 s later.
			PM2CharWalker walker = Build.Obj("walker_npc", null, 2, 0, 2).Add<PM2CharWalker>(w => w._Speed = 2);
			Game.Do("wait 0.2");
			// A point far off the floor is refused, and the call returns false.
			Assert.False(walker.SetDestination(new Vector3(100, 0, 100)));
			Assert.True(walker.SetDestination(new Vector3(5, 0, 2)));
			Game.Do("wait 0.5");
			Assert.True(walker.IsWalking());
			Game.Do("wait 2");
			Assert.True(walker.HasReachedDestination());
			Assert.False(walker.IsWalking());
			// The arrival check allows 0.25 m of error on x.
			Assert.True(Mathf.Abs(walker.transform.position.x - 5) < 0.25f);
		}

		[Fact]
		public void LibrariesKeepSavedCharacterAndVariableStates()
		{
			Game.NewGame();
			PM2GameData data = new GameObject("saved").AddComponent<PM2GameData>();
			// Only one character has a saved state, and the other one must still get a state from
			// its asset.
			data._CharacterStates.Add(new PM2CharacterState { _CharID = "borovik", _AttitudeToPlayer = 3 });
			data._GameplayVarState = new PM2GameplayVarsState();
			data._GameplayVarState._Vars.SetStr("Story.SuspectChosen", "boyel");
			PM2Library_Characters chars = PM2GameController.GetScenario().LibChars();
			chars._Characters.Add(new PM2CharacterAsset { _CharID = "borovik" });
			chars._Characters.Add(new PM2CharacterAsset { _CharID = "boyel" });
			// The character library matches IDs without regard to case, as the capitalised lookup
			// below shows.
			chars.ConfigureScenarioData(data);
			PM2GameController.GetScenario().LibGameplayVars().ConfigureScenarioData(data);
			Assert.Equal(3, chars.GetCharacterStateOfID("Borovik")._AttitudeToPlayer);
			Assert.NotNull(chars.GetCharacterStateOfID("boyel"));
			Assert.Equal("boyel", data._GameplayVarState._Vars.GetStr("Story.SuspectChosen"));
			// A variable missing from the saved state reads as "false" once the gameplay vars
			// library has configured the data.
			Assert.Equal("false", data._GameplayVarState._Vars.GetStr("Story.PlayerConfessed"));
		}

		[Fact]
		public void SuspicionIsClampedAndItsHighestValueStays()
		{
			Game.NewGame();
			PM2.Illicit.IllicitManager ill = PM2SceneLogicMain.GetIllicit();
			// 500 is above the maximum and is clamped to it; adding -1000 then clamps at 0, while
			// the highest-ever value keeps the maximum.
			ill.SetPlayerSuspicionLevel(500);
			Assert.Equal(ill.GetPlayerSuspicionLevelMax(), ill.GetPlayerSuspicionLevel());
			ill.AddPlayerSuspicionLevel(-1000);
			Assert.Equal(0, ill.GetPlayerSuspicionLevel());
			Assert.Equal(ill.GetPlayerSuspicionLevelMax(), ill.GetPlayerSuspicionHighestEver());
			// The door loads DeckA, and the highest-ever value must survive the level change, read
			// through a fresh GetIllicit call.
			Game.Do("lookat door_to_decka", "key Mouse0", "wait 4");
			Assert.Equal("DeckA", Application.loadedLevelName);
			Assert.Equal(ill.GetPlayerSuspicionLevelMax(), PM2SceneLogicMain.GetIllicit().GetPlayerSuspicionHighestEver());
		}
	}
}
