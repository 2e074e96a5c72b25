/*
 * Drives quest-dependent scene state for one deck. At start it looks up the balcony trigger,
 * destroys one of two debug objects depending on a cheat flag, and shows only the garment that
 * matches the player's sex. Every frame it polls quest stages, gameplay variables and config flags
 * through PM2SceneLogicMain.Get(true) and Globals.sCfg to unlock doors, toggle characters and
 * props, and steer Sinclair's AI. The only state kept between frames is the teleport latch.
 */
using UnityEngine;
using K;
using PM2;
using PM2.AI;
using PM2.AI.State;
using PM2.Interactable;
using PM2.AreaTrigger;

namespace Teldelin.SceneScripts
{
	public class KarDeckASceneScripts : PM2EntityBehavior
	{
		/// <summary>
		/// Found by object name at start, not assigned in the inspector; it stays null and an error
		/// is logged if no such object exists.
		/// </summary>
		PM2AreaPlayerTrigger _BalconyAreaTrigger;

		public GameObject _DeckBDoors;
		public GameObject _KitchenDoors;
		public GameObject _DiningRoomAreaTrigger;

		public GameObject _SinclairMeetAreaTrigger;

		public GameObject _CharQuarterMaster;
		public GameObject _CharSinclair;

		public GameObject _VigSinclairHint1;
		public GameObject _PlayerGarmentMale;
		public GameObject _PlayerGarmentFemale;

		public GameObject _TicketMasterMeeting1;

		[Header("Debug")]
		public GameObject _TestChamberWall;
		public GameObject _TestChamber;

		/// <summary>
		/// Latch that limits the meeting teleport to one run per instance, although the quest stays
		/// on that stage for many frames.
		/// </summary>
		protected bool _TriggeredDiningroomTeleport = false;

		protected override void EntityStart()
		{
			base.EntityStart();

			_BalconyAreaTrigger = Unity.FindObjectComponent<PM2AreaPlayerTrigger>("areatrigger_thebalcony");
			if(_BalconyAreaTrigger == null)
			{
				Log.Error("DeckA is missing a \"areatrigger_thebalcony\" object with a player area trigger!");
			}

			// Exactly one debug object is destroyed: with the cheat on, the wall goes and the
			// chamber becomes reachable; with it off, the chamber itself goes. The !! turns a
			// Unity object into a bool, false when it is unassigned or destroyed.
			if(Globals.sCfg.GetBool("CHEATS.EnableTestChamber", false))
 			{
 				if(!!_TestChamberWall)
 				{
					Log.Msg("CHEAT: Enabling Test Chamber");
					GameObject.Destroy(_TestChamberWall);
 				}
 			}
 			else
 			{
 				if(!!_TestChamber)
 				{
					Log.Msg("CHEAT: Enabling Test Chamber");
					GameObject.Destroy(_TestChamber);
 				}
 			}

 			// The two garments get opposite active states, so at most one is visible.
 			bool sPlayerMale = PM2SceneLogicMain.Get(true).IsPlayerMale();
 			if(!!_PlayerGarmentMale)
 				_PlayerGarmentMale.SetActive(sPlayerMale);

 			if(!!_PlayerGarmentFemale)
 				_PlayerGarmentFemale.SetActive(!sPlayerMale);
		}

		protected override void EntityUpdate()
		{
			base.EntityUpdate();

			// The component lookup runs again every frame, so a door without door logic logs a
			// warning every frame.
			if(_KitchenDoors != null)
			{
				PM2InteractableDoorLogic lKitchenDoorLogic = _KitchenDoors.GetComponent<PM2InteractableDoorLogic>();
				if(lKitchenDoorLogic == null)
				{
					Log.Warn(GetType().Name + ": Object " + _KitchenDoors.name + " doesn't have DoorLogic!");
				}
				else
				{
					// Only a door whose logic still reports locked is unlocked, so the unlock is
					// not repeated after the flag clears.
					if(lKitchenDoorLogic._IsLocked)
					{
						if(PM2SceneLogicMain.Get(true).GetQuestManager().IsQuestStageCompletedOrFailed("MainPlot", "10_10_ReportToRadio") == true
								|| Globals.sCfg.GetBool("DEBUG.OpenDeckAKitchenDoor", false) == true)
						{
							Log.Msg(GetType().Name + ": Unlocking door " + _KitchenDoors.name);
							lKitchenDoorLogic.OpenAndUnlock();
						}
					}
				}
			}

			// Same pattern as the kitchen door, gated on a later stage or its own debug flag.
			if(_DeckBDoors != null)
			{
				PM2InteractableDoorLogic lKitchenDoorLogic = _DeckBDoors.GetComponent<PM2InteractableDoorLogic>();
				if(lKitchenDoorLogic == null)
				{
					Log.Warn(GetType().Name + ": Object " + _DeckBDoors.name + " doesn't have DoorLogic!");
				}
				else
				{
					if(lKitchenDoorLogic._IsLocked)
					{
						if(PM2SceneLogicMain.Get(true).GetQuestManager().IsQuestStageCompletedOrFailed("MainPlot", "10_30_ExploreCrewDeck") == true
								|| Globals.sCfg.GetBool("DEBUG.OpenDeckBDoor", false) == true)
						{
							Log.Msg(GetType().Name + ": Unlocking door " + _DeckBDoors.name);
							lKitchenDoorLogic.OpenAndUnlock();
						}
					}
				}
			}

			if(!!_CharQuarterMaster)
			{
				// The quartermaster is visible only while the quest is on one of these two stages;
				// the activeSelf checks skip SetActive calls that would change nothing.
				if(PM2SceneLogicMain.Get(true).GetQuestManager().IsQuestOnStage("MainPlot", "20_40_ReportBack")
						|| PM2SceneLogicMain.Get(true).GetQuestManager().IsQuestOnStage("MainPlot", "20_50_TheMeeting") )
				{
					if(_CharQuarterMaster.activeSelf == false)
						_CharQuarterMaster.SetActive(true);
				}
				else
				{
					if(_CharQuarterMaster.activeSelf == true)
						_CharQuarterMaster.SetActive(false);
				}
			}

			if(!_TriggeredDiningroomTeleport && PM2SceneLogicMain.Get(true).GetQuestManager().IsQuestOnStage("MainPlot", "20_50_TheMeeting") )
			{
				// The latch is set before the stage change and the teleport, so later frames on
				// this stage skip the block.
				_TriggeredDiningroomTeleport = true;
				PM2SceneLogicMain.Get(true).GetQuestManager().SetQuestStageCompleted("MainPlot", "20_40_ReportBack");
				PM2SceneLogicMain.Get(true).FadeOutTeleportPlayerTo("DeckA_Meeting.wp_playerspawn", 1f, 0f);
			}

			if(!!_CharSinclair && _SinclairMeetAreaTrigger && !Globals.sCfg.GetBool("DEBUG.SinclairSkipApproachingPlayer", false) )
			{
				PM2AreaPlayerTrigger lSinclairMeetTrigger = _SinclairMeetAreaTrigger.GetComponent<PM2AreaPlayerTrigger>();
				// Sinclair approaches only while the player is inside the trigger and has not yet
				// met him.
				if(!!lSinclairMeetTrigger && lSinclairMeetTrigger.HasPlayer() && !PM2SceneLogicMain.Get(true).HasPlayerMetChar("sinclair") )
				{
					PM2AIBrainNPC lSinclairAI = _CharSinclair.GetComponent<PM2AIBrainNPC>();
					// The state-type check keeps a running approach from being replaced by a new
					// one every frame.
					if(!!lSinclairAI && !(lSinclairAI.GetCurrentState() is CNPCApproachPlayer) )
					{
						lSinclairAI.ChangeState(new CNPCApproachPlayer(-1f));
					}
				}
			}

			if(!!_VigSinclairHint1)
			{
				// Checked every frame, so the hint hides again as soon as either condition stops
				// holding.
				if(	PM2SceneLogicMain.Get(true).GetQuestManager().IsQuestStageCompletedOrFailed("MainPlot", "20_10_TheStowaway") &&
						PM2SceneLogicMain.Get(true).GameplayVars().GetBool("Story.AlignedWithSinclair", false) == true)
				{
					_VigSinclairHint1.SetActive(true);
				}
				else
				{
					_VigSinclairHint1.SetActive(false);
				}
			}

			// The ticket master meeting is active only when the config flag (default true) is set
			// and the quest is on the go-to-deck-B stage.
			if(!!_TicketMasterMeeting1)
				_TicketMasterMeeting1.SetActive(Globals.sCfg.GetBool("GAME.EnableTicketMaster", true) &&
 					PM2SceneLogicMain.Get(true).GetQuestManager().IsQuestOnStage("MainPlot", "10_40_GoToDeckB"));
		}


	}
}
