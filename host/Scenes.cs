// The scenes the game loads by name, each with the objects its scripts look up: the boot scene, the main menu and
// the levels. Every scene carries the engine bootstrap, so the game starts from any of them.
using K;
using KEngine;
using PM2;
using PM2.AreaTrigger;
using PM2.Interactable;
using Teldelin.Gui;
using UnityEngine;
using UnityEngine.UI;
using static Teldelin.Host.Build;

namespace Teldelin.Host
{
	public static class Scenes
	{
		public const string First = "Boot";
		public static string StartScene = First;

		public static void Register()
		{
			Prefabs.Make();
			Player.RegisterScene("Boot", Boot);
			Player.RegisterScene("MainMenu", MainMenu);
			Player.RegisterScene("EngySmall", EngySmall);
			Player.RegisterScene("DeckA", DeckA);
		}

		public static void LoadFirst()
		{
			Player.LoadLevelNow(StartScene);
		}

		static void Bootstrap()
		{
			Obj("keEngineBootstrap").Add<keEngineBootstrap>(b => b._GameControllerPrefab = Prefabs.GameController);
		}

		// The engine bootstrap, and two blank splash screens fading in and out before the main menu.
		static void Boot()
		{
			Bootstrap();
			GameObject splash = Obj("Splash");
			Obj("Fader", splash).AddComponent<Image>();
			GameObject list = Obj("ScreensList", splash);
			Obj("SplashStudio", list).AddComponent<Image>();
			Obj("SplashEngine", list).AddComponent<Image>();
			splash.Add<KSplashScreensFader>(f => { f._NextSceneName = "MainMenu"; f._FadeTime = 0.5f; f._HoldTime = 0.5f; });
		}

		static void MainMenu()
		{
			Bootstrap();
			GameObject music = Obj("MenuMusic").Inactive();
			music.Add<AudioSource>(a => { a.clip = new AudioClip { name = "music_menu", length = 120 }; a.loop = true; });
			Obj("KarSceneLogicMainMenu").Add<KarSceneLogicMainMenu>(l =>
			{
				l._GuiMainMenuPrefab = Prefabs.MainMenu;
				l._EulaScreenPrefab = Prefabs.Eula;
				l._MusicObject = music;
			});
		}

		// The scene-logic object of a level, with the managers every level has.
		static GameObject SceneLogic()
		{
			GameObject go = Obj("PM2SceneLogicMain").Tagged("PM2SceneLogic");
			go.Add<KarSceneLogicMain>(l =>
			{
				l._PlayerPrefab = Prefabs.PlayerAvatar;
				l._GuiHUDPrefab = Prefabs.Hud;
				l._GuiPauseMenuPrefab = Prefabs.PauseMenu;
			});
			go.AddComponent<PM2ConvoSystem>();
			go.AddComponent<KarQuestSystem>();
			go.AddComponent<PM2.Illicit.IllicitManager>();
			go.AddComponent<KarTutorialManager>();
			go.AddComponent<KarTremorManager>();
			go.AddComponent<KarGeneralSceneScript>();
			go.AddComponent<PM2ScreenFader>();
			go.AddComponent<ScreenshotTaker>();
			return go;
		}

		static GameObject Waypoint(string name, float x, float y, float z, float yaw = 0)
		{
			GameObject wp = Obj(name, null, x, y, z);
			wp.transform.rotation = Quaternion.Euler(new Vector3(0, yaw, 0));
			return wp;
		}

		static void Floor(float sizeX, float sizeZ)
		{
			Box(Obj("Floor", null, 0, -0.5f, 0), sizeX, 1, sizeZ);
		}

		// The engine room, where the game starts.
		static void EngySmall()
		{
			Bootstrap();
			SceneLogic();
			Floor(40, 40);
			Waypoint("wp_playerspawn", 0, 0.9f, 0);
			Waypoint("wp_engy_upperdeck", 8, 0.9f, 8, 90);
			GameObject door = Obj("door_to_decka", null, 0, 1, 1.2f);
			Box(door, 1.5f, 2, 0.2f);
			door.Add<PM2InteractableLevelTransitionerLogic>(t => { t._TargetScene = "DeckA"; t._TargetWaypoint = "wp_from_engysmall"; });
			GameObject area = Obj("area_boilerroom", null, -6, 1, 0);
			area.layer = LayerMask.NameToLayer("Ignore Raycast");
			Box(area, 4, 3, 4, true);
			area.Add<PM2AreaTriggerGameVarSetter>(t => { t._GameVarName = "Level.EngyS.VisitedBoilerRoom"; t._ValueToSet = "true"; });
		}

		static void DeckA()
		{
			Bootstrap();
			SceneLogic();
			Floor(60, 60);
			Waypoint("wp_playerspawn", 0, 0.9f, 0);
			Waypoint("wp_from_engysmall", 5, 0.9f, -5, 180);
			Waypoint("wp_diningroom_postmeeting", -5, 0.9f, 5);
		}
	}
}
