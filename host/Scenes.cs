// The scenes the game loads by name, each with the objects its scripts look up: the boot scene, the main menu and
// the levels. Every scene carries the engine bootstrap, so the game starts from any of them.
using K;
using KEngine;
using PM2;
using PM2.AreaTrigger;
using PM2.Interactable;
using Teldelin.Gui;
using Teldelin.Interactable;
using UnityEngine;
using UnityEngine.UI;
using static Teldelin.Host.Build;

namespace Teldelin.Host
{
	public static partial class Scenes
	{
		/// <summary>
		/// The scene loaded at startup unless StartScene is changed first; it is also a registered
		/// scene name.
		/// </summary>
		public const string First = "Boot";
		/// <summary>
		/// LoadFirst reads this when called, so setting it before then picks another first scene.
		/// </summary>
		public static string StartScene = First;

		/// <summary>
		/// Must run before LoadFirst. Prefabs.Make comes first because the builders and Data read
		/// Prefabs fields such as GameController and Conversations. Each name is then mapped to its
		/// builder, so loading "DeckA" runs DeckA.
		/// </summary>
		public static void Register()
		{
			Prefabs.Make();
			Player.RegisterScene("Boot", Boot);
			Player.RegisterScene("MainMenu", MainMenu);
			Player.RegisterScene("EngySmall", EngySmall);
			Player.RegisterScene("DeckA", DeckA);
			RegisterStory();
		}

		public static void LoadFirst()
		{
			Player.LoadLevelNow(StartScene);
		}

		/// <summary>
		/// Every scene builder calls this first, so whichever scene loads carries the bootstrap and
		/// its game-controller prefab.
		/// </summary>
		static void Bootstrap()
		{
			Obj("keEngineBootstrap").Add<keEngineBootstrap>(b => b._GameControllerPrefab = Prefabs.GameController);
		}

		// The engine bootstrap, and two blank splash screens fading in and out before the main menu.
		static void Boot()
		{
			Bootstrap();
			GameObject splash = Obj("Splash");
			// The Fader image sits beside, not inside, the ScreensList holding the two splash
			// images.
			Obj("Fader", splash).AddComponent<Image>();
			GameObject list = Obj("ScreensList", splash);
			Obj("SplashStudio", list).AddComponent<Image>();
			Obj("SplashEngine", list).AddComponent<Image>();
			// Fade, hold and the gap between screens are each 0.5; the fader then moves to
			// "MainMenu", the name MainMenu is registered under.
			splash.Add<KSplashScreensFader>(f => { f._NextSceneName = "MainMenu"; f._FadeTime = 0.5f; f._HoldTime = 0.5f; f._IntermissionTime = 0.5f; });
		}

		static void MainMenu()
		{
			Bootstrap();
			// Created inactive and handed to the scene logic as _MusicObject rather than playing
			// at load; its clip loops.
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
			// Tagged "PM2SceneLogic" so it can be found by tag. Each level builds one through this
			// call, with all its managers on this single object.
			GameObject go = Obj("PM2SceneLogicMain").Tagged("PM2SceneLogic");
			go.Add<KarSceneLogicMain>(l =>
			{
				l._PlayerPrefab = Prefabs.PlayerAvatar;
				l._GuiHUDPrefab = Prefabs.Hud;
				l._GuiPauseMenuPrefab = Prefabs.PauseMenu;
				l._GuiInventoryPrefab = Prefabs.Inventory;
				l._GuiDevConsolePrefab = Prefabs.DevConsole;
				l._GuiQuestPrefab = Prefabs.QuestLog;
				l._GuiInvestigationLogPrefab = Prefabs.InvestigationLog;
				l._GuiCluesPrefab = Prefabs.CluesLog;
				l._GuiMapsPrefab = Prefabs.Maps;
				l._GuiVignetteViewerPrefab = Prefabs.VignetteViewer;
				l._ObjectHilightShader = new Shader { name = "hilight" };
				// Interaction reach of 2.5 world units.
				l._PlayerInteractDistance = 2.5f;
			});
			go.Add<PM2ConvoSystem>(c => c._GuiConvoPrefab = Prefabs.Convo);
			go.AddComponent<KarQuestSystem>();
			go.AddComponent<PM2.Illicit.IllicitManager>();
			// The intro list is filled from Data.IntroTips, so both start-of-game tips go into
			// every level.
			go.Add<KarTutorialManager>(t => Data.IntroTips(t._IntroMsgs));
			go.AddComponent<KarTremorManager>();
			// Indexes Items.ById directly, so item_lockateer0 must be registered before any level
			// is built.
			go.Add<KarGeneralSceneScript>(g => g._IntroSkipDefaultGizmo = Items.ById["item_lockateer0"]);
			go.AddComponent<PM2ScreenFader>();
			go.AddComponent<ScreenshotTaker>();
			return go;
		}

		// A trigger volume that raycasts pass through, with its area component.
		static GameObject Trigger<T>(string name, float x, float z, System.Action<T> init = null, float sx = 4, float sz = 4, float y = 1, float sy = 3) where T : Component
		{
			// Placed at (x, y, z), with y 1 unless given, and a box of sx by sy by sz, 4 by 3 by 4
			// by default.
			GameObject go = Obj(name, null, x, y, z);
			go.layer = LayerMask.NameToLayer("Ignore Raycast");
			Box(go, sx, sy, sz, true);
			go.Add(init);
			return go;
		}

		/// <summary>
		/// The plain player trigger: only y is forwarded, so it gets the default box and no init.
		/// </summary>
		static GameObject Trigger(string name, float x, float z, float y = 1) { return Trigger<PM2AreaPlayerTrigger>(name, x, z, y: y); }

		/// <summary>
		/// Yaw is in degrees about the vertical axis; 0 faces +z.
		/// </summary>
		static GameObject Waypoint(string name, float x, float y, float z, float yaw = 0)
		{
			GameObject wp = Obj(name, null, x, y, z);
			wp.transform.rotation = Quaternion.Euler(new Vector3(0, yaw, 0));
			return wp;
		}

		// A floor of metal plates, whose material picks the footstep sounds.
		static void Floor(float sizeX, float sizeZ)
		{
			// Centred at y -0.5 with a height of 1, so its top face is at y 0, where characters'
			// pivots stand.
			GameObject floor = Obj("Floor", null, 0, -0.5f, 0);
			Box(floor, sizeX, 1, sizeZ);
			floor.Add<MeshRenderer>(r => r.material = Prefabs.MetalFloor);
		}

		// The quest markers: quest, then scene, then "stage" or "stage.task" at its place.
		static void QuestMarkers(params string[] markers)
		{
			// Each call makes a new root, so a scene lists all its markers in one call. Markers
			// naming another scene, such as MainPlot/DeckA in EngySmall, are built as well.
			GameObject root = Obj("QuestMarkers");
			root.AddComponent<PM2.Quest.PM2QuestWaypointsManager>();
			foreach (string m in markers)
			{
				// Format is "Quest/Scene/marker:x,z". Example:
				// "TheOpening/EngySmall/0.TalkToRadio:-16,-4" creates or reuses
				// QuestMarkers/TheOpening/EngySmall and puts "0.TalkToRadio" at (-16, 1, -4).
				string[] p = m.Split(':');
				string[] path = p[0].Split('/');
				// Looked up before created, so the markers of one quest and scene share their
				// parent objects.
				Transform quest = root.transform.Find(path[0]) ?? Obj(path[0], root).transform;
				Transform scene = quest.Find(path[1]) ?? Obj(path[1], quest.gameObject).transform;
				string[] xz = p[1].Split(',');
				Obj(path[2], scene.gameObject, float.Parse(xz[0]), 1, float.Parse(xz[1]));
			}
		}

		// Around the spawn at 2 m, by bearing (0 = ahead), leaving the ways east, south and west free.
		static Vector3 Around(float bearing, float radius = 2f, float y = 1f)
		{
			// Bearing in degrees, clockwise from +z seen from above: x = r·sin, z = r·cos.
			// Example: Around(30) = (1, 1, 1.73) and Around(90) = (2, 1, 0). The scenes use
			// bearings off the multiples of 90, which keeps the four ways clear.
			double r = bearing * System.Math.PI / 180.0;
			return new Vector3(radius * (float)System.Math.Sin(r), y, radius * (float)System.Math.Cos(r));
		}

		// A solid thing with a blank material of its own.
		static GameObject At(string name, Vector3 p, float sx = 0.5f, float sy = 0.5f, float sz = 0.5f)
		{
			// Half a unit on each side by default; each object gets a fresh Material named after
			// it, so none share one.
			GameObject go = Obj(name, null, p.x, p.y, p.z);
			Box(go, sx, sy, sz);
			go.Add<MeshRenderer>(r => r.material = new Material { name = name });
			return go;
		}

		/// <summary>
		/// A 1.2-wide, 2-high, 0.1-thick box turned to face the origin, since LookRotation gets -p
		/// flattened to the ground.
		/// </summary>
		static PM2InteractableDoorLogic Door(string name, Vector3 p, bool locked, string key = "", string picklock = "")
		{
			// hinged at its edge, so it swings out of the doorway
			GameObject go = At(name, p, 1.2f, 2f, 0.1f);
			// The box is offset half the width along local x, and the object is then moved back by
			// the same amount. The pivot thus sits on one edge while the box stays centred on p.
			go.GetComponent<BoxCollider>().center = new Vector3(0.6f, 0, 0);
			go.transform.rotation = Quaternion.LookRotation(new Vector3(-p.x, 0, -p.z));
			// Must follow the rotation, because the shift is taken along the rotated x axis.
			go.transform.position -= go.transform.rotation * new Vector3(0.6f, 0, 0);
			go.AddComponent<StoreInformation>();
			// An empty key means no key item is named.
			return go.Add<PM2InteractableDoorLogic>(d => { d._IsLocked = locked; d._KeyID = key; d._PicklockID = picklock; });
		}

		// A room behind a door, away from the deck's middle: the door's wall, two side walls and a back wall, so
		// the door is the only way in. Gives back the door.
		static PM2InteractableDoorLogic Room(PM2InteractableDoorLogic door, float halfWidth, float depth)
		{
			// Relies on Door's layout: the hinge plus rot·(0.6, 0, 0) is the doorway's centre.
			// Because the door faces the origin, back (its -z) points away from the deck's middle.
			Quaternion rot = door.transform.rotation;
			Vector3 mid = door.transform.position + rot * new Vector3(0.6f, 0, 0);
			Vector3 right = rot * Vector3.right, back = rot * new Vector3(0, 0, -1);
			// The front wall is split around the 1.2-wide doorway: each half is centred at
			// (halfWidth + 0.6)/2 with width halfWidth - 0.6, spanning 0.6 to halfWidth. Example:
			// halfWidth 2 gives centre 1.3 and width 1.4, so 0.6 to 2.0. halfWidth must exceed 0.6
			// or these widths are zero or negative.
			float side = (halfWidth + 0.6f) / 2;
			Wall(door.name + "_wall_left", mid - right * side, rot, halfWidth - 0.6f, 0.2f);
			Wall(door.name + "_wall_right", mid + right * side, rot, halfWidth - 0.6f, 0.2f);
			Wall(door.name + "_wall_leftside", mid - right * halfWidth + back * (depth / 2), rot, 0.2f, depth);
			Wall(door.name + "_wall_rightside", mid + right * halfWidth + back * (depth / 2), rot, 0.2f, depth);
			// 0.2 wider than twice halfWidth, so its ends reach the outer faces of the 0.2-thick
			// side walls at halfWidth + 0.1.
			Wall(door.name + "_wall_back", mid + back * depth, rot, halfWidth * 2 + 0.2f, 0.2f);
			return door;
		}

		/// <summary>
		/// A 3-high box centred at 1.5, so it stands from 0 to 3. It takes the door's rotation, so
		/// sx runs along the door's wall.
		/// </summary>
		static void Wall(string name, Vector3 at, Quaternion rot, float sx, float sz)
		{
			GameObject go = Obj(name, null, at.x, 1.5f, at.z);
			go.transform.rotation = rot;
			Box(go, sx, 3, sz);
		}

		// The engine room, where the game starts.
		static void EngySmall()
		{
			Bootstrap();
			SceneLogic();
			Floor(40, 40);
			Waypoint("wp_playerspawn", 0, 0.9f, 0);
			Waypoint("wp_engy_upperdeck", 8, 0.9f, 8, 90);
			// Lands on DeckA's "wp_from_engysmall", which DeckA places at (5, 0.9, -5); both names
			// must stay in step.
			Stairs("door_to_decka", 0, 2, "DeckA", "wp_from_engysmall");
			// Around is called twice for x and z; its y is not used here.
			Items.Place("item_booze", Around(30).x, 1, Around(30).z);
			// A loot pile worth 5. Add returns the component, so .gameObject gets back to the
			// object for StoreInformation.
			At("loot_coins", Around(60), 0.3f, 0.2f, 0.3f).Add<KarInteractableLootLogic>(l => l._LootAmount = 5).gameObject.AddComponent<StoreInformation>();
			Items.Place("item_battery0", Around(120).x, 1, Around(120).z);
			// The visible mesh is a child of the door with its own material and outliner. The door
			// takes item_key_office, which is placed in this scene at (6, 1, -2).
			GameObject officeMesh = Obj("door_office_mesh", Door("door_office", Around(150), true, "item_key_office").gameObject);
			officeMesh.Add<MeshRenderer>(r => r.material = new Material { name = "door_office" });
			officeMesh.AddComponent<PM2ObjectOutliner>();
			Door("door_storage", Around(210), true);
			// Locked with no key; the gearbox below opens it.
			PM2InteractableDoorLogic upper = Door("door_upperdeck", new Vector3(10, 1, 12), true, "", "none");
			// Takes item_gearheart0 and opens door_upperdeck through _DoorsToOpen.
			At("gearbox_engy", Around(240)).Add<KarInteractableGearboxLogic>(g =>
			{
				g._ItemThatActivates = Items.ById["item_gearheart0"];
				g._DoorsToOpen = new[] { upper.gameObject };
			}).gameObject.AddComponent<StoreInformation>();
			// Sets Player.Stats.FirstGizmo.HasBeenPickedUp, which Data.GameplayVars starts at
			// "false".
			At("gizmo_giver", Around(300)).Add<KarInteractableGizmoGiverLogic>(g => g._OnPickupSetGameVar = "Player.Stats.FirstGizmo.HasBeenPickedUp");
			GameObject juke = At("jukebox", Around(330));
			// playOnAwake is off, so the source does not play when the scene loads.
			juke.Add<AudioSource>(a => a.playOnAwake = false);
			juke.Add<PM2.Audio.PM2EntityJukebox>(j => j._Songs.Add(new AudioClip { name = "song_swing", length = 60 }));
			juke.AddComponent<PM2InteractableJukebox>();
			// Using the ticket book opens the PlayerName screen prefab.
			At("ticket_book", new Vector3(0, 1, -6)).Add<PM2InteractableGuiScreenPusher>(p => p._ScreenPrefab = Prefabs.PlayerName);
			Items.Place("item_key_office", 6, 1, -2);
			Items.Place("item_booze_lyska", 6, 1, 2);
			Items.Place("item_battery0", 6, 1, 0);
			Items.Place("item_battery0", 6, 1, -4);
			Items.Place("item_newspaper0", -2, 1, -6);
			// Shows tip_crouch once, for 3, on entering rather than for as long as the player is
			// inside.
			Trigger<PM2.Tutorial.PM2AreaTriggerTutorialMessage>("area_tutorial_crouch", 4, 0, t => { t._TutorialMsgTag = "tip_crouch"; t._ShowOnlyOnce = true; t._DisplayWhileInArea = false; t._DisplayDuration = 3; });
			GameObject hum = Obj("engine_hum", null, -8, 1, -8);
			hum.Add<AudioSource>(a => { a.clip = new AudioClip { name = "amb_engine_hum", length = 30 }; a.loop = true; a.volume = 0.8f; });
			// Tagged as 3D ambiance; the source above loops at volume 0.8.
			hum.Add<PM2.Audio.PM2AudioSource>(a => a._AudioType = PM2.Audio.EAudioSourceType._Ambiance3D);
			GameObject lamp = At("lamp_engine", new Vector3(-4, 3, -4));
			lamp.AddComponent<KSetRenderQueue>();
			// Sways 0.05 on x and y only; z amplitude is 0.
			lamp.Add<KShaker>(k => { k._AxisX._Amplitude = 0.05f; k._AxisY._Amplitude = 0.05f; k._AxisZ._Amplitude = 0; });
			GameObject plaque = Obj("wallplaque_engineroom", null, -3, 2, 3);
			Obj("text", plaque).Add<TextMesh>(t => t.text = "plaque_engineroom");
			plaque.AddComponent<WallPlaqueController>();
			QuestMarkers("TheOpening/EngySmall/0.TalkToRadio:-16,-4", "TheOpening/EngySmall/2.GoToUpperDeck:8,8", "MainPlot/DeckA/10_10_ReportToRadio.ReportToRadio:-5,5");
			// Sets Level.EngyS.VisitedBoilerRoom to the string "true", the same form GameplayVars
			// uses.
			Trigger<PM2AreaTriggerGameVarSetter>("area_boilerroom", -6, 0, t => { t._GameVarName = "Level.EngyS.VisitedBoilerRoom"; t._ValueToSet = "true"; });
			EngySmallIntro();
		}

		// A character: its capsule, profile, walker, senses and animator; the brain is added by the caller.
		static GameObject Character(string name, string charID, float x, float z, float yaw = 0)
		{
			// The pivot is on the floor, and the capsule, centred at 0.9 and 1.8 high, spans 0 to
			// 1.8. charID should be one of Data.Characters' ids, e.g. "barman".
			GameObject go = Obj(name, null, x, 0, z);
			go.transform.rotation = Quaternion.Euler(new Vector3(0, yaw, 0));
			go.Add<CapsuleCollider>(c => { c.center = new Vector3(0, 0.9f, 0); c.height = 1.8f; c.radius = 0.3f; });
			// The Animator sits on the "character_mesh" child, not on the root.
			Obj("character_mesh", go).AddComponent<Animator>();
			go.Add<PM2.Char.PM2CharProfile>(p => p._CharID = charID);
			go.AddComponent<PM2.Char.PM2CharWalker>();
			go.AddComponent<PM2.Char.PM2CharPlayerSpotter>();
			go.AddComponent<PM2.Char.PM2CharPlayerListener>();
			go.AddComponent<PM2.Char.PM2CharMovementSFX>();
			return go;
		}

		/// <summary>
		/// Each node waits 1 to 2; linking nodes through _NextNode is left to the caller, as
		/// DeckA's patrol does.
		/// </summary>
		static GameObject Node(string name, GameObject parent, float x, float z, float yaw = 0)
		{
			GameObject n = Obj(name, parent, x, 0, z);
			n.transform.rotation = Quaternion.Euler(new Vector3(0, yaw, 0));
			n.Add<PM2.AI.PM2AINode>(a => { a._WaitTimeMin = 1; a._WaitTimeMax = 2; });
			return n;
		}

		static PM2.Vis.PM2VisSector Sector(string name, float x, float z, float sx, float sz)
		{
			// A 6-high trigger box at y 2, sx by sz across; gives back the sector component, not
			// the object.
			return Trigger<PM2.Vis.PM2VisSector>(name, x, z, null, sx, sz, 2, 6).GetComponent<PM2.Vis.PM2VisSector>();
		}

		static void DeckA()
		{
			Bootstrap();
			SceneLogic();
			Floor(60, 60);
			Waypoint("wp_playerspawn", 0, 0.9f, 0);
			Waypoint("wp_from_engysmall", 5, 0.9f, -5, 180);
			Waypoint("wp_diningroom_postmeeting", -5, 0.9f, 5);
			// Boxed in by Room with halfWidth 2 and depth 3, so the only way in is this locked
			// door, which has no key.
			PM2InteractableDoorLogic hatch = Room(Door("door_machineroom", new Vector3(12, 1, 12), true, "", "none"), 2, 3);
			// Sits at Around(90, 2, 1) + (5, 0, -5) = (7, 1, -5). It takes item_gearheart0 and
			// opens the hatch.
			GameObject gearbox = At("gearbox_decka", Around(90, 2, 1) + new Vector3(5, 0, -5));
			gearbox.AddComponent<StoreInformation>();
			gearbox.Add<KarInteractableGearboxLogic>(g => { g._ItemThatActivates = Items.ById["item_gearheart0"]; g._DoorsToOpen = new[] { hatch.gameObject }; });
			// Sits at Around(0, 2, 1) + (5, 0, -5) = (5, 1, -3).
			GameObject reader = At("punchcard_reader", Around(0, 2, 1) + new Vector3(5, 0, -5));
			Obj("punchcard", reader);
			reader.AddComponent<StoreInformation>();
			// The reader takes item_punchcard0, placed at (5, 1, -8), and drives the gearbox
			// above. That gearbox must already exist, which is why it is built first.
			reader.Add<KarInteractablePunchcardReaderLogic>(r => { r._ReqPunchcardID = "item_punchcard0"; r._GearboxToActivate = gearbox; });
			Items.Place("item_punchcard0", 5, 1, -8);
			Items.Place("item_map_decka", -2, 1, -3);
			// the bar: the barman keeps to his counter, Borovik strolls the lounge
			Items.Place("item_booze_lyska", -2.5f, 1, 4.6f);
			// _ShouldWander is off and no node group is given, so only Borovik below gets wander
			// nodes.
			Character("char_barman", "barman", -4, 6, 180).Add<PM2.AI.PM2AIBrainNPC>(b => b._ShouldWander = false);
			// the bar's storeroom, its lock in the barman's sight
			Room(Door("door_bar_storeroom", new Vector3(-6, 1, 1), true), 1.5f, 2);
			GameObject lounge = Obj("nodes_lounge");
			// Three nodes under one parent; that parent is what _WanderAINodeGroup receives.
			Node("node_lounge0", lounge, -10, 4); Node("node_lounge1", lounge, -12, 8, 90); Node("node_lounge2", lounge, -9, 10, 180);
			Character("char_borovik", "borovik", -10, 4).Add<PM2.AI.PM2AIBrainNPC>(b => b._WanderAINodeGroup = lounge);
			// the crew quarters: no passengers allowed, a guard walking up and down
			Trigger<PM2.Illicit.PM2AreaTriggerTrespassZone>("zone_crewquarters", 10, 12, sx: 6, sz: 10);
			GameObject patrol = Obj("nodes_guard");
			// p0 and p1 point at each other, a closed loop between z 8 and 16; the guard starts on
			// p0's spot.
			GameObject p0 = Node("node_patrol0", patrol, 10, 8, 0), p1 = Node("node_patrol1", patrol, 10, 16, 180);
			p0.GetComponent<PM2.AI.PM2AINode>()._NextNode = p1;
			p1.GetComponent<PM2.AI.PM2AINode>()._NextNode = p0;
			Character("guard_crewquarters", "guard", 10, 8).Add<PM2.AI.PM2AIBrainGuard>(g =>
			{
				g._PatrolStartNode = p0;
				g._ConvoWhenCaughtPlayer = Prefabs.Conversations["guard"];
				g._IconsPrefabs = Prefabs.GuardIcons;
				// The guard ignores a player holding item_talkgizmo0; a caught player gets the
				// "guard" conversation.
				g._IgnorePlayerWithBadge = Items.ById["item_talkgizmo0"];
			});
			Waypoint("wp_guard_release", -2, 0.9f, -2);
			// music: the lounge band, and the chase tune while a guard runs after the player
			Obj("music").Add<PM2.Audio.PM2SceneMusicController>(m =>
			{
				// Two songs for normal play and one for the chase.
				m._NormalPlaylist._Songs.AddRange(new[] { new AudioClip { name = "music_lounge0", length = 90 }, new AudioClip { name = "music_lounge1", length = 90 } });
				m._ChasePlaylist._Songs.Add(new AudioClip { name = "music_chase", length = 60 });
			});
			// the sky outside the windows
			GameObject sky = Obj("SkyCamera");
			sky.Add<Camera>(c => c.fieldOfView = 60);
			// KSkyboxController is added disabled but given the camera; KarSkyboxController gets
			// the day, dusk, night and cloud materials.
			sky.Add<KSkyboxController>(k => { k.enabled = false; k._myCamera = sky.GetComponent<Camera>(); });
			sky.Add<KarSkyboxController>(k =>
			{
				k._DaySkyMaterial = new Material { name = "sky_day" };
				k._DusSkykMaterial = new Material { name = "sky_dusk" };
				k._NightSkyMaterial = new Material { name = "sky_night" };
				k._CloudMaterials = new[] { new Material { name = "clouds" } };
			});
			// two sectors for visibility culling: the bar side and the crew side
			GameObject vis = Obj("VisManager");
			vis.AddComponent<PM2.Vis.PM2VisManager>();
			// Both sectors are 24 wide on x and 40 deep: the bar side runs from x -26 to -2, the
			// crew side from 2 to 26.
			Sector("sector_bar", -14, 0, 24, 40);
			Sector("sector_crew", 14, 0, 24, 40);
			// Four props on z -12 at height 2, two per sector (x -8 and -20 on the bar side, 8 and
			// 20 on the crew side), marked static.
			foreach (var r in new[] { ("bar_counter", -8f), ("bar_lamps", -20f), ("crew_bunks", 8f), ("crew_lockers", 20f) })
				At(r.Item1, new Vector3(r.Item2, 2, -12)).isStatic = true;
			DeckAStory();
			// The ReportToRadio marker repeats EngySmall's, at (-5, 5).
			QuestMarkers("MainPlot/DeckA/10_10_ReportToRadio.ReportToRadio:-5,5", "FixTheShip/DeckA/00_Consult_Teldelin.FindThePunchcard:5,-8");
		}
	}
}
