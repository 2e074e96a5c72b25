// The inventory items the game names by id, as prefabs with their item class and Inspector values; their names
// and descriptions are tags of the "localizedstrings" category. Art is blank.
using System;
using System.Collections.Generic;
using K;
using PM2.Inventory;
using Teldelin;
using UnityEngine;
using static Teldelin.Host.Build;

namespace Teldelin.Host
{
	public static class Items
	{
		public static Dictionary<string, GameObject> ById = new Dictionary<string, GameObject>();

		static GameObject Item<T>(string id, Action<T> init = null) where T : PM2InvItemBase
		{
			GameObject go = Player.Prefab(id, g =>
			{
				Box(g, 0.4f, 0.4f, 0.4f);
				g.AddComponent<MeshRenderer>();
				g.AddComponent<PrefabIdentifier>();
				g.Add<T>(i =>
				{
					i._ItemID = id;
					i._ItemName = new Lang.LocalizedString { _Tag = id };
					i._ItemDescription = new Lang.LocalizedString { _Tag = id + "_desc" };
					init?.Invoke(i);
				});
			});
			ById[id] = go;
			return go;
		}

		public static void Make()
		{
			ById.Clear();
			Item<KarInvItemQuestGyro>("item_questgyro", i =>
			{
				i._InventoryDisplayAsTool = true;
				i._Dial = Obj("dial", i.gameObject);
			});
			Item<KarInvItemLockateer>("item_lockateer0", i => { i._InventoryDisplayAsTool = true; i._IsInstantUse = false; i._TimeToUnlock = 2f; });
			Item<KarInvItemLockateer>("item_venticator0", i => { i._InventoryDisplayAsTool = true; i._IsInstantUse = false; i._LockType = KarInvItemLockateer.EType.Vents; });
			Item<KarInvItemGearheart>("item_gearheart0", i => { i._InventoryDisplayAsTool = true; i._IsInstantUse = false; i._TimeToTrigger = 3f; });
			Item<PM2InvItemEquipment>("item_talkgizmo0", i => { i._InventoryDisplayAsTool = true; i._CanBeUsedWhenEquipped = false; });
			Item<KarInvItemLockateer>("item_prybar0", i => { i._InventoryDisplayAsTool = true; i._IsInstantUse = false; i._LockType = KarInvItemLockateer.EType.Crates; });
			Item<PM2InvItemBase>("item_battery0", i => i._MaxCarryCount = 3);
			Item<PM2InvItemBase>("item_booze", i => i._TakingIsStealing = true);
			Item<PM2InvItemBase>("item_booze_lyska", i => i._TakingIsStealing = true);
			Item<PM2InvItemBase>("item_parachutes");
			Item<PM2InvItemBase>("item_camera0");
			Item<PM2InvItemStatModifier>("item_slippers", i => i._NoiseLevelMul = 0.5f);
			Item<PM2InvItemKey>("item_key_office");
			Item<PM2InvItemBase>("item_punchcard0");
			Item<PM2InvItemVignette>("item_newspaper0");
			Item<PM2InvItemVignette>("item_vig_endroom");
			foreach (string deck in MapDecks)
				Item<PM2InvItemVignette>("item_map_" + deck);
		}

		// The decks whose maps the maps screen lists, each map lying in its deck's level.
		public static readonly string[] MapDecks = { "decka", "deckb", "crew", "cargo" };

		// After the vignettes exist: the newspaper and the maps show their pages when taken.
		public static void LinkVignettes(List<GameObject> vignettes)
		{
			ById["item_newspaper0"].GetComponent<PM2InvItemVignette>()._Vignette = vignettes.Find(v => v.name == "vig_news_herald0");
			foreach (string deck in MapDecks)
				ById["item_map_" + deck].GetComponent<PM2InvItemVignette>()._Vignette = vignettes.Find(v => v.name == "vig_map_" + deck);
		}

		// An item lying in a level, named by its id as the game looks items up by name.
		public static GameObject Place(string id, float x, float y, float z)
		{
			GameObject go = (GameObject)UnityEngine.Object.Instantiate(ById[id], new Vector3(x, y, z), new Quaternion());
			go.name = id;
			return go;
		}
	}
}
