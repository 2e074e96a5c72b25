// The Inspector data of the scenario's libraries: gameplay variables, characters, quests, items, vignettes.
using System.Collections.Generic;
using K;
using K.Achievements;
using PM2.Char;
using PM2.Quest;
using PM2.Vignette;
using UnityEngine;

namespace Teldelin.Host
{
	/// <summary>
	/// Fills the scenario libraries' lists and maps from literals. Each public method adds to a
	/// collection the caller owns, so calling a list-filling method twice on the same list adds its
	/// entries twice.
	/// </summary>
	public static class Data
	{
		/// <summary>
		/// Reads the arguments as name, value pairs. A trailing name with no value is skipped,
		/// because the loop needs i + 1 inside the array. A name given twice ends with its later
		/// value, since SetOrAdd replaces it. Example: ("a", "1", "b") sets only a to "1".
		/// </summary>
		static void Put(CIStrStrMap map, params string[] nameValues)
		{
			for (int i = 0; i + 1 < nameValues.Length; i += 2)
				map.SetOrAdd(nameValues[i], nameValues[i + 1]);
		}

		/// <summary>
		/// Every value is a string: flags are "true" or "false", Quest.Main.PlayerParachuteLeft is
		/// the digit "2", and Story.PlayerBlamedOrganization and Story.PlayerSuspectsRadioIsFaction
		/// start on words. Several names come back later: the quests' GV_IFTRUE conditions read
		/// them, and EngySmall's gizmo giver and boiler-room trigger set two of them.
		/// </summary>
		public static void GameplayVars(CIStrStrMap vars)
		{
			Put(vars,
				"Player.FirstName", "Ada", "Player.LastName", "Morrow", "Player.FullName", "Ada Morrow", "Player.IsMale", "false",
				"Player.Stats.FirstGizmo", "", "Player.Stats.FirstGizmo.HasBeenPickedUp", "false",
				"Level.EngyS.FinishedIntro", "false", "Level.EngyS.PickedUpTicket", "false",
				"Level.EngyS.PresentedTicketToTicketMaster", "false", "Level.EngyS.VisitedBoilerRoom", "false",
				"Quest.Main.PlayerGaveParachuteTo", "", "Quest.Main.PlayerGaveSecondParachuteTo", "", "Quest.Main.PlayerParachuteLeft", "2",
				"Quest.Main.IsInFinale", "false", "Quest.BorovikFavor.ActivatedAirPump", "false",
				"Quest.MediaMogul.ToldAboutExplosives", "false", "Quest.MediaMogul.ToldShipIsRising", "false", "Quest.MediaMogul.ToldStowaway", "false",
				"Story.AlignedWithSinclair", "false", "Story.AlignedWithRadio", "false",
				"Story.SuspectChosen", "", "Story.SuspectIsPlayer", "false", "Story.SuspectWasDecided", "false",
				"Story.TicketMaster.ToldToGoAway", "false", "Story.CharConvoStage", "0", "Story.PlayerBlamedOrganization", "none",
				"Story.PlayerConfessed", "false", "Story.PlayerSuspectsRadioIsFaction", "postmortem", "Story.ShipFixWasAttempted", "false",
				"Finale.PrisonerPresent", "false", "Finale.TeldelinMissing", "false",
				"Char.Barman.WasGivenCamera", "false", "Char.Borovik.InfluencedToAbandonBeliefs", "false", "Char.Borovik.InfluencedToPursueBeliefs", "false",
				"Char.Borovik.PCargoIsRevolutionary", "false", "Char.Borovik.PlayerIntroducedSelf", "false",
				"Char.Boyel.InfluencedToPursueCompany", "false", "Char.Boyel.InfluencedToPursueExcitement", "false", "Char.Boyel.SmokedWithPlayer", "false",
				"Char.Pogromski.InfluencedToPursueIndividual", "false", "Char.Pogromski.InfluencedToPursueSociety", "false", "Char.Pogromski.PCargoIsHijacking", "false",
				"Char.Teldelin.PCargoIsDepression", "false", "Char.Teldelin.PCargoIsHatePlayer", "false", "Char.Teldelin.PCargoIsStalker", "false");
		}
	
		// ---- quests. A task: "id", or "id|show condition|complete condition|flags|clue condition" where the
		// flags hold A (completing it advances the stage) and N (it adds the next task); a task with a show
		// condition starts inactive. Titles are tags of the "quests" category.

		static CTask T(string spec)
		{
			// Splits on '|' and fills fields only for the parts present, so a bare "id" gives an
			// active task whose title and description are the id. Example:
			// "PickUpTicket||GV_IFTRUE Level.EngyS.PickedUpTicket|A" has four parts. It gets no
			// show condition, the GV_IFTRUE complete condition, advance-stage on, add-next-task
			// off and no clue.
			string[] p = spec.Split('|');
			CTask t = new CTask { _ID = p[0], _Title = p[0], _Description = p[0], _InitialState = EState.Active };
			// An empty second part, as in "id||...", counts as no show condition, so the task
			// stays Active; any other text makes it start Inactive.
			if (p.Length > 1 && p[1] != "") { t._ShowCondition._Condition = p[1]; t._InitialState = EState.Inactive; }
			// Assigned even when empty: "Exit|...||A" gets "" as its complete condition.
			if (p.Length > 2) t._CompleteCondition._Condition = p[2];
			// Flags are found with Contains, so their order and any other letters don't matter:
			// "AN" sets both, "" sets neither.
			if (p.Length > 3) { t._OnCompleteAdvanceStage = p[3].Contains("A"); t._OnCompleteAddNextTask = p[3].Contains("N"); }
			// The clue's name comes from the id, e.g. "FindPCargo_locationclue", and its reveal
			// condition is the fifth part.
			if (p.Length > 4) { t._LocationClue = p[0] + "_locationclue"; t._LocClueRevealCondition._Condition = p[4]; }
			return t;
		}

		/// <summary>
		/// Tasks keep the order of the spec strings; the stage id doubles as title and description.
		/// </summary>
		static CStage S(string id, params string[] tasks)
		{
			CStage s = new CStage { _ID = id, _Title = id, _Description = id };
			foreach (string t in tasks) s._Tasks.Add(T(t));
			return s;
		}

		// The title is the quest's English one, as its "<id>_title" tag reads.
		static CQuest Q(string id, string title, EState initial, params CStage[] stages)
		{
			// Besides the given title, the id also serves as the description; stages keep their
			// argument order.
			CQuest q = new CQuest { _ID = id, _Title = title, _Description = id, _InitialState = initial };
			q._Stages.AddRange(stages);
			return q;
		}

		/// <summary>
		/// Only TheOpening starts Active. Stage and task ids here are what the scenes' quest
		/// markers name as "stage.task", e.g. "10_10_ReportToRadio.ReportToRadio", so renaming one
		/// here needs the same change there.
		/// </summary>
		public static void Quests(List<CQuest> quests)
		{
			quests.Add(Q("TheOpening", "The opening", EState.Active,
				S("0", "TalkToRadio"), S("1", "PickUpTicket||GV_IFTRUE Level.EngyS.PickedUpTicket|A"), S("2", "GoToUpperDeck")));
			// "Exit" shows only once MeetQuarterMaster of the same stage is done, through
			// QUEST_IS_TASK_DONE. GiveParachute has an empty complete condition and only the A
			// flag.
			quests.Add(Q("MainPlot", "Sabotage aboard", EState.Inactive,
				S("10_10_ReportToRadio", "ReportToRadio"), S("10_20_GoToCrewDeck", "GoToCrewDeck"),
				S("10_30_ExploreCrewDeck", "ExploreCrewDeck"), S("10_40_GoToDeckB", "GoToDeckB"),
				S("10_50_MeetBoyel", "MeetBoyel||PLAYER_MET msboyel|A"), S("10_60_MetAllReport", "Report"),
				S("20_10_TheStowaway", "FindStowaway"), S("20_20_QuarterMaster", "TalkToQuarterMaster"),
				S("20_30_RemeetSuspects", "MeetBorovik", "MeetBoyel", "MeetPogromski", "MeetTeldelin"),
				S("20_40_ReportBack", "ReportBack"), S("20_50_TheMeeting", "MeetQuarterMaster", "Exit|QUEST_IS_TASK_DONE MainPlot 20_50_TheMeeting MeetQuarterMaster||A"),
				S("30_10_FindParachutes", "FindParachutes||PLAYER_HAS_ITEM item_parachutes|A"), S("30_20_ReturnUpstairs", "ReturnUpstairs"),
				S("30_50_OneMustLive", "GiveParachute|||A", "MoveUp"), S("30_60_LeapOfFaith", "TheJump")));
			// InsertPunchcard completes on Story.ShipFixWasAttempted and, through N, adds the next
			// task. Activate shows once InsertPunchcard is done and completes on
			// Quest.BorovikFavor.ActivatedAirPump, the same variable that completes FavorBorovik.
			quests.Add(Q("FixTheShip", "Fix the ship", EState.Inactive,
				S("00_Consult_Teldelin", "FindThePunchcard||PLAYER_HAS_ITEM item_punchcard0|A"),
				S("10_FixingTheShip", "InsertPunchcard||GV_IFTRUE Story.ShipFixWasAttempted|N", "Activate|QUEST_IS_TASK_DONE FixTheShip 10_FixingTheShip InsertPunchcard|GV_IFTRUE Quest.BorovikFavor.ActivatedAirPump|A")));
			// Builds one identical one-stage quest per name. Example: "Pogromski" gives charID
			// "pogromski", quest "InvestigatePogromski" and vignette
			// "vig_pcargo_pogromski_thecargo". "Boyel" instead uses "msboyel" and
			// "vig_boyel_passport0". These must match the ids in Characters and Vignettes.
			foreach (string who in new[] { "Borovik", "Boyel", "Pogromski" })
			{
				string charID = who == "Boyel" ? "msboyel" : who.ToLower();
				// FindPCargo completes once the vignette has been viewed, and its location clue is
				// revealed once the character has been met.
				quests.Add(Q("Investigate" + who, who, EState.Inactive, S("0", "TalkTo||PLAYER_MET " + charID, "CheckRoom",
					"FindPCargo||PLAYER_VIEWED_VIG " + (who == "Boyel" ? "vig_boyel_passport0" : "vig_pcargo_" + who.ToLower() + "_thecargo") + "||PLAYER_MET " + charID)));
			}
			// Built outside the loop because its third task is CheckHidingHole, with no
			// conditions, instead of FindPCargo.
			quests.Add(Q("InvestigateTeldelin", "Teldelin", EState.Inactive, S("0", "TalkTo||PLAYER_MET teldelin", "CheckRoom", "CheckHidingHole")));
			quests.Add(Q("FavorBorovik", "A favour for Borovik", EState.Inactive, S("0", "DoTheFavor||GV_IFTRUE Quest.BorovikFavor.ActivatedAirPump|A")));
			quests.Add(Q("FreeThePrisoner", "Free the prisoner", EState.Inactive, S("0", "FreeHim")));
			quests.Add(Q("PrisonEscape", "Escape", EState.Inactive, S("0", "Escape")));
			quests.Add(Q("BoyelSmokes", "Boyel's smokes", EState.Inactive, S("0", "FindTheSmokes||GV_IFTRUE Char.Boyel.SmokedWithPlayer|A")));
			quests.Add(Q("TheCamera", "The barman's camera", EState.Inactive, S("0", "FindTheCamera||PLAYER_HAS_ITEM item_camera0|A", "GiveItToTheBarman||GV_IFTRUE Char.Barman.WasGivenCamera|A")));
		}

		// ---- achievements: id and goal; title and description tags "ACH_<id>" and "ACH_<id>_DESC" ----
		public static void Achievements(CStrAchievementMap map)
		{
			// Each entry is "id" or "id:goal"; the goal must be an integer or int.Parse throws,
			// and without one it is 1. Example: "PickupMoney10:10" gives id PickupMoney10, goal
			// 10, and tags "ACH_PickupMoney10" and "ACH_PickupMoney10_DESC"; "PickupCamera" gets
			// goal 1.
			string[] ids = {
				"PickupMoney10:10", "PickupMoney20:20", "PickupMoney30:30", "PickupBooze10:10", "PickupBooze20:20",
				"PickupCamera", "PickupSlippers", "PickupGearheart", "PickupLockateer", "PickupVenticator", "PickupDunabeBadge", "PickupPrybar",
				"ReadVigs10:10", "ReadNewspapers10:10", "QuestFavorBorovik", "QuestBoyelSmokes", "QuestFixTheShip", "QuestFreeThePrisoner",
				"QuestCameraBarman", "ConvoPissOffBorovik", "ConvoCommonwealthDog", "ConvoKindEar", "ConvoTatteltale",
				"Investigation10:10", "Investigation20:20", "Investigation30:30", "PlotYouAreSaboteur", "PlotConfessToSabotage",
				"PlotConfessToSabotageTriedFixShip", "PlotBlameBorovik", "PlotBlamePogromski", "PlotBlameTeldelin", "PlotBlameBoyel",
				"PlotAlignWithSinclair", "PlotAlignWithRadio", "PlotDisalignWithRadio", "GameplayCrateLover:10", "GameplayDrink10:10",
				"GameplayDrink20:20", "GameplayGoOutsideShip", "ProgressGetToDeckA", "EndNoToolsUsed", "EndNeverSuspicious", "EndNeverCaught",
				"EndSelfSacrifice", "EndNeverDrank", "EndCompetionSpeed10", "EndCompetionSpeed20", "EndCompetionCount10", "EndCompetionCount20" };
			foreach (string spec in ids)
			{
				string[] p = spec.Split(':');
				// Every achievement gets its own locked texture object, each named "ach_locked",
				// plus an unlocked one named "ach_" and its id.
				map.Add(p[0], new CAchievement
				{
					_ID = p[0], _Title = "ACH_" + p[0], _Description = "ACH_" + p[0] + "_DESC", _Goal = p.Length > 1 ? int.Parse(p[1]) : 1,
					_IconLocked = new Texture2D { name = "ach_locked" }, _IconUnlocked = new Texture2D { name = "ach_" + p[0] }
				});
			}
		}
	
		// ---- vignettes (documents, maps, clues): "id:category"; a page with its title and text labels, named by
		// their tags in the vignettes category; newspapers pause the game while read ----
		public static void Vignettes(List<GameObject> list)
		{
			// The categories are map, clue, background and newspaper; only newspaper turns on
			// _ShouldPauseGame below.
			string[] ids = {
				"vig_map_decka:map", "vig_map_deckb:map", "vig_map_crew:map", "vig_map_cargo:map",
				"vig_boyel_passport0:clue", "vig_pcargo_borovik_thecargo:clue", "vig_pcargo_pogromski_thecargo:clue",
				"vig_pcargo_teldelin_thecargo:clue", "vig_bar:background", "vig_engy_logbook:background",
				"vig_news_herald0:newspaper", "vig_news_herald1:newspaper" };
			foreach (string spec in ids)
			{
				// p is declared inside the loop body, so each prefab's callback keeps its own id
				// and category.
				string[] p = spec.Split(':');
				list.Add(Player.Prefab(p[0], go =>
				{
					go.AddComponent<dfPanel>();
					// Label names come from the id, e.g. "vig_map_decka_title" and
					// "vig_map_decka_text", and the same title tag goes into _Title.
					Build.Label(go, p[0] + "_title");
					Build.Label(go, p[0] + "_text");
					go.Add<PM2VignetteObject>(v => { v._Title = p[0] + "_title"; v._Category = p[1]; v._ShouldPauseGame = p[1] == "newspaper"; });
				}));
			}
			// the end room's papers and the survivor's interview, whose texts the endgame writes
			foreach (string id in new[] { "airship", "provisec", "preachers", "eidson", "airflight", "survivor" })
				list.Add(Player.Prefab("vig_endroom_" + id, go =>
				{
					go.AddComponent<dfPanel>();
					// The survivor's interview gets a name label and a rich-text body. Each of the
					// other five gets the same five label names, "_endgame_newspaper_date" through
					// "_endgame_newspaper_sidetitle2".
					if (id == "survivor")
					{
						Build.Label(go, "_vig_endroom_survivor_cover_survivorname");
						Build.Control<dfRichTextLabel>(go, "_vig_endroom_survivor_cover_body0");
					}
					else
						foreach (string part in new[] { "date", "title", "body", "sidetitle1", "sidetitle2" })
							Build.Label(go, "_endgame_newspaper_" + part);
					// All six share the title tag "vig_endroom_title" and the newspaper category,
					// but _ShouldPauseGame is not set here, unlike the newspapers above.
					go.Add<PM2VignetteObject>(v => { v._Title = "vig_endroom_title"; v._Category = "newspaper"; });
				}));
		}

		// ---- tutorial tips shown at the start of the game ----
		public static void IntroTips(List<KarTutorialManager.CTimedTutorialMessage> tips)
		{
			// The first tip shows at 1 for 4, so it has ended, at 5, before the second begins at
			// 6.
			tips.Add(new KarTutorialManager.CTimedTutorialMessage { _MsgTag = "intro_move", _TimeToShow = 1, _Duration = 4 });
			tips.Add(new KarTutorialManager.CTimedTutorialMessage { _MsgTag = "intro_interact", _TimeToShow = 6, _Duration = 4 });
		}

		// ---- characters: id, conversation, whether they report illicit acts; the charvars they start with ----
		public static void Characters(List<PM2CharacterAsset> chars)
		{
			// Both "boyel" and "msboyel" are characters; the quests' PLAYER_MET conditions use
			// "msboyel".
			foreach (string id in new[] { "barman", "guard", "borovik", "boyel", "msboyel", "pogromski", "teldelin", "sinclair", "quartermaster", "prisoner", "steward", "ticketmaster" })
			{
				// An id without a conversation of its own in Prefabs.Conversations falls back to
				// "passenger", which must exist there.
				string convo = Prefabs.Conversations.ContainsKey(id) ? id : "passenger";
				PM2CharacterAsset a = new PM2CharacterAsset { _CharID = id, _Conversation = Prefabs.Conversations[convo], _CanSpotIllicitActions = true };
				// PM2Library_Characters.ConfigureScenarioData copies these defaults into any
				// character state that lacks them, and its Verify puts them in the dummy state.
				a._DefaultCharVars.SetOrAdd("DrinksPoured", "0");
				a._DefaultCharVars.SetOrAdd("CanTakeParachute", "true");
				chars.Add(a);
			}
		}
	}
}
