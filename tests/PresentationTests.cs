/*
 * Checks sound, music, visual effects and culling in running levels. Each test starts a game or a
 * level, changes settings through Globals.sCfg or story commands, waits briefly so components can
 * react, then reads component state. That state includes audio volumes, material properties,
 * camera and skybox, and renderer enabled flags. The waits matter because the components react to
 * settings and quest changes over later frames, not at the moment a value is set.
 */
using K;
using PM2;
using PM2.Audio;
using UnityEngine;
using Xunit;

namespace Teldelin.Tests
{
	// Audio, music, footsteps, outlines, tremors, sky and visibility culling (J80-J83, J85-J88).
	public class PresentationTests
	{
		[Fact]
		public void J80_AudioSettingsSetTheListenerAndEachSourceType()
		{
			Game.NewGame();
			AudioSource hum = Game.Get<AudioSource>("engine_hum");
			Assert.True(hum.isPlaying);
			// The ambient hum plays at 0.8, and once the ambiance setting drops to 0.5 the test
			// expects 0.4. The overall setting goes straight to the listener volume.
			Assert.Equal(0.8f, hum.volume, 3);
			Globals.sCfg.SetFloat("AUDIO.AmbianceVolume", 0.5f);
			Globals.sCfg.SetFloat("AUDIO.Volume", 0.7f);
			Game.Do("wait 0.2");
			Assert.Equal(0.4f, hum.volume, 3);
			Assert.Equal(0.7f, AudioListener.volume, 3);
			Globals.sCfg.SetBool("AUDIO.Ambiance3dEnabled", false);
			Game.Do("wait 0.2");
			// Turning 3D ambiance off disables the source rather than muting it.
			Assert.False(hum.enabled);
			// The ambiance changes leave the 2D music type volume at 1.
			Assert.Equal(1, PM2GameController.GetAudioMan().GetSourceTypeVolume(EAudioSourceType._Music2D));
			// A throwaway clip is enough to show that PlaySfx2D logs the name of what it plays.
			PM2GameController.GetAudioMan().PlaySfx2D(new AudioClip { name = "sfx_click", length = 0.2f });
			Assert.Contains("plays sfx_click", Game.Log);
		}

		[Fact]
		public void J81_MusicPlaysItsPlaylistFollowsTheMusicVolumeAndTurnsToTheChaseTune()
		{
			Game.Start("DeckA");
			Globals.sCfg.SetFloat("AUDIO.MusicVolume", 0.2f);
			Game.Do("wait 6");
			Assert.Contains("music plays music_lounge0", Game.Log);
			PM2SceneMusicController music = Game.Get<PM2SceneMusicController>("music");
			// The music controller's maximum volume follows the music setting of 0.2, and no
			// source on it plays louder, allowing a small float tolerance.
			Assert.Equal(0.2f, music.GetMaxVolume(), 3);
			foreach (AudioSource src in Game.Obj("music").GetComponents<AudioSource>())
				Assert.True(src.volume <= 0.2f + 1e-4f);
			// The NPC's audio source holds the metal step clip.
			Assert.Equal("step_metal", Game.Obj("char_borovik").GetComponent<AudioSource>().clip.name);
			Game.StandBeforeGuard(4);
			// Being confronted by a guard switches the music to the chase tune within 2.5 seconds.
			Game.Do("wait 2.5");
			Assert.Contains("plays music_chase", Game.Log);
		}

		[Fact]
		public void J82_FootstepsFollowTheFloorAndStopWhenStill()
		{
			Game.NewGame();
			Game.Do("hold D", "wait 0.4");
			// The step source is found by its clip name. It is audible while walking and fades to
			// zero within a second of stopping.
			AudioSource steps = System.Array.Find(Game.PlayerGO.GetComponents<AudioSource>(), a => a.clip != null && a.clip.name == "step_metal");
			Assert.NotNull(steps);
			Assert.True(steps.volume > 0);
			Game.Do("release D", "wait 1");
			Assert.Equal(0, steps.volume, 2);
			// turned off and on again, they play
			Game.Story("CFG_SET AUDIO.PlayerMovementSfxEnabled false");
			// After movement sounds are switched off and back on, walking must start the steps
			// again.
			Game.Do("wait 0.2");
			Game.Story("CFG_SET AUDIO.PlayerMovementSfxEnabled true");
			Game.Do("hold D", "wait 0.4", "release D");
			Assert.True(steps.isPlaying && steps.volume > 0);
		}

		[Fact]
		public void J83_LookingAtAnInteractableMakesItGlow()
		{
			Game.NewGame();
			Material mat = Game.Obj("door_office_mesh").GetComponent<Renderer>().material;
			// Standing here puts the office door within reach.
			Game.StandAt(0.5f, -0.9f);
			Game.Do("lookat door_office", "wait 0.1");
			float glow = 0;
			// The highlight value is sampled over 30 frames and its peak must pass 1.3. The
			// message reports shader, player and door positions if the check fails.
			for (int i = 0; i < 30; i++) { Player.Frame(); glow = Mathf.Max(glow, mat.GetFloat("_Hilight")); }
			Assert.True(glow > 1.3f, "glow " + glow + " hasShader " + (mat.shader != null) + " pos " + Game.PlayerGO.transform.position + " door " + Game.Obj("door_office").transform.position);
			Game.StandAt(0, 10);
			// Far away, every frame must read exactly 1, the value with no highlight.
			for (int i = 0; i < 30; i++) { Player.Frame(); Assert.Equal(1, mat.GetFloat("_Hilight")); }
		}

		[Fact]
		public void J85_ATremorRampsTheShakeAndTheSettingStopsIt()
		{
			Game.NewGame();
			KarTremorManager tremors = PM2SceneLogicMain.Get().GetComponent<KarTremorManager>();
			KPlayerFPSViewController view = Game.PlayerGO.GetComponent<KPlayerFPSViewController>();
			// The shake ramps up: at 0.4 seconds it is above zero but below its later value, and
			// by 1.8 seconds it holds at the 0.4 given here.
			tremors.DoTremor(4, 0.4f, 50, null);
			Game.Do("wait 0.4");
			float rising = view._ShakeDeltaX;
			Game.Do("wait 1.4");
			float held = view._ShakeDeltaX;
			Assert.True(rising > 0 && rising < held);
			Assert.Equal(0.4f, held, 2);
			// Turning tremors off disables the shake within 0.1 seconds and resets its offset to
			// zero.
			Globals.sCfg.SetBool("Teldelin.EnableTremors", false);
			Game.Do("wait 0.1");
			Assert.False(view._ShakeIsEnabled);
			Assert.Equal(0, view._ShakeDeltaX);
		}

		[Fact]
		public void J86_TheSkyFollowsTheMainQuestAndTheView()
		{
			Game.Start("DeckA");
			Game.Do("wait 4");
			Assert.Equal("sky_day", RenderSettings.skybox.name);
			// The skybox follows MainPlot: day at the start, dusk at 10_40_GoToDeckB, night at
			// 30_10_FindParachutes.
			PM2SceneLogicMain.Get().GetQuestManager().SetQuestStage("MainPlot", "10_40_GoToDeckB", true);
			Game.Do("wait 0.2");
			Assert.Equal("sky_dusk", RenderSettings.skybox.name);
			PM2SceneLogicMain.Get().GetQuestManager().SetQuestStage("MainPlot", "30_10_FindParachutes", true);
			Game.Do("wait 0.2");
			Assert.Equal("sky_night", RenderSettings.skybox.name);
			Game.Do("lookat char_barman", "wait 0.1");
			// The sky camera copies the main camera's rotation.
			Assert.Equal(GameObject.FindGameObjectWithTag("MainCamera").transform.rotation.eulerAngles, Game.Obj("SkyCamera").transform.rotation.eulerAngles);
		}

		[Fact]
		public void J87_RenderersOutsideThePlayersSectorAndItsNeighboursAreOff()
		{
			Game.Start("DeckA");
			// Turning the culler log on lets the sector change show up in the log.
			Globals.sCfg.SetBool("DEBUG.LogVisCuller", true);
			Game.Do("wait 4");
			Game.StandAt(14, 0);
			Game.Do("wait 0.5");
			// At x 14 the player is in the crew sector, so the bar counter is off and the bunks
			// are on. At x -14 it is the other way round.
			Assert.Contains("PM2Vis: Current Player Holder changed to: sector_crew", Game.Log);
			Assert.False(Game.Get<Renderer>("bar_counter").enabled);
			Assert.True(Game.Get<Renderer>("crew_bunks").enabled);
			Game.StandAt(-14, 0);
			Game.Do("wait 0.5");
			Assert.True(Game.Get<Renderer>("bar_counter").enabled);
			Assert.False(Game.Get<Renderer>("crew_bunks").enabled);
		}

		[Fact]
		public void J88_ShakerJittersAndRenderQueueIsSet()
		{
			Game.NewGame();
			Transform lamp = Game.Obj("lamp_engine").transform;
			Vector3 start = lamp.localPosition;
			Game.Do("wait 0.5");
			// The shaker moves the lamp within half a second but keeps it within 0.2 units of
			// where it started.
			Assert.NotEqual(start, lamp.localPosition);
			Assert.True((lamp.localPosition - start).magnitude < 0.2f);
			// The lamp's first material is given render queue 3000.
			Assert.Equal(3000, lamp.GetComponent<Renderer>().materials[0].renderQueue);
		}
	}
}
