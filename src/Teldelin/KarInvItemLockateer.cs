/*
 * Equipment that picks locks on doors, vents or crates after a hold time. Use starts only on a
 * locked door that the holder's keys cannot open and whose picklock ID matches this tool. A
 * mismatch plays the wrong-target sound and explains why. While in use, the required time shrinks
 * with the batteries carried. On completion the door is unlocked and opened, with a notification
 * and an achievement for the player. Looking away ends use, and a watching guard is reported.
 */
using System;
using PM2.Inventory;
using PM2.Interactable;
using PM2.Char;

namespace Teldelin {
public class KarInvItemLockateer : PM2InvItemEquipment {
    public enum EType {
        Doors,
        Vents,
        Crates
    }
    /// <summary>
    /// Matters only for doors with no picklock ID, which accept only the Doors type.
    /// </summary>
    public EType _LockType = EType.Doors;
    public bool _IsAffectedByBatteries = true;
    public string _NeededBatteryID = "item_battery0";
    public float _TimeToUnlock = 1f;
    protected PM2InteractableDoorLogic _UnlockTarget = null;

    [UnityEngine.Header("Notification")]
    public string _UnlockedMsg = "unlocked_with_tool";

    #region Overrides

    public override bool IsValidUseTarget( UnityEngine.GameObject inTarget ) {
        var doorLogic = inTarget ? 
            inTarget.GetComponent<PM2.Interactable.PM2InteractableDoorLogic>() : 
            null;
        // Targets must be closed and locked; the picklock ID is checked later, at use start.
        return doorLogic && !doorLogic.IsOpen() && doorLogic.IsLocked();
    }

    protected override void HandleUseStart( UnityEngine.GameObject inTarget ) {
        _UnlockTarget = null;
        
        if( inTarget == null ) {
            UseEnd();
            return;
        }
        
        var interactDoor = inTarget.GetComponent<PM2.Interactable.PM2InteractableDoorLogic>();
        {
            // When TryUnlockIfHasKey returns true, no picklock target is set and use ends.
            if( interactDoor && interactDoor.IsLocked() && !interactDoor.TryUnlockIfHasKey( _Inventory ) ) {
                // If no picklock id, _LockType must be doors
                if( string.IsNullOrEmpty( interactDoor._PicklockID ) && _LockType == EType.Doors ||
                    interactDoor._PicklockID == _ItemID || interactDoor._PicklockID == this.name
                ) {
                    // The test groups as (no ID and Doors type) or ID equals the item ID or ID
                    // equals the object name, so an explicit ID matches regardless of lock type.
                    K.Log.MsgVerbose( "Lockateer " + this.gameObject.name + " used on " + inTarget.name );
                    _UnlockTarget = interactDoor;
                } else {
                    if( _SfxWrongTarget )
                        PM2.PM2GameController.GetAudioMan().PlaySfx2D( _SfxWrongTarget );
                    // A picklock ID of none marks a door that no tool can pick; it gets its own
                    // message in place of the wrong-tool message.
                    if( interactDoor._PicklockID == "none" ) {
                        if( !string.IsNullOrEmpty( interactDoor._CantBePicklockedMsg ) ) {
                            PM2.PM2SceneLogicMain.Get().SendPlayerNotification(
                                K.Lang.GetStr( "notification", interactDoor._CantBePicklockedMsg )
                            );
                        }
                    } else {
                        if( !string.IsNullOrEmpty( interactDoor._WrongPicklockMsg ) ) {
                            PM2.PM2SceneLogicMain.Get().SendPlayerNotification(
                                K.Lang.GetStr( "notification", interactDoor._WrongPicklockMsg )
                            );
                        }
                    }
                }
            }

            // Also reached for unlocked doors and non-door targets; both end use without a sound.
            if( _UnlockTarget == null ) {
                UseEnd();
                return;
            }
        }
    }

    protected override void Update() {
        base.Update(); // Keep me!
        if( _IsBeingUsed ) {
            var useTime = _TimeToUnlock;
            if( _IsAffectedByBatteries ) {
                var numBatteries = (float)_Inventory.GetItemCountOfID( _NeededBatteryID );
                // Each battery removes the configured fraction. The default 1 second with three
                // batteries at 0.1 gives 1 × 0.7 = 0.7 seconds.
                useTime *= (1f - K.Globals.sCfg.GetFloat( "GAME.BatteryEffectiveness", .1f ) * numBatteries);
            }
            if ( PM2.PM2SceneLogicMain.Get().GetGameTime() - _UseStartTime > useTime ) {
                // The door is unlocked and then opened in the same frame.
                _UnlockTarget.Unlock();
                _UnlockTarget.Open();

                if( _Inventory && _Inventory.gameObject.tag == "Player" ) {
                    if( !string.IsNullOrEmpty( _UnlockedMsg ) ) {
                        PM2.PM2SceneLogicMain.Get().SendPlayerNotification(
                            K.Lang.GetStr( "notification", _UnlockedMsg )
                        );
                    }

                    // Achievements
                    if ( KarGameController.GetAchievements() ) {
                        KarGameController.GetAchievements()
                            .NotifyLockateerUnlocked( this, _UnlockTarget );
                    }
                }
                
                UseEnd();
                return;
            }
            
            var playerInteractOb = PM2.PM2SceneLogicMain.Get().GetPlayerInteractObject();
            // Cancels when the player stops looking at the door.
            if (playerInteractOb == null || playerInteractOb != _UnlockTarget.gameObject ) {
                UseEnd();
                return;
            }

            // Warn guard!
            var playerSpotterTracker = 
                _Inventory.gameObject.GetComponent<PM2.Char.PM2CharPlayerSpotterTracker>();
            // The first spotter is reported on each frame in which the player is seen picking the
            // lock.
            if ( playerSpotterTracker && playerSpotterTracker.HasAnySpotters() ) {
                var spotter = playerSpotterTracker.GetFirstSpotter();
                PM2.PM2SceneLogicMain.GetIllicit().HandlePlayerSpottedPicklocking(
                    _UnlockTarget.gameObject,
                    spotter
                );
            }
        }
    }

    #endregion
}

} // Teldelin
