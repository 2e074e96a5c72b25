/*
 * Models a reader that accepts one required punchcard item from the player and then activates a
 * linked gearbox. Start finds and hides the card model, switches the gearbox off to match the
 * empty reader, and checks that the required item ID exists. An interaction consumes the card from
 * the player's inventory, shows the model and switches the gearbox on. Other scripts poll
 * IsPunchcardInserted to advance quests.
 */
using UnityEngine;
using PM2.Char;
using PM2.Inventory;
using PM2.AreaTrigger;

#pragma warning disable 0169

namespace Teldelin {
namespace Interactable {
public class KarInteractablePunchcardReaderLogic : PM2.Interactable.PM2InteractableBase {
    public string _ReqPunchcardID;
    public string _InsertedPunchcardID;
    protected bool _IsPunchcardInserted = false;
    public GameObject _GearboxToActivate;
    protected KarInteractableGearboxLogic _GearboxLogic;
    protected GameObject _myPunchcardGO;
    
    public bool IsPunchcardInserted() {
        return _IsPunchcardInserted;
    }

    protected override void EntityStart() {
        base.EntityStart();

        // Falls back to a child named punchcard when no model was assigned. The model stays hidden
        // until a card goes in.
        if( _myPunchcardGO == null ) {
            _myPunchcardGO = K.Unity.FindGameObjectChildRecursive( gameObject, "punchcard" );
            if( _myPunchcardGO == null ) {
                K.Log.Error(
                    "Punchcard Reader [" + GetHierarchicalName() +
                    "] doesn't have a Punchcard GameObject!"
                );
            }
        }
        if( _myPunchcardGO ) {
            _myPunchcardGO.SetActive( false );
        }

        if( _GearboxToActivate ) {
            _GearboxLogic = _GearboxToActivate.GetComponent<KarInteractableGearboxLogic>();
            // Runs here before any card is inserted, so the gearbox starts switched off.
            UpdateGearbox();
        }

        // Check validity of req name
        if( !string.IsNullOrEmpty( _ReqPunchcardID ) ) {
            var item = PM2.PM2SceneLogicMain.Get().ItemOfIDExists( _ReqPunchcardID );
            if( !item ) {
                K.Log.Error(
                    "Punchcard Reader [" + GetHierarchicalName() +
                    "] has a PunchcardID [" + _ReqPunchcardID + "] that doesn't exist!"
                );
            }
        }
    }

    protected override void EntityUpdate() {
        base.EntityUpdate();
    }

    #region Gameplay

    public override bool HandleInteractedWith( GameObject inInteractor, PM2.Inventory.PM2InvItemBase inTool ) {
        if( inInteractor != PM2.PM2SceneLogicMain.GetPlayerGO() ) {
            // Only used by player
            return false;
        }

        // An inserted card is never removed, so later interactions do nothing.
        if( _IsPunchcardInserted ) {
            // A card is in already.
            return false;
        }

        var playerInventory = inInteractor.GetComponent<PM2.Inventory.PM2InventoryHandler>();
        if( playerInventory && playerInventory.HasItemOfID( _ReqPunchcardID ) ) {
            // The card leaves the inventory and its ID is recorded. This is the only path that
            // returns true.
            playerInventory.DestroyItem( playerInventory.GetItemOfID( _ReqPunchcardID ) );
            _InsertedPunchcardID = _ReqPunchcardID;
            _IsPunchcardInserted = true;
            if( _myPunchcardGO ) {
                _myPunchcardGO.SetActive( true );
            }
            PM2.PM2SceneLogicMain.Get().SendPlayerNotification(
                K.Lang.GetStr( "notification", "punchcardreader_inserted" )
            );
            UpdateGearbox();
            return true;
        }
        
        // Reached when the player lacks the card or has no inventory handler.
        PM2.PM2SceneLogicMain.Get().SendPlayerNotification(
            K.Lang.GetStr( "notification", "punchcardreader_requires_punchcard" )
        );
        return false;
    }

    #endregion

    protected void UpdateGearbox() {
        if( _GearboxLogic ) {
            _GearboxLogic.ToggleActive( _IsPunchcardInserted );
        }
    }

    #region Editor

    /// <summary>
    /// Draws a line in the editor from the reader to its gearbox to show the link.
    /// </summary>
    private void OnDrawGizmos() {
        if( _GearboxToActivate ) {
            Gizmos.DrawLine( transform.position, _GearboxToActivate.transform.position );
        }
    }

    #endregion
}

} // Interactable
} // Teldelin
