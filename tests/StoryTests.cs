/*
 * Plays the story levels from the intro to the endings and the demo end. Each test starts a new
 * game, or a named scene with Game.Start (optionally with --demo), and waits for the level to
 * settle. It then mixes direct positioning with StandAt, interactions, conversation clicks, and
 * Game.Story commands such as DB_QUEST_JUMP that move quest state straight to a stage. Game
 * variables and quest state carry the story from one level to the next, so after each transition
 * the tests check the variables and which objects exist. The At helper doubles as a check that
 * walking into a trigger did or did not change level.
 */
using PM2;
using PM2.AI;
using PM2.AI.State;
using PM2.Char;
using PM2.Interactable;
using Teldelin.Gui;
using UnityEngine;
using Xunit;

namespace Teldelin.Tests
{
	// The level scripts, the meeting, the escape, the finale, the endgame and the demo end (J60-J72, J74).
	public class StoryTests
	{
		/// <summary>
		/// Quest state is read through the scene logic that is current each time the property is
		/// used.
		/// </summary>
		static PM2.Quest.PM2QuestSystem Quests { get { return PM2SceneLogicMain.Get().GetQuestManager(); } }
		static bool IsOpen(string door) { return Game.Get<PM2InteractableDoorLogic>(door).IsOpen(); }

		/// <summary>
		/// Places the player at x, z, waits the given seconds, then checks which level is loaded.
		/// </summary>
		static void At(string scene, float x, float z, float seconds)
		{
			Game.StandAt(x, z);
			Game.Do("wait " + seconds);
			Assert.Equal(scene, Application.loadedLevelName);
		}

		[Fact]
		public void J61_TheIntroEndsOnTheStairsAndTheOpeningOpensTheEngineRoom()
		{
			Game.NewGame();
			// The default of true means a missing variable would also fail, so the variable must
			// exist and be false.
			Assert.False(Game.Vars.GetBool("Level.EngyS.FinishedIntro", true));
			Assert.NotNull(Game.Obj("intro_crowd"));
			Assert.Null(Game.Obj("engy_crew"));
			Assert.False(IsOpen("door_intro_exit"));
			// walls leave the exit door the only way to the stairs
			Game.StandAt(-10, 13);
			Game.Do("lookat areatrigger_introend", "hold W", "wait 2", "release W");
			// Walking onto the stairs without the ticket leaves the intro unfinished.
			Assert.False(Game.Vars.GetBool("Level.EngyS.FinishedIntro", true));
			// The ticket flag is set directly. The three replies to the ticket master then open
			// the exit door for good, since it cannot be closed again.
			Game.Story("GV_SET Level.EngyS.PickedUpTicket true");
			Game.StandAt(-8, 1);
			Game.Interact("char_ticketmaster");
			Game.Do("click guiconvo_response0", "wait 0.3", "click guiconvo_response0", "wait 0.3", "click guiconvo_response0", "wait 0.5");
			Assert.True(IsOpen("door_intro_exit"));
			Assert.False(Game.Get<PM2InteractableDoorLogic>("door_intro_exit")._CanBeReclosed);
			Game.StandAt(-13.5f, 9);
			// Reaching the stairs with the door open ends the intro: the crowd goes, the crew
			// appears, and the end sound plays.
			Assert.True(Game.Vars.GetBool("Level.EngyS.FinishedIntro", false));
			Assert.Null(Game.Obj("intro_crowd"));
			Assert.NotNull(Game.Obj("engy_crew"));
			Assert.Contains("plays sfx_intro_end", Game.Log);
			Assert.False(IsOpen("door_radioroom") || IsOpen("trunk_gizmo") || IsOpen("door_upperstairs"));
			// Each step of TheOpening opens more: the radio task opens the radio room, and stage 2
			// opens the trunk and the upper stairs.
			Game.Story("QUEST_TASK_COMPLETE TheOpening 0 TalkToRadio");
			Assert.True(IsOpen("door_radioroom"));
			Assert.False(IsOpen("trunk_gizmo") || IsOpen("door_upperstairs"));
			Game.Story("DB_QUEST_JUMP TheOpening 2");
			Assert.True(IsOpen("trunk_gizmo") && IsOpen("door_upperstairs"));
		}

		[Fact]
		public void J62_DeckAOpensItsDoorsShowsItsPeopleAndCallsTheMeeting()
		{
			Game.Start("DeckA");
			Game.Do("wait 2");
			Assert.Null(Game.Obj("testchamber"));
			Assert.NotNull(Game.Obj("testchamber_wall"));
			Assert.NotNull(Game.Obj("garment_female"));
			Assert.Null(Game.Obj("garment_male"));
			Assert.False(IsOpen("door_kitchen"));
			Assert.Null(Game.Obj("ticketmaster_meeting1"));
			// Jumping to 10_40_GoToDeckB unlocks the kitchen and deck B doors and places the
			// ticket master for the first meeting.
			Game.Story("DB_QUEST_JUMP MainPlot 10_40_GoToDeckB");
			Assert.True(IsOpen("door_kitchen") && IsOpen("door_deckb"));
			Assert.Contains("KarDeckASceneScripts: Unlocking door door_kitchen", Game.Log);
			Assert.NotNull(Game.Obj("ticketmaster_meeting1"));
			Game.StandAt(-20, 10);
			// The NPC switches to approaching the player as soon as the player stands there, and
			// its conversation opens within four seconds.
			Assert.IsType<CNPCApproachPlayer>(Game.Get<PM2AIBrainNPC>("char_sinclair").GetCurrentState());
			Game.Do("wait 4");
			Game.Showing("guiconvo_thread: A word, passenger. Sinclair.");
			Game.Do("click guiconvo_response0", "wait 2");
			// One reply ends the talk and records that the player has met the NPC.
			Assert.True(PM2SceneLogicMain.Get().HasPlayerMetChar("sinclair"));
			Assert.False(PM2SceneLogicMain.Get().GetConvoManager().IsConversing());
			Assert.Null(Game.Obj("char_quartermaster"));
			Game.Story("DB_QUEST_JUMP MainPlot 20_40_ReportBack");
			// The quartermaster appears only once MainPlot reaches 20_40_ReportBack.
			Assert.NotNull(Game.Obj("char_quartermaster"));
			Game.Story("DB_QUEST_JUMP MainPlot 20_50_TheMeeting");
			Game.Do("wait 3");
			// Jumping to 20_50_TheMeeting loads the meeting level after a few seconds and closes
			// the previous stage.
			Assert.Equal("DeckA_Meeting", Application.loadedLevelName);
			Assert.True(Quests.IsQuestStageCompletedOrFailed("MainPlot", "20_40_ReportBack"));
			// the meeting goes on from the stage it was called on
			Assert.DoesNotContain("Updated: Sabotage aboard", Game.Log.Substring(Game.Log.IndexOf("scene DeckA_Meeting loaded")));
		}

		[Fact]
		public void J63_TheSecondTicketMasterMeetingIsOnlyWhileRemeetingTheSuspects()
		{
			Game.Start("DeckB");
			Game.Do("wait 2");
			// The second meeting is active only on stage 20_30_RemeetSuspects and only while the
			// ticket master setting is on.
			GameObject meeting = Game.Get<KarDeckBSceneScripts>("DeckB_SceneScripts")._TicketMasterMeeting2;
			Assert.False(meeting.activeSelf);
			Game.Story("DB_QUEST_JUMP MainPlot 20_30_RemeetSuspects");
			Assert.True(meeting.activeSelf);
			K.Globals.sCfg.SetBool("GAME.EnableTicketMaster", false);
			Game.Do("wait 0.2");
			Assert.False(meeting.activeSelf);
			// The setting is switched back on because the config persists into later tests.
			K.Globals.sCfg.SetBool("GAME.EnableTicketMaster", true);
		}

		// The meeting names Borovik: the stewards take him, the others stare, and once the player walks out he is
		// gone from every level (J60 keeps the story variables on every level).
		[Fact]
		public void J64_J60_TheChosenSuspectIsTakenAwayForGood()
		{
			Game.Start("DeckA_Meeting");
			Game.Do("wait 2");
			Game.StandAt(6, 6);
			// KAR_DO_SUSPECTMEETING moves the player to the meeting spot at (0, 0.9, 0), and none
			// of the objects it looks up may be missing.
			Game.Story("KAR_DO_SUSPECTMEETING");
			Game.Do("wait 2.5");
			Assert.Equal(new Vector3(0, 0.9f, 0), Game.PlayerGO.transform.position);
			Assert.DoesNotContain("not found", Game.Log);
			Game.StandAt(0, 2.5f);
			Game.Interact("char_quartermaster");
			// The first reply sends the stewards walking, starts the suspect music and makes the
			// other NPC stare. The second reply opens the exit and activates the Exit task.
			Game.Do("click guiconvo_response0", "wait 1");
			Assert.True(Game.Get<PM2CharWalker>("char_steward0").IsWalking());
			Assert.NotNull(Game.Obj("music_suspectchosen"));
			Assert.True(Game.Get<PM2AIBrainNPC>("char_pogromski")._ShouldStareAtPlayerIfSuspicious);
			Assert.False(IsOpen("door_meeting_exit"));
			Game.Do("click guiconvo_response0", "wait 0.5");
			Assert.True(IsOpen("door_meeting_exit"));
			Assert.True(Quests.IsQuestTaskActive("MainPlot", "20_50_TheMeeting", "Exit"));
			// Walking out reaches DeckA within five seconds, and the taken character is removed
			// there.
			At("DeckA", 0, -11, 5);
			Assert.Contains("Removing Char [char_borovik] because he was taken away as a suspect!", Game.Log);
			Assert.Null(Game.Obj("char_borovik"));
			Game.Story("DB_QUEST_JUMP MainPlot 30_50_OneMustLive");
			// Jumping to the finale sets the finale flag and a conversation stage of 20 on the new
			// level.
			Assert.True(Game.Vars.GetBool("Quest.Main.IsInFinale", false));
			Assert.Equal(20, Game.Vars.GetInt("Story.CharConvoStage", 0));
		}

		[Fact]
		public void J64_J65_ThePlayerAsSuspectEscapesOnlyWithTheParachutes()
		{
			Game.Start("DeckA_Meeting");
			Game.Do("wait 2");
			Game.Story("GV_SET Story.SuspectChosen nobody", "GV_SET Story.SuspectWasDecided true");
			// A chosen suspect with no matching object is logged as an error, and the scene is
			// then reloaded for the second case.
			Assert.Contains("Teldelin TheMeeting, failed to find chosen suspect GameObject: nobody", Game.Log);
			Game.Start("DeckA_Meeting");
			Game.Do("wait 2");
			// With the player as the suspect, the prison escape level loads within about seven
			// seconds, and the chosen suspect is recorded as "player".
			Game.Story("GV_SET Story.SuspectIsPlayer true", "GV_SET Story.SuspectWasDecided true");
			Game.Do("wait 7");
			Assert.Equal("PrisonEscape", Application.loadedLevelName);
			Assert.Equal("player", Game.Vars.GetStr("Story.SuspectChosen", ""));
			Assert.True(Quests.IsQuestActive("PrisonEscape"));
			Assert.True(Quests.IsQuestOnStage("MainPlot", "30_20_ReturnUpstairs"));
			// The same northward walk fails before the parachutes are taken and reaches DeckA_fin
			// after. There the escape quest is done and the player stands at the arrival point.
			At("PrisonEscape", 0, 12, 8);
			Game.StandAt(2, 1.5f);
			Game.Interact("item_parachutes");
			At("DeckA_fin", 0, 12, 9);
			Assert.True(Quests.IsQuestCompletedOrFailed("PrisonEscape"));
			Assert.Equal(new Vector3(0, 0.9f, -4), Game.PlayerGO.transform.position);
		}

		[Fact]
		public void J66_J67_TheShipFixBreaksDownAndTheParachutesLeadToTheFinale()
		{
			Game.Start("CrewDeck");
			Game.Do("wait 2");
			Assert.NotNull(Game.Obj("guard_parachutes"));
			Game.Story("QUEST_ADD FixTheShip");
			// Adding FixTheShip removes the punchcard cover.
			Assert.Null(Game.Obj("punchcard_cover"));
			Game.StandAt(-6, -4.5f);
			Game.Interact("item_punchcard0");
			Game.StandAt(6, 2.5f);
			Game.Interact("punchcard_reader_shipfix");
			// Inserting the punchcard completes its task.
			Assert.True(Quests.IsQuestTaskCompletedOrFailed("FixTheShip", "10_FixingTheShip", "InsertPunchcard"));
			PM2SceneLogicMain.Get().SpawnItemToPlayer("item_gearheart0", false);
			Game.StandAt(6, -2.5f);
			// Holding Mouse0 on the gearbox for 3.5 seconds makes the attempt.
			Game.Do("key Alpha3", "wait 0.3", "lookat gearbox_shipfix", "hold Mouse0", "wait 3.5", "release Mouse0", "wait 0.5");
			Assert.True(Game.Vars.GetBool("Story.ShipFixWasAttempted", false));
			// The quest completes straight away, but the breakdown comes a few seconds later: the
			// broken parts appear, the pipe gets a rigidbody and the sound plays.
			Assert.True(Quests.IsQuestCompletedOrFailed("FixTheShip"));
			Assert.Null(Game.Obj("shipfix_broken"));
			Game.Do("wait 3.5");
			Assert.NotNull(Game.Obj("shipfix_broken"));
			Assert.NotNull(Game.Obj("shipfix_pipe").GetComponent<Rigidbody>());
			Assert.Contains("plays sfx_shipfix_break", Game.Log);
			// the prisoner stays in the cargo hold until he is freed
			Game.Story("QUEST_ADD FreeThePrisoner", "QUEST_COMPLETE FreeThePrisoner");
			// Once FreeThePrisoner is completed, the cargo deck no longer holds the prisoner.
			Game.StandAt(12, -6.5f);
			Game.Interact("stairs_to_cargodeck");
			Game.Do("wait 2");
			Assert.Equal("CargoDeck", Application.loadedLevelName);
			Assert.Null(Game.Obj("char_prisoner"));
			Game.StandAt(0, -6.5f);
			Game.Interact("stairs_to_crewdeck");
			Game.Do("wait 2");
			Game.StandAt(-6, 4.5f);
			Game.Interact("item_parachutes");
			// Taking the parachutes moves MainPlot to 30_20_ReturnUpstairs and removes their
			// guard, and the walk north reaches the finale.
			Assert.True(Quests.IsQuestOnStage("MainPlot", "30_20_ReturnUpstairs"));
			Assert.Null(Game.Obj("guard_parachutes"));
			At("DeckA_fin", 0, 15, 8);
		}

		[Fact]
		public void J68_J69_J72_TheLeapOfFaithEndsTheGameInTheEndRoom()
		{
			Game.Start("DeckA_fin");
			Game.Do("wait 2");
			// The finale level opens with the finale flag set, the parachutes held and MainPlot on
			// 30_50_OneMustLive.
			Assert.True(Game.Vars.GetBool("Quest.Main.IsInFinale", false));
			Assert.True(Game.Inventory.GetItemOfID("item_parachutes") != null);
			Assert.True(Quests.IsQuestOnStage("MainPlot", "30_50_OneMustLive"));
			Assert.Null(Game.Obj("char_prisoner"));
			Assert.NotNull(Game.Obj("barman_suicide"));
			Assert.Null(Game.Obj("char_barman"));
			Game.StandAt(0, 8);
			// Standing at (0, 8) completes the MoveUp task.
			Assert.True(Quests.IsQuestTaskCompletedOrFailed("MainPlot", "30_50_OneMustLive", "MoveUp"));
			Assert.False(IsOpen("door_balcony"));
			// the balcony's walls leave only its door, shut until a parachute is given
			Game.Do("lookat areatrigger_thebalcony", "hold W", "wait 2", "release W");
			// Walking at the balcony before giving a parachute ends nothing.
			Assert.DoesNotContain("Game Over! You Win!", Game.Log);
			GiveParachute("char_msboyel", 2, 6);
			// Giving a parachute records who received it and moves MainPlot to 30_60_LeapOfFaith,
			// and the balcony door opens 1.5 seconds later.
			Assert.Equal("msboyel", Game.Vars.GetStr("Quest.Main.PlayerGaveParachuteTo"));
			Assert.True(Quests.IsQuestOnStage("MainPlot", "30_60_LeapOfFaith"));
			Game.Do("wait 1.5");
			Assert.True(IsOpen("door_balcony"));
			Game.Do("lookat wp_jumpoff1", "hold W", "wait 2.5", "release W");
			Assert.Contains("Game Over! You Win!", Game.Log);
			// Jumping off wins the game and slows time below normal speed.
			Assert.True(Time.timeScale < 1);
			Game.Do("wait 12");
			// Twelve seconds later the player is in the end room at (-20, 0.9, -20).
			Assert.Equal(new Vector3(-20, 0.9f, -20), Game.PlayerGO.transform.position);
			KarGuiScreenLogicEndgameMessages messages = Object.FindObjectOfType<KarGuiScreenLogicEndgameMessages>();
			Game.Do("wait 8.5");
			Game.Showing("The Teldelin came down over the hills at dawn.");
			// A click moves through the messages. Once they are done, the text goes and normal
			// time returns.
			Game.Do("key Mouse0", "wait 4.5");
			Assert.True(messages.IsDoneShowingMessages());
			Game.Do("wait 3.5");
			Assert.DoesNotContain("lblText", Game.Shown());
			Assert.Equal(1, Time.timeScale);
			// The end room shows the one set of props and not the other, and the given parachute
			// has left the inventory.
			Assert.NotNull(Game.Obj("endroom_postmortem"));
			Assert.Null(Game.Obj("endroom_dunabe"));
			Assert.Null(Game.Inventory.GetItemOfID("item_parachutes"));
			GameObject survivor = Teldelin.Host.Prefabs.Vignettes.Find(v => v.name == "vig_endroom_survivor");
			// The survivor vignette's labels hold the localized name of the person given the
			// parachute, together with the matching interview texts.
			Assert.Equal(K.Lang.GetStr("ending", "AleksandraBoyel"), survivor.transform.Find("_vig_endroom_survivor_cover_survivorname").GetComponent<dfLabel>().Text);
			Assert.Contains(K.Lang.GetStr("ending", "Interview_boyel_InfluencedNone"), survivor.transform.Find("_vig_endroom_survivor_cover_body0").GetComponent<dfRichTextLabel>().Text);
			Assert.Contains(K.Lang.GetStr("ending", "Interview_boyel_savedby_unknown"), survivor.transform.Find("_vig_endroom_survivor_cover_body0").GetComponent<dfRichTextLabel>().Text);
			Game.StandAt(-20.5f, -27);
			Game.Do("wait 1");
			// Walking to this point returns to the main menu, and no exception may have been
			// logged along the way.
			Assert.Equal("MainMenu", Application.loadedLevelName);
			Assert.DoesNotContain("Exception", Game.Log);
		}

		// Talks to one of the finale's people, standing before them, and hands a parachute over: the reply the finale offers.
		static void GiveParachute(string who, float x, float z)
		{
			// Stands 1.5 units short of the person on z and picks the first reply twice.
			Game.StandAt(x, z - 1.5f);
			Game.Interact(who);
			Game.Do("click guiconvo_response0", "wait 0.3", "click guiconvo_response0", "wait 0.3");
		}

		[Fact]
		public void J70_GivingBothParachutesAwayEndsInSacrificeAndCredits()
		{
			Game.Start("DeckA_fin");
			Game.Do("wait 2");
			// The first parachute moves MainPlot to 30_60_LeapOfFaith, and the second, given 1.5
			// seconds later, leaves none.
			GiveParachute("char_borovik", -2, 6);
			Assert.True(Quests.IsQuestOnStage("MainPlot", "30_60_LeapOfFaith"));
			Game.Do("wait 1.5");
			GiveParachute("char_msboyel", 2, 6);
			Assert.Equal("borovik", Game.Vars.GetStr("Quest.Main.PlayerGaveParachuteTo"));
			Assert.Equal("msboyel", Game.Vars.GetStr("Quest.Main.PlayerGaveSecondParachuteTo"));
			Assert.Contains("Player has given away all parachutes!", Game.Log);
			Assert.Null(Game.Inventory.GetItemOfID("item_parachutes"));
			// Giving both away sends both receivers walking, moves the player to (20, 0.9, 20),
			// plays the scene sound, and brings up the credits within four seconds.
			Assert.True(Game.Get<PM2CharWalker>("char_borovik").IsWalking() && Game.Get<PM2CharWalker>("char_msboyel").IsWalking());
			Game.Do("wait 8");
			Assert.Equal(new Vector3(20, 0.9f, 20), Game.PlayerGO.transform.position);
			Assert.True(Game.Get<AudioSource>("DeckA_fin_SceneScripts").isPlaying);
			Game.Do("wait 4");
			Assert.NotNull(Object.FindObjectOfType<KarGuiScreenLogicCredits>());
		}

		[Fact]
		public void J71_TheEndingTextsFollowTheStory()
		{
			Game.Start("DeckA_fin");
			Game.Do("wait 2");
			// Build reads the story variables each time it is called, so the same builder can be
			// rebuilt after they change.
			KarEndgameMsgBuilder texts = new KarEndgameMsgBuilder();
			Game.Story("GV_SET Quest.Main.PlayerGaveParachuteTo borovik", "GV_SET Story.SuspectChosen teldelin",
				"GV_SET Story.PlayerBlamedOrganization provisek", "GV_SET Story.PlayerSuspectsRadioIsFaction preachers");
			texts.Build();
			// Each variable maps to an enum: borovik, teldelin, provisek and preachers become the
			// saved person, the blamed person, the blamed faction and the radio faction.
			Assert.Equal(KarEndgameMsgBuilder.ESavedPerson.Borovik, texts._SavedPerson);
			Assert.Equal(KarEndgameMsgBuilder.ESavedPerson.Teldelin, texts._BlamedPerson);
			Assert.Equal(KarEndgameMsgBuilder.EFactions.ProviSec, texts._BlamedFaction);
			Assert.Equal(KarEndgameMsgBuilder.EFactions.Preachers, texts._RadioIsFaction);
			Assert.Contains(K.Lang.GetStr("ending", "NewspaperFirst_suspect_teldelin"), texts._NewspaperFirst._Body);
			Assert.Equal(K.Lang.GetStr("ending", "ThaddeusBorovik"), texts._SurvivorName);
			Game.Story("GV_SET Story.SuspectIsPlayer true", "GV_SET Quest.Main.PlayerGaveParachuteTo bob", "GV_SET Story.PlayerSuspectsRadioIsFaction xyz");
			texts.Build();
			// A player suspect overrides the chosen suspect. The unknown receiver bob is logged,
			// and the invalid faction xyz falls back to Postmortem.
			Assert.Equal(KarEndgameMsgBuilder.ESavedPerson.Player, texts._BlamedPerson);
			Assert.Equal(KarEndgameMsgBuilder.EFactions.Postmortem, texts._RadioIsFaction);
			Assert.Contains("EndgameMessageBuilder: unrecognized Saved person ID: bob", Game.Log);
			Assert.Contains("Player suspects radio is invalid faction [xyz], setting to default", Game.Log);
		}

		[Fact]
		public void J74_TheDemoEndsAtDeckBAndTheFullGameGoesOn()
		{
			Game.Start("DeckA");
			Game.Do("wait 2");
			Game.Story("DB_QUEST_JUMP MainPlot 10_40_GoToDeckB");
			// In the full game the walk north after 10_40_GoToDeckB stays on DeckA. In the demo
			// the same walk loads DemoEnd.
			At("DeckA", 0, 26, 6);
			Game.Start("--demo", "DeckA");
			Game.Do("wait 2");
			Game.Story("DB_QUEST_JUMP MainPlot 10_40_GoToDeckB");
			At("DemoEnd", 0, 26, 6);
			// The demo end screen shows the shop link from its label.
			Assert.Equal("http://shop.example/buy", Game.Get<UnityEngine.UI.Text>("lblDemoURL").text);
			// One spot on the demo end screen quits to the main menu. The other logs the link and
			// asks the player host to quit, which QuitRequested confirms.
			At("MainMenu", 4, 6, 4);
			Assert.Contains("Demo QUITTING!", Game.Log);
			Game.Start("--demo", "DemoEnd");
			Game.Do("wait 2");
			At("DemoEnd", -4, 6, 3);
			Assert.Contains("Demo BUY & QUITTING!", Game.Log);
			Assert.Contains("http://shop.example/buy", Game.Log);
			Assert.True(Player.QuitRequested);
		}
	}
}
