/*
 * Runs the crew deck's scripted story by polling quest state on every frame. Start gets the quest
 * manager and, if the ship fix was already activated, schedules the breakdown to replay at once.
 * The update loop then opens the back engine doors, reveals the punchcard, and turns the punchcard
 * reader and gearbox state into task completions. It fires the finale teleport and big bang when
 * the player stands in the finale area, moves the main plot on for players who skipped the crate
 * area, and removes the parachute guard. One-shot flags stop each step from repeating.
 */
using UnityEngine;
using PM2.Quest;
using PM2.AreaTrigger;
using PM2.Interactable;
using PM2.Inventory;

#pragma warning disable 0169
namespace Teldelin {
namespace SceneScripts {
public class KarCrewDeckSceneScripts : PM2.PM2EntityBehavior {
    public GameObject _FinaleAreaTrigger;
    public GameObject _FinaleVFX;
    protected bool _JumpedPlot = false;
    public float _BigBangLevelChangeDelay = 3;
    protected bool _TriggeredBigBang = false;
    protected PM2QuestSystem _Questy;
    public GameObject _GuardToDisableOnParachutePickup = null;
    public GameObject _BackEngyDoors;
    public GameObject _ShipFixPunchcardCover;
    public GameObject _ShipFixPunchReader;
    protected bool _ShipFixSpawnedCard = false;
    public GameObject _ShipFixGearBox;
    public GameObject _ShipFixItemsToBreak;
    public float _ShipFixItFadeoutTime = 3f;
    public AudioClip _ShipFixSFX;
    public float _ShipFixItBreakDelay = 3f;
    /// <summary>
    /// Game time at which the ship fix breakdown plays. A negative value means nothing is pending,
    /// and zero means replay it at once without sound.
    /// </summary>
    protected float _ShipFixItBreakAtTime = -1f;
    public GameObject _ShipFixObjectToActivate;

    #region Overrides

    protected override void Awake() {
        base.Awake(); // Keep me at top!

        // The finale effects stay hidden until the big bang fires.
        if( _FinaleVFX ) {
            _FinaleVFX.SetActive( false );
        }
    }

    protected override void EntityStart() {
        _Questy = PM2.PM2SceneLogicMain.Get().GetQuestManager();

        // The object that the breakdown reveals starts hidden and is shown only when the breakdown
        // runs.
        if ( _ShipFixObjectToActivate ) {
            _ShipFixObjectToActivate.SetActive( false );
        }

        if ( _Questy.IsQuestCompletedOrFailed( "FixTheship") || 
            _Questy.IsQuestTaskCompletedOrFailed( "FixTheship", "10_FixingTheShip", "Activate" )
        ) {
            // A zero break time makes the first update rebuild the broken state silently, so a
            // reloaded scene shows the aftermath without replaying the sound.
            _ShipFixItBreakAtTime = 0;
        }
    }

    protected override void EntityUpdate() {
        // Ship fix breakdown
        if( _ShipFixItBreakAtTime >= 0 && PM2.PM2SceneLogicMain.Get().GetGameTime() >= _ShipFixItBreakAtTime ) {
            // Only a breakdown scheduled from the gearbox has a nonzero time, so only that
            // breakdown plays the sound.
            if( _ShipFixItBreakAtTime != 0f && _ShipFixSFX ) {
                PM2.PM2GameController.GetAudioMan().PlaySfx2D( _ShipFixSFX );
            }

            // Reset to -1 before acting, so the breakdown runs once per scheduling.
            _ShipFixItBreakAtTime = -1;
            if ( _ShipFixObjectToActivate ) {
                _ShipFixObjectToActivate.SetActive( true );
            }

            if ( _ShipFixItemsToBreak ) {
                foreach (Transform trans in _ShipFixItemsToBreak.transform) {
                    // Each direct child of the container gets a Rigidbody, so physics takes over
                    // and the parts fall apart; deeper descendants are not changed.
                    trans.gameObject.AddComponent<Rigidbody>();
                }
            }
        }
        // Always open back engy doors if player's goal'ed
        if ( _BackEngyDoors ) {
            // Checked on every frame while this condition holds, so the door is opened and
            // unlocked again whenever it is found closed.
            if ( 
                _Questy.IsQuestOnStage( "MainPlot", "30_10_FindParachutes" ) ||
                K.Globals.sCfg.GetBool("DEBUG.ForceBackEngyDoorOpen", false)
            ) {
                var backDoorDoor = K.Unity.GetThisOrChildComponentRecursive< PM2InteractableDoorLogic >( _BackEngyDoors, null );
                if ( backDoorDoor && !backDoorDoor.IsOpen() ) {
                    backDoorDoor.OpenAndUnlock();
                }
            }
        }

        // Spawn punchcard on the quest rolling
        if ( _Questy.IsQuestActive( "FixTheship" ) ) {
            if( _ShipFixPunchcardCover ) {
                var isFindPunchcardQuest = _Questy.IsQuestTaskActive("FixTheship", "00_Consult_Teldelin", "FindThePunchcard");
                // The spawned flag makes hiding the cover a one-time step, even though the task
                // stays active across many frames.
                if( isFindPunchcardQuest && !_ShipFixSpawnedCard ) {
                    _ShipFixSpawnedCard = true;
                    _ShipFixPunchcardCover.SetActive( false );
                }
            }

            if ( _ShipFixPunchReader && _Questy.IsQuestTaskActive( "FixTheship", "10_FixingTheShip", "InsertPunchcard" ) ) {
                var punchLogic = _ShipFixPunchReader.GetComponent< Teldelin.Interactable.KarInteractablePunchcardReaderLogic >();
                if ( punchLogic == null ) {
                    // Error
                    K.Log.ErrorOnce( 
                        "CrewDeck SceneScripts has a Punchcard Reader GO [" + K.Unity.GetHierarchicalName( _ShipFixPunchReader ) + "] " +
                        "that doesn't have PunchcardReader logic!"
                    );
                } else if ( punchLogic.IsPunchcardInserted() ) {
                    // The reader is polled each frame. Once the task is completed it is no longer
                    // active, so this branch stops running.
                    _Questy.SetQuestTaskCompleted( "FixTheship", "10_FixingTheShip", "InsertPunchcard" );
                }
            }

            if ( _ShipFixGearBox && _Questy.IsQuestTaskActive( "FixTheship", "10_FixingTheShip", "Activate" ) ) {
                var gearLogic = _ShipFixGearBox.GetComponent< Teldelin.Interactable.KarInteractableGearboxLogic >();
                if ( gearLogic == null ) {
                    // Error
                    K.Log.ErrorOnce( 
                        "CrewDeck SceneScripts has a gearbox GO [" + K.Unity.GetHierarchicalName( _ShipFixGearBox ) + "] " +
                        "that doesn't have GearBox logic!"
                    );
                } else if ( gearLogic._HasBeenTriggered ) {
                    _Questy.SetQuestTaskCompleted( "FixTheship", "10_FixingTheShip", "Activate" );
                    PM2.PM2SceneLogicMain.Get().GameplayVars().SetBool(
                        "Story.ShipFixWasAttempted",
                        true
                    );
                    // Schedules the breakdown after the delay. For example, activating at game
                    // time 10 with the default 3-second delay plays it at 13.
                    _ShipFixItBreakAtTime = PM2.PM2SceneLogicMain.Get().GetGameTime() + _ShipFixItBreakDelay;
                }
            }
        }
        
        // Big bang cueing, ready to go with parachutes and we're in the right place
        if( !_TriggeredBigBang && ( PM2.PM2SceneLogicMain.Get().PlayerHasItem( "item_parachutes" ) &&
            _Questy.IsQuestOnStage( "MainPlot", "30_20_ReturnUpstairs" ) ||
            K.Globals.sCfg.GetBool("DEBUG.ForceCrewdeckFinaleTrigger", false)
        ) ) {
            // The condition above groups as (parachutes and stage 30_20) or the debug flag, so the
            // debug flag alone enables this check. The finale then waits for the player to be
            // inside the area trigger.
            var areaTrigger = _FinaleAreaTrigger.GetComponent< PM2.AreaTrigger.PM2AreaPlayerTrigger >();
            if ( areaTrigger.HasPlayer() ) {
                if( _FinaleVFX ) {
                    _FinaleVFX.SetActive( true );
                }
                // Set before the teleport and the big bang so that both are requested only once.
                _TriggeredBigBang = true;
                // The configured level change delay is passed as the first timing argument. The
                // big bang itself is run by the general scene script on the scene logic object.
                PM2.PM2SceneLogicMain.Get().FadeOutTeleportPlayerTo(
                    "DeckA_fin.wp_playerspawn",
                    _BigBangLevelChangeDelay,
                    3f
                );

                var gameLogic = PM2.PM2SceneLogicMain.Get().gameObject.GetComponent<
                    Teldelin.KarGeneralSceneScript
                >();

                gameLogic.DoBigBang();
            }
        }

        // Skip crate area if you already got the parachutes (old skips)
        if ( !_Questy.IsQuestOnStage( "MainPlot", "30_10_FindParachutes" ) &&
            !_Questy.IsQuestStageCompletedOrFailed( "MainPlot", "30_10_FindParachutes" ) &&
            PM2.PM2SceneLogicMain.Get().PlayerHasItem( "item_parachutes" )
        ) {
            // Covers players who hold the parachutes while the stage was neither reached nor
            // finished. The flag keeps the stage from being set again.
            if( !_JumpedPlot ) {
                _JumpedPlot = true;
                _Questy.SetQuestStage( "MainPlot", "30_10_FindParachutes", true );
            }
        }

        // Clear guard after 1st use
        if ( _GuardToDisableOnParachutePickup && _GuardToDisableOnParachutePickup.activeSelf &&
            PM2.PM2SceneLogicMain.Get().PlayerHasItem( "item_parachutes" ) 
        ) {
            // activeSelf is checked so that a guard disabled elsewhere is left alone. After the
            // destroy the reference compares as null, so this step stops.
            Destroy( _GuardToDisableOnParachutePickup );
        }
    }

    #endregion
}

}
}
#pragma warning restore 0169
