/*
 * Gives the player a fixed amount of loot on interaction, once. After being taken, the object
 * deactivates itself on its next update.
 */
using UnityEngine;

namespace Teldelin {
namespace Interactable {
public class KarInteractableLootLogic : PM2.Interactable.PM2InteractableBase {
    [DoNotSerialize] public AudioClip _SfxPickup;
    /// <summary>
    /// The taken flag is marked for serialization, while the pickup sound is excluded.
    /// </summary>
    [SerializeThis] [SerializeField] protected bool _HasBeenTaken = false;
    public int _LootAmount = 1;

    protected override void EntityUpdate() {
        base.EntityUpdate();
        if( _HasBeenTaken ) {
            gameObject.SetActive( false );
            return;
        }
    }

    public override bool HandleInteractedWith( GameObject inInteractor, PM2.Inventory.PM2InvItemBase inTool ) {
        if( _HasBeenTaken )
            return false;

        var playerGO = PM2.PM2SceneLogicMain.GetPlayerGO();
        var playerInvHandler = playerGO == null ? null : playerGO.GetComponent<PM2.Inventory.PM2InventoryHandler>();
        if( playerInvHandler == null ) {
            K.Log.Error(this.GetType().Name + ": Failed to give loot, player has no Inventory Handler Component!");
            return false;
        }

        // Only an interaction by the player adds loot (_LootAmount, 1 by default). The method
        // returns false in every case.
        if( inInteractor == playerGO ) {
            playerInvHandler.AddLoot( _LootAmount );
            _HasBeenTaken = true;
            if( _SfxPickup )
                PM2.PM2GameController.GetAudioMan().PlaySfx2D( _SfxPickup );
        }

        return false;
    }
}

} // Interactable
} // Teldelin
