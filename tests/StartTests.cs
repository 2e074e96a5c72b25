/*
 * Checks the path from boot and splash screens through the licence screen to the main menu and its
 * buttons. It drives the running game with the Game helpers and reads back scene names, shown
 * text, object state and the log. Quitting is detected through Player.QuitRequested. The settings
 * test writes the config file back in finally.
 */
using System.IO;
using K;
using PM2;
using Teldelin.Host;
using UnityEngine;
using Xunit;

namespace Teldelin.Tests
{
	// The start: boot, splash, licence screen and main menu (J1, J2, J3, J6, J7, J8).
	public class StartTests
	{
		[Fact]
		public void J2_SplashScreensFadeThenTheMainMenuLoads()
		{
			// The Boot level shows the studio splash after one second; six seconds in, the main
			// menu has loaded.
			Game.Start();
			Game.Do("wait 1");
			Assert.Equal("Boot", Application.loadedLevelName);
			Assert.True(Game.Obj("SplashStudio").activeSelf);
			Game.Do("wait 5");
			Assert.Equal("MainMenu", Application.loadedLevelName);
		}

		[Fact]
		public void J1_MenuShowsVersionMovesCurtainsAndMakesTheSavesFolder()
		{
			Game.Menu();
			string shown = Game.Shown();
			Assert.Contains("_lblVersion: Game v0.7 [ ]\\nScenario Tel v0.7", shown);
			Assert.Contains("btnStart: Start", shown);
			// The curtain controls must have slid outward past these offsets once the menu is up.
			Assert.True(Game.Obj("courtain_left").GetComponent<dfControl>().RelativePosition.x < -100);
			Assert.True(Game.Obj("courtain_right").GetComponent<dfControl>().RelativePosition.x > 740);
			Assert.True(Directory.Exists(Unity.GetExecutablePath() + "saves/"));
			Assert.Contains("KarSceneLogicMainMenu Scene Logic started, initializing...", Game.Log);
		}

		[Fact]
		public void J3_LicenceShowsOnTheFirstMenuVisitOnlyAndMusicStartsAfterIt()
		{
			Game.Start();
			// Six seconds reaches the main menu on a first visit, where the licence covers it and
			// menu music stays off until it is closed.
			Game.Do("wait 6");
			Assert.Contains("lblEulaText", Game.Shown());
			Assert.False(Game.Obj("KarSceneLogicMainMenu").GetComponent<KarSceneLogicMainMenu>()._MusicObject.activeSelf);
			Game.Do("click btnStart", "wait 1");
			// A click on a covered button is refused and logged, so the level does not change.
			Assert.Contains("btnStart can't be reached: a screen above covers it", Game.Log);
			Assert.Equal("MainMenu", Application.loadedLevelName);
			Game.Do("click btnCloseMe", "wait 0.5");
			Assert.True(Game.Obj("MenuMusic").activeSelf);
			Assert.Contains("MenuMusic plays music_menu", Game.Log);
			// Starts a game, quits back to the menu, and checks that the licence is not shown on
			// this second visit.
			Game.Do("click btnStart", "wait 4", "key Escape", "wait 0.5", "click btnQuit", "click btnYes", "wait 1");
			Assert.Equal("MainMenu", Application.loadedLevelName);
			Assert.DoesNotContain("lblEulaText", Game.Shown());
		}

		[Fact]
		public void J6_ExitSavesTheSettingsAndQuits()
		{
			// Config text is read first so the finally block can write it back whatever the
			// asserts do.
			string path = CConfig.GetFilePath(), original = File.ReadAllText(path);
			try
			{
				Game.Menu();
				Globals.sCfg.SetFloat("AUDIO.MusicVolume", 0.5f);
				Game.Do("click btnExit");
				Assert.True(Player.QuitRequested);
				Assert.Contains("AUDIO.MusicVolume=0.5", File.ReadAllText(path));
			}
			finally { File.WriteAllText(path, original); }
		}

		[Fact]
		public void J7_DemoMenuShowsTheBuyOfferAndTheBuyButtonOpensItAndQuits()
		{
			// The --demo argument makes the menu show the demo label and buy link and disable
			// achievements; the buy button opens the link and requests quit.
			Game.Menu("--demo");
			string shown = Game.Shown();
			Assert.Contains("_lblDemo: DEMO", shown);
			Assert.Contains("_lblDemoURL: http://shop.example/buy", shown);
			Assert.False(Game.Obj("btnAchievements").GetComponent<dfButton>().IsEnabled);
			Game.Do("click btnBuyFullGame");
			Assert.Contains("Application.OpenURL: http://shop.example/buy", Game.Log);
			Assert.True(Player.QuitRequested);
		}

		[Fact]
		public void J8_ButtonActionQuitsFromTheLicenceScreen()
		{
			Game.Start();
			// Declining the licence requests quit.
			Game.Do("wait 6", "click btnDecline");
			Assert.True(Player.QuitRequested);
		}

		[Fact]
		public void SteamRequiredBuildWithoutSteamShowsTheNoticeAndDoesNotStart()
		{
			Game.Menu();
			// Setting the flag after the menu has loaded makes Start show the notice and stay in
			// MainMenu without reaching the teardown that logs Destroyed EVERYTHING!.
			PM2GameController.Get()._RequireSteam = true;
			Game.Do("click btnStart", "wait 1");
			Assert.Contains("lblConnectToSteam: Please start Steam to play.", Game.Shown());
			Assert.Equal("MainMenu", Application.loadedLevelName);
			Assert.DoesNotContain("Destroyed EVERYTHING!", Game.Log);
		}
	}
}
