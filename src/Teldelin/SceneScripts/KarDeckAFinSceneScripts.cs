/*
 * Runs the game's final scene. On start it sets the finale flags, makes sure the main quest and
 * the parachute item exist, and chooses which NPC variants appear from saved gameplay variables.
 * Each frame it advances main-quest stages from area triggers and the parachute variables, unlocks
 * the balcony door, and reveals the outside zeppelin. It then either hands the regular ending to
 * the nested CEndgame stage machine or runs a timed self-sacrifice ending. Both endings are
 * scheduled with timestamps, where -1 means nothing is pending. CEndgame slows time, fades out,
 * shows messages, and teleports the player into an end room whose newspapers and decor come from a
 * built message set.
 */
using UnityEngine;
using System;
using PM2;
using Teldelin.Gui;
using Teldelin.Webstats;
using PM2.Interactable;
using PM2.AreaTrigger;
using PM2.Char;
using PM2.Quest;
using PM2.Audio;
using PM2.AI;
using PM2.Inventory;


namespace Teldelin.SceneScripts
{
/// <summary>
/// Scene behaviour whose EntityStart prepares the finale state once and whose EntityUpdate polls
/// triggers and timers every frame.
/// </summary>
public class KarDeckAFinSceneScripts : PM2EntityBehavior
{
	/// <summary>
	/// Edited in the inspector; once its _IsStarted is true, EntityUpdate does nothing but advance
	/// this object.
	/// </summary>
	[Header("Endgame")]
	public CEndgame _Endgame = new CEndgame();
	
	[Header("Objects")]
	public GameObject _BalconyDoors;
	public GameObject _BalconyAreaTrigger;
	public GameObject _MovedUpAreaTrigger;
	public GameObject _DiningRoomAreaTrigger;
	public GameObject _ReturnToSplashAreaTrigger;
	public GameObject _BalconyJumpoffWaypoint1;
	public GameObject _BalconyJumpoffWaypoint2;
	public GameObject _TicketMasterMeetingFinal;

	[Header("Show and Hide")]
	public GameObject _EndgameAreaToHide;
	public GameObject _ZeppelinOutsideToShow;
	public GameObject _ShowHideSwitchAreaTrigger;
	/// <summary>
	/// Latch that is set the first time the player reaches the show/hide trigger and never cleared,
	/// so the zeppelin exterior is switched on only once.
	/// </summary>
	protected bool _ShowHideSwitchDone = false;
	
	[Header("Key NPCs")]
	public GameObject _TeldelinNPC;
	public GameObject _PrisonerNPC;
	public GameObject _PogromskiNPC;

	
	[Header("Suicidee")]
	public GameObject _SuicideWadlow;
	public GameObject _SuicideBarman;
	public GameObject _LivingBarman;
	public GameObject _LivingWadlow;
	
	[Header("Self-Sacrifice")]
	public float _SacrificeFadeoutDelay = 2f;
	public float _SacrificeFadeoutTime = 5f;
	public float _SacrificeMusicDelay = 2f;
	public float _SacrificeCreditsDelay = 3f;
	public GameObject _SacrificeCreditsGUIPrefab;
	/// <summary>
	/// Schedule for the sacrifice chain: each timestamp is set by the step before it and reset to
	/// -1 when it fires, so every step runs once; this one is compared with engine time, the next
	/// two with game time.
	/// </summary>
	protected float _DoSacrificeFadeoutAtTime = -1f;
	protected float _SacrificeFreezePlayerAtTime = -1f;
	protected float _SacrificeShowCreditsAtTime = -1f;
	
	protected float _EndgameStartTime = -1f;
	
	// helper
	protected PM2QuestSystem _Questy;
	
	/// <summary>
	/// Gameplay variable store cached in EntityStart; every quest flag this file reads or writes
	/// lives here.
	/// </summary>
	protected K.CMultiVarContainer _GV;
	/// <summary>
	/// Latch for the sacrifice branch in EntityUpdate; IsSelfSacrifice exposes it to other code.
	/// </summary>
	protected bool _PlayerGaveAwayAllParachutes = false;
	/// <summary>
	/// Stops the fadeout and teleport from running a second time even if the schedule were set
	/// again.
	/// </summary>
	protected bool _TriggeredSelfSacrificeFadeout = false;
	
	// == funcs ==
	public bool IsSelfSacrifice()
	{ return _PlayerGaveAwayAllParachutes; }
	
	/// <summary>
	/// The quest manager and variable store are fetched first because every later step and
	/// EntityUpdate depend on them.
	/// </summary>
	protected override void EntityStart()
	{
		_Questy = PM2SceneLogicMain.Get(true).GetQuestManager();
		_GV = PM2SceneLogicMain.Get(true).GameplayVars();
		_GV.SetBool("Quest.Main.IsInFinale", true);
		
		if(!_Questy.IsQuestActive("MainPlot"))
		{ _Questy.QuestAdd("MainPlot"); }
		
		// Guarantees the player holds parachutes in the finale even when the scene is entered
		// without them.
		if(!PM2SceneLogicMain.Get(true).PlayerHasItem("item_parachutes"))
		{ PM2SceneLogicMain.Get(true).SpawnItemToPlayer("item_parachutes", true); }
		
		// TMeeting bandaid fix
		if(!_Questy.IsQuestStageCompletedOrFailed("MainPlot", "30_10_FindParachutes"))
		{
			PM2SceneLogicMain.Get(true).GetQuestManager().SetQuestStageCompleted("MainPlot", "30_10_FindParachutes");
			PM2SceneLogicMain.Get(true).GetQuestManager().SetQuestStage("MainPlot", "30_20_ReturnUpstairs", false);
			// Marks every scenario character except the one with id "sinclair" as having met the
			// player, both in the state field and in the matching char var where one exists.
			foreach(PM2CharacterState csts in PM2GameController.GetScenarioData()._CharacterStates)
			{
				if(csts._CharID == "sinclair")
				continue;
				
				csts._HasMetPlayer = true;
				if(csts.HasCharvar("HasMetPlayer"))
				csts.SetCharVar("HasMetPlayer", "true");
			}
		}
		
		// Completion flags
		if(_Questy.IsQuestCompletedOrFailed("FreeThePrisoner") && _PrisonerNPC)
		{ PM2SceneLogicMain.Get(true).GameplayVars().SetBool("Finale.PrisonerPresent", true); }
		// The prisoner stays visible only when the flag is set; the flag is written when
		// FreeThePrisoner is completed or failed and is never cleared here.
		if(!PM2SceneLogicMain.Get(true).GameplayVars().GetBool("Finale.PrisonerPresent", false) && _PrisonerNPC)
		_PrisonerNPC.SetActive(false);
		
		if(_Questy.IsQuestCompletedOrFailed("FavorBorovik") && _TeldelinNPC)
		{ PM2SceneLogicMain.Get(true).GameplayVars().SetBool("Finale.TeldelinMissing", true); }
		// A Teldelin marked missing stays hidden on every later start.
		if(PM2SceneLogicMain.Get(true).GameplayVars().GetBool("Finale.TeldelinMissing", false) && _TeldelinNPC)
		_TeldelinNPC.SetActive(false);
		
		// The exterior zeppelin starts hidden; EntityUpdate turns it on when the player enters the
		// show/hide trigger.
		if(_ZeppelinOutsideToShow)
		_ZeppelinOutsideToShow.SetActive(false);
		
		// Barman/Wadlow as opposed to KarkasWadlow/KarkasBarman
		bool bIsOruga = !_GV.GetBool("Char.Barman.WasGivenCamera", false);
		
		// Example: with "Char.Barman.WasGivenCamera" unset or false, bIsOruga is true, so the
		// living Wadlow and the suicide Barman are shown and the suicide Wadlow and the living
		// Barman are hidden; giving the camera flips all four.
		if(_SuicideWadlow)
		_SuicideWadlow.SetActive(!bIsOruga);
		
		if(_LivingWadlow)
		_LivingWadlow.SetActive(bIsOruga);
		
		if(_SuicideBarman)
		_SuicideBarman.SetActive(bIsOruga);
		
		if(_LivingBarman)
		_LivingBarman.SetActive(!bIsOruga);
	}
	
	/// <summary>
	/// The checks run in a fixed order: the return-to-menu trigger wins over everything, and once
	/// the endgame has started it owns the frame, so no quest logic below runs again.
	/// </summary>
	protected override void EntityUpdate()
	{
		if(_ReturnToSplashAreaTrigger)
		{
			PM2AreaPlayerTrigger msAreaPlayerTrig = _ReturnToSplashAreaTrigger.GetComponent<PM2AreaPlayerTrigger>();
			if(msAreaPlayerTrig && msAreaPlayerTrig.HasPlayer())
			{ PM2GameController.Get().ReturnToMainMenu(); return; }
		}
		
		// Endgame - the final freefall
		if(_Endgame._IsStarted)
		{
			_Endgame.UpdateEndgameSequence();
			return;
		}
		
		// Completes the ReturnUpstairs stage on the first update after it becomes active,
		// including when the start-up block above has just set it.
		if(_Questy.IsQuestOnStage("MainPlot", "30_20_ReturnUpstairs"))
		{ _Questy.SetQuestStageCompleted("MainPlot", "30_20_ReturnUpstairs"); }
		
		// The MoveUp task completes on the first frame the player is inside the moved-up trigger,
		// and is checked only while it is still open.
		if(_Questy.IsQuestOnStage("MainPlot", "30_50_OneMustLive") && !_Questy.IsQuestTaskCompletedOrFailed("MainPlot", "30_50_OneMustLive", "MoveUp"))
		{
			PM2AreaPlayerTrigger msAreaPlayerTrig = _MovedUpAreaTrigger.GetComponent<PM2AreaPlayerTrigger>();
			if(msAreaPlayerTrig && msAreaPlayerTrig.HasPlayer())
			{ _Questy.SetQuestTaskCompleted("MainPlot", "30_50_OneMustLive", "MoveUp"); }
		}
		
		// The debug config key also enables this check outside the stage; any non-empty recipient
		// name completes GiveParachute, which is then completed again on later frames.
		if(_Questy.IsQuestOnStage("MainPlot", "30_50_OneMustLive") || K.Globals.sCfg.GetBool("DEBUG.OpenDeckAFinDoor", false))
		{
			if(PM2SceneLogicMain.Get(true).GameplayVars().GetStr("Quest.Main.PlayerGaveParachuteTo", string.Empty) != string.Empty)
			{ _Questy.SetQuestTaskCompleted("MainPlot", "30_50_OneMustLive", "GiveParachute"); }
		}
		
		// OpenAndUnlock is called only while the door reports locked, so it runs once per lock; if
		// the door logic is missing, a warning is logged on each frame the condition holds.
		if(_Questy.IsQuestOnStage("MainPlot", "30_60_LeapOfFaith") || K.Globals.sCfg.GetBool("DEBUG.OpenDeckAFinDoor", false))
		{
			PM2InteractableDoorLogic msDoorLogic = (_BalconyDoors)?(_BalconyDoors.GetComponent<PM2InteractableDoorLogic>()):(null);
			if(msDoorLogic == null)
			{ K.Log.Warn(GetType().Name + ": Object " + (_BalconyDoors ? _BalconyDoors.name : "null") + " doesn't have DoorLogic!"); }
			else if(msDoorLogic._IsLocked)
			{ 
				K.Log.Msg(GetType().Name + ": Unlocking door " + _BalconyDoors.name); 
				msDoorLogic.OpenAndUnlock();
			}
		}
		
		// show/hide zeppelin stuffs
		if(!_ShowHideSwitchDone && _ShowHideSwitchAreaTrigger)
		{
			PM2AreaPlayerTrigger msAreaPlayerTrig = _ShowHideSwitchAreaTrigger.GetComponent<PM2AreaPlayerTrigger>();
			if(msAreaPlayerTrig && msAreaPlayerTrig.HasPlayer())
			{
				// Setting the latch first ends this polling no matter whether a zeppelin object is
				// assigned.
				_ShowHideSwitchDone = true;
				if(_ZeppelinOutsideToShow)
				_ZeppelinOutsideToShow.SetActive(true);
			}
		}
		
		// Entering BalconyAreaTrigger starts endgame
		if(_BalconyAreaTrigger)
		{
			// Entering the balcony completes TheJump if that stage is active and starts the
			// ending; from the next frame on, the early return above sends every update to the
			// endgame.
			PM2AreaPlayerTrigger msAreaPlayerTrig = _BalconyAreaTrigger.GetComponent<PM2AreaPlayerTrigger>();
			if(msAreaPlayerTrig && msAreaPlayerTrig.HasPlayer())
			{
				if(_Questy.IsQuestOnStage("MainPlot", "30_60_LeapOfFaith"))
				{ _Questy.SetQuestTaskCompleted("MainPlot", "30_60_LeapOfFaith", "TheJump"); }
				
				_Endgame.StartEndgame(gameObject);
				
				if(_EndgameAreaToHide)
				{ _EndgameAreaToHide.SetActive(false); }
			}
		}
		
		// Sacrifice Endgame - player has given away all parachutes
		if(!_PlayerGaveAwayAllParachutes && _Questy.IsQuestOnStage("MainPlot", "30_60_LeapOfFaith") && _GV.GetInt("Quest.Main.PlayerParachuteLeft", 2) == 0)
		{
			_PlayerGaveAwayAllParachutes = true;
			K.Log.Msg("Player has given away all parachutes!");
			
			// remove any additional parachute player might have
			PM2InventoryHandler msPlInv = PM2SceneLogicMain.GetPlayerGO().GetComponent<PM2InventoryHandler>();
			// Destroys a parachute the player may still hold, so the player ends up with none.
			if(msPlInv)
			{
				PM2InvItemBase msPar = msPlInv.GetItemOfID("item_parachutes");
				if(msPar) msPlInv.DestroyItem(msPar);
			}
			
			// make sure everyone jumps off immediately
			_Questy.SetQuestTaskCompleted("MainPlot", "30_60_LeapOfFaith", "TheJump");
			
			// Wait a bit and fade out
			_DoSacrificeFadeoutAtTime = PM2SceneLogicMain.Get(true).GetEngineTime() + _SacrificeFadeoutDelay;
			
			// fallover
			if(_BalconyJumpoffWaypoint1 && _BalconyJumpoffWaypoint2)
			{
				// Get GOs
				string sGetPlayerOneName = _GV.GetStr("Quest.Main.PlayerGaveParachuteTo", string.Empty).ToLower();
				string sGetPlayerTwoName = _GV.GetStr("Quest.Main.PlayerGaveSecondParachuteTo", string.Empty).ToLower();
				
				// Objects are looked up by "char_" plus the lowercased recipient name; an empty
				// name searches for plain "char_".
				GameObject[] msTryGetChars = new GameObject[] { GameObject.Find("char_" + sGetPlayerOneName), GameObject.Find("char_" + sGetPlayerTwoName) };
				
				// The first recipient walks to waypoint 1 and the second to waypoint 2; a
				// recipient that is not found is skipped after a one-time error.
				for(int i = 0; i < 2; i++)
				{
					GameObject msGetPlayerCharGO = msTryGetChars[i]; // i == first
					if(msGetPlayerCharGO == null)
					{
						K.Log.ErrorOnce("Finale failed to find saved character gameobject: " + sGetPlayerOneName + " or " + sGetPlayerTwoName);
						continue;
					}
					
					PM2AIBrainNPC msCharAIBrain = msGetPlayerCharGO.GetComponent<PM2AIBrainNPC>();
					if(msCharAIBrain)
					{
						// Sitting and wandering are turned off before the walker is given its
						// destination.
						msCharAIBrain._ShouldBeSitting = false;
						msCharAIBrain._ShouldWander = false;
					}
					
					PM2CharWalker msCharWalk = msGetPlayerCharGO.GetComponent<PM2CharWalker>();
					if(msCharWalk)
					{
						GameObject msWP1 = (i == 0)?(_BalconyJumpoffWaypoint1):(_BalconyJumpoffWaypoint2);
						
						msCharWalk._Speed = 2f;
						msCharWalk._AngularSpeed = 180f;
						msCharWalk.SetDestination(msWP1.transform.position);
					}
				}
			}
			
			// Play endgame song
			AudioSource msAudio = GetComponent<AudioSource>();
			// Music starts only if the source is not already playing and 3D music is enabled; the
			// volume comes from the 3D music setting, and playback begins after
			// _SacrificeMusicDelay.
			if(msAudio && !msAudio.isPlaying && PM2GameController.GetAudioMan().IsSourceTypeEnabled(EAudioSourceType._Music3D, true))
			{
				msAudio.volume = PM2GameController.GetAudioMan().GetSourceTypeVolume(EAudioSourceType._Music3D, 1f);
				msAudio.PlayDelayed(_SacrificeMusicDelay);
			}
		}
		
		// trigger sacrifice stuff
		if(_DoSacrificeFadeoutAtTime > 0f && PM2SceneLogicMain.Get(true).GetEngineTime() > _DoSacrificeFadeoutAtTime && !_TriggeredSelfSacrificeFadeout)
		{
			_TriggeredSelfSacrificeFadeout = true;
			_DoSacrificeFadeoutAtTime = -1f;
			
			PM2SceneLogicMain.Get(true).FadeOutTeleportPlayerTo("wp_selfsacrifice", _SacrificeFadeoutTime, 0f);
			PM2SceneLogicMain.Get(true).GetConvoManager().EndConvo();
			PM2SceneLogicMain.Get(true).ToggleHudVisible(false);
			
			// freeze player once the fadeout is done
			_SacrificeFreezePlayerAtTime = PM2SceneLogicMain.Get(true).GetGameTime() + _SacrificeFadeoutTime;
		}
		
		// disable player
		if(_SacrificeFreezePlayerAtTime > 0f && PM2SceneLogicMain.Get(true).GetGameTime() >= _SacrificeFreezePlayerAtTime)
		{
			_SacrificeFreezePlayerAtTime = -1f;
			// Takes away player control, reports the sacrifice achievement, and then schedules the
			// credits _SacrificeCreditsDelay seconds of game time later.
			PM2SceneLogicMain.Get(true).TogglePlayerControl(false, false);
			
			// SACRI
			if(KarGameController.GetAchievements())
			{ KarGameController.GetAchievements().NotifyGameCompletedSelfSacrifice(); }
			
			_SacrificeShowCreditsAtTime = PM2SceneLogicMain.Get(true).GetGameTime() + _SacrificeCreditsDelay;
		}
		
		// display "credits" for sacri
		if(_SacrificeShowCreditsAtTime > 0f && PM2SceneLogicMain.Get(true).GetGameTime() >= _SacrificeShowCreditsAtTime)
		{
			_SacrificeShowCreditsAtTime = -1f;
			if(_SacrificeCreditsGUIPrefab)
			{
				// The credits screen is pushed only if a prefab is assigned, and then the
				// achievement-unlocked sound is turned off on the scene logic.
				PM2GameController.GetGuiManager().PushScreenPrefab_Delayed(_SacrificeCreditsGUIPrefab);
				PM2SceneLogicMain.Get(true)._ShouldPlayAchievementUnlockedSFX = false;
			}
		}
		
		// ticketmaster spawner
		if(_TicketMasterMeetingFinal)
		{ _TicketMasterMeetingFinal.SetActive(K.Globals.sCfg.GetBool("GAME.EnableTicketMaster", true) && !PM2SceneLogicMain.Get(true).GameplayVars().GetBool("Story.TicketMaster.ToldToGoAway", false)); }
	}
	
	
	/// <summary>
	/// Serializable so its tuning fields appear inside the owner's inspector. It keeps its own
	/// stage and timing state and is advanced only through UpdateEndgameSequence.
	/// </summary>
	[Serializable]
	public class CEndgame
	{
		/// <summary>
		/// Stages run in the declared order, except that _SkipToEndroom jumps straight from start
		/// to EndRoom.
		/// </summary>
		public enum EEndgameStage {
			NotStarted, Slowdown, SlowdownWait,
			FadeOut, FadeoutMessages, FadeIn,
			EndRoom
		}
		
		
		protected GameObject _OwnerGO = null;
		
		protected float _EndgameStartTime = 0f;
		/// <summary>
		/// Reset at every stage change; each stage measures its elapsed seconds from here on the
		/// engine clock.
		/// </summary>
		protected float _StageStartTime = 0f;
		
		public bool _SkipToEndroom = false;
		public GameObject _FadeoutMessagesGUI;
		protected KarGuiScreenLogicEndgameMessages _FadeoutMessagesGUIInstance;
		
		[Header("Slowdown")]
		public float _SlowDownDuration = 5f;
		public float _SlowDownTimeScale = 0.1f;
		public bool _ChangePlayerVelocity = true;
		/// <summary>
		/// Target velocity that the player is blended toward during the slowdown, when
		/// _ChangePlayerVelocity is set.
		/// </summary>
		public Vector3 _PlayerPushDesiredVelocity = new Vector3(15f, -10f, 0f);
		public float _PlayerPushVelocityTransitionDuration = 5f;
		
		[Header("Fadeout")]
		public float _AfterSlowdownWait = 3f;
		public float _FadeOutDuration = 3f;
		public float _FadeInDuration = 3f;
		
		[Header("Endroom")]
		public GameObject _EndroomWaypoint;
		public GameObject _AirshipVignette;
		public GameObject _SurvivorVignette;
		public GameObject _ProviSecVignette;
		public GameObject _PreacherVignette;
		public GameObject _EidsonVignette;
		public GameObject _AirflightVignette;
		
		[Header("Endroom Decor")]
		public GameObject _EndroomDunabe;
		public GameObject _EndroomProviSek;
		public GameObject _EndroomPreachers;
		public GameObject _EndroomEidson;
		public GameObject _EndroomPostmortem;
		
		/// <summary>
		/// Hidden in the inspector because it is runtime state, set by StartEndgame and read by the
		/// owner's update.
		/// </summary>
		[HideInInspector] public bool _IsStarted = false;
		public bool _PlayEndgameMusic = true;
		public KarEndgameMsgBuilder _EndgameText = new KarEndgameMsgBuilder();
		
		protected EEndgameStage _EndgameStage = EEndgameStage.NotStarted;
		/// <summary>
		/// Holds the physics step that was in effect before the slowdown, so FadeOut can restore it
		/// after scaling.
		/// </summary>
		protected float _OrgFixedDeltaTime = 0.1f;
		/// <summary>
		/// Vector3.zero acts as "not captured yet"; see the slowdown stage.
		/// </summary>
		protected Vector3 _PlayerStartVelocity = Vector3.zero;
		
		
		
		/// <summary>
		/// Switches the owner into the ending and prepares everything the end room shows before any
		/// stage runs; inOwner supplies the music source.
		/// </summary>
		public void StartEndgame(GameObject inOwner)
		{
			_OwnerGO = inOwner;
			_IsStarted = true;
			K.Log.Msg("Game Over! You Win!");
			
			_EndgameStartTime = PM2SceneLogicMain.Get(true).GetEngineTime();
			_StageStartTime = PM2SceneLogicMain.Get(true).GetEngineTime();
			// Captured before Time.fixedDeltaTime is scaled down in the slowdown stage.
			_OrgFixedDeltaTime = Time.fixedDeltaTime;
			
			
			KarGeneralSceneScript msSceneScr = PM2SceneLogicMain.Get(true).GetComponent<KarGeneralSceneScript>();
			if(msSceneScr)
			{ msSceneScr.TremorToggleEnbaled(false); }
			
			AudioSource msAudio = _OwnerGO.GetComponent<AudioSource>();
			if(msAudio && PM2GameController.GetAudioMan().IsSourceTypeEnabled(EAudioSourceType._Music3D, true) && _PlayEndgameMusic)
			{
				msAudio.volume = PM2GameController.GetAudioMan().GetSourceTypeVolume(EAudioSourceType._Music3D, 1f);
				msAudio.Play();
			}
			
			// Closes all GUI screens and hides the HUD so that nothing overlaps the ending
			// sequence.
			PM2GameController.GetGuiManager().PopAll(false);
			PM2SceneLogicMain.Get(true).ToggleHudVisible(false);
			_EndgameStage = EEndgameStage.Slowdown;
			
			
			// Build Endgame Info
			_EndgameText.Build();
			
			// Depends on _EndgameText.Build having run just above; an empty survivor statement
			// hides the survivor vignette entirely.
			if(_SurvivorVignette)
			{
				if(string.IsNullOrEmpty(_EndgameText._SurvivorStatement))
				{ _SurvivorVignette.SetActive(false); }
				else
				{
					// Fills two labels found by child name inside the vignette with the built
					// survivor name and statement.
					GameObject msVignGO = _SurvivorVignette.GetComponent<PM2InvItemVignette>()._Vignette;
					if(msVignGO)
					{
						dfLabel msSurvName = K.Unity.FindGameObjectChildRecursive(msVignGO, "_vig_endroom_survivor_cover_survivorname").GetComponent<dfLabel>();
						dfRichTextLabel msSurvStatm = K.Unity.FindGameObjectChildRecursive(msVignGO, "_vig_endroom_survivor_cover_body0").GetComponent<dfRichTextLabel>();
						
						msSurvName.Text = _EndgameText._SurvivorName;
						msSurvStatm.Text = _EndgameText._SurvivorStatement;
					}
				}
			}
			
			// Each newspaper vignette gets its own section of the built text; a missing section
			// hides that vignette, a missing vignette only logs an error.
			PrepareNewspaper(_AirshipVignette, _EndgameText._NewspaperFirst);
			PrepareNewspaper(_ProviSecVignette, _EndgameText._NewspaperProviSec);
			PrepareNewspaper(_PreacherVignette, _EndgameText._NewspaperPreacher);
			PrepareNewspaper(_EidsonVignette, _EndgameText._NewspaperEidson);
			PrepareNewspaper(_AirflightVignette, _EndgameText._NewspaperAirflight);
			
			// hide
			if(_EndroomDunabe) { _EndroomDunabe.SetActive(false); }
			// All decor sets are hidden first so that exactly one, picked by the radio faction
			// below, is shown.
			if(_EndroomProviSek) { _EndroomProviSek.SetActive(false); }
			if(_EndroomPreachers) { _EndroomPreachers.SetActive(false); }
			if(_EndroomEidson) { _EndroomEidson.SetActive(false); }
			if(_EndroomPostmortem) { _EndroomPostmortem.SetActive(false); }
			
			// Any faction other than the four listed, including none, shows the postmortem decor.
			switch(_EndgameText._RadioIsFaction)
			{
				case KarEndgameMsgBuilder.EFactions.Commonwealth:		if(_EndroomDunabe != null) { _EndroomDunabe.SetActive(true); } break;
				case KarEndgameMsgBuilder.EFactions.ProviSec:			if(_EndroomProviSek != null) { _EndroomProviSek.SetActive(true); } break;
				case KarEndgameMsgBuilder.EFactions.Preachers:			if(_EndroomPreachers != null) { _EndroomPreachers.SetActive(true); } break;
				case KarEndgameMsgBuilder.EFactions.EidsonIndustries:	if(_EndroomEidson != null) { _EndroomEidson.SetActive(true); } break;
				default:												if(_EndroomPostmortem != null) { _EndroomPostmortem.SetActive(true); } break;
			}
			
			// The skip path teleports at once and enters EndRoom without changing the time scale
			// or fading.
			if(_SkipToEndroom)
			{ 
				PM2SceneLogicMain.Get(true)._PlayerTeleporter.TeleportPlayerToWaypoint(_EndroomWaypoint.name); 
				
				PM2SceneLogicMain.Get(true).ToggleHudVisible(true);
				_EndgameStage = EEndgameStage.EndRoom;
			}
			
			// logging stuff
			KarWebstatsController msWebstat = PM2GameController.Get().GetComponent<KarWebstatsController>();
			// Reports the completed game to the web stats controller when one is attached to the
			// game controller.
			if(msWebstat) { msWebstat.SendWebStatEvent("gamecompleted", true, true, true, true, true); }
			
			// drop held PM2InvItemBase instantly so that player doesn't get p&ed by the inv vignette
			PM2InventoryHandler msPlInv = PM2SceneLogicMain.GetPlayerGO().GetComponent<PM2InventoryHandler>();
			// Unequips and then destroys every inventory item the player holds.
			if(msPlInv) { msPlInv.UnequipCurrentItem(false); msPlInv.DestroyAllItems(); }
		}
		
		/// <summary>
		/// Logs an error and returns if the vignette is not assigned; if the text is missing it
		/// also hides the vignette. Otherwise the info writes its own text into the vignette's GUI
		/// object.
		/// </summary>
		protected void PrepareNewspaper(GameObject inVig, KarEndgameMsgBuilder.CNewspaperInfo inInfo)
		{
			if(inVig == null)
			{
				K.Log.Error("Could not prepare Endgame Newspaper because its Vig is not set!");
				return;
			}
			if(inInfo == null)
			{
				K.Log.Error("Could not prepare Endgame Newspaper " + inVig.name + " because Info not generated!");
				inVig.SetActive(false);
				return;
			}
			
			GameObject msVignGO =inVig.GetComponent<PM2InvItemVignette>()._Vignette;
			if(msVignGO) { inInfo.ApplyToGUI(msVignGO); }
		}
		
		/// <summary>
		/// Called every frame by the owner once started; each branch waits on the time since
		/// _StageStartTime and then sets the next stage and resets the clock.
		/// </summary>
		public void UpdateEndgameSequence()
		{
			if(_EndgameStage == EEndgameStage.NotStarted) { return; }
			
			float msDeltaSeconds = PM2SceneLogicMain.Get(true).GetEngineTime() - _StageStartTime;
			
			if(_EndgameStage == EEndgameStage.Slowdown)
			{
				// Example: a duration of 5 with 2.5 s elapsed gives progress 0.5, a time scale of
				// Lerp(1, 0.1, 0.5) = 0.55, and a physics step of 0.55 times the original.
				float msNormSlowdownProgress = Mathf.Clamp01(msDeltaSeconds / _SlowDownDuration);
				if(msNormSlowdownProgress >= 1f)
				{
					_EndgameStage = EEndgameStage.SlowdownWait;
					_StageStartTime = PM2SceneLogicMain.Get(true).GetEngineTime();
					return;
				}
				
				Time.timeScale = Mathf.Lerp(1f, _SlowDownTimeScale, msNormSlowdownProgress);
				Time.fixedDeltaTime = _OrgFixedDeltaTime * Time.timeScale;
				
				if(_ChangePlayerVelocity)
				{
					K.KPlayerFPSController msPlCtrlr = PM2SceneLogicMain.GetPlayerGO().GetComponent<K.KPlayerFPSController>();
					if(msPlCtrlr)
					{
						// The velocity is read on the first frame; if it is exactly zero, it is
						// read again on later frames.
						if(_PlayerStartVelocity == Vector3.zero)
						{ _PlayerStartVelocity = msPlCtrlr.GetVelocity(); }
						
						// Uses its own duration, so the push can finish before or after the time
						// scale reaches its target.
						float msVeloChangeProg = Mathf.Clamp01(msDeltaSeconds / _PlayerPushVelocityTransitionDuration);
						msPlCtrlr.SetVelocity(Vector3.Lerp(_PlayerStartVelocity, _PlayerPushDesiredVelocity, msVeloChangeProg));
					}
				}
			}
			
			else if(_EndgameStage == EEndgameStage.SlowdownWait)
			{
				if(msDeltaSeconds >= _AfterSlowdownWait)
				{
					_EndgameStage = EEndgameStage.FadeOut;
					_StageStartTime = PM2SceneLogicMain.Get(true).GetEngineTime();
					// The fade length is multiplied by the slowdown scale, for example 3 × 0.1 =
					// 0.3, while this stage still waits _FadeOutDuration seconds.
					PM2SceneLogicMain.Get(true).GetComponent<PM2ScreenFader>().FadeToBlack(_FadeOutDuration * _SlowDownTimeScale);
				}
			}
			
			else if(_EndgameStage == EEndgameStage.FadeOut)
			{
				if(msDeltaSeconds >= _FadeOutDuration)
				{
					// Once black, the player is moved to the end room and the normal time scale
					// and physics step are restored.
					PM2SceneLogicMain.Get(true)._PlayerTeleporter.TeleportPlayerToWaypoint(_EndroomWaypoint.name);
					
					Time.timeScale = 1f;
					Time.fixedDeltaTime = _OrgFixedDeltaTime;
					
					if(_FadeoutMessagesGUI)
					{
						// The messages screen is created from the prefab, given the built fadeout
						// messages, kept for polling, and pushed onto the GUI stack.
						GameObject msInst = Instantiate(_FadeoutMessagesGUI) as GameObject;
						KarGuiScreenLogicEndgameMessages msLogic = msInst.GetComponent<KarGuiScreenLogicEndgameMessages>();
						msLogic._Messages = _EndgameText._FadeoutMessages;
						_FadeoutMessagesGUIInstance = msLogic;
						PM2GameController.GetGuiManager().PushScreenInstanced(msLogic.gameObject, true);
					}
					
					_EndgameStage = EEndgameStage.FadeoutMessages;
					_StageStartTime = PM2SceneLogicMain.Get(true).GetEngineTime();
				}
			}
			
			else if(_EndgameStage == EEndgameStage.FadeoutMessages)
			{
				// Without a messages screen this stage moves on at once; otherwise it waits until
				// the screen reports that all messages are shown, then removes it.
				if(_FadeoutMessagesGUIInstance == null || _FadeoutMessagesGUIInstance.IsDoneShowingMessages())
				{
					if(_FadeoutMessagesGUIInstance != null)
					{ _FadeoutMessagesGUIInstance.PopSelf(); }
					_FadeoutMessagesGUIInstance = null;
					PM2SceneLogicMain.Get(true).GetComponent<PM2ScreenFader>().FadeFromBlack(_FadeInDuration);
					
					_EndgameStage = EEndgameStage.FadeIn;
					_StageStartTime = PM2SceneLogicMain.Get(true).GetEngineTime();
				}
			}
			
			else if(_EndgameStage == EEndgameStage.FadeIn)
			{
				// Shows the HUD on every FadeIn frame while the screen fades back in.
				PM2SceneLogicMain.Get(true).ToggleHudVisible(true);
				
				if(msDeltaSeconds >= _FadeInDuration)
				{
					_EndgameStage = EEndgameStage.EndRoom;
					_StageStartTime = PM2SceneLogicMain.Get(true).GetEngineTime();
				}
			}
			
			else if(_EndgameStage == EEndgameStage.EndRoom)
			{
				// Reports game completion on every frame spent in the end room, as long as an
				// achievements object exists.
				if(KarGameController.GetAchievements())
				{ KarGameController.GetAchievements().NotifyGameCompleted(); }
			}
		}
	}
}

}
