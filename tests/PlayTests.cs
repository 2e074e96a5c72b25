/*
 * Plays the first levels through the harness: starting a game, moving, interacting, pausing,
 * quitting and changing level. Each test begins with Game.NewGame, Game.Menu or Game.Start on a
 * scene. It then scripts keys, mouse clicks, looking and waits with Game.Do, and checks the loaded
 * level, player position, log lines, HUD text and gameplay variables. The positions and timings
 * depend on the layout of the test levels, such as where the spawn, doors and area triggers sit.
 */
using K;
using PM2;
using PM2.Interactable;
using UnityEngine;
using Xunit;

namespace Teldelin.Tests
{
	// New game and play: the first level, HUD, pause, quit to menu, travel (J4, J5, J13, J14, J24-J27, J39, J43, J84).
	public class PlayTests
	{
		[Fact]
		public void J4_StartLoadsTheFirstLevelWithThePlayerAtTheSpawnAndTheHud()
		{
			Game.NewGame();
			Assert.Equal("EngySmall", Application.loadedLevelName);
			// A new game clears out the existing objects first, then spawns a player because none
			// is found.
			Assert.Contains("Destroyed EVERYTHING!", Game.Log);
			Assert.Contains("Spawning Player since none found...", Game.Log);
			Vector3 spawn = Game.Obj("wp_playerspawn").transform.position;
			// The player must land within 0.2 units of the spawn waypoint.
			Assert.True((Game.PlayerGO.transform.position - spawn).magnitude < 0.2f);
			Assert.True(Game.Obj("guiKarHUD(Clone)").activeSelf);
		}

		[Fact]
		public void J5_ALevelStartedDirectlyBootstrapsTheScenario()
		{
			// Starting DeckA directly, not from the menu, bootstraps the scenario: the player gets
			// the starting item and the opening quest counts as done.
			Game.Start("DeckA");
			Game.Do("wait 4");
			Assert.Contains("(From Bootstrap)", Game.Log);
			Assert.NotNull(Game.PlayerGO);
			Assert.True(Game.Inventory.HasItemOfID("item_lockateer0"));
			Assert.True(PM2SceneLogicMain.Get().GetQuestManager().IsQuestCompletedOrFailed("TheOpening"));
			Assert.True(PM2SceneLogicMain.Get().GetQuestManager().IsQuestActive("MainPlot"));
		}

		[Fact]
		public void J24_KeysMoveJumpAndCrouchThePlayer()
		{
			// with sliding on, a low ceiling over the way is not a slope to slide down
			Game.Menu();
			// The setting is changed before Start so the new level reads it.
			Globals.sCfg.SetBool("INPUT.EnableSliding", true);
			Game.Do("click btnStart", "wait 4");
			Vector3 start = Game.PlayerGO.transform.position;
			GameObject ceiling = new GameObject("ceiling");
			// The ceiling sits 1.2 units up and 3 units to the -x side, spanning 8 units along x
			// over the path the A key walks.
			ceiling.transform.position = start + new Vector3(-3, 1.2f, 0);
			ceiling.AddComponent<BoxCollider>().size = new Vector3(8, 0.2f, 2);
			Game.Do("hold A", "wait 1", "release A");
			// Holding A for one second moves the player about 6 units toward -x, and the range
			// allows for frame timing.
			Assert.InRange(start.x - Game.PlayerGO.transform.position.x, 5.5f, 6.5f);
			float groundY = Game.PlayerGO.transform.position.y, top = groundY;
			Game.Do("hold Space");
			// Stepping frame by frame records the peak of the jump, which the final position alone
			// would not show.
			for (int i = 0; i < 10; i++) { Player.Frame(); top = Mathf.Max(top, Game.PlayerGO.transform.position.y); }
			Game.Do("release Space", "wait 1");
			Assert.True(top > groundY + 0.1f);
			// A second after letting go, the player must be back within 0.05 of ground height.
			Assert.True(Mathf.Abs(Game.PlayerGO.transform.position.y - groundY) < 0.05f);
			Game.Do("key C", "wait 0.5");
			Assert.True(Game.PlayerGO.GetComponent<KPlayerFPSController>().GetIsCrouching());
		}

		[Fact]
		public void J25_InteractReachesOnlyWhatIsWithinReach()
		{
			Game.NewGame();
			// Backing away for half a second puts the door out of reach, so clicking it must not
			// change level.
			Game.Do("hold S", "wait 0.5", "release S", "lookat door_to_decka", "key Mouse0", "wait 2");
			Assert.Equal("EngySmall", Application.loadedLevelName);
		}

		[Fact]
		public void J26_J27_NotificationsShowOnTheHudAndExpire()
		{
			Game.NewGame();
			PM2SceneLogicMain.Get().SendPlayerNotification("The boiler hisses.");
			Game.Do("wait 0.5");
			Assert.Contains("lblNotifications: The boiler hisses.", Game.Shown());
			// The notification is gone within about five and a half seconds.
			Game.Do("wait 5");
			Assert.DoesNotContain("The boiler hisses.", Game.Shown());
		}

		[Fact]
		public void J13_EscapePausesAndFreezesGameTimeResumeUnpauses()
		{
			Game.NewGame();
			Game.Do("key Escape", "wait 0.5");
			Assert.Contains("btnResume: Resume", Game.Shown());
			Assert.True(PM2SceneLogicMain.Get().IsGamePaused());
			// Pausing sets timeScale to 0, and game time does not move during a real second.
			Assert.Equal(0, Time.timeScale);
			float t = PM2SceneLogicMain.Get().GetGameTime();
			Game.Do("wait 1");
			Assert.Equal(t, PM2SceneLogicMain.Get().GetGameTime());
			Game.Do("click btnResume", "wait 1");
			Assert.False(PM2SceneLogicMain.Get().IsGamePaused());
			// After resuming, one second must add more than half a second of game time.
			Assert.True(PM2SceneLogicMain.Get().GetGameTime() > t + 0.5f);
		}

		[Fact]
		public void J14_QuitAsksFirstThenReturnsToTheMainMenu()
		{
			Game.NewGame();
			Game.Do("key Escape", "wait 0.5", "click btnQuit");
			Assert.Contains("btnYes: Yes", Game.Shown());
			// Answering No returns to the pause menu, and Yes logs the quit and loads the main
			// menu.
			Game.Do("click btnNo");
			Assert.Contains("btnResume: Resume", Game.Shown());
			Game.Do("click btnQuit", "click btnYes", "wait 1");
			Assert.Contains("Player quitting game!", Game.Log);
			Assert.Equal("MainMenu", Application.loadedLevelName);
		}

		[Fact]
		public void J39_J84_TransitionerFadesOutAndLoadsTheNextLevelAtItsWaypoint()
		{
			Game.NewGame();
			Game.Do("lookat door_to_decka", "key Mouse0", "wait 0.5");
			// The fade texture sits on the scene logic object, and its alpha is above 0.3 half a
			// second into the transition.
			Assert.True(Game.Obj("PM2SceneLogicMain").GetComponent<GUITexture>().color.a > 0.3f);
			Game.Do("wait 3");
			Assert.Equal("DeckA", Application.loadedLevelName);
			Vector3 wp = Game.Obj("wp_from_engysmall").transform.position;
			// The player arrives within 0.2 units of the named waypoint in the new level.
			Assert.True((Game.PlayerGO.transform.position - wp).magnitude < 0.2f);
		}

		[Fact]
		public void J39_AMissingTargetWaypointIsReported()
		{
			Game.NewGame();
			// With a target waypoint that does not exist, the transition still runs, and the
			// missing waypoint is logged.
			Game.Obj("door_to_decka").GetComponent<PM2InteractableLevelTransitionerLogic>()._TargetWaypoint = "wp_nowhere";
			Game.Do("lookat door_to_decka", "key Mouse0", "wait 4");
			Assert.Contains("Level Transition Target Waypoint (wp_nowhere) was not found!", Game.Log);
		}

		[Fact]
		public void J43_WalkingIntoTheAreaSetsItsGameVariable()
		{
			Game.NewGame();
			Assert.False(PM2SceneLogicMain.Get().GameplayVars().GetBool("Level.EngyS.VisitedBoilerRoom"));
			// Walking toward -x for a second enters the boiler room trigger, which sets the
			// visited flag.
			Game.Do("hold A", "wait 1", "release A", "wait 0.5");
			Assert.True(PM2SceneLogicMain.Get().GameplayVars().GetBool("Level.EngyS.VisitedBoilerRoom"));
		}
	}
}
