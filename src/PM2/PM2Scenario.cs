/*
 * Provides one scenario-wide game-data object, shared through a static field, that outlives scene
 * loads. On the first request it reuses an existing "PM2ScenarioData" GameObject or spawns one
 * from the prefab, then lets each library component on this GameObject configure it. While either
 * serializer is deserializing, no lookup happens and null is returned. Typed accessors return
 * library components from this GameObject.
 */
using UnityEngine;

using PM2.Inventory;
using PM2.Char;
using PM2.Quest;
using PM2.Vignette;


namespace PM2 {
	public class PM2Scenario: MonoBehaviour {
		public string _ScenarioName;
		public string _ScenarioShortName;
		public string _ScenarioVersion = "0.1";

		public string _StartingScene;
		public GameObject _ScenarioGameDataPrefab;
		/// <summary>
		/// Static, so every PM2Scenario instance shares whatever data the first successful lookup
		/// stored.
		/// </summary>
		public static PM2GameData sGameData;

		protected bool _HasBeenVerified = false;

		public bool HasScenarioData() {
			return sGameData != null;
		}

		public PM2GameData GetScenarioData() {
			if (sGameData == null)
			{
				// Unity's object check skips this test when no controller exists.
				if (PM2GameController.Get() && PM2GameController.Get().IsDeserializing)
				{
					K.Log.Error("Trying to get ScenarioData while Game Controller deserializing, ACK!");
					return null;
				}

				if (LevelSerializer.IsDeserializing)
				{
					K.Log.Msg("Trying to get ScenarioData while UnitySerializer deserializing, ACK!");
					return null;
				}

				if (_ScenarioGameDataPrefab == null) {
					K.Log.Error("PM2Scenario ["+_ScenarioName+"] can't spawn ScenarioData because the Prefab is NULL!");
				} else {
					// Find pre-existing ScenarioData
					GameObject scenarioGameDataGO = GameObject.Find("PM2ScenarioData");
					// Reusing a surviving object keeps a second copy from being spawned when a
					// scene with another PM2Scenario loads.
					if (scenarioGameDataGO) {
						sGameData = scenarioGameDataGO.GetComponent<PM2GameData>();
						if (sGameData != null) {
							K.Log.Msg("PM2Scenario ["+_ScenarioName+"] linked to existing ScenarioData object!");
						} else {
							K.Log.Error("PM2Scenario ["+_ScenarioName+"] found exsisting Scenario Data object but it doesn't have the right component!");
						}
					
					// Couldn't find exisitng ScenarioData, so spawn it.
					} else {
						GameObject newGameDataGO = Instantiate(_ScenarioGameDataPrefab) as GameObject;
						newGameDataGO.name = "PM2ScenarioData";
						sGameData = newGameDataGO.GetComponent<PM2GameData>();
						K.Log.Msg("PM2Scenario ["+_ScenarioName+"] Created NEW ScenarioData object!");
					}

					// Renaming again makes a found or newly spawned object answer the same Find
					// lookup later.
					if (sGameData != null) {
						sGameData.name = "PM2ScenarioData";
						// A player GUID is generated every time the data is linked or created
						// here, not only on first spawn.
						sGameData.GeneratePlayerGUID();
						DontDestroyOnLoad(sGameData);
					} else {
						K.Log.Error("PM2Scenario ["+_ScenarioName+"] failed to Find or Create Scenario Data!");
					}
				}
		
				// Runs whenever the lookup above ran, even if it failed, so libraries can receive
				// null.
				ConfigureScenarioData();
			}
		
			return sGameData;
		}

		public void Awake() {
			// Both deserializing checks bail out before the lookup, leaving the data to be fetched
			// later.
			if (PM2GameController.Get().IsDeserializing)
			{
				K.Log.Msg("PM2Scenario "+_ScenarioName+": Game Controller deserializing, skipping Awake.");
				return;
			}

			if (LevelSerializer.IsDeserializing)
			{
				K.Log.Msg("PM2Scenario " + _ScenarioName + ": UnitySerializer deserializing, skipping Awake.");
				return;
			}

			GetScenarioData();
			K.Log.Msg("PM2Scenario "+_ScenarioName+" initialized!");
		}

		void ConfigureScenarioData() {
			// Find any Libraries that this Scenario has and populate any relevant info
			PM2LibraryBase[] libraryArray = gameObject.GetComponents<PM2LibraryBase>();
			foreach(PM2LibraryBase lib in libraryArray) {
				lib.ConfigureScenarioData( sGameData );
			}
			
		}

		public void Verify() {
			// The flag is set before libraries verify, so a failure partway never triggers a
			// second pass.
			if (_HasBeenVerified) {
				return;
			}
				
			GetScenarioData();  // NOTE: This lazy loads the data
			K.Log.Msg("PM2Scenario [" + _ScenarioName + "] Verifying...");
			_HasBeenVerified = true;

			PM2LibraryBase[] libraryArray = gameObject.GetComponents<PM2LibraryBase>();
			foreach(PM2LibraryBase lib in libraryArray) {
				lib.Verify();
			}
		}


		/// <summary>
		/// On a missing component this logs an error and returns null, so callers must check the
		/// result.
		/// </summary>
		protected T GetLib<T>() where T: Component {
			T comp = gameObject.GetComponent<T>();
			if (comp == null) {
				Debug.LogError("PM2Scenario Failed to Get Library: "+ typeof(T).Name);
			}
			return comp;
		}

		public PM2Library_InventoryItems LibItems() {
			return GetLib<PM2Library_InventoryItems>();
		}
		public PM2Library_Characters LibChars() {
			return GetLib<PM2Library_Characters>();
		}
		public PM2Library_GameplayVars LibGameplayVars() {
			return GetLib<PM2Library_GameplayVars>();
		}
		public PM2Library_Quests LibQuest() {
			return GetLib<PM2Library_Quests>();
		}
		public PM2Library_Vignettes LibVig() {
			return GetLib<PM2Library_Vignettes>();
		}
		public PM2Library_MaterialSounds LibMatSfx() {
			return GetLib<PM2Library_MaterialSounds>();
		}

	}
}
