/*
 * Gives the player, once, a gizmo item whose ID is read from a gameplay variable. Start checks
 * that both configured variables exist and restores the claimed state from the pickup variable. A
 * claimed giver destroys itself on its next update. An interaction spawns the item, adds it to the
 * player's inventory, records the claim, and plays any pickup sound and vignette.
 */
using UnityEngine;

namespace Teldelin {
namespace Interactable {
public class KarInteractableGizmoGiverLogic : PM2.Interactable.PM2InteractableBase {
    #region Properties

    /// <summary>
    /// Gameplay variable holding the ID of the item to give. It is read at interaction time, so the
    /// gift follows the variable's current value.
    /// </summary>
    public string _GameVar = "Player.Stats.FirstGizmo";
    public string _OnPickupSetGameVar = null;

    [SerializeField] protected bool  _HasBeenClaimed = false;

    #endregion

    #region Overrides

    protected override void EntityStart() {
        base.EntityStart();
        var gameplayVars = PM2.PM2SceneLogicMain.Get().GameplayVars();
        if( !string.IsNullOrEmpty( _GameVar ) && !gameplayVars.HasKey( _GameVar ) ) {
            K.Log.Error(
                "KarInteractableGizmoGiverLogic [" + name + "] relies on undefined GameVar: " + 
                _GameVar
            );
        }
        if( !string.IsNullOrEmpty( _OnPickupSetGameVar ) && !gameplayVars.HasKey( _OnPickupSetGameVar ) ) {
            K.Log.Error(
                "KarInteractableGizmoGiverLogic [" + name + "] has an undefined OnPickup GameVar: " + 
                _OnPickupSetGameVar
            );
        }
        // The pickup variable also serves as the claim record, so a giver already claimed earlier
        // is removed on its first update.
        _HasBeenClaimed = gameplayVars.GetBool(_OnPickupSetGameVar, false);
    }

    protected override void EntityUpdate() {
        base.EntityUpdate();
        if( _HasBeenClaimed ) {
            Destroy( gameObject );
            return;
        }
    }

    public override bool HandleInteractedWith( GameObject inInteractor, PM2.Inventory.PM2InvItemBase inTool ) {
        // Returns false on every path, whether or not an item was given, so callers get no success
        // signal from it.
        if( _HasBeenClaimed )
            return false;
        
        var playerGO = PM2.PM2SceneLogicMain.GetPlayerGO();
        var playerInvHandler = playerGO == null ? null : 
            playerGO.GetComponent<PM2.Inventory.PM2InventoryHandler>();
        if( playerInvHandler == null ) {
            K.Log.Error(this.GetType().Name + ": Failed to give item, player has no Inventory Handler Component!");
            return false;
        }

        // Interactions from anyone but the player give nothing.
        if( inInteractor == playerGO ) {
            // Get gizmo to give
            var gizmoID = PM2.PM2SceneLogicMain.Get().GameplayVars().GetStr( _GameVar );
            if( string.IsNullOrEmpty( gizmoID ) ) {
                K.Log.Warn(
                    this.GetType().Name + ": Player interacting but we don't have " +
                    "a gizmo set for GV " + _GameVar
                );
                return false;
            }

            var gizmoGO = PM2.PM2SceneLogicMain.Get().SpawnItemOfID( gizmoID );
            if( gizmoGO == null ) {
                K.Log.Error( this.GetType().Name + ": Failed to spawn item of name " + gizmoID );
                return false;
            }

            PM2.Inventory.PM2InvItemBase gizmoInvItem = gizmoGO.GetComponent<PM2.Inventory.PM2InvItemBase>();
            if( gizmoInvItem == null ) {
                K.Log.Error(
                    this.GetType().Name + ": Failed to spawned item of name " + gizmoID + 
                    " doesn't have an InvItem component!"
                );
                return false;
            }
            
            playerInvHandler.AddItemNoDuplicates( gizmoGO, true );
            // The claim is recorded only after the spawn and component checks pass, so a failed
            // spawn leaves the giver usable for another try.
            _HasBeenClaimed = true;
            if(!string.IsNullOrEmpty( _OnPickupSetGameVar ) ) {
                PM2.PM2SceneLogicMain.Get().GameplayVars().SetBool(_OnPickupSetGameVar, true);
            }
            if( gizmoInvItem._SfxPickup )
                PM2.PM2GameController.GetAudioMan().PlaySfx2D( gizmoInvItem._SfxPickup );
            if( gizmoInvItem._OnPickupVignette ) {
                PM2.PM2SceneLogicMain.Get().ShowVignette( gizmoInvItem._OnPickupVignette );
            }
        }

        return false;
    }

    #endregion
}

}
}
