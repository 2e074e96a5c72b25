using K;
using PM2;
using PM2.Interactable;
using PM2.AreaTrigger;
using UnityEngine;



/* Teldelin - EngyS Scene Behaviors
 * 
 * Especially for the "Front Stairs" intro, hides different set of scenery before vs after the player goes up the Front Stairs.
 * - Consolidate this effect into one behavior instead of adding more and more complicated behaviors to the LevelScene.
 * 
 * */

public class KarEngySSceneScripts : PM2EntityBehavior
{
    public GameObject _IntroFadeInLookAt;
    public GameObject _IntroTicketboothAreaTrigger;
    public GameObject _IntroExitDoor;
    public GameObject _IntroEndAreaTrigger;
    public AudioClip[] _IntroEndSfx;

    public GameObject[] _IntroOnlyGOs;
    public GameObject[] _NonIntroGOs;

    public GameObject _RadioRoomDoors;
    public GameObject _UpperDeckDoors;
    public GameObject _GizmoTrunkDoors;


    public float _IntroFadeInDuration = 10;
    /// <summary>
    /// Seconds after entity start before EntityUpdate hands control back. It defaults to the same
    /// 10 seconds as the fade-in.
    /// </summary>
    public float _IntroPlayerControlDelay = 10;
    public float _IntroEndBlackoutDuration = 2.0f;
    public float _IntroEndFadeInDuration = 2.0f;


    /// <summary>
    /// Visibility is applied on the first update rather than in EntityStart, after EntityStart may
    /// have set Level.EngyS.FinishedIntro.
    /// </summary>
    protected bool _AdjustedGOsForIntro;

    



    /// <summary>
    /// Shows _IntroOnlyGOs only during the intro and _NonIntroGOs only after it. Every array entry
    /// must be non-null.
    /// </summary>
    protected void AdjustGOVisibility(bool inIsIntro)
    {
        foreach (GameObject tGO in _IntroOnlyGOs)
            tGO.SetActive(inIsIntro);

        foreach (GameObject tGO in _NonIntroGOs)
            tGO.SetActive(!inIsIntro);
    }




    protected override void EntityStart()
    {
        base.EntityStart();

        var vars = PM2GameController.GetScenarioData()._GameplayVarState._Vars;

        //If player spawned below the end of the intro trigger, we are NEVER in the intro!
        //Basically only for debugging and developing (testing from save/restart level)
        if (PM2SceneLogicMain.GetPlayerGO().transform.position.y < _IntroEndAreaTrigger.transform.position.y)
        {
            // Spawning below the end trigger's height counts as having finished the intro. Written
            // to the scenario vars, so it also holds for later loads of that state.
            vars.SetBool("Level.EngyS.FinishedIntro", true);
        }

        bool tIntroActive = !vars.GetBool("Level.EngyS.FinishedIntro", false);


        if (tIntroActive)
        {
            //Start player off in Fade-In from black
            PM2SceneLogicMain.Get().GetComponent<PM2ScreenFader>().FadeFromBlack(_IntroFadeInDuration);
            // Control stays off until EntityUpdate re-enables it after _IntroPlayerControlDelay.
            PM2SceneLogicMain.Get().TogglePlayerControl(false, false);


            //Looking at Shawtee at start of intro
            if (_IntroFadeInLookAt)
            {
                GameObject tPlayerGO = PM2SceneLogicMain.GetPlayerGO();

                if (tPlayerGO)
                {
                    KPlayerFPSViewController tFPSView = tPlayerGO.GetComponent<KPlayerFPSViewController>();
                    if (tFPSView)
                    {
                        tFPSView.LookAt(_IntroFadeInLookAt.transform.position);
                    }
                }
            }
        }
    }



    // Update is called once per frame
    protected override void EntityUpdate()
    {
        var vars = PM2GameController.GetScenarioData()._GameplayVarState._Vars;
        bool tIntroActive = !vars.GetBool("Level.EngyS.FinishedIntro", false);

        //Do once, axe some scene scenery based on whether we're during the intro or pre-intro
        if (!_AdjustedGOsForIntro)
        {
            AdjustGOVisibility(tIntroActive);
            _AdjustedGOsForIntro = true;
        }
        

        //Intro
        if (tIntroActive)
        {
            //Player Control unlocked
            if (PM2SceneLogicMain.Get().GetGameTime() - this._EntityStartGameTime > _IntroPlayerControlDelay)
                PM2SceneLogicMain.Get().TogglePlayerControl(true, true);


            //Open exit door if presented ticket to HM Boyel
            if (vars.GetBool("Level.EngyS.PresentedTicketToTicketMaster", false))
            {
                var tDoorControl = _IntroExitDoor.GetComponent<PM2InteractableDoorLogic>();
                if (!tDoorControl.IsOpen())
                {
                    tDoorControl.OpenAndUnlock();
                    // The door stays open for the rest of the intro; the IsOpen check makes this a
                    // one-time step.
                    tDoorControl._CanBeReclosed = false;
                }
            }


            //Intro Ends
            var tIntroEndArea = _IntroEndAreaTrigger.GetComponent<PM2AreaPlayerTrigger>();
            if (tIntroEndArea.HasPlayer())
            {
                // Setting the var makes tIntroActive false from the next frame, so the fade,
                // scenery swap and sounds run only once.
                vars.SetBool("Level.EngyS.FinishedIntro", true);
                PM2SceneLogicMain.Get().GetComponent<PM2ScreenFader>().FadeOutAndIn(0.0f, _IntroEndBlackoutDuration, _IntroEndFadeInDuration);
                AdjustGOVisibility(false);
                foreach (AudioClip tSfx in _IntroEndSfx)
                    PM2GameController.GetAudioMan().PlaySfx2D(tSfx);
            }
        }
        ///////////////////////////////////////////////////////
        //Post-intro
        else
        {
            //Open Radio Room if OpeningQuest "TalkToRadio" task is completed/failed
            bool tQuestCompleted = PM2SceneLogicMain.Get().GetQuestManager().IsQuestCompletedOrFailed("TheOpening");

            // Finishing or failing the whole quest opens every door. This covers states where the
            // individual tasks no longer report.
            if (tQuestCompleted || PM2SceneLogicMain.Get().GetQuestManager().IsQuestTaskCompletedOrFailed("TheOpening", "0", "TalkToRadio"))
            {
                if (_RadioRoomDoors) 
                    _RadioRoomDoors.GetComponent<PM2InteractableDoorLogic>().OpenAndUnlock();
            }

            //Open Gizmo Trunk if quest stage is completed/failed
            if (tQuestCompleted || PM2SceneLogicMain.Get().GetQuestManager().IsQuestStageCompletedOrFailed("TheOpening", "1"))
            {
                if (_GizmoTrunkDoors)
                {
                    PM2InteractableDoorLogic tDoor = _GizmoTrunkDoors.GetComponent<PM2InteractableDoorLogic>();
                    // Acts only while locked. The radio room and upper deck doors get
                    // OpenAndUnlock every frame their condition holds.
                    if (tDoor && tDoor.IsLocked())
                        tDoor.OpenAndUnlock();
                }
            }

            if (tQuestCompleted || PM2SceneLogicMain.Get().GetQuestManager().IsQuestTaskActive("TheOpening", "2", "GoToUpperDeck"))
                _UpperDeckDoors.GetComponent<PM2InteractableDoorLogic>().OpenAndUnlock();
        }

    }
    

}
