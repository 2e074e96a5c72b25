/*
 * Equipment that triggers a gearbox after being held on it for a set time. Use starts only on an
 * untriggered, active gearbox; otherwise the wrong-target sound plays and use ends. Each update
 * during use shortens the required time by the batteries carried, and triggers the gearbox with
 * its notification and achievement once the time passes. Use ends if the player looks away, and
 * any guard watching is reported as picklocking.
 */
using System;
using PM2.Inventory;
using PM2.Char;

namespace Teldelin {
public class KarInvItemGearheart : PM2InvItemEquipment {
    public bool _IsAffectedByBatteries = true;
    public string _NeededBatteryID = "item_battery0";
    public float _TimeToTrigger = 5f;
    /// <summary>
    /// Chosen at use start; Update reads it on each frame of the use.
    /// </summary>
    private Interactable.KarInteractableGearboxLogic _UseTarget = null;

    #region Overrides

    public override bool IsValidUseTarget( UnityEngine.GameObject inTarget ) {
        var gearboxLogic = inTarget ? 
            inTarget.GetComponent<Interactable.KarInteractableGearboxLogic>() : 
            null;
        // Unlike use start, this check does not require an active gearbox, so an inactive one can
        // still be targeted and show its inactive message.
        return gearboxLogic && !gearboxLogic._HasBeenTriggered;
    }

    protected override void HandleUseStart( UnityEngine.GameObject inTarget ) {
        _UseTarget = null;
        
        if( inTarget == null ) {
            UseEnd();
            return;
        }
        
        var gearboxLogic = inTarget.GetComponent<Interactable.KarInteractableGearboxLogic>();
        if( gearboxLogic && !gearboxLogic._HasBeenTriggered ) {
            if( gearboxLogic.IsActive() ) {
                _UseTarget = gearboxLogic;
            } else if( !string.IsNullOrEmpty( gearboxLogic._UseInactiveMsg ) ) {
                PM2.PM2SceneLogicMain.Get().SendPlayerNotification(
                    K.Lang.GetStr( "notification", gearboxLogic._UseInactiveMsg )
                );
            }
        }
        
        if( _UseTarget == null ) {
            if( _SfxWrongTarget )
                PM2.PM2GameController.GetAudioMan().PlaySfx2D( _SfxWrongTarget );
            UseEnd();
        }
    }

    protected override void Update() {
        base.Update(); // Keep me!
        if( _IsBeingUsed ) {
            var useTime = _TimeToTrigger;
            if( _IsAffectedByBatteries ) {
                var numBatteries = (float)_Inventory.GetItemCountOfID( _NeededBatteryID );
                // Each battery cuts the time by the configured fraction. At the default 0.1, two
                // batteries turn 5 seconds into 5 × 0.8 = 4, and ten batteries bring it to zero.
                useTime *= (1f - K.Globals.sCfg.GetFloat( "GAME.BatteryEffectiveness", .1f ) * numBatteries);
            }
            // Completion is checked before the look-away test, so reaching the time on the same
            // frame still triggers.
            if ( PM2.PM2SceneLogicMain.Get().GetGameTime() - _UseStartTime > useTime ) {
                _UseTarget.HandleTriggered();
                
                // Messages and achievements apply only when the inventory belongs to an object
                // tagged Player.
                if( _Inventory && _Inventory.gameObject.tag == "Player" ) {
                    if( !string.IsNullOrEmpty( _UseTarget._TriggeredMsg ) ) {
                        PM2.PM2SceneLogicMain.Get().SendPlayerNotification(
                            K.Lang.GetStr( "notification", _UseTarget._TriggeredMsg )
                        );
                    }

                    // Achievements
                    if ( KarGameController.GetAchievements() ) {
                        KarGameController.GetAchievements()
                            .NotifyGearheartUsed( this, _UseTarget );
                    }
                }
                
                UseEnd();
                return;
            }
            
            var playerInteractOb = PM2.PM2SceneLogicMain.Get().GetPlayerInteractObject();
            // Looking at anything else, or at nothing, cancels the use.
            if (playerInteractOb == null || playerInteractOb != _UseTarget.gameObject ) {
                UseEnd();
                return;
            }

            // Warn guard!
            var playerSpotterTracker = 
                _Inventory.gameObject.GetComponent<PM2.Char.PM2CharPlayerSpotterTracker>();
            // Only the first spotter is reported, once for each frame in which the player is seen.
            if ( playerSpotterTracker && playerSpotterTracker.HasAnySpotters() ) {
                var spotter = playerSpotterTracker.GetFirstSpotter();
                PM2.PM2SceneLogicMain.GetIllicit().HandlePlayerSpottedPicklocking(
                    _UseTarget.gameObject,
                    spotter
                );
            }
        }
    }

    #endregion
}

} // Teldelin
