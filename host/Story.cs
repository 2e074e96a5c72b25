// The story's levels: the objects each level script finds by name or is given in the Inspector, blank
// placeholders for their art.
using PM2;
using PM2.AI;
using PM2.AreaTrigger;
using PM2.Interactable;
using Teldelin.Interactable;
using Teldelin.SceneScripts;
using UnityEngine;
using UnityEngine.UI;
using static Teldelin.Host.Build;

namespace Teldelin.Host
{
	public static partial class Scenes
	{
		/// <summary>
		/// Registers seven scenes by name with the method that builds each one. These names are
		/// what the stairs' _TargetScene values refer to.
		/// </summary>
		static void RegisterStory()
		{
			Player.RegisterScene("DeckA_Meeting", Meeting);
			Player.RegisterScene("DeckB", DeckB);
			Player.RegisterScene("CrewDeck", CrewDeck);
			Player.RegisterScene("CargoDeck", CargoDeck);
			Player.RegisterScene("PrisonEscape", PrisonEscape);
			Player.RegisterScene("DeckA_fin", DeckAFin);
			Player.RegisterScene("DemoEnd", DemoEnd);
		}

		// A level with its scene logic, a floor and the spawn point.
		static void Level(float size = 40)
		{
			// Every level starts with the same four steps; size sets both floor dimensions, 40 by
			// default.
			Bootstrap();
			SceneLogic();
			Floor(size, size);
			// The spawn point is 0.9 above the floor. Most stairs in these levels arrive here by
			// this name.
			Waypoint("wp_playerspawn", 0, 0.9f, 0);
		}

		// Stairs or a hatch to another level, arriving at the named waypoint there.
		static void Stairs(string name, float x, float z, string scene, string waypoint)
		{
			// A 1.5 by 2 by 0.2 object one unit up at (x, z), carrying a transitioner to the named
			// scene and waypoint.
			At(name, new Vector3(x, 1, z), 1.5f, 2, 0.2f).Add<PM2InteractableLevelTransitionerLogic>(t => { t._TargetScene = scene; t._TargetWaypoint = waypoint; });
		}

		/// <summary>
		/// A character whose added NPC brain has wandering turned off.
		/// </summary>
		static GameObject Standing(string name, string charID, float x, float z, float yaw = 0)
		{
			GameObject go = Character(name, charID, x, z, yaw);
			go.Add<PM2AIBrainNPC>(b => b._ShouldWander = false);
			return go;
		}

		// The engine room's intro: from the ticket booth to the front stairs, whose trigger ends it.
		static void EngySmallIntro()
		{
			// The trigger is built first because the scene scripts below keep it as
			// _IntroEndAreaTrigger.
			GameObject end = Trigger("areatrigger_introend", -13.5f, 9, 0.5f);
			Standing("char_ticketmaster", "ticketmaster", -8, 3, 270);
			Obj("EngySmall_SceneScripts").Add<KarEngySSceneScripts>(s =>
			{
				s._IntroEndAreaTrigger = end;
				s._IntroFadeInLookAt = Obj("intro_lookat", null, 0, 1.5f, 20);
				// The exit door is wrapped by Room, and the scripts keep its GameObject.
				s._IntroExitDoor = Room(Door("door_intro_exit", new Vector3(-9, 1, 6), true), 4, 9.5f).gameObject;
				s._IntroOnlyGOs = new[] { At("intro_crowd", new Vector3(-8, 1, 14)) };
				s._NonIntroGOs = new[] { At("engy_crew", new Vector3(-8, 1, 16)) };
				s._IntroEndSfx = new[] { new AudioClip { name = "sfx_intro_end", length = 2 } };
				s._RadioRoomDoors = Door("door_radioroom", new Vector3(-14, 1, -4), true).gameObject;
				s._GizmoTrunkDoors = Door("trunk_gizmo", new Vector3(-14, 1, -8), true).gameObject;
				s._UpperDeckDoors = Door("door_upperstairs", new Vector3(14, 1, -4), true).gameObject;
				s._IntroFadeInDuration = 2;
				s._IntroPlayerControlDelay = 2;
			});
		}

		/// <summary>
		/// The door at z 22, the demo-end trigger at z 26 and the stairs at z 29 lie in a line
		/// along x = 0, so the player reaches the trigger before the stairs.
		/// </summary>
		static void DeckAStory()
		{
			Trigger("areatrigger_thebalcony", 0, -26);
			GameObject deckB = Room(Door("door_deckb", new Vector3(0, 1, 22), true), 3, 8.5f).gameObject;
			Trigger<PM2AreaTriggerDemoEnd>("areatrigger_deckb", 0, 26);
			Stairs("door_to_deckb", 0, 29, "DeckB", "wp_from_decka");
			Stairs("stairs_to_crewdeck", -25, 0, "CrewDeck", "wp_playerspawn");
			Obj("DeckA_SceneScripts").Add<KarDeckASceneScripts>(s =>
			{
				s._KitchenDoors = Room(Door("door_kitchen", new Vector3(-20, 1, -5), true), 2.5f, 4).gameObject;
				s._DeckBDoors = deckB;
				// The quartermaster starts inactive.
				s._CharQuarterMaster = Standing("char_quartermaster", "quartermaster", -6, -8).Inactive();
				s._CharSinclair = Standing("char_sinclair", "sinclair", -20, 16, 180);
				s._SinclairMeetAreaTrigger = Trigger("areatrigger_sinclair", -20, 10);
				s._VigSinclairHint1 = At("vig_sinclair_hint1", new Vector3(-18, 1, 16));
				s._PlayerGarmentMale = At("garment_male", new Vector3(-16, 1, -10));
				s._PlayerGarmentFemale = At("garment_female", new Vector3(-17, 1, -10));
				s._TicketMasterMeeting1 = At("ticketmaster_meeting1", new Vector3(2, 1, 18));
				s._TestChamberWall = At("testchamber_wall", new Vector3(25, 1, -22), 4, 2, 0.2f);
				s._TestChamber = At("testchamber", new Vector3(25, 1, -25));
			});
		}

		/// <summary>
		/// Five suspects stand at z 4 to 5 and x from -4 to 4, all at yaw 180.
		/// </summary>
		static void Meeting()
		{
			Level(30);
			Standing("char_quartermaster", "quartermaster", 0, 4, 180);
			Standing("char_borovik", "borovik", -4, 4, 180);
			Standing("char_pogromski", "pogromski", -2, 5, 180);
			Standing("char_msboyel", "msboyel", 2, 5, 180);
			Standing("char_teldelin", "teldelin", 4, 4, 180);
			// The music object starts inactive and carries a 30-long clip.
			GameObject music = Obj("music_suspectchosen").Inactive();
			music.Add<AudioSource>(a => a.clip = new AudioClip { name = "music_suspectchosen", length = 30 });
			Obj("DeckA_Meeting_SceneScripts").Add<KarDeckAMeetingScripts>(s =>
			{
				s._ExitDoor = Door("door_meeting_exit", new Vector3(0, 1, -8), true).gameObject;
				s._ExitAreaTrigger = Trigger("areatrigger_meeting_exit", 0, -11);
				// The stewards use Character, not Standing, so no non-wandering brain is added to
				// them here.
				s._StewardsToApprehend = new[] { Character("char_steward0", "steward", -8, -4), Character("char_steward1", "steward", 8, -4) };
				s._SuspectChosenMusic = music;
			});
		}

		/// <summary>
		/// Adds "wp_from_decka", the waypoint DeckA's door_to_deckb sends the player to.
		/// </summary>
		static void DeckB()
		{
			Level();
			Waypoint("wp_from_decka", 0, 0.9f, -5);
			Stairs("door_to_decka", 0, -8, "DeckA", "wp_playerspawn");
			Items.Place("item_map_deckb", -3, 1, 2);
			Standing("char_msboyel", "msboyel", -4, 4, 90);
			Obj("DeckB_SceneScripts").Add<KarDeckBSceneScripts>(s => s._TicketMasterMeeting2 = At("ticketmaster_meeting2", new Vector3(3, 1, 6)));
		}

		static void CrewDeck()
		{
			Level();
			// The gearbox is made before the reader because the reader's _GearboxToActivate points
			// at it. The gearheart prefab activates the gearbox.
			GameObject gearbox = At("gearbox_shipfix", new Vector3(6, 1, -4));
			gearbox.AddComponent<StoreInformation>();
			gearbox.Add<KarInteractableGearboxLogic>(g => g._ItemThatActivates = Items.ById["item_gearheart0"]);
			GameObject reader = At("punchcard_reader_shipfix", new Vector3(6, 1, 4));
			Obj("punchcard", reader);
			reader.AddComponent<StoreInformation>();
			// The required punchcard id must equal the id of the item placed just below.
			reader.Add<KarInteractablePunchcardReaderLogic>(r => { r._ReqPunchcardID = "item_punchcard0"; r._GearboxToActivate = gearbox; });
			Items.Place("item_punchcard0", -6, 1, -6);
			Stairs("stairs_to_decka", 0, -8, "DeckA", "wp_playerspawn");
			Stairs("stairs_to_cargodeck", 12, -8, "CargoDeck", "wp_playerspawn");
			Items.Place("item_parachutes", -6, 1, 6);
			Items.Place("item_map_crew", 3, 1, 2);
			// A parent at (8, 2, 0). The valve sits at local y 1, which is world (8, 3, 0),
			// because Obj sets local position.
			GameObject parts = Obj("shipfix_parts", null, 8, 2, 0);
			Obj("shipfix_pipe", parts); Obj("shipfix_valve", parts, 0, 1, 0);
			Obj("CrewDeck_SceneScripts").Add<KarCrewDeckSceneScripts>(s =>
			{
				s._FinaleAreaTrigger = Trigger("areatrigger_finale", 0, 15);
				s._FinaleVFX = Obj("vfx_finale", null, 0, 2, 15);
				s._GuardToDisableOnParachutePickup = At("guard_parachutes", new Vector3(-8, 1, 6));
				s._BackEngyDoors = Door("door_backengy", new Vector3(-12, 1, 0), true).gameObject;
				s._ShipFixPunchcardCover = At("punchcard_cover", new Vector3(-6, 1, -6));
				s._ShipFixPunchReader = reader;
				s._ShipFixGearBox = gearbox;
				s._ShipFixItemsToBreak = parts;
				s._ShipFixObjectToActivate = Obj("shipfix_broken", null, 8, 1, 0);
				s._ShipFixSFX = new AudioClip { name = "sfx_shipfix_break", length = 2 };
			});
		}

		static void CargoDeck()
		{
			Level();
			Stairs("stairs_to_crewdeck", 0, -8, "CrewDeck", "wp_playerspawn");
			Items.Place("item_map_cargo", -3, 1, 2);
			// The prisoner is a standing, non-wandering NPC handed to the cargo deck scripts.
			Obj("CargoDeck_SceneScripts").Add<KarCragoSceneScripts>(s => s._PrisonerNPC = Standing("char_prisoner", "prisoner", 4, 6));
		}

		static void PrisonEscape()
		{
			Level();
			Items.Place("item_parachutes", 3, 1, 3);
			Obj("PrisonEscape_SceneScripts").Add<KarPrisonEscapeSceneScripts>(s =>
			{
				s._AreaTriggerEnd = Trigger("areatrigger_escape_end", 0, 12);
				s._BigBangVFX = Obj("vfx_bigbang", null, 0, 2, 12);
			});
		}

		// An end-room document on its stand, showing its page.
		static GameObject EndroomVignette(string id, float x)
		{
			// Place names the copy item_vig_endroom, so it is renamed to id right after. Its
			// _Vignette is the vignette of the same name; for example x = -24 gives a stand at
			// (-24, 1, -24).
			GameObject vig = Items.Place("item_vig_endroom", x, 1, -24);
			vig.name = id;
			vig.GetComponent<PM2.Inventory.PM2InvItemVignette>()._Vignette = Prefabs.Vignettes.Find(v => v.name == id);
			return vig;
		}

		// The finale: the dining room, the balcony and the end room.
		static void DeckAFin()
		{
			// A 60 by 60 floor, with extra waypoints for the prison return, the self-sacrifice and
			// the end room.
			Level(60);
			Waypoint("wp_playerspawn_prison", 0, 0.9f, -4);
			Waypoint("wp_selfsacrifice", 20, 0.9f, 20);
			GameObject endroom = Waypoint("wp_endroom", -20, 0.9f, -20);
			// the people the parachutes may go to, each in a straight line through the balcony's door to the
			// jump-off points behind it
			Standing("char_borovik", "borovik", -2, 6);
			Standing("char_msboyel", "msboyel", 2, 6);
			GameObject fin = Obj("DeckA_fin_SceneScripts");
			fin.Add<AudioSource>(a => { a.clip = new AudioClip { name = "music_endgame", length = 120 }; a.playOnAwake = false; });
			fin.Add<KarDeckAFinSceneScripts>(s =>
			{
				s._BalconyDoors = Room(Door("door_balcony", new Vector3(0, 1, 14), true), 12, 8).gameObject;
				s._BalconyAreaTrigger = Trigger("areatrigger_thebalcony", 0, 18);
				s._MovedUpAreaTrigger = Trigger("areatrigger_movedup", 0, 8);
				s._ReturnToSplashAreaTrigger = Trigger("areatrigger_returntosplash", -20, -28);
				// The jump-off points are at x -0.2 and 0.2, z 14.8, just past the balcony door at
				// z 14.
				s._BalconyJumpoffWaypoint1 = Obj("wp_jumpoff1", null, -0.2f, 0, 14.8f);
				s._BalconyJumpoffWaypoint2 = Obj("wp_jumpoff2", null, 0.2f, 0, 14.8f);
				s._TicketMasterMeetingFinal = At("ticketmaster_final", new Vector3(6, 1, 4));
				s._EndgameAreaToHide = At("endgame_area", new Vector3(0, 3, 16));
				s._ZeppelinOutsideToShow = At("zeppelin_outside", new Vector3(0, 5, 30));
				s._ShowHideSwitchAreaTrigger = Trigger("areatrigger_showzeppelin", 8, 11);
				s._TeldelinNPC = Standing("char_teldelin", "teldelin", 2, 3);
				s._PrisonerNPC = Standing("char_prisoner", "prisoner", -6, 8);
				s._PogromskiNPC = Standing("char_pogromski", "pogromski", -2, 3);
				s._SuicideWadlow = At("wadlow_suicide", new Vector3(10, 1, -6));
				s._SuicideBarman = At("barman_suicide", new Vector3(11, 1, -6));
				s._LivingBarman = Standing("char_barman", "barman", 3, -2);
				s._LivingWadlow = At("wadlow_living", new Vector3(13, 1, -6));
				s._SacrificeCreditsGUIPrefab = Prefabs.Credits;
				KarDeckAFinSceneScripts.CEndgame e = s._Endgame;
				e._FadeoutMessagesGUI = Prefabs.EndgameMessages;
				e._EndroomWaypoint = endroom;
				// Six stands from x -24 to -14 in steps of 2, all at z -24.
				e._SurvivorVignette = EndroomVignette("vig_endroom_survivor", -24);
				e._AirshipVignette = EndroomVignette("vig_endroom_airship", -22);
				e._ProviSecVignette = EndroomVignette("vig_endroom_provisec", -20);
				e._PreacherVignette = EndroomVignette("vig_endroom_preachers", -18);
				e._EidsonVignette = EndroomVignette("vig_endroom_eidson", -16);
				e._AirflightVignette = EndroomVignette("vig_endroom_airflight", -14);
				e._EndroomDunabe = At("endroom_dunabe", new Vector3(-26, 1, -18));
				e._EndroomProviSek = At("endroom_provisek", new Vector3(-26, 1, -19));
				e._EndroomPreachers = At("endroom_preachers", new Vector3(-26, 1, -20));
				e._EndroomEidson = At("endroom_eidson", new Vector3(-26, 1, -21));
				e._EndroomPostmortem = At("endroom_postmortem", new Vector3(-26, 1, -22));
			});
		}

		static void DemoEnd()
		{
			Level(20);
			// Two triggers, AT_BUY and AT_QUIT, sit at x -4 and 4.
			Trigger("AT_BUY", -4, 6);
			Trigger("AT_QUIT", 4, 6);
			GameObject canvas = Obj("DemoEndCanvas");
			canvas.AddComponent<Canvas>();
			// The demo URL label is a Unity UI Text under its own canvas.
			Obj("lblDemoURL", canvas).AddComponent<Text>();
			Obj("DemoEnd_SceneScripts").AddComponent<KarDemoEndSceneScripts>();
		}
	}
}
