/*
 * Builds a lookup from item ID to item prefab, using the inspector list of prefab GameObjects. The
 * ID is the prefab's object name and lookups ignore case. ConfigureScenarioData must run before
 * HasItem or GetItemPrefab can find anything.
 */
using UnityEngine;
using System.Collections.Generic;
using PM2.Inventory;

namespace PM2.Inventory
{
	//---------------------------------------------------------------
	[System.Serializable] // needed for Unity to recognize the class to show in inspector
	public class PM2Library_InventoryItems : PM2LibraryBase
	{
		//-----------------------------------------------------------
		public List<GameObject>			_ItemPrefabs		= new List<GameObject>();
		/// <summary>
		/// Keyed by prefab object name with case ignored, so "Key" and "key" are the same ID.
		/// </summary>
		protected Dictionary<string, PM2InvItemBase> _ItemPrefabsInternal	= new Dictionary<string, PM2InvItemBase>(System.StringComparer.OrdinalIgnoreCase);

		//-----------------------------------------------------------
		public override void ConfigureScenarioData (PM2GameData inData)
		{
			base.ConfigureScenarioData (inData);

			// Nothing is built when no scenario data is set after the base call.
			if(_GameData == null)
				return;

			// Built only once; later calls with a non-empty table keep the existing entries even
			// if _ItemPrefabs has changed.
			if(_ItemPrefabsInternal.Count == 0)
			{
				//first, copy out the prefabs
				foreach(GameObject obj in _ItemPrefabs)
				{
					PM2InvItemBase pm2_obj	= obj.GetComponent<PM2InvItemBase>();
					if(pm2_obj == null)
					{
						K.Log.Error("PM2Library_InventoryItems: Inventory Item (" + obj.name + ") does not have a " + typeof(PM2.Inventory.PM2InvItemBase).Name + " component. Skipping...");
						continue;
					}
					else if(_ItemPrefabsInternal.ContainsKey(obj.name))
					{
						// The first prefab with a given name wins. With case ignored, "Lamp" and
						// "lamp" count as duplicates.
						K.Log.Error("PM2Library_InventoryItems: Inventory Item (" + obj.name + ") is a duplicate. Skipping...");
						continue;
					}

					_ItemPrefabsInternal.Add(obj.name, pm2_obj);
				}
			}
		}

		//-----------------------------------------------------------
		public bool HasItem(string inID)
		{
			return _ItemPrefabsInternal.ContainsKey(inID);
		}
		
		//-----------------------------------------------------------
		public PM2InvItemBase GetItemPrefab(string inID)
		{
			// Missing IDs are logged and return null, so callers must handle null.
			if(!_ItemPrefabsInternal.ContainsKey(inID))
			{
				K.Log.Error("Trying to get Item Prefab of ID " + inID + " which doesn't exist");
				return null;
			}
			return _ItemPrefabsInternal[inID];
		}
	}
}
