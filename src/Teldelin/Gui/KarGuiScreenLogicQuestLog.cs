/*
 * Builds the quest log screen: the current stage and tasks of each active quest as rich text, a
 * list of finished quests, a game-time label and a rotating suspicion gauge needle.
 * HandlePushedOnStack resolves the child controls by name, clears them and calls UpdateQuestInfo
 * once, so the quest text reflects quest state at the moment the screen is pushed. UpdateGuiScreen
 * refreshes only the game-time label. UpdateQuestInfo puts the first active quest into the large
 * main-quest label and every later active quest into the quest_info label.
 */
using UnityEngine;
using System.Collections.Generic;
using PM2;
using PM2.Quest;
using K;
using K.Gui;

namespace Teldelin.Gui
{
	public class KarGuiScreenLogicQuestLog : KGuiScreenLogic
	{
		protected dfRichTextLabel _lblMainQuest = null;
		protected dfControl _SuspicionGauge = null;
		protected dfLabel _lblGameTime = null;

		public override void UpdateGuiScreen() {
			if( _lblGameTime ) {
				_lblGameTime.Text = Lang.GetStr( "gui", "gametime", PM2SceneLogicMain.Get().GetGameTimeStr() );
			}
		}

		public override void HandlePushedOnStack()
		{
			base.HandlePushedOnStack();

			_SuspicionGauge = Unity.GetChildComponentRecursive<dfControl>( gameObject, "txtSuspicionGaugeArrow" );
			_lblGameTime = Unity.GetChildComponentRecursive<dfLabel>( gameObject, "lblGameTime" ); _lblGameTime.Text = string.Empty;

			if( _SuspicionGauge == null ) {
				Log.Error( "KarGuiScreenLogicQuestLog: Doesnt have a control txtSuspicionGaugeArrow!" );
			}

			_lblMainQuest = Unity.GetChildComponentRecursive<dfRichTextLabel>( gameObject, "main_quest_info" );
			if( _lblMainQuest == null ) {
				Log.Error( "KarGuiScreenLogicQuestLog: Doesnt have a main_quest_info dfRichTextLabel!" );
			}
			_lblMainQuest.Text = string.Empty;
		
			UpdateQuestInfo();
		}

		////////////////////////////////////////////////////////////
		// Methods

		protected void UpdateQuestInfo()
		{
			if( PM2SceneLogicMain.Get().GetQuestManager() == null ) {
				Log.Error( "KGuiScreenQuestLog: No QuestManager, can't update!" );
				return;
			}
			// Quests are walked in library list order, which decides which active quest becomes
			// the main one.
			List<CQuest> quests = PM2GameController.GetScenario().LibQuest()._Quests;
			
			dfRichTextLabel lbl = Unity.GetChildComponentRecursive<dfRichTextLabel>( gameObject, "quest_info" );
			if( lbl == null ) {
				Log.Error( "KGuiScreenQuestLog: GUI [" + gameObject.name + "] doesn't have a quest_info dfRichTextLabel, can't update!" );
				return;
			}
			string textStr = string.Empty;
			string comp = string.Empty;

			int n = 0;
			foreach( CQuest quest in quests ) {			
				// These five investigation quests are never listed, whatever their state.
				if( quest._ID == "InvestigatePogromski" ||
					quest._ID == "InvestigateTeldelin" ||
					quest._ID == "InvestigateBoyel" ||
					quest._ID == "InvestigateBorovik" ||
					quest._ID == "InvestigateBarman" ) {
					continue;
				} else if( quest._State._State == EState.Active ) {
					// Title size matches the main-quest label; the factor of 1 leaves it
					// unchanged, e.g. 24 gives "24px".
					int fontSize = _lblMainQuest.FontSize * 1;
					string titleSz = fontSize.ToString() +"px";
					CStage stage = quest.GetCurrentStage();
					string questTitle = quest.GetTitleLocalized();
					// A quest without a current stage still shows its title, just without the ":
					// stage" suffix.
					string stageTitle = stage != null ? stage.GetTitleLocalized( quest._ID ) : string.Empty;
					// The separator goes before every active quest but the first; because the
					// first is moved out of textStr, quest_info itself starts with a separator
					// when there is a second active quest.
					if( n > 0 ) {
						textStr += "<img src=\"horizontal_line_582x16\" /><br />\n";
					}
					textStr += "<span style=\"font-size:" + titleSz + "\"><img src=\"label_dark_left\" />  <b>" + questTitle + (string.IsNullOrEmpty(stageTitle)?string.Empty:": "+stageTitle) + "</b>  <img src=\"label_dark_right\" /></span><br />\n";

					// add all tasks of stage
					if( stage != null ) {
						foreach( CTask task in stage._Tasks ) {
							string taskStr = task.GetTitleLocalized( quest._ID, stage._ID );
							string loc = string.Empty;
							// Location is appended only once the clue is uncovered and the task
							// defines one, e.g. " (at Harbour)".
							if( task._State._HasUncoveredLocationClue && !string.IsNullOrEmpty( task._LocationClue ) ) {
								loc = " (at " + task.GetLocationClueLocalized( quest._ID, stage._ID ) + ")" ;
							}

							// Tasks in any other state appear only with the debug config switch
							// on, by raw ID.
							if( task._State._State == EState.Active ) {
								textStr += "<img src=\"checkbox_quest\" /> " + taskStr + loc + "<br />\n";
							} else if( task._State._State == EState.Completed ) {
								textStr += "<img src=\"checkbox_quest_completed\" /> " + taskStr + loc + "<br />\n";
							} else if( task._State._State == EState.Failed ) { 
								textStr += "[FAILED]" + taskStr + loc + "<br />\n";
							} else if( Globals.sCfg.GetBool( "DEBUG.ShowHiddenQuestTasks", false ) ) {
								textStr += "[hidden]" + task._ID + loc + "<br />\n";
							}
						}
					}
					else {
						Log.Error( "KGuiScreenQuestLog: Showing QuestLog but quest [" + quest._ID + "] has a NULL stage!" );
					}

					// After the first active quest textStr is cleared, so the main label holds
					// exactly that quest.
					if( n == 0 ) {
						_lblMainQuest.Text = textStr; textStr = string.Empty; // main quest is set in a richtext control amajor font size
					}

					++n;
				} else if( quest.IsStateCompletedOrFailed() ) {
					comp += "* " + quest._Title + "\n";
				}			
			}
			
			lbl.Text = textStr;

			// The completed section and its localized heading appear only when at least one quest
			// was completed or failed.
			if( !string.IsNullOrEmpty( comp ) ) {
				lbl.Text += "<p style=\"text-align:center;\"><img src=\"horizontal_line_582x16\" /></p>\n";
				lbl.Text += "<p style=\"text-align:center;\">" + Lang.GetStr( "gui", "completed quests" ) + "</p><br />\n" + comp;
			}

			if( PM2SceneLogicMain.GetIllicit() && _SuspicionGauge ) {
				float lvl = PM2SceneLogicMain.GetIllicit().GetPlayerSuspicionLevel();
				float max = PM2SceneLogicMain.GetIllicit().GetPlayerSuspicionLevelMax();

				Quaternion qua = new Quaternion();
				// The needle turns clockwise (negative Z) in proportion to suspicion, up to 70
				// degrees: level 30 of max 60 gives -35 degrees.
				qua.eulerAngles = new Vector3( 0.0f, 0.0f, -1.0f * ( lvl / max ) * 70.0f );
				_SuspicionGauge.transform.localRotation = qua;
			}
		}
		
		//////////
		public void OnInventoryClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			// Button handler that opens the inventory screen through the scene logic, passing
			// null.
			PM2SceneLogicMain.Get().ShowInventoryScreen(null);
		}
	}



} //end of Gui namespace
