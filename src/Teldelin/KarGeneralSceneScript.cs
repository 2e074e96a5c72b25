/*
 * Drives story state for a gameplay scene. On start it caches the quest manager, tremor manager
 * and gameplay variables, and auto-completes the opening for any scene other than the start level.
 * It then removes the NPC the player chose as a suspect. Every update it derives story variables
 * from quest progress, such as the finale flag, the conversation stage and the investigation point
 * count. It also fires periodic screen tremors whose settings depend on how far the main plot has
 * advanced. DoBigBang and TremorToggleEnbaled let other code trigger a one-off tremor or turn
 * tremors on and off.
 */
using UnityEngine;
using K;

using PM2;
using PM2.Quest;

namespace Teldelin
{
public class KarGeneralSceneScript : PM2EntityBehavior
{
        private PM2QuestSystem			_QuestMan;
	private KarTremorManager			_TremorMan;
	private CMultiVarContainer		_GameVars;

	public GameObject					_IntroSkipDefaultGizmo;

	[System.Serializable]
	public class CTremorStage
	{
		public AudioClip _Sfx;
		public float _Delay = 100;
		public float _Duration = 5.0f;
		public float _ShakeDelta = 0.2f;
		public float _ShakeSpeed = 100;
	};

	[Header("Tremors")]
	public bool				_TremorsEnabled = true;

	public CTremorStage		_TremorStage0 = new CTremorStage();
	public CTremorStage		_TremorStage1 = new CTremorStage();
	public CTremorStage		_TremorStage2 = new CTremorStage();
	public CTremorStage		_TremorStage3 = new CTremorStage();
    public CTremorStage		_TremorStageBigBang = new CTremorStage();
    public CTremorStage		_TremorStageFin = new CTremorStage();

	public bool				_TremorsDoBigBang;

    /// <summary>
    /// Game time of the last tremor. It starts at 0, so the first tremor fires once game time
    /// passes the current stage's delay.
    /// </summary>
    protected float			_TremorLastTime;
	protected float			_TremorLerp = 1.0f;
	protected bool			_TremorPlayedSfx;

	protected override void EntityStart()
	{

		// These cached references are used every update by EntityUpdate and UpdateTremors, so they
		// must be set here first.
		_QuestMan						= PM2SceneLogicMain.Get().GetQuestManager();
		_TremorMan						= PM2SceneLogicMain.Get().GetComponent<KarTremorManager>();
        _GameVars						= PM2SceneLogicMain.Get().GameplayVars();



		// Null out and make sure the quest activated if we're not starting on the first level
		EnsureMainPlotStarted();

                // Remove Suspect if taken away
                if (PM2SceneLogicMain.Get().GameplayVars().GetBool("Story.SuspectWasDecided", false))
                {
                    // The chosen name becomes an object name. For example, "Boyel" becomes
                    // "char_boyel".
                    string suspName = PM2SceneLogicMain.Get().GameplayVars().GetStr("Story.SuspectChosen", string.Empty);
                    if (suspName != "undecided")
                    {
                        Log.Msg("Suspect was decided, going to remove NPC: " + suspName);

                        if (!string.IsNullOrEmpty(suspName))
                        {
                            suspName = suspName.ToLower();
                            suspName = "char_" + suspName;

                            GameObject suspob = null;
                            // Find is repeated until no object has the name. DestroyImmediate
                            // removes each object at once, so the next Find returns a different
                            // object or null, and every duplicate is removed.
                            while ((suspob = GameObject.Find(suspName)) != null)
                            {
                                if(suspob != null)
                                {
                                    Log.Msg("Removing Char [" + suspob.name + "] because he was taken away as a suspect!");
                                    suspob.SetActive(false);
                                    DestroyImmediate(suspob);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
	}

	protected override void EntityUpdate()
	{
		// The finale flag latches. Once set, the quest check is skipped and nothing here clears
		// it.
		if(!_GameVars.GetBool("Quest.Main.IsInFinale",false))
		{
			if(_QuestMan.IsQuestOnStage("MainPlot","30_50_OneMustLive"))
				_GameVars.SetBool("Quest.Main.IsInFinale",true);
		}

                // The later stage is tested first, so reaching it sets 20 even though the earlier
                // stage has also been passed.
                if (_QuestMan.IsQuestStageCompletedOrFailed("MainPlot", "30_20_ReturnUpstairs"))
                    _GameVars.SetInt("Story.CharConvoStage", 20);
                else if (_QuestMan.IsQuestStageCompletedOrFailed("MainPlot", "20_20_QuarterMaster"))
                    _GameVars.SetInt("Story.CharConvoStage", 10);

		// The stage is completed only while it is the active stage and all four meeting tasks are
		// completed or failed.
		if( _QuestMan.IsQuestOnStage("MainPlot","20_30_RemeetSuspects")
			&& _QuestMan.IsQuestTaskCompletedOrFailed("MainPlot","20_30_RemeetSuspects","MeetTeldelin")
			&& _QuestMan.IsQuestTaskCompletedOrFailed("MainPlot","20_30_RemeetSuspects","MeetBoyel")
			&& _QuestMan.IsQuestTaskCompletedOrFailed("MainPlot","20_30_RemeetSuspects","MeetBorovik")
			&& _QuestMan.IsQuestTaskCompletedOrFailed("MainPlot","20_30_RemeetSuspects","MeetPogromski"))
		{
			_QuestMan.SetQuestStageCompleted("MainPlot","20_30_RemeetSuspects");
		}

		// One point for each completed-or-failed investigation task, from 0 to 12, written to a
		// gameplay variable every frame.
		int questPoints = 0;
		questPoints += _QuestMan.IsQuestTaskCompletedOrFailed("InvestigateBorovik","0","TalkTo")?1:0;
		questPoints += _QuestMan.IsQuestTaskCompletedOrFailed("InvestigateBorovik","0","CheckRoom")?1:0;
		questPoints += _QuestMan.IsQuestTaskCompletedOrFailed("InvestigateBorovik","0","FindPCargo")?1:0;
		questPoints += _QuestMan.IsQuestTaskCompletedOrFailed("InvestigateTeldelin","0","TalkTo")?1:0;
		questPoints += _QuestMan.IsQuestTaskCompletedOrFailed("InvestigateTeldelin","0","CheckHidingHole")?1:0;
		questPoints += _QuestMan.IsQuestTaskCompletedOrFailed("InvestigateTeldelin","0","CheckRoom")?1:0;
		questPoints += _QuestMan.IsQuestTaskCompletedOrFailed("InvestigatePogromski","0","TalkTo")?1:0;
		questPoints += _QuestMan.IsQuestTaskCompletedOrFailed("InvestigatePogromski","0","CheckRoom")?1:0;
		questPoints += _QuestMan.IsQuestTaskCompletedOrFailed("InvestigatePogromski","0","FindPCargo")?1:0;
		questPoints += _QuestMan.IsQuestTaskCompletedOrFailed("InvestigateBoyel","0","TalkTo")?1:0;
		questPoints += _QuestMan.IsQuestTaskCompletedOrFailed("InvestigateBoyel","0","CheckRoom")?1:0;
		questPoints += _QuestMan.IsQuestTaskCompletedOrFailed("InvestigateBoyel","0","FindPCargo")?1:0;

		_GameVars.SetInt("Quests.Investigation.PointsCompleted",questPoints);

		UpdateTremors();
	}

	protected void EnsureMainPlotStarted()
	{
		Log.Msg("EnsureMainPlotStarted called with level name: " + Application.loadedLevelName);

        // The start level is excluded, so loading any other scene, for example from a save or a
        // debug jump, goes through the opening's setup.
        if (Application.loadedLevelName != "EngySmall")
        {
			Log.Msg("Initializing Main Plot since Level Loaded that is not EngyS, ");

            // Completing TheOpening makes this a one-time setup. Later scene loads find it done
            // and skip everything below.
            if (_QuestMan != null && !_QuestMan.IsQuestCompletedOrFailed("TheOpening"))
            {
                Log.Msg("Teldelin: Entered non-start Scene without completing TheOpening quest, auto-completing!");
                _QuestMan.SetQuestCompleted("TheOpening");
                _QuestMan.QuestAdd("MainPlot");
                _QuestMan.QuestAdd("InvestigateTeldelin");
                _QuestMan.QuestAdd("InvestigatePogromski");
                _QuestMan.QuestAdd("InvestigateBorovik");
                _QuestMan.QuestAdd("InvestigateBoyel");
                if(!PM2SceneLogicMain.Get().PlayerHasItem("item_questgyro"))
                        PM2SceneLogicMain.Get().SpawnItemToPlayer("item_questgyro");

				// The default gizmo is given only if no first gizmo has been recorded as picked
				// up. Its object name is recorded as the player's first gizmo.
				if(_IntroSkipDefaultGizmo != null && !PM2SceneLogicMain.Get().GameplayVars().GetBool("Player.Stats.FirstGizmo.HasBeenPickedUp",false))
				{
					PM2SceneLogicMain.Get().GameplayVars().SetStr("Player.Stats.FirstGizmo",_IntroSkipDefaultGizmo.name);
					PM2SceneLogicMain.Get().GameplayVars().SetBool("Player.Stats.FirstGizmo.HasBeenPickedUp",true);
					PM2SceneLogicMain.Get().SpawnItemToPlayer(_IntroSkipDefaultGizmo);
				}

				// There's a lot of assumpions that we have the ticket, so get one.
				PM2SceneLogicMain.Get().GameplayVars().SetBool("Level.EngyS.PickedUpTicket", true);
				PM2SceneLogicMain.Get().GameplayVars().SetBool("Level.EngyS.FinishedIntro", true);
			}
        }
    }

	private void UpdateTremors()
	{
		if(_TremorMan == null)
			return;

		if(!_TremorsEnabled)
			return;

		if(!K.Globals.sCfg.GetBool("Teldelin.EnableTremors",true))
			return;

		// Stage 0 applies until the first milestone. Each later check overrides the earlier one,
		// so the furthest completed milestone decides the stage.
		CTremorStage currentTremor = _TremorStage0;
		if(!_QuestMan.IsQuestActive("MainPlot"))
		{
			return;
		}

		// Stage 1 is in this case if we _haven't_ gone to Projektionshaus yet!
		if(_QuestMan.IsQuestStageCompletedOrFailed("MainPlot","10_20_GoToCrewDeck"))
			currentTremor = _TremorStage1;

		if(_QuestMan.IsQuestStageCompletedOrFailed("MainPlot","10_60_MetAllReport"))
			currentTremor = _TremorStage2;

		if(_QuestMan.IsQuestStageCompletedOrFailed("MainPlot","20_20_QuarterMaster"))
			currentTremor = _TremorStage3;

		if(_QuestMan.IsQuestStageCompletedOrFailed("MainPlot","30_10_FindParachutes"))
			currentTremor = _TremorStageFin;

		// For example, with a 100 delay, a last tremor at 120 and a game time of 250, 130 > 100
		// and a tremor fires, resetting the timer to 250.
		if(PM2SceneLogicMain.Get().GetGameTime() - _TremorLastTime > currentTremor._Delay)
		{
			_TremorLastTime = PM2SceneLogicMain.Get().GetGameTime();

			KarTremorManager.CTremor tremor = new KarTremorManager.CTremor();
			tremor._Duration = currentTremor._Duration;
			tremor._Sfx = currentTremor._Sfx;
			tremor._ShakeDelta = currentTremor._ShakeDelta;
			tremor._ShakeSpeed = currentTremor._ShakeSpeed;

			_TremorMan.DoTremor(tremor);
		}
	}

	/// <summary>
	/// Fires the big-bang tremor at once, which periodic updates never choose. Resetting the timer
	/// makes the next periodic tremor wait a full delay.
	/// </summary>
	public void DoBigBang()
	{
		if(_TremorsEnabled && _TremorMan != null)
		{
			_TremorLastTime = PM2SceneLogicMain.Get().GetGameTime();

			KarTremorManager.CTremor tremor = new KarTremorManager.CTremor();
			tremor._Duration = _TremorStageBigBang._Duration;
			tremor._Sfx = _TremorStageBigBang._Sfx;
			tremor._ShakeDelta = _TremorStageBigBang._ShakeDelta;
			tremor._ShakeSpeed = _TremorStageBigBang._ShakeSpeed;

			_TremorMan.DoTremor(tremor);
		}
	}

	/// <summary>
	/// Acts only when the state changes. Disabling also stops and zeroes any shake on the player's
	/// view controller, while enabling sets only the flag.
	/// </summary>
	public void TremorToggleEnbaled(bool inToggle)
	{
		if(_TremorsEnabled != inToggle)
		{
			_TremorsEnabled = inToggle;

			// Killshake if disabling
			if(!_TremorsEnabled)
			{
				GameObject playerGO = PM2SceneLogicMain.GetPlayerGO();
				if(playerGO)
				{
					K.KPlayerFPSViewController controller = playerGO.GetComponent<K.KPlayerFPSViewController>();
					if(controller)
					{
						controller._ShakeIsEnabled	= false;

						// Kill any shake built up
						controller._ShakeDeltaX		= 0.0f;
						controller._ShakeDeltaY		= 0.0f;
						controller._ShakeSpeed		= 0.0f;
					}
				}
			}
		}
	}
}
}
