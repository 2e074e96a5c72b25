/*
 * Keeps the list of item components a character carries, the loot counter and the one equipped
 * item. It moves the item GameObjects between places in the scene as their state changes. Awake
 * finds or creates an "inventory_items" holder and an equipment hand, then adds the starting
 * items. Add, drop and destroy keep _ItemList in step with the parenting of each item and with its
 * HandleInventoryChange callback. Equip and unequip move a single item between the holder and the
 * hand or camera, switching its layer and active state. Player-tagged owners also send a localized
 * notification for each change.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PM2.Inventory
{
	//---------------------------------------------------------------
	public class PM2InventoryHandler : MonoBehaviour {
	
		//-----------------------------------------------------------
		public GameObject _goEquipmentHand;	//this is strictly for visual purposes (ie it is empty!)
		/// <summary>
		/// Membership is by instance, so two instantiations of one prefab count as two separate
		/// items.
		/// </summary>
		public List<PM2InvItemBase> _ItemList;
		[SerializeField]public int _LootAmount;
		/// <summary>
		/// Grows only with positive amounts, so spending loot never lowers it.
		/// </summary>
		public int _LootAmountLifetime;

		public List<GameObject>			_StartingItemsPrefabs		= new List<GameObject>();
		protected GameObject 			_goInventory;				//all the game objects of all inventory objects are going to be kept under this parent game object
		protected Camera				_PlayerCamera;				//we use this camera for viewing equipped weapons

		protected PM2InvItemEquipment	_EquippedItem;				//what item is currently equipped

		/// <summary>
		/// Layer given to the equipped item and its children; -1 turns off layer switching in both
		/// equip and unequip.
		/// </summary>
		public int						_EquippedItemLayerID		= 11;
		/// <summary>
		/// Set once in Awake from the tag; the add, drop and destroy methods check the tag again
		/// instead of using this.
		/// </summary>
		protected bool 					_IsPlayer;

		//-----------------------------------------------------------
		public List<PM2InvItemBase> GetItemList(){
			return _ItemList;
		}
		/// <summary>
		/// A negative amount spends loot: AddLoot(5) then AddLoot(-3) leaves _LootAmount 2 and
		/// _LootAmountLifetime 5, and the player is still notified with "-3".
		/// </summary>
		public void AddLoot(int inAmount)
		{
			_LootAmount += inAmount;
			if (inAmount > 0)
			{
				_LootAmountLifetime += inAmount;
			}
			
			if (_IsPlayer)
			{
				string strNotification = K.Lang.GetStr("notification", "loot_picked_up", new string[] { inAmount.ToString() });
				PM2SceneLogicMain.Get().SendPlayerNotification(strNotification);
			}
		}
		

		//-----------------------------------------------------------
		//LootAmount gettee for other purposes
		public int GetLootAmount()
		{
			return _LootAmount;
		}

		//-----------------------------------------------------------
		void Awake () {
		
			_IsPlayer = gameObject.tag == "Player";
			_PlayerCamera = GameObject.FindGameObjectWithTag("MainCamera").camera;

			//setup the inventory item holder
			Transform goInvFind	= transform.FindChild("inventory_items");
			// Reuses a holder that is already under this object, so a second one is not created.
			if(goInvFind && goInvFind.gameObject)
				_goInventory	= goInvFind.gameObject;
			else
				_goInventory	= K.Unity.CreateObject("inventory_items", this.gameObject);
			
			//now setup the gameobject containing a transform where we're going to equip items
			if(_goEquipmentHand == null)
			{
				// search for a gameobject under player, then if not under main camera:
				Transform child	= transform.FindChild("item_equipped_hand");	
				// Search order is this object first, then the main camera, and a new child of this
				// object only if both fail.
				if(child == null)
				{
					GameObject goCamera	= GameObject.FindGameObjectWithTag("MainCamera");
					if(goCamera)
						child = goCamera.transform.FindChild("item_equipped_hand");
				}

				if(child)
					_goEquipmentHand	= child.gameObject;
				else
				{
					_goEquipmentHand	= K.Unity.CreateObject("item_equipped_hand", this.gameObject);
					// Places a newly created hand one unit ahead of this object on its local
					// forward axis.
					_goEquipmentHand.transform.localPosition	+= Vector3.forward;
				}
			}

			//add starting items
			foreach(GameObject goItemPrefab in _StartingItemsPrefabs)
			{ 
				PM2InvItemBase item	= goItemPrefab.GetComponent<PM2InvItemBase>();
				// The prefab is checked before instantiation, so a prefab without an item
				// component is never cloned.
				if(item == null)
				{
					K.Log.Error("PM2InventoryHandler of Object [" + this.gameObject.name + "] has an Item Prefab [" + goItemPrefab.name + "] that is not an inventory item.");
					continue;
				}
				
				GameObject goItem	= Instantiate(goItemPrefab) as GameObject; //in spawn character, we're going to want to avoid duplicate items
				goItem.name = goItemPrefab.name;	// the name is the item ID a save keeps
				// Each prefab is a fresh instance, so listing one prefab twice gives two items.
				AddItemNoDuplicates(goItem);
			}
		}

		//-----------------------------------------------------------
		public void AddItemNoDuplicates(GameObject inItem, bool inShowNotification = true)
		{
			PM2InvItemBase invItem = inItem.GetComponent<PM2InvItemBase>();
			if(invItem == null)
			{
				K.Log.Error("PM2InventoryHandler of Object [" + this.gameObject.name + "] " + "trying to add GameObject [" + inItem.name + "] but it doesn't have an IventoryItem component.");
				return;
			}

			AddItemNoDuplicates(invItem, inShowNotification);
		}

		//-----------------------------------------------------------
		public void AddItemNoDuplicates(PM2InvItemBase inItem, bool inShowNotification = true)
		{
			// HasItem compares instances, so this only blocks adding the very same object again,
			// not a second copy with the same ID.
			if(!HasItem(inItem))
			{
				_ItemList.Add(inItem);
				
				// Parenting under the holder keeps unequipped items attached to this character.
				inItem.transform.parent = _goInventory.transform; 	//add it as a child into our inventory holder
				inItem.HandleInventoryChange(this);
				
				if(gameObject.tag == "Player")
				{
					string strNotification = K.Lang.GetStr("notification", "item_picked_up", new string[] { inItem._ItemName.ToString() });
					// The message is built every time but only sent when requested, and
					// achievements are told about the pickup either way.
					if (inShowNotification)
					{
						PM2SceneLogicMain.Get().SendPlayerNotification(strNotification);
					}

					if(PM2GameController.GetAchievements())
						PM2GameController.GetAchievements().NotifyPlayerPickedUpItem(inItem);
				}
			}
		}

		//-----------------------------------------------------------
		public void DropItem(PM2InvItemBase inItem)
		{
			if(HasItem(inItem))
			{
				//check to see if it's equipped
				PM2InvItemEquipment invItemEquip = inItem as PM2InvItemEquipment;
				// Unequipping first is needed because UnequipItem parents the item back under the
				// holder, which the next lines then undo.
				if(invItemEquip != null && (_EquippedItem == invItemEquip)) //if it is currently equipped, unequip it
				{
					UnequipItem(invItemEquip);
				}

				_ItemList.Remove(inItem);
				
				// A dropped item goes to the scene root but stays alive, unlike DestroyItem.
				inItem.transform.parent	= null;
				inItem.HandleInventoryChange(null);

				if(gameObject.tag == "Player")
				{
					string strNotification = K.Lang.GetStr("notification", "item_dropped", new string[] { inItem._ItemName.ToString() });
					PM2SceneLogicMain.Get().SendPlayerNotification(strNotification);
				}
			}
		}		
		
		//-----------------------------------------------------------
		public void DestroyItem(PM2InvItemBase inItem)
		{
			if(HasItem(inItem))
			{
				//check to see if it's equipped
				PM2InvItemEquipment invItemEquip = inItem as PM2InvItemEquipment;
				if(invItemEquip != null && (_EquippedItem == invItemEquip)) //if it is currently equipped, unequip it
				{
					UnequipItem(invItemEquip);
				}
				
				_ItemList.Remove(inItem);
				
				inItem.transform.parent	= null;
				inItem.HandleInventoryChange(null);
				
				if(gameObject.tag == "Player")
				{
					string strNotification = K.Lang.GetStr("notification", "item_removed", new string[] { inItem._ItemName.ToString() });
					PM2SceneLogicMain.Get().SendPlayerNotification(strNotification);
				}

				// The component is removed from the list before its object is destroyed.
				Destroy(inItem.gameObject);
			}
		}		

		//-----------------------------------------------------------
		public void DestroyAllItems()
		{
			// Runs first so the equipped item goes back under the holder and _EquippedItem is
			// cleared before its object is destroyed.
			UnequipCurrentItem();

			// Unity's Destroy takes effect at the end of the frame, so the loop can finish before
			// the list is cleared. No HandleInventoryChange or notification is sent here.
			foreach(PM2InvItemBase item in _ItemList)
			{
				Destroy(item.gameObject);
			}
			_ItemList.Clear();
		}

		//-----------------------------------------------------------
		public void EquipItem(PM2InvItemEquipment inItem)
		{
			// Re-equipping the current item unequips it and then equips it again. The item is not
			// checked against _ItemList.
			if(_EquippedItem)
				UnequipItem(_EquippedItem);

			_EquippedItem = inItem;
			_EquippedItem.gameObject.SetActive(true);

			//where the item is actually located depends on the particular position it should be at
			if(_EquippedItem._EquippedPosition == Vector3.zero)
			{
				_EquippedItem.transform.parent = _goEquipmentHand.transform;
				_EquippedItem.transform.localPosition = new Vector3(0, 0, 0);
			}
			else
			{
				_EquippedItem.transform.parent = _PlayerCamera.transform;
				_EquippedItem.transform.localPosition = _EquippedItem._EquippedPosition;
			}

			_EquippedItem.transform.localRotation = Quaternion.identity;

			//set the layer now
			if(_EquippedItemLayerID != -1)
				K.Unity.SetLayerThisAndChildren(_EquippedItem.gameObject, _EquippedItemLayerID);

			inItem.HandleEquipped();
		}

		//-----------------------------------------------------------
		public void EquipItemAtIndexEquippableOnly(uint inIndex)
		{
			// Counts only equipment items with _CanBeEquipped set. In [Key, Sword, Lamp (cannot
			// equip), Torch], index 0 is Sword and index 1 is Torch.
			uint iEquippableFound = 0;

			foreach(PM2InvItemBase item in _ItemList)
			{
				PM2InvItemEquipment eitem = item as PM2InvItemEquipment;
				if(eitem == null)
					continue;

				if(eitem._CanBeEquipped)
				{
					if(inIndex == iEquippableFound)
					{
						EquipItem(eitem);
						return;
					}
					else
					{
						++iEquippableFound;
					}
				}
			}
			
			// Reached when inIndex is greater than or equal to the number of equippable items. The
			// current item is left as it is.
			K.Log.Warn("PM2InventoryHandler: Tried equipping item at indiex (EquippableOnly) " + inIndex + " but the index is greater than the amount of equippable items!");
		}


		//-----------------------------------------------------------
		public void EquipNextOrPrevious(bool inIsReverse = false)
		{
			if(_ItemList.Count == 0)
				return;

			//go through the list and get the item right after the equipped one
			bool			bFoundCurrentItem		= false;
			// Reverse walks from the last index down to 0, forward from 0 up, and the loop ends
			// once the index leaves that range.
			int				iStartingIndex			= inIsReverse ? _ItemList.Count - 1 : 0;

			for(;iStartingIndex >= 0 && iStartingIndex < _ItemList.Count; iStartingIndex += (inIsReverse ? -1 : 1))
			{
				PM2InvItemEquipment	eitem				= _ItemList[iStartingIndex] as PM2InvItemEquipment;
				if(eitem == null)
					continue;
				else if(!eitem._CanBeEquipped)
					continue;

				// With nothing equipped, the first equippable item in walk order is chosen.
				if(_EquippedItem == null)
				{
					EquipItem(eitem);
					return;
				}
				else if(eitem == _EquippedItem)
				{
					bFoundCurrentItem	= true;
				}
				else if(bFoundCurrentItem)
				{
					EquipItem(eitem);
					return;
				}
			}

			//if we get to here, either no items or we exhausted the list.. equip nothing
			UnequipCurrentItem();
		}

		//-----------------------------------------------------------
		public void UnequipCurrentItem(bool inInstant = false)
		{
			if(_EquippedItem != null)
				UnequipItem(_EquippedItem, inInstant);
		}

		//-----------------------------------------------------------
		public void UnequipItem(PM2InvItemEquipment inItem, bool inInstant = false)
		{
			// Calls for an item that is not the equipped one are ignored.
			if(_EquippedItem != null && _EquippedItem == inItem)
			{
				if(_EquippedItemLayerID != -1)
					K.Unity.SetLayerThisAndChildren(_EquippedItem.gameObject, 0);

				_EquippedItem.gameObject.SetActive(false);

				inItem.transform.parent = _goInventory.transform;
			
				inItem.HandleUnequipped();
				_EquippedItem = null;
			}
		}
	
		//-----------------------------------------------------------
		public PM2InvItemBase GetEquippedItem()
		{
			return _EquippedItem;
		}

		//-----------------------------------------------------------
		public bool UseStartEquippedItem(GameObject inTarget)
		{
			if(_EquippedItem)
				return _EquippedItem.UseStart(inTarget);
			// False also when nothing is equipped, so callers cannot tell "no item" from a use
			// that was refused.
			return false;
		}
		
		//-----------------------------------------------------------
		public void UseEndEquippedItem()
		{
			if(_EquippedItem)
				_EquippedItem.UseEnd();

		}
		
		//-----------------------------------------------------------
		public bool HasItem(PM2InvItemBase inItem)
		{
			return _ItemList.Contains(inItem);
		}

		//-----------------------------------------------------------
		public bool HasItemOfID(string inID)
		{
			// Only inID is lowercased, so _ItemID and the object name match only when they are
			// already all lowercase.
			inID	= inID.ToLower();
			foreach(PM2InvItemBase item in _ItemList)
			{
				// Matching the object name lets prefab names work as IDs, because starting items
				// keep their prefab's name.
				if(item._ItemID == inID || item.name == inID)
					return true;
			}

			return false;
		}

		//-----------------------------------------------------------
		public int GetItemCountOfID(string inID)
		{
			int iCount = 0;
			inID	= inID.ToLower();
			foreach(PM2InvItemBase item in _ItemList)
			{
				if(item._ItemID == inID || item.name == inID)
				{
					++iCount;
				}
			}
			
			return iCount;
		}

		//-----------------------------------------------------------
		public PM2InvItemBase GetItemOfID(string inID)
		{
			inID	= inID.ToLower();
			foreach(PM2InvItemBase item in _ItemList)
			{
				// Unlike HasItemOfID and GetItemCountOfID, this also lowercases _ItemID, though
				// the name check is still exact.
				if(item._ItemID.ToLower() == inID || item.name == inID)
					return item;
			}
		
			return null;
		}
		
		//-----------------------------------------------------------
		public bool HasKey(string inID)
		{
			return HasItemOfID(inID);
		}
	}
}
