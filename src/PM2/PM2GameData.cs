using System;
using System.Collections.Generic;
using UnityEngine;
using K;
using PM2.Quest;
using PM2.Vignette;
using PM2.Char;
using PM2.Inventory;
using K.Achievements;

namespace PM2
{
	// Stores globals at the game-playthru level. Existing during data created by the user during the playthru of a game.
	// This data is saved off for continueing a playthru in save games.
	[SerializeAll]
	public class PM2GameData : MonoBehaviour
	{
		protected string _LevelTransitionTargetWaypoint;
		public List<CQuest> _Quests;
		public PM2GameplayVarsState _GameplayVarState;
		
		public float _GameTime;
		public string _PlayerGUID;
		public List<PM2CharacterState> _CharacterStates = new List<PM2CharacterState>();
		public CStrVigStateMap _VignetteStates = new CStrVigStateMap();
		public List<string> _TutorialMessagesShown = new List<string>();		// List of keys we've shown onscreen messages for
		public CStrAchievementStateMap _AchievementState = new CStrAchievementStateMap();			// User's achievement/stat states
		
		public int _GuardsBribedCount;
		public int _NPCsBribedCount;
		public int _PlayerCaughtByGuardAndResetCount;
		public int _PlayerCaughtTrespassingCount;
		public int _GuardChaseCount;
		public int _PlayerSuspicionLevel;
		public int _PlayerSuspicionHighestEver;
		
		public bool _HasCheated;		// Set to true if the user uses the cheatmenu during their playthru

		[System.Serializable]
		public class CStrVigStateKVP : CKeyValuePair<string, CVignetteState>
		{
			
		}
		
		[System.Serializable]
		public class CStrVigStateMap : CMap<CStrVigStateKVP, string, CVignetteState>
		{
		}
		
		[Serializable]
		[SerializeAll]
		public class CPlayerState
		{
			public string _FirstName;
			public string _LastName;
			
			public Vector3 _Location;
			public Vector3 _Rotation;

			public float _RotX;
			public float _RotY;

			public bool _IsCrouched;
			
			public int _Loot;
			public int _LootLifetime;
			public List<string> _Items = new List<string>();
			
			public string _EquippedItem;
		}
		
		public CPlayerState _PlayerState;
		
		public PM2GameData()
		{
			
		}

		
		public string GetLevelTransitionTargetWaypoint()
		{
			return _LevelTransitionTargetWaypoint;
		}
		
		public void SetLevelTransitionTargetWaypoint(string inName)
		{
			_LevelTransitionTargetWaypoint = inName;
		}
		
		// used to determine if we should show "Undercover captain" dialog on first entry to a new level
		public bool HasPlayerEverBeenCaughtEvenIfBribed()
		{
			// Any bribe counts, even if the player was never reset or caught trespassing.
			return _GuardsBribedCount > 0 ||
				_NPCsBribedCount > 0 ||
				_PlayerCaughtByGuardAndResetCount > 0 ||
				_PlayerCaughtTrespassingCount > 0;
		}
		
		
		//
		// MISC
		//
		public void GeneratePlayerGUID()
		{
			// Keeps an existing GUID, so the id stays stable across saves of one playthrough.
			if (string.IsNullOrEmpty(_PlayerGUID)) {
				_PlayerGUID = Guid.NewGuid().ToString();
			}
		}
		
		public string GetViewedVignetteStr()
		{
			string vignetteStr = string.Empty;
			foreach (KeyValuePair<string, CVignetteState> kvp in _VignetteStates) {
				if (kvp.Value._HasBeenViewed) {
					// Viewed keys joined by ";", lower-cased, with no trailing separator. Two
					// viewed keys give "a;b".
					vignetteStr += (string.IsNullOrEmpty(vignetteStr) ? string.Empty : ";") + kvp.Key.ToLower();
				}
			}
			return vignetteStr;
		}
		
		public List<PM2VignetteObject> GetViewedVignettePrefabs()
		{
			List<PM2VignetteObject> list = new List<PM2VignetteObject>();
			PM2Library_Vignettes vignettes = PM2GameController.GetScenario().LibVig();
			// Returns an empty list when the scenario has no vignette library.
			if (vignettes) {
				foreach (KeyValuePair<string, CVignetteState> kvp in _VignetteStates) {
					if (kvp.Value._HasBeenViewed) {
						list.Add(vignettes.GetVignettePrefab(kvp.Value._VignetteID));
					}
				}
			}
			return list;
		}
		
		void Awake()
		{
			
		}
	
		void Start()
		{

		}

		// Called from LevelSerializer on this object's OnDeserialized
		void OnDeserialized()
		{
			// Tell the level sceneLogic that the scenario data has been deserialized
			if (PM2SceneLogicMain.Get()) {
				PM2SceneLogicMain.Get().OnScenarioDataDeserialized();
			}
		}
		
		// Make sure all elements are good to serialize
		public void PrepareForSaving()
		{
			GameObject playerGO = PM2SceneLogicMain.GetPlayerGO();
			if (playerGO == null) {
				_PlayerState = null;
			}
			else {
				CPlayerState ps = new CPlayerState();
				
				// serialize player data
				ps._FirstName = PM2SceneLogicMain.Get().GameplayVars().GetStr("Player.FirstName", string.Empty);
				ps._LastName = PM2SceneLogicMain.Get().GameplayVars().GetStr("Player.LastName", string.Empty);
				ps._Location = playerGO.transform.position;
				ps._Rotation = playerGO.transform.rotation.eulerAngles;
				
				// InvMan
				PM2InventoryHandler invMan = playerGO.GetComponent<PM2InventoryHandler>();
				if (invMan) {
					ps._Loot = invMan._LootAmount;
					ps._LootLifetime = invMan._LootAmountLifetime;
					foreach (PM2InvItemBase item in invMan._ItemList) {
						// Items are stored by GameObject name, so restoring depends on those names
						// staying stable.
						ps._Items.Add(item.gameObject.name);
					}
					if (invMan.GetEquippedItem() != null) {
						ps._EquippedItem = invMan.GetEquippedItem().gameObject.name;
					}
				}
				
				K.KPlayerFPSController fpsController = playerGO.GetComponent<K.KPlayerFPSController>();
				if (fpsController) {
					ps._IsCrouched = fpsController.GetIsCrouching();
				}
				
				K.KPlayerFPSViewController fpsViewController = playerGO.GetComponent<K.KPlayerFPSViewController>();
				if (fpsViewController) {
					ps._RotX = fpsViewController.rotationX;
					ps._RotY = fpsViewController.rotationY;
				}
				
				_PlayerState = ps;
			}
			
	
			// Save Achievement State
			PM2.Achievements.PM2AchievementController achievementController = PM2GameController.GetAchievements();
			if (achievementController) {
				achievementController.SavePlaythruState(this);
			}
		}
	}
	
}
