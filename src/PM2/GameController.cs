using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using K.Gui;
using K;
using PM2.Char;
using PM2.Vignette;
using PM2.Audio;
using PM2.Inventory;
using PM2.Quest;
using PM2.Achievements;
using KEngine;

namespace PM2
{
	/// <summary>
	/// Persists across scene loads (see Awake) and owns the scenario as a child, so scenario state
	/// survives LoadLevel calls.
	/// </summary>
	public class PM2GameController : keGameController
	{
		[Header("General")]
		public bool _RequireSteam = false;
		public Font _LocalizedWallplaqueFont;
		public Material _LocalizedWallplaqueMaterial;
		
		public enum ELevelLoadType
		{
			NewGame, InEditor, SaveGame, LevelTransition
		}
		
		public CSaveGameHelper _SaveGame;				// Handles the saving and loading of save games
		static PM2GameController sGameControllerAsPM2;	// Saving it as a PM2GameController object here

		// Common Components on the GameController
		protected static PM2AudioController sAudioController;
		protected static PM2.Achievements.PM2AchievementController sAchievementController;
		
		public GameObject _ScenarioPrefab; // Instance of the PM2Scenario Prefab
		protected static PM2Scenario sPM2Scenario; // The PM2Scenario instanciated by GameController Within
		
		static KGuiManager _GuiManager;
		static KScriptEvaluator _Scripty;

		
		[Header("Demo")]
		public bool _IsDemoBuild = false;
		public string _MainMenuSceneName = string.Empty;		// Name of scene to load on ReturnToMainMenu
		public string _GameVersions = "0.7";
		public ELevelLoadType _LastLevelLoadType = ELevelLoadType.InEditor;
		public List<string> _OnScenarioStartPreserveGOs = new List<string>();	// Preserved on scenario load

		public string _DemoBuyURL = "http://shop.example/buy";
		public string _DemoTriggerQuestName = "MainPlot";
		public string _DemoTriggerQuestStage = "10_40_GoToDeckB";
		public string _DemoEndStageName = "DemoEnd";
		public string _DemoEndStageWaypoint = "wp_playerspawn";
		
		protected static bool sIsGameplayReady = false;

		/// <summary>
		/// Hours are shown only when nonzero and are not padded. For example, 3723.5 gives
		/// "1:02:03" and 75 gives "01:15".
		/// </summary>
		public static string FormatTimeString(float inTime)
		{
			int hours = ((int)(inTime)) / 3600;
			int minutes = ((int)(inTime / 60.0f)) % 60;
			int seconds = ((int)(inTime)) % 60;

			return string.Empty + (hours>0 ? (hours+":") : string.Empty ) + (minutes<10 ? "0" : string.Empty) +minutes+":"+(seconds<10 ? "0" : string.Empty)+seconds;
		}
		
		public bool IsDemoBuild()
		{
			return _IsDemoBuild;
		}
		
		public string GetCurrentPlayerProfileName()
		{
			return "default";
		}
		
		public static bool IsGameplayReady()
		{
			return sIsGameplayReady;
		}
		
		// CALLED BY THE KEngine Bootstrap when a new game project is created
		// If the PM2 bootstrap takes over this will not be called.
		public override void HandleBootstrapped()
		{
			base.HandleBootstrapped();
			
			// The main menu scene has no scenario, so nothing is bootstrapped there.
			if (Application.loadedLevelName == _MainMenuSceneName) {
				return;
			}
			
			// We bootstrap the game here simply because the scene is baked into a scene
			// during level editing, we need to setup the global game stuff properly outside
			// the scene... we wouldn't need to do this if we could edit globals in that scene.
			// But that scene is also shared by all game projects for guidance, so... this is the
			// solution I think :)
			
			_LastLevelLoadType = ELevelLoadType.InEditor;
			StartScenario(true, true);
		}
		
		public string GetCurrentSceneName()
		{
			return Application.loadedLevelName;
		}
		
		
		//
		// Initialization
		//
		
		public override void Awake()
		{
			base.Awake();
			
			DontDestroyOnLoad(gameObject);
		
			// Seed the game with a random number
			UnityEngine.Random.seed = System.DateTime.Now.Second;
			
			Log.MsgVerbose("Application.persistentDataPath: " + Application.persistentDataPath);
			Log.MsgVerbose("Application.dataPath: " + Application.dataPath);
			Log.MsgVerbose("Application.streamingAssetsPath: " + Application.streamingAssetsPath);
			Log.MsgVerbose("Exec Path: "+K.Unity.GetExecutablePath());
			
			_SaveGame = new CSaveGameHelper();
			LevelSerializer.PlayerName = GetCurrentPlayerProfileName();
			
			// Use lower case names for preserved gos
			for (int i = 0; i < _OnScenarioStartPreserveGOs.Count; ++i) {
				_OnScenarioStartPreserveGOs[i] = _OnScenarioStartPreserveGOs[i].ToLower();
			}
		}
		
		public override void Update()
		{
			base.Update();
		}

		
		//
		// Game Management
		//
		
		public void StartNewGame()
		{
			StartScenario(false, true);
		}
		
		// This loads the PM2Scenario and sets it up for gameplay, aka: "Start the game"
		public void StartScenario(bool inIsBootstrap = false, bool inStartNewGame = true)
		{
			Log.Msg("PM2GameController: Trying to start Scenario \""+(_ScenarioPrefab != null ? _ScenarioPrefab.name : "NULL ")+(inIsBootstrap ? "\" (From Bootstrap)" : string.Empty)+" StartNewGame: "+(inStartNewGame ? "YES" : "NO"));
			
			// Destroy everything on the gamecontroller, kind-of... because the deserializer needs to
			// not stomp things that are not serialized (like the hud).
			// We'll keep this simplified and make any non-deserialized object that needs to persist between
			// scenes a child of the game controller (I think the guimanager is) and everything else
			// will be destroyed. THe hud is a child of the guimanager, and also, since all our deserialized objects
			// are children of the Scenario that isn't destroyed either.
			if (!inIsBootstrap) {
				// GUIs are popped before the objects behind them are destroyed.
				GetGuiManager().PopAll();	// Clear guis before destroying everything
				DestroyEverything();
				Log.Msg("Destroyed EVERYTHING!");
			}

			
			// Set load type
			if (inIsBootstrap) {
				_LastLevelLoadType = ELevelLoadType.InEditor;
			}
			else if (inStartNewGame) {
				_LastLevelLoadType = ELevelLoadType.NewGame;
			}
			else {
				_LastLevelLoadType = ELevelLoadType.SaveGame;
			}
			
			if (_ScenarioPrefab == null) {
				Log.Error("PM2GameController Can't Start Scenario, no Scenario Prefab Set!");
				return;
			}
			
			GameObject scenarioGO = (GameObject)GameObject.Instantiate(_ScenarioPrefab);
			sPM2Scenario = scenarioGO.GetComponent<PM2Scenario>();
			
			if (sPM2Scenario == null) {
				Log.Error ("PM2GameController ["+gameObject.name+"] failed to create PM2Scenario!");
				return;
			}
			
			Log.Msg("PM2GameController: Created Scenario "+sPM2Scenario._ScenarioName+" v"+sPM2Scenario._ScenarioVersion+" with GC "+_GameVersions);
			// Make it a child of *this*
			sPM2Scenario.transform.parent = gameObject.transform;
			DontDestroyOnLoad(sPM2Scenario);
			
			// Only a real new game loads the starting scene. Save loads leave scene loading to
			// LevelSerializer, and the bootstrap stays in the current scene. An empty
			// _StartingScene keeps the current scene.
			if (inStartNewGame && !inIsBootstrap) {
				// Start the scenario's scene.
				string startScene = GetScenario()._StartingScene;
				if (!string.IsNullOrEmpty(startScene)) {
					Application.LoadLevel(startScene);
				}
			}
			
			// Set even for save loads, before deserialization has finished.
			sIsGameplayReady = true;
		}
		
		// This destroys the PM2Scenario, aka, we're hopping back to a main menu or something
		public virtual void ReturnToMainMenu()
		{
			// Runs before the load so the scenario and its objects do not reach the menu scene.
			DestroyEverything();
			_LastLevelLoadType = ELevelLoadType.LevelTransition;
			Application.LoadLevel(_MainMenuSceneName);
			Screen.lockCursor = false;
		}
		
		/// <summary>
		/// Destroys every GameObject except this one and those named in
		/// _OnScenarioStartPreserveGOs. Children of this object are destroyed too unless
		/// inSaveMyChildren is true, and that includes the scenario.
		/// </summary>
		protected void DestroyEverything(bool inSaveMyChildren = false)
		{
			sIsGameplayReady = false;
			
			GameObject[] gos = (GameObject[])FindObjectsOfType(typeof(GameObject));
			foreach (GameObject go in gos) {
				if (go != null && go != gameObject) {
					
					// Pass if we're not purging children and this child is my child
					bool ignoreGO = inSaveMyChildren && go.transform.parent == gameObject.transform;
				
					if (ignoreGO == false) {
						// Pass if we're going to ignore this object in the preserve list
						if (_OnScenarioStartPreserveGOs.Contains(go.name.ToLower()) == false) {
							// DestroyImmediate also removes children, so later array entries may
							// already be gone. The null check above skips them.
							DestroyImmediate(go);
						}
					}
				}
			}
			
			// Recreate the BrightnessController, which was destroyed above
			CreateBrightnessController();
		}
		
		
		public override void OnLevelWasLoaded(int inLevel)
		{
			base.OnLevelWasLoaded(inLevel);
		}
		
		// @param inTargetWaypoint = null/empty for default waypoint 0
		public void ChangeLevel(string inTargetScene, string inTargetWayPoint)
		{
			_LastLevelLoadType = ELevelLoadType.LevelTransition;
			// The waypoint is stored in scenario data before the room load, so the new scene can
			// read it.
			GetScenarioData().SetLevelTransitionTargetWaypoint(inTargetWayPoint);
			
			RoomManager.LoadRoom(inTargetScene);
		}
		

		//
		// Quit Phase
		
		public static void QuitToDesktop ()
		{			
			Globals.sCfg.Save();
			
			Application.Quit();
		}
			
		
		//
		// SAVE GAME SUPPORT
		//

		// Calls CSaveGameHelper.Save, which initiates the actual save
		public virtual void SaveGame(bool inIsAutoSave = false)
		{
			_SaveGame.Save(string.Empty, inIsAutoSave);
		}
		
		// This is a special function to make PM2AchievementController's ProcessSaveGameVars do the proper thing
		public bool IsDeserializing
		{
			// False before the save helper exists.
			get { return _SaveGame != null ? _SaveGame.IsDeserializing() : false; }
		}
		
		
		//
		// SINGLETONS
		//
		
		public static bool Exists()
		{
			return sGameControllerAsPM2 != null;
		}
		/// <summary>
		/// Caches only a found component. While no controller exists, each call looks it up again.
		/// </summary>
		public static PM2GameController Get ()
		{			
			if (sGameControllerAsPM2 == null) {
				keGameController gc = keGameController.Get();
				if (gc != null) {
					sGameControllerAsPM2 = keGameController.sGameControllerGO.GetComponent<PM2GameController>();
					if (sGameControllerAsPM2 == null) {
						Log.Error("PM2GameController: Object Taged \"GameController\"! doesn't have a PM2GameController component!");
					}
				}
			}
			return sGameControllerAsPM2;
		
		}
		
		// Audio Manager
		public static PM2AudioController GetAudioMan()
		{
			if (sAudioController == null) {
				sAudioController = Get().GetComponent<PM2AudioController>();
			}

			return sAudioController;
		}
		public static PM2.Achievements.PM2AchievementController GetAchievements()
		{
			if (sAchievementController == null) {
				sAchievementController = Get().GetComponent<PM2.Achievements.PM2AchievementController>();
			}
			
			return sAchievementController;
		}
		
		/// <summary>
		/// Logs and returns null when no scenario exists, so callers must null-check.
		/// </summary>
		public static PM2Scenario GetScenario()
		{
			if (sPM2Scenario) {
				return sPM2Scenario;
			}
			
			Log.Error("PM2GameController  trying to get Scenario BUT it's not loaded yet.");
			
			return sPM2Scenario;
		}
		public bool IsScenarioLoaded()
		{
			return sPM2Scenario != null;
		}
		
		/// <summary>
		/// Null when no scenario is loaded.
		/// </summary>
		public static PM2GameData GetScenarioData()
		{
			if (GetScenario()) {
				return GetScenario().GetScenarioData();
			}
			
			return null;
		}
		
		// nice to know if it's ok at startup
		public static bool HasScenarioData()
		{
			return sPM2Scenario != null && sPM2Scenario.HasScenarioData();
		}

		public static KGuiManager GetGuiManager()
		{
			if (_GuiManager == null) {
				_GuiManager = Get().GetComponent<KGuiManager>();
			}

			return _GuiManager;
		}
		
		public static KScriptEvaluator GetScripty()
		{
			if (_Scripty == null) {
				_Scripty = Get().GetComponent<KScriptEvaluator>();
				if (_Scripty == null) {
					Log.Error("GameController missing component: ScriptEvaluator!");
				}
			}

			return _Scripty;
		}
	}
	
	
	//
	// SAVE GAME HELPER
	//
	
	public class CSaveGameHelper
	{
		public delegate void OnSaveGameFinishedDelegate();
		public event OnSaveGameFinishedDelegate OnSaveGameFinished;
		
		public delegate void HandleLevelSerializerProgress(string section, float complete);
		public event HandleLevelSerializerProgress OnProgress;
		

		public class CSaveInfo
		{
			public string _FileName = string.Empty;
			public string _SaveName;
			public bool _IsAutoSave;
			public bool _IsDemo;
			public string _GameVersion;
			public int _Timestamp;
			public string _PlayerGUID;
			public string _Caption = "No Caption";
			public string _Time;
			public string _PlayerProfile;
			public string _PlayerCharFirstName;
			public string _PlayerCharLastName;
			public string _Scenario;
			public string _ScenarioVersion;
			public string _SceneName;
			public string _Data;
			public float _GameTime;
			public int _Index = -1;
			
			public LevelSerializer.SaveEntry _UnitySerializerSaveEntry;
			
			// returns the game time formatted like "1:02:03"
			public string GetFormattedGameTime()
			{
				return PM2GameController.FormatTimeString(_GameTime);
			}
		}
		
		/// <summary>
		/// Newest first. The ordering rests on the integer Timestamp header.
		/// </summary>
		protected class CSaveListComparer : IComparer<CSaveInfo>
		{
			public int Compare(CSaveInfo x, CSaveInfo y)
			{
				// We want newer saves to be at the top...
				return y._Timestamp - x._Timestamp;
			}
		}
		
		public string _LastSaveCaption = string.Empty;
		public string _LastSaveError = string.Empty;
			
		protected string _SavePath;
		protected List<CSaveInfo> _Saves;
		
		protected bool _IsDeserializing;				// Tracks whether or not we're currently deserializing
		
		public CSaveGameHelper()
		{
			// A failed directory creation is only logged. Later reads and writes then target a
			// missing folder.
			_SavePath = Unity.GetExecutablePath()+"saves/";
			
			if (IO.DirectoryExists(_SavePath) == false) {
				if (IO.CreateDirectory(_SavePath) == false) {
					Log.Error("Failed to create save directory: "+_SavePath);
				}
			}
			
			// Unity3D Level Serializer Save Events
			LevelSerializer.GameSaved += HandleUnitySerializerGameSaved;
			LevelSerializer.Progress += HandleUnitySerializerProgress;
			LevelSerializer.Deserialized += HandleUnitySerializerDeserialized;
		}
		
		// If PM2Config:GAME.SaveToPlayerPerfs = true, we don't use the _SavePath but we use the stuff in UnitySerializer
		public bool IsSavingToPlayerPerfs()
		{
			return Globals.sCfg.GetBool("GAME.SaveToPlayerPrefs", false);
		}
		
		public List<CSaveInfo> GetSaveList()
		{
			// An empty list counts as unloaded, so with no saves every call rescans.
			if (_Saves == null || _Saves.Count == 0) {
				RefreshSaveList();
			}
			return _Saves;
		}

		public void ClearSaveList()
		{
			_Saves = null;
		}
		
		protected void RefreshSaveList()
		{
			_Saves = new List<CSaveInfo>();
			
			if (IsSavingToPlayerPerfs()) {
				int index = 0;
				foreach (LevelSerializer.SaveEntry entry in LevelSerializer.SavedGames[LevelSerializer.PlayerName]) {
					CSaveInfo si = new CSaveInfo();
					_Saves.Add(si);
					
					si._Index = index++;
					si._UnitySerializerSaveEntry = entry;
					
					si._Caption = entry.Caption;
					si._SaveName = entry.Name;
					si._Time = entry.When.ToString( "d/M/yyyy HH:mm:ss" );
					si._Data = entry.Data;
					si._SceneName = entry.Level;				// Level holds the name of the scene the game was actually in :)
					si._PlayerProfile = LevelSerializer.PlayerName;
				}
			}
			else {
				List<string> allFiles = IO.GetFilesInDir(_SavePath);
				
				int index = 0;
				foreach (string saveFile in allFiles) {
					// Only ".sav" files are listed. The ".sav1" copies written beside them are
					// ignored.
					if (saveFile.EndsWith(".sav") == false) {
						continue;
					}
					
					CSaveInfo si = new CSaveInfo();
					// The entry is added before validation. A file without the marker still
					// appears, with empty _Data and _Index -1.
					_Saves.Add(si);
					
	
					si._FileName = saveFile;
					
					string fileDataStr = IO.ReadFromFile(_SavePath + saveFile);
					
					// File Data Format: HEADER \n Data_Start \n FILE_DATA

					// Read File Data, chop off header data and move it into CSaveInfo
					int dataStart = fileDataStr.IndexOf("DATA_START\n");
					// The marker must come after some header text. A file starting with it is
					// treated as missing it.
					if (dataStart <= 0) {
						Log.Error("SaveGame: Reading Save [" + saveFile + "] does not have DATA_START indicator!");
						continue;
					}
					
					si._Data = fileDataStr.Substring(dataStart + "DATA_START\n".Length);	// Chop off this stuff
					
					// Parse Header Information
					string[] headerLines = fileDataStr.Split('\n');
					foreach (string hl in headerLines) {

						if (hl.ToLower().StartsWith("data_start")) {
							break;
						}
												
						if (hl.Contains(":") == false) {
							Log.Error("SaveGame: Reading Save [" + saveFile + "] but it's header contains a line without the : delimiter: " + hl);
							continue;
						}
						
						// Splits at the first colon, so values may contain colons. Save writes
						// AutoSave and Demo with a space after the colon, hence the Trim on those.
						int divider = hl.IndexOf(':');
						string key = hl.Substring(0, divider);
						string val = hl.Substring(divider+1);
						switch (key) {
						case "SaveName":
							si._SaveName = val;
							break;
						case "Demo":
							si._IsDemo = val.Trim() == "1";
							break;
						case "Version":
							si._GameVersion = val;
							break;
						case "Timestamp":
							// A non-numeric Timestamp or GameTime throws and aborts the whole
							// refresh.
							si._Timestamp = int.Parse(val);
							break;
						case "Time":
							si._Time = val;
							break;
						case "PGUID":
							si._PlayerGUID = val;
							break;
						case "PlayerProfile":
							si._PlayerProfile = val;
							break;
						case "PlayerCharFirstName":
							si._PlayerCharFirstName = val;
							break;
						case "PlayerCharLastName":
							si._PlayerCharLastName = val;
							break;
						case "Scenario":
							si._Scenario = val;
							break;
						case "ScenarioVersion":
							si._ScenarioVersion = val;
							break;
						case "SceneName":
							si._SceneName = val;
							break;
						case "GameTime":
							si._GameTime = float.Parse(val);
							break;
						case "AutoSave":
							si._IsAutoSave = val.Trim() == "1";
							break;
						default:
							Log.Error("SaveGame: Reading Save [" + saveFile + "] has unknow value in header: " + hl);
							break;
						}
					}
					
					// Construct the Caption
					si._Caption = "[" + si._PlayerProfile + "] " + (si._IsAutoSave ? "[AUTO] " : string.Empty) + si._PlayerCharFirstName + " " + si._PlayerCharLastName + " " + si._SceneName + ", " + si.GetFormattedGameTime() + " on " + si._Time;
					
					// _Index is file order before sorting. It is not the list position that
					// LoadSaveAt and DeleteSaveAt take.
					si._Index = index++;
				}
				
				// sort the results based on timestamp... reverse
				_Saves.Sort(new CSaveListComparer());
			}
		}
		
		public void Save(string inName = "", bool inIsAutoSave = false)
		{
			if (PM2GameController.Get().IsScenarioLoaded() == false) {
				Log.Error("Trying to Save Game when a scenario isn't loaded!");
				return;
			}

			if (PM2GameController.HasScenarioData() == false) {
				Log.Error("Trying to Save Game when a scenario data isn't setup!");
				return;
			}
			
			// Serialize some more data that needs it to be there FIRST
			PM2GameController.GetScenarioData().PrepareForSaving();
			
			// In this mode OnSaveGameFinished fires from HandleUnitySerializerGameSaved, not here.
			if (IsSavingToPlayerPerfs()) {
				_Saves = null;
				LevelSerializer.SaveGame(inName);
				PlayerPrefs.Save();
			}
			else {
			
				// Invalidate save list cache
				_Saves = null;
				
				// Save data format which includes header information managed by this function first
				string fileHeader = string.Empty;
				fileHeader += "SaveName:" + inName + "\n";
				fileHeader += "AutoSave: " + (inIsAutoSave ? "1" : "0") + "\n";
				fileHeader += "Demo: " + (PM2GameController.Get().IsDemoBuild() ? "1" : "0") + "\n";
				fileHeader += "Version:" + PM2GameController.Get()._GameVersions + "\n";
				fileHeader += "PGUID:" + PM2GameController.GetScenarioData()._PlayerGUID + "\n";
				fileHeader += "Timestamp:" + Unity.NowUnixTimestamp() + "\n";
				fileHeader += "Time:" + System.DateTime.Now.ToString("d/M/yyyy HH:mm:ss") + "\n";
				fileHeader += "PlayerProfile:" + PM2GameController.Get().GetCurrentPlayerProfileName() + "\n";
				fileHeader += "PlayerCharFirstName:" + PM2GameController.GetScenarioData()._PlayerState._FirstName + "\n";
				fileHeader += "PlayerCharLastName:" + PM2GameController.GetScenarioData()._PlayerState._LastName + "\n";
				fileHeader += "Scenario:" + PM2GameController.GetScenario()._ScenarioShortName + "\n";
				fileHeader += "ScenarioVersion:" + PM2GameController.GetScenario()._ScenarioVersion + "\n";
				fileHeader += "SceneName:" + PM2GameController.Get().GetCurrentSceneName() + "\n";
				fileHeader += "GameTime:" + PM2GameController.GetScenarioData()._GameTime + "\n";
				fileHeader += "DATA_START\n";
				
				string serializedLevel = LevelSerializer.SerializeLevel();
				string serializedTree = JSONLevelSerializer.SaveObjectTree(PM2GameController.GetScenario().GetScenarioData().gameObject);
				
				// The name has one-second resolution. Autosaves get "_auto__" before the date
				// part.
				string saveFilename = PM2GameController.GetScenario()._ScenarioShortName + (inIsAutoSave ? "_auto_" : string.Empty) + "_" + System.DateTime.Now.ToString("d_M_yyyy_HH_mm_ss");
				
				bool saveGood = true;
				saveGood &= IO.SaveToFile(_SavePath + saveFilename + ".sav", fileHeader + serializedLevel);
				
				// We save out the serialization in 2 formats, one for unity, and one for my json editora
				saveGood &= IO.SaveToFile(_SavePath + saveFilename + ".sav1", fileHeader + serializedTree);
				
				if (saveGood) {
					_LastSaveError = string.Empty;
				}
				else {
					_LastSaveError = "Writing file to disk failed.";
				}
				
				// Construct the save caption
				string playerName = PM2GameController.GetScenarioData()._PlayerState._FirstName + " " + PM2GameController.GetScenarioData()._PlayerState._LastName;
				playerName = playerName.Trim(); // just in case
				_LastSaveCaption = "[" + PM2GameController.Get().GetCurrentPlayerProfileName() + "] " + playerName + " " + PM2GameController.Get().GetCurrentSceneName() + " on " + System.DateTime.Now.ToString("d/M/yyyy HH:mm:ss");
				
				if (OnSaveGameFinished != null) {
					OnSaveGameFinished();
				}
			}
			
		}

		public void HandleUnitySerializerGameSaved()
		{
			// Store current save's caption, used to show caption in the last save error display
			_LastSaveCaption = LevelSerializer.SavedGames[LevelSerializer.PlayerName][0].Caption;
			
			if (OnSaveGameFinished != null) {
				OnSaveGameFinished();
			}
		}
		
		public bool IsDeserializing()
		{
			return _IsDeserializing;
		}
		
		// Load a save specified by index, index is from the save list held in this class
		public void LoadSaveAt(int inIndex)
		{
			if (inIndex < 0 || inIndex >= GetSaveList().Count) {
				Log.Error("SaveGame: Trying to Load save at invalid index: "+inIndex);
				return;
			}
			
			CSaveInfo si = GetSaveList()[inIndex];
			Log.Msg("SaveGame: Loading "+si._Caption);
			
			PM2GameController.Get()._LastLevelLoadType = PM2GameController.ELevelLoadType.SaveGame;
			// Set before StartScenario, so the scenario and achievement code see a load in
			// progress while it is rebuilt.
			_IsDeserializing = true;
			
			// For the LevelSerializer (which is how we serialize
			PM2GameController.Get().StartScenario(false, false);
			// An entry with no data only restarts the scenario empty, and the flag is not cleared
			// here.
			if (string.IsNullOrEmpty(si._Data) == false) {
				LevelSerializer.LoadSavedLevel(si._Data);
				Log.Msg("SaveGame: Loading Done, waiting on UnitySerializer...");
			}
		}
		
		private void HandleUnitySerializerDeserialized()
		{
			Log.Msg("SaveGame: UnitySerializer Loading Done!");
			_IsDeserializing = false;
		}
		
		public void DeleteSaveAt(int inIndex)
		{
			if (inIndex < 0 || inIndex >= GetSaveList().Count) {
				Log.Error("SaveGame: Trying to delete save at invalid index: "+inIndex);
				return;
			}
			
			CSaveInfo si = GetSaveList()[inIndex];
			
			if (IsSavingToPlayerPerfs()) {
				if (si._UnitySerializerSaveEntry != null) {
					si._UnitySerializerSaveEntry.Delete();
				}
				else {
					Log.Error("SaveGame: Trying to delete save index ["+inIndex+"] but it doesn't have UnitySerializer SaveEntry");
				}
			}
			else {
				if (string.IsNullOrEmpty(si._FileName) == false) {
					IO.DeleteFile(_SavePath + si._FileName);
					
					// Also delete the .json version
					IO.DeleteFile(_SavePath + si._FileName + "1");
				}
				else {
					Log.Error("SaveGame: Trying to delete save index ["+inIndex+"] but its FileName is null");
				}
			}
			
			// Indices shift after a delete, so callers must re-read the list before using an index
			// again.
			RefreshSaveList();
		}
		

		
		
		
		//
		// unity serializer
		//
		public void HandleUnitySerializerProgress(string section, float complete)
		{
			if (OnProgress != null) {
				OnProgress(section, complete);
			}
		}

		
	}
}
