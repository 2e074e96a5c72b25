/*
 * Checks quests, logs, maps, vignettes and tutorial tips in a running level, through the quest
 * system, the scenario data and the printed screen. Story commands are typed into the dev console,
 * which Game.Story closes again. Most tests start DeckA directly, while a few boot a new game so
 * they begin at the first level.
 */
using System.Linq;
using PM2;
using PM2.Quest;
using UnityEngine;
using Xunit;

namespace Teldelin.Tests
{
	// Quests, logs, maps, vignettes and tutorial tips (J51-J57, J59).
	public class QuestTests
	{
		/// <summary>
		/// This is a property rather than a field, so the quest system of the current scene is read
		/// at each use, after the test has started its level.
		/// </summary>
		static PM2QuestSystem Quests { get { return PM2SceneLogicMain.Get().GetQuestManager(); } }

		[Fact]
		public void J51_QuestsStartAdvanceAndCompleteFromCommandsAndConditions()
		{
			Game.Start("DeckA");
			Game.Do("wait 4");
			// Adding an unknown quest and adding FixTheShip a second time are both only logged;
			// the second add is refused as already added.
			Game.Story("QUEST_ADD FixTheShip", "QUEST_ADD Nope", "QUEST_ADD FixTheShip");
			Assert.True(Quests.IsQuestActive("FixTheShip"));
			Assert.Contains("QuestAdd: Didn't find quest: Nope", Game.Log);
			Assert.Contains("Adding Quest, but it's already added or completed: FixTheShip", Game.Log);
			Game.Showing("New task: Fix the ship");
			Game.StandAt(5, -6.5f);
			// Taking the punchcard moves the quest to stage 10_FixingTheShip, and completing that
			// stage by hand completes the quest.
			Game.Interact("item_punchcard0");
			Game.Do("wait 0.3");
			Assert.True(Quests.IsQuestOnStage("FixTheShip", "10_FixingTheShip"));
			Quests.SetQuestStageCompleted("FixTheShip", "10_FixingTheShip");
			Assert.True(Quests.IsQuestCompletedOrFailed("FixTheShip"));
		}

		[Fact]
		public void QuestNotificationsWaitForTheConversationToEnd()
		{
			Game.Start("DeckA");
			Game.Do("wait 4");
			Game.StandAt(-4, 3.5f);
			// A quest added while the barman's conversation is open gives no notification until
			// response 2 ends the talk.
			Game.Interact("char_barman");
			Quests.QuestAdd("BoyelSmokes");
			Game.Do("wait 0.5");
			Assert.DoesNotContain("New task: Boyel's smokes", Game.Log);
			Game.Do("click guiconvo_response2", "wait 0.5");
			Game.Showing("New task: Boyel's smokes");
		}

		[Fact]
		public void ConditionsJoinTermsWithAndOrOr()
		{
			Game.Start("DeckA");
			Game.Do("wait 4");
			Game.Vars.SetBool("Player.IsMale", true);
			// & needs both terms and | needs either; Story.PlayerConfessed is false here, so the
			// second condition fails, and an empty condition checks as false.
			Assert.True(new CCondition { _Condition = "GV_IFTRUE Player.IsMale & GV_IFFALSE Story.PlayerConfessed" }.Check());
			Assert.False(new CCondition { _Condition = "GV_IFTRUE Player.IsMale & GV_IFTRUE Story.PlayerConfessed" }.Check());
			Assert.True(new CCondition { _Condition = "GV_IFTRUE Story.PlayerConfessed | GV_IFTRUE Player.IsMale" }.Check());
			Assert.False(new CCondition { _Condition = "" }.Check());
		}

		[Fact]
		public void J51_TalkingToASuspectCompletesItsTalkToTask()
		{
			Game.Start("DeckA_Meeting");
			Game.Do("wait 2");
			// Task TalkTo of stage 0 stays open until response 0 of the suspect's conversation
			// completes it.
			Assert.False(PM2SceneLogicMain.Get().GetQuestManager().IsQuestTaskCompletedOrFailed("InvestigateBoyel", "0", "TalkTo"));
			Game.StandAt(2, 3.5f);
			Game.Interact("char_msboyel");
			Game.Do("click guiconvo_response0", "wait 0.5");
			Assert.True(PM2SceneLogicMain.Get().GetQuestManager().IsQuestTaskCompletedOrFailed("InvestigateBoyel", "0", "TalkTo"));
		}

		[Fact]
		public void J52_QuestLogShowsTheMainQuestFinishedOnesAndTime()
		{
			Game.Start("DeckA");
			Game.Do("wait 4", "key J", "wait 0.3");
			// The main quest line is matched together with its HTML markup, and the time only up
			// to 00:0, so the exact seconds do not matter.
			Game.Showing("main_quest_info: <span style=\"font-size:16px\"><img src=\"label_dark_left\" />  <b>Sabotage aboard: Report to radio</b>");
			Game.Showing("* The opening");
			Game.Showing("lblGameTime: Time aboard: 00:0");
		}

		[Fact]
		public void J53_InvestigationLogHidesUnstartedSuspectsAndListsViewedClues()
		{
			// In a new game no suspect has been started, so the header shows ????; in DeckA a
			// viewed vignette makes the suspect's header and clue appear, and clicking the clue
			// shows its text.
			Game.NewGame();
			Game.Do("key K", "wait 0.3");
			Game.Showing("header: ????");
			Game.Do("click btnClose");
			Game.Start("DeckA");
			Game.Do("wait 4");
			PM2SceneLogicMain.Get().SetPlayerViewedVignette("vig_pcargo_borovik_thecargo", true);
			Game.Do("key K", "wait 0.3");
			Game.Showing("header: Borovik");
			Game.Showing("item0: Borovik's cargo");
			Game.Do("click item0", "wait 0.5");
			Game.Showing("vig_pcargo_borovik_thecargo_text: Pamphlets. Thousands of them.");
		}

		[Fact]
		public void J54_CluesLogHasAButtonPerViewedVignetteOfEachCategory()
		{
			Game.Start("DeckA");
			Game.Do("wait 4");
			// Each viewed vignette adds one button cloned from btnTemplate.
			PM2SceneLogicMain.Get().SetPlayerViewedVignette("vig_bar", true);
			PM2SceneLogicMain.Get().SetPlayerViewedVignette("vig_boyel_passport0", true);
			Game.Do("key L", "wait 0.3");
			Game.Showing("btnTemplate(Clone): The bar");
			Game.Showing("btnTemplate(Clone): Boyel's passport");
		}

		[Fact]
		public void J55_MapShowsOnlyOnceItsMapWasTakenInTheLevel()
		{
			Game.Start("DeckA");
			// Until the map item is taken, the map screen shows lblUnknownMap; after it is taken,
			// the map vignette's title appears instead.
			Game.Do("wait 4", "key M", "wait 0.5");
			Game.Showing("lblUnknownMap");
			Game.Do("click btnClose", "wait 0.6");
			Game.StandAt(-2, -1.5f);
			Game.Interact("item_map_decka");
			Game.Do("key Escape", "wait 0.5", "key M", "wait 0.5");
			Game.Showing("vig_map_decka_title: Map of deck A");
			Assert.DoesNotContain("lblUnknownMap", Game.Shown());
		}

		[Fact]
		public void J56_MarkersOfThisLevelGiveTheGyroItsTarget()
		{
			Game.Start("DeckA");
			Game.Do("wait 4");
			// EngySmall belongs to another level and is absent; the active target (-5,1,5) comes
			// from this level, and the gyro dial's yaw must hold to one decimal over 0.3 s.
			Assert.Null(GameObject.Find("EngySmall"));
			Assert.Equal(new Vector3(-5, 1, 5), PM2QuestWaypointsManager.Get().GetActiveQuestTarget());
			Game.Do("key X", "wait 0.5");
			Transform dial = Game.Inventory.GetEquippedItem().transform.Find("dial");
			float yaw = dial.rotation.eulerAngles.y;
			Game.Do("wait 0.3");
			Assert.Equal(yaw, dial.rotation.eulerAngles.y, 1);
		}

		[Fact]
		public void J57_ATakenDocumentIsShownMarkedViewedPausesAndCloses()
		{
			Game.NewGame();
			Game.StandAt(-2, -4.5f);
			// Taking the newspaper shows its vignette, marks it viewed and pauses the game, and
			// Escape closes it.
			Game.Interact("item_newspaper0");
			Game.Do("wait 0.3");
			Game.Showing("vig_news_herald0_title: The Herald");
			Assert.True(PM2SceneLogicMain.Get().HasPlayerViewedVignette("vig_news_herald0"));
			Assert.True(PM2SceneLogicMain.Get().IsGamePaused());
			Game.Do("key Escape", "wait 0.3");
			Assert.False(PM2SceneLogicMain.Get().IsVignetteShowing());
			Assert.DoesNotContain("vig_news_herald0_title", Game.Shown());
		}

		[Fact]
		public void J59_IntroTipsAndATutorialAreaTipShowOnce()
		{
			Game.NewGame();
			// The walk tip keeps its {W} key placeholder; holding D for 0.8 s brings the crouch
			// tip, which is recorded in _TutorialMessagesShown and must not appear a second time.
			Game.Showing("lblTutorialMessage: Walk with {W}");
			Game.Do("hold D", "wait 0.8", "release D", "wait 0.5");
			Game.Showing("to crouch and move quietly.");
			Assert.Contains("tip_crouch", PM2GameController.GetScenarioData()._TutorialMessagesShown);
			Game.Do("hold A", "wait 0.8", "release A", "wait 4", "hold D", "wait 0.8", "release D", "wait 0.5");
			Assert.DoesNotContain("to crouch and move quietly.", Game.Shown());
		}
	}
}
