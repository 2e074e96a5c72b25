/*
 * Tests the main-menu screens through the harness. Game.Menu loads the menu, and Game.Do scripts
 * clicks, typing, dropdown choices, key rebinding and waits. Game.Showing and Game.Shown read back
 * the visible widget text. The options and bindings changed here are saved between runs, so tests
 * that change them restore the config file, the current culture or the input bindings in finally
 * blocks, keeping later tests unaffected. The bug-report test first posts to a local server
 * started by Game.StatsServerAt, then to a port with no server, to see both the success and error
 * messages.
 */
using System.IO;
using System.Linq;
using K;
using PM2;
using Teldelin.Gui;
using Teldelin.Host;
using UnityEngine;
using Xunit;

namespace Teldelin.Tests
{
	// Menus and screens: options, language, controls, credits, achievements, bug report (J15-J17, J73, J76, J77).
	public class MenuTests
	{
		[Fact]
		public void J15_AnOptionChangesTheSettingAtOnceAndAfterARestart()
		{
			// The config file text is kept so the finally block can write it back exactly, because
			// the option changes below are saved to disk.
			string path = CConfig.GetFilePath(), original = File.ReadAllText(path);
			// on a machine whose numbers are written with a decimal comma
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			// Under pl-PL, 0.4 is written "0,4", so this checks that the saved volume reads back
			// as 40 and not as some other number.
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("pl-PL");
			try
			{
				Game.Menu();
				Game.Do("click btnOptions", "wait 0.3", "type sldMusicVolume 40", "click chkQuestNotifications");
				// A slider value of 40 is stored as 0.4, checked to three decimal places, and the
				// quest-notification checkbox click stores false.
				Assert.Equal(0.4f, Globals.sCfg.GetFloat("AUDIO.MusicVolume", 1), 3);
				Assert.False(Globals.sCfg.GetBool("GAME.ShowQuestUpdateNotifications", true));
				Game.Showing("Value: 40%");
				// Leaving and reloading the menu stands in for a restart, so the slider and
				// checkbox must show the values read back from the saved config.
				Game.Do("click btnBack", "click btnExit");
				Game.Menu();
				Game.Do("click btnOptions", "wait 0.3");
				Game.Showing("sldMusicVolume: 40");
				Game.Showing("chkQuestNotifications: [ ]");
			}
			finally { File.WriteAllText(path, original); System.Globalization.CultureInfo.CurrentCulture = culture; }
		}

		[Fact]
		public void ConfigControlMapsSettingsToItsRangeAndRejectsABadRange()
		{
			Game.Menu();
			GameObject go = new GameObject("sldBad");
			go.AddComponent<dfSlider>();
			// Setting min equal to max leaves no range to map onto, so the control logs a setup
			// error. The error names the variable, its type (Bool, because the type was left
			// unset), its default value and the range 1-1.
			go.Add<KarGuiConfigControl>(c => { c._VarName = "AUDIO.SfxVolume"; c._VarMin = 1; c._VarMax = 1; });
			Game.Do("wait 0.1");
			Assert.Contains("KarGuiConfigControl for Var [AUDIO.SfxVolume] is of type [Bool] and Default Value []  and range [1-1] is not setup correctly.", Game.Log);
			Globals.sCfg.SetFloat("AUDIO.SfxVolume", 0.25f);
			// The slider runs 0–200 and the variable 0–1. Worked numbers: 0.25 maps to 0.25 × 200
			// = 50, and moving the slider to 150 writes 150 / 200 = 0.75 back to the config.
			dfSlider slider = new GameObject("sldSfx").Add<dfSlider>(s => { s.MinValue = 0; s.MaxValue = 200; });
			slider.gameObject.Add<KarGuiConfigControl>(c => { c._VarName = "AUDIO.SfxVolume"; c._VarType = KarGuiConfigControl.EType.Float; c._VarMin = 0; c._VarMax = 1; });
			// The short wait gives the new control a frame to read its starting value from the
			// config.
			Game.Do("wait 0.1");
			Assert.Equal(50, slider.Value);
			slider.Value = 150;
			Assert.Equal(0.75f, Globals.sCfg.GetFloat("AUDIO.SfxVolume", 0), 3);
		}

		[Fact]
		public void J16_J17_LanguageChoiceReloadsStringsAndControlsShowsTheBindings()
		{
			Game.Menu();
			Game.Do("click btnOptions", "wait 0.3");
			// The asterisk marks the language currently in use.
			Game.Showing("_dropdownLanguage: *english | polski");
			Game.Do("select _dropdownLanguage 1");
			Assert.Contains("Changing Language to: polski", Game.Log);
			// Choosing a language reloads the strings at once, and choosing index 0 again brings
			// the English string back.
			Assert.Equal("Wczytaj", Lang.GetStr("gui", "MenuLoad"));
			Game.Do("select _dropdownLanguage 0");
			Assert.Equal("Load", Lang.GetStr("gui", "MenuLoad"));
			Game.Do("click btnControls");
			// Each action's bindings are logged as the mouse or keyboard key, then the joystick
			// button.
			Assert.Contains("Interact: Mouse0 / Joystick1Button0", Game.Log);
		}

		[Fact]
		public void J17_AReboundKeyActsAndStaysUnlessResetOnLoad()
		{
			Game.Menu();
			// Interact is rebound to F in the menu, and closing the rebind screen keeps the
			// binding for the next game.
			Game.Do("click btnOptions", "wait 0.3", "click btnControls", "rebind Interact F", "rebind close");
			Game.NewGame();
			Game.Do("lookat item_booze", "key F", "wait 0.3");
			Assert.True(Game.Inventory.HasItemOfID("item_booze"));
			// With INPUT.ResetOnLoad true, the next launch returns the bindings to their defaults,
			// so F stops picking items up and Mouse0 works again.
			Game.Story("CFG_SET INPUT.ResetOnLoad true");
			Game.Do("key Escape", "wait 0.5", "click btnQuit", "click btnYes", "wait 1", "click btnExit");
			try
			{
				Game.NewGame();
				Game.Do("lookat item_booze", "key F", "wait 0.3");
				Assert.False(Game.Inventory.HasItemOfID("item_booze"));
				Game.Do("key Mouse0", "wait 0.3");
				Assert.True(Game.Inventory.HasItemOfID("item_booze"));
			}
			finally
			{
				// The reset flag is switched off and saved, the inputs are reset, and PlayerPrefs
				// is flushed, so the F binding cannot carry over into other tests.
				Globals.sCfg.SetBool("INPUT.ResetOnLoad", false);
				Globals.sCfg.Save();
				cInput.ResetInputs();
				PlayerPrefs.Save();
			}
		}

		[Fact]
		public void J73_CreditsFillFromTheirTagsScrollAndEscapeReturns()
		{
			Game.Menu();
			Game.Do("click btnCredits", "wait 0.5");
			dfScrollPanel panel = Game.Get<dfScrollPanel>("CreditsScrollPanel");
			Game.Showing("TELDELIN<br />");
			// The credits start at the top and scroll by themselves, moving more than 50 units
			// within two seconds.
			Assert.Equal(0, panel.ScrollPosition.y);
			Game.Do("wait 2");
			Assert.True(panel.ScrollPosition.y > 50);
			Assert.Contains("Every passenger who got lost on deck B", Game.Get<dfRichTextLabel>("lblCredits").Text);
			Game.Do("key Escape", "wait 0.3");
			// Escape removes the credits panel from the scene rather than hiding it.
			Assert.Null(GameObject.Find("CreditsScrollPanel"));
			Game.Do("click btnAbout", "wait 0.3");
			Game.Showing("Lead: Made by the Teldelin crew");
			Game.Showing("lblTeam: Thanks for travelling with us.");
			Game.Showing("_lblVersion: 0.7");
		}

		[Fact]
		public void J76_OneRowPerAchievementLockedOnesTinted()
		{
			Game.Menu();
			// One achievement is forced unlocked and another locked, so both row styles can be
			// compared.
			PM2GameController.GetAchievements()._Achievements["PickupCamera"].Unlocked = true;
			PM2GameController.GetAchievements()._Achievements["PickupSlippers"].Unlocked = false;
			Game.Do("click btnAchievements", "wait 0.3");
			dfPanel[] rows = Object.FindObjectsOfType<dfPanel>().Where(p => p.name == "pnlAchievementTemplate(Clone)").ToArray();
			Assert.Equal(PM2GameController.GetAchievements()._Achievements.Count, rows.Length);
			dfPanel camera = rows.First(r => r.GetComponentInChildren<dfLabel>().Text == "Pickup Camera");
			dfPanel slippers = rows.First(r => r.GetComponentInChildren<dfLabel>().Text == "Pickup Slippers");
			// Locked rows get a background red channel of 127, and unlocked rows do not.
			Assert.Equal(127, slippers.BackgroundColor.r);
			Assert.NotEqual(127, camera.BackgroundColor.r);
		}

		[Fact]
		public void J77_BugReportPostsToTheServerAndShowsTheAnswer()
		{
			Game.NewGame();
			// The harness serves a local port and points the named config URL at the given path.
			// The log then lists the fields the server received as "name = value" lines.
			Game.StatsServerAt(18765, "DEBUG.BugReportURL", "/bugreport");
			Game.Do("key Escape", "wait 0.5", "click btnBugReport", "wait 0.3", "type utxtSubject Door stuck", "type utxtDescription It will not open.", "click btnSend", "wait 1");
			Game.Showing("lblSendStatus: Feedback Sent Successfully!");
			Assert.Contains("subject = Door stuck", Game.Log);
			Assert.Contains("scene = EngySmall", Game.Log);
			// This URL uses a port with no server, so the second send fails and the status label
			// shows the error text.
			Globals.sCfg.SetStr("DEBUG.BugReportURL", "http://127.0.0.1:18766/bugreport");
			Game.Do("click btnSendCancel", "wait 0.3", "click btnBugReport", "wait 0.3", "click btnSend", "wait 1");
			Game.Showing("lblSendStatus: Error Sending Feedback:");
		}
	}
}
