/*
 * Serves as the base for items that can be picked up. InteractOn adds the item to the interactor's
 * inventory, unless it is already in one, can't be taken, or the interactor already holds the
 * carry limit. It then gives the player sound, vignette or inventory-screen feedback.
 * HandleInventoryChange is the single place that records which inventory holds the item and
 * switches the object between its world and stored states: while stored, the object is inactive,
 * its rigidbody kinematic and its collider disabled.
 */
using UnityEngine;
using PM2.Vignette;
using PM2.Audio;

namespace PM2.Inventory
{
    public class PM2InvItemBase : PM2EntityBehavior
    {
        [Header("Item Info")]
        public string _ItemID;
        public K.Lang.LocalizedString _ItemName;
        public K.Lang.LocalizedString _ItemDescription;
        public string _ItemCategory = string.Empty;

        [Header("Inventory Display")]
        public bool _InventoryDisplayAsTool;
        public Texture _ItemIcon;
        public Texture _ItemImage;
        public bool _TakingIsStealing;

        [Header("Item Interaction")]
        public bool _CanBeTaken = true;
        /// <summary>
        /// Zero or below means there is no carry limit.
        /// </summary>
        public int _MaxCarryCount = -1;

        [DoNotSerialize]
        public bool _OnPickupShowInventory;
        [DoNotSerialize]
        public GameObject _OnPickupVignette;
        [DoNotSerialize]
        public AudioClip _SfxPickup;

        /// <summary>
        /// Null while the item lies in the world; set only through HandleInventoryChange.
        /// </summary>
        protected PM2InventoryHandler _Inventory;

        protected Rigidbody _myRigidBody;
        protected Collider _myCollider;

        protected override void Awake()
        {
            base.Awake();
            _myRigidBody = GetComponent<Rigidbody>();

            _myCollider = collider;
        }

        protected override void EntityStart()
        {
        }

        public void HandleInventoryChange(PM2InventoryHandler inInv)
        {
            _Inventory = inInv;

            // Once the item is stored, its PrefabIdentifier is removed at once, and nothing in
            // this class adds it back if the item leaves the inventory.
            if (_Inventory)
            {
                PrefabIdentifier prefabId =  GetComponent<PrefabIdentifier>();
                if(prefabId)
                    DestroyImmediate(prefabId);
            }

            if (_myRigidBody)
            {
                _myRigidBody.isKinematic = _Inventory != null;
            }

            if (_myCollider)
            {
                _myCollider.enabled = _Inventory == null;
            }

            // Deactivating the object also stops its own update callbacks while it sits in an
            // inventory.
            gameObject.SetActive(_Inventory == null);
        }

        public bool IsInInventory()
        {
            return _Inventory != null;
        }

        public PM2InventoryHandler GetInventoryImIn()
        {
            return _Inventory;
        }

        public virtual void InteractOn(GameObject inInteractor)
        {
            if (!IsInInventory() && _CanBeTaken)
            {
                PM2InventoryHandler inv = inInteractor.GetComponent<PM2InventoryHandler>();

                if (inv)
                {
                    bool isPlayer = inInteractor == PM2SceneLogicMain.GetPlayerGO();

                    // Counts held items by the game object's name; for example, with a limit of 3
                    // and 3 already held, the pickup is refused and only the player gets a
                    // message.
                    if (_MaxCarryCount > 0 && inv.GetItemCountOfID(gameObject.name) >= _MaxCarryCount)
                    {
                        if (isPlayer)
                        {
                            var notiMsg = K.Lang.GetStr("notification", "item_too_many_too_pickup");
                            PM2SceneLogicMain.Get().SendPlayerNotification(notiMsg);
                        }
                    }
                    else
                    {
                        inv.AddItemNoDuplicates(this, true);

                        if (isPlayer)
                        {
                            if (_SfxPickup)
                            {
                                PM2GameController.GetAudioMan().PlaySfx2D(_SfxPickup, 1, 1);
                            }
                            // A pickup vignette takes precedence over showing the inventory
                            // screen.
                            if (_OnPickupVignette)
                            {
                                PM2SceneLogicMain.Get().ShowVignette(_OnPickupVignette);
                            }
                            else if (_OnPickupShowInventory)
                            {
                                PM2SceneLogicMain.Get().ShowInventoryScreen(this);
                            }
                        }
                    }
                }
            }
        }
    }
}
