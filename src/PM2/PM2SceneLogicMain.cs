using UnityEngine;
using System;
using System.Collections.Generic;
using K;
using K.Gui;

namespace PM2
{
	public class PM2SceneLogicMain : KEngine.keSceneLogic
	{

		[Header("Player Avatar")]
		public GameObject		_PlayerPrefab = null;			// player we spawn if we can't find one (don't forget we persist PM2GameController)
		public string			_PlayerSpawnDefaultName = "wp_playerspawn";		// Default name of waypoint to spawn player at if level isn't super specific about waypoints
		public float			_PlayerInteractDistance = 1f;	// max distance from player camera we can interact with items from
		protected bool			_IsPlayerUsingController = false;	// true if we found player moved with controller
		protected bool			_CanPlayerMove = true;			// can player move, not scriptable
		protected bool			_CanPlayerView = true;			// can player look/zoom, not scriptable
		public PM2PlayerTeleporter	_PlayerTeleporter = new PM2PlayerTeleporter();

		[Header("Player Object Interaction")]
		public Shader			_ObjectHilightShader = null;	// Shader we change things to hilight them
		public Material			_ObjectOutlineMaterial = null;	// Manterial we change things add to hilight them, since it generates duplicate geometry we can't just switch out shaders like cool people
		public float			_InteractDelayAfterGUI = 0.5f;	// after gui was shown, this is how long it will take for us to consider more button presses for interaction

		[Header("GUI Screens")]
		public bool				_GuiHudIsVisible = true;		// debug variable, awful ugly code to turn off the HUD
		public GameObject		_GuiHUDPrefab = null;
		public GameObject  		_GuiVignetteViewerPrefab = null;
		public GameObject		_GuiPauseMenuPrefab = null;
		public GameObject		_GuiDevConsolePrefab = null;	// default key is Tilde (~)
		public GameObject		_GuiInventoryPrefab = null;
		public GameObject		_GuiQuestPrefab = null;
		public GameObject		_GuiInvestigationLogPrefab = null;
		public GameObject		_GuiMapsPrefab = null;
		public GameObject		_GuiCluesPrefab = null;

		[Header("Misc")]
		public GameObject [] 	_ObjectsToEnableOnStart = null;	// This are enabled on Awake (like Posit prefabs) instead of PosIt auto-enable since they don't appear to work
		public bool				_ShouldPlayAchievementUnlockedSFX = true;	// if set, any achievement unlocking will play sfx

		[Header("Runtime")]
		public bool				_IsDoingEndgameSequence = false;

		protected KGuiScreenLogic	_GuiHud = null;
		protected float				_GameTimeDelta = 0;			// keeps track of last game time, in seconds, relative to last gameplay update.. ie delta since last gameplay update
		protected float				_SceneStartEngineTime = 0;	// time in seconds that this scene started
		protected float				_EngineTimeDelta = 0;		// these two track the engine time (µsec) peicewise =~ no pausing/timescale adjust stuff, it will be different than game but practically the same.
		protected float				_EngineTimeLast = 0;

		protected string			_LevelTransitionTargetWaypoint = "wp_playerspawn"; // the spot we will spawn when switching levels (will be set by GameScenario if there is an entry for this level)

		protected K.KPlayerFPSController 		_PlayerFPSController = null;
		protected K.KPlayerFPSViewController 	_PlayerFPSViewController = null;
		protected K.KPlayerFPSZoomer 			_PlayerFPSZoomer = null;
		protected GameObject 					_PlayerCameraGO = null;
		protected PM2.Inventory.PM2InventoryHandler _PlayerInventory = null;
		protected PM2.Char.PM2CharPlayerSpotterTracker _PlayerSpotterTracker = null;

		protected bool				_IsInitialized = false;
		protected bool				_IsGamePaused = true;
		protected bool				_IsReadyToInitialize = false;
		public float				_LastTimeShownGui = -1f;	// if we have shown a gui screen, we can still pass through some buttons for interaction, for this long, so time user sees our GUI
		protected float				_AutoSaveAtGameTime = -1f;	// if set game, we will autosave at this game time (useful for autoswitching levels)
		protected float				_LastEquipChangeTime = 0f;	// time we last changed an equip, so we can impose a min delay
		protected List< CPlayerNotification > 	_PlayerNotifications = new List< CPlayerNotification >();
		private static GameObject	_goPlayer = null;

		private GameObject	_CurrentVignettePrefab = null;		// currently displayed vignette, if any

		private static PM2SceneLogicMain 		_SceneLogic = null;			// cached from Get(), our game controller
		private static PM2.Illicit.IllicitManager _IllicitManager = null;			// cached from Get()
		private static PM2ConvoSystem			_ConvoManager = null;		// cached from Get()
		private static PM2.Quest.PM2QuestSystem _QuestManager = null;		// cached from Get()
		private static PM2.Tutorial.PM2TutorialManager sTutorialManager = null;		// cached from Get()




		public class CPlayerNotification
		{
			public string			_Msg;
			public float			_TimeAdded;
			public float			_Duration = 5f;

			public CPlayerNotification( string inMsg, float inDuration )
			{
				_Msg = inMsg;
				_Duration = inDuration;
				// Stamped in game time, so notifications don't expire while paused.
				_TimeAdded = PM2SceneLogicMain.Get().GetGameTime();
			}
		}



		//
		//	State / INIT
		//

		public bool		IsPlayerUsingController()				{ return _IsPlayerUsingController; }

		// Toggles Player Move/View Controls for Scripted stuff
		public void		TogglePlayerControl( bool inCanMove, bool inCanLook )
		{
			_CanPlayerMove = inCanMove;
			_CanPlayerView = inCanLook;

			if( _PlayerFPSController )
			{
				if( !_CanPlayerView || !_CanPlayerMove )
				{
					// Only disabling is applied here; re-enabling waits for HandleUserInput, which
					// recomputes the controls every frame from these flags plus conversation,
					// vignette and GUI state.
					_PlayerFPSController.EnableFPSControls( _CanPlayerMove, _CanPlayerView );
				}
			}
		}

		// Hud
		public KGuiScreenLogic	GetHUD()						{ return _GuiHud; }
		public void				ToggleHudVisible( bool inIsVisible )	{ _GuiHudIsVisible = inIsVisible; }

		/// <summary>
		/// Returns 0 until initialization finishes.
		/// </summary>
		public float		GetGameTime()	{ return _IsInitialized ? PM2GameController.GetScenarioData()._GameTime : 0.0f; }
		public float		GetGameTimeDelta()	{ return _GameTimeDelta; }

		public bool			IsGamePaused()	{ return _IsGamePaused; }

		/// <summary>
		/// Real time, unaffected by timeScale, so it keeps running while paused.
		/// </summary>
		public float		GetEngineTime() { return Time.realtimeSinceStartup; }
		public float		GetEngineTimeDelta() { return _EngineTimeDelta; }

		/// <summary>
		/// Any negative argument means the current game time.
		/// </summary>
		public string		GetGameTimeStr( float inGameTime = -1 )	{ return PM2GameController.FormatTimeString( inGameTime >= 0 ? inGameTime : GetGameTime() ); }

		// pausing
		public void		PauseGame()			{ _IsGamePaused = true; Time.timeScale = 0; }
		public void		UnpauseGame()		{ _IsGamePaused = false; Time.timeScale = 1; }

		//
		public bool		ShouldGameplayUpdate()
		{
			// Gameplay waits for initialization, no pause, a ready and loaded scenario, and no
			// deserialization by either the game controller or Unity Serializer.
			if( !_IsInitialized || _IsGamePaused || !PM2GameController.IsGameplayReady() ||
				!PM2GameController.Get().IsScenarioLoaded() || PM2GameController.Get().IsDeserializing || LevelSerializer.IsDeserializing ) { return false; }

			return true;
		}

		public override void	Awake()
		{
			base.Awake();

			K.ScreenshotTaker taker = GetComponent< K.ScreenshotTaker >();
			if( taker )
			{
				taker.OnScreenshotTaken += ScreenshotTakenCallback;
			}

			// skip initialization while the game controller is deserializing
			if( PM2GameController.Get().IsDeserializing )
			{
				K.Log.Msg( "PM2SceneLogicMain Awake Skipping: Game Controller deserializing" );
				return;
			}

			// ignore this sort of logics if serializing levels
			if( LevelSerializer.IsDeserializing )
			{
				K.Log.Msg( "PM2SceneLogicMain Awake Skipping:  UnitySerializer deserializing, skipping initialization." );
				return;
			}

			LogMsg( "PM2SceneLogicMain AWAKE, initializing..." );
			_IsReadyToInitialize = true;
		}

		//
		public void OnScenarioDataDeserialized()
		{
			LogMsg( "PM2SceneLogicMain OnScenarioDataDeserialized..." );
			_IsReadyToInitialize = true;
		}

		public override void OnLevelWasLoaded( int level )
		{
			base.OnLevelWasLoaded( level );

			LogMsg( "PM2SceneLogicMain OnLevelWasLoaded" );
			// Only level transitions mark readiness here; other load types rely on Awake or the
			// deserialize callback.
			if( PM2GameController.Get()._LastLevelLoadType == PM2GameController.ELevelLoadType.LevelTransition )
			{
				_IsReadyToInitialize = true;
			}
		}

		protected virtual void DoProperInitialize()
		{
			LogMsg( "PM2SceneLogicMain DoProperInitialize()..." );

			// enable objects like PosIt prefabs, since they seem to bitch enabling themselves
			foreach( GameObject go in _ObjectsToEnableOnStart )
			{
				if( !go.activeInHierarchy ) { go.SetActive( true ); }
			}

			// Verify Scenario
			PM2GameController.GetScenario().Verify();

			// spawn player - wont spawn if we got one (in LevelTransition Set)
			SpawnPlayerIfNeeded();

			// now that we have a player, get cached references
			_PlayerFPSController = GetPlayerGO().GetComponent< K.KPlayerFPSController >();
			// These caches need a player; if spawning failed above, GetPlayerGO() is null here.
			_PlayerFPSViewController = GetPlayerGO().GetComponent< K.KPlayerFPSViewController >();
			_PlayerFPSZoomer = GetPlayerGO().GetComponent< K.KPlayerFPSZoomer >();
			_PlayerCameraGO = GameObject.FindGameObjectWithTag( "MainCamera" );
			_PlayerInventory = GetPlayerGO().GetComponent< PM2.Inventory.PM2InventoryHandler >();
			_PlayerSpotterTracker = GetPlayerGO().GetComponent< PM2.Char.PM2CharPlayerSpotterTracker >();

			// if this level has a starting waypoint, go there, no matter how we got here.. if it doesn't, the player will start at playerspawn since thats where we spawn him btw
			_LevelTransitionTargetWaypoint = PM2GameController.GetScenarioData().GetLevelTransitionTargetWaypoint();
			if( !string.IsNullOrEmpty( _LevelTransitionTargetWaypoint ) )
			{
				if( !MovePlayerToStartingWaypoint() ) { LogError( "Level Transition Target Waypoint (" + _LevelTransitionTargetWaypoint + ") was not found!" ); }
			}

			// spawn GUI
			if( _GuiHUDPrefab )
			{
				GameObject go = Instantiate( _GuiHUDPrefab ) as GameObject;
				_GuiHud = go.GetComponent< KGuiScreenLogic >();
				if( _GuiHud == null ) { LogError( "Gui HUD Prefab " + _GuiHUDPrefab.name + " doesn't have KGuiScreenLogic!" ); Destroy( go ); }
				else
				{
					_GuiHud.transform.position = new Vector3( -500, -500, 0f );
					_GuiHud.HandlePushedOnStack();
				}
			}
			else
			{
				LogError( "No _GuiHUDPrefab set, wont show GUI!" );
			}

			// Enable Skygradient on scene start up
			KSkyboxController skyCon = FindObjectOfType< K.KSkyboxController >();
			if( skyCon ) { skyCon.enabled = true; }

			// if we were already in a level and are loading again from divingm we need to set the proper spawn pt and data on level load
			if( PM2GameController.Get()._LastLevelLoadType == PM2GameController.ELevelLoadType.SaveGame )
			{
				// restore player data
				PM2GameData.CPlayerState pstate = PM2GameController.GetScenario().GetScenarioData()._PlayerState;
				K.Log.Msg( "Restoring Player State and Location from save..." );
				if( pstate == null ) { K.Log.Error( "PM2SceneLogicMain.DoProperInit() - Scenario Data has NULL PlayerState!" ); }

				// This runs after the waypoint move above, so for save-game loads the saved
				// position and rotation win over the level's starting waypoint.
				if( pstate != null )
				{
					GetPlayerGO().transform.position = pstate._Location;
					GetPlayerGO().GetComponent< KPlayerFPSViewController >().SetRotation( pstate._RotX, pstate._RotY );
					GetPlayerGO().GetComponent< KPlayerFPSController >().SetIsCrouching( pstate._IsCrouched );

					PM2.Inventory.PM2InventoryHandler playerInv = GetPlayerGO().GetComponent< PM2.Inventory.PM2InventoryHandler >();
					if( playerInv )
					{
						//NOTE well we need these to be spawned AFTER the level loads so we have the loaded cat to make the gos.. and do any awaking stuff from unity serializer, so we do this in logicmain since its the e X t e R N a L call that happens
						playerInv._LootAmount = pstate._Loot;
						playerInv._LootAmountLifetime = pstate._LootLifetime;

						// the new player's starting items give way to the saved ones
						playerInv.DestroyAllItems();

						// spawn all the items
						foreach( string itemid in pstate._Items )
						{
							// Notifications are off so restoring a save doesn't flood the player
							// with pickup messages.
							SpawnItemToPlayer( itemid, false );
						}

						// set equipped item
						if( !string.IsNullOrEmpty( pstate._EquippedItem ) )
						{
							// Looked up only after every saved item is spawned, so the equipped ID
							// must also be in _Items to be found.
							PM2.Inventory.PM2InvItemBase item = playerInv.GetItemOfID( pstate._EquippedItem );
							playerInv.EquipItem( item as PM2.Inventory.PM2InvItemEquipment );
						}
					}
				}

				// restore Achievements
				PM2.Achievements.PM2AchievementController achieves = PM2GameController.GetAchievements();
				if( achieves )
				{
					achieves.LoadPlaythruState( PM2GameController.GetScenario().GetScenarioData() );
				}
			}

			// execute Autorun.ini if present on level load in PostUnitySerialize since sim ini commands could affect look/state of level
			if( PM2GameController.Get()._LastLevelLoadType == PM2GameController.ELevelLoadType.NewGame ||
				PM2GameController.Get()._LastLevelLoadType == PM2GameController.ELevelLoadType.InEditor ||
			    PM2GameController.Get()._LastLevelLoadType == PM2GameController.ELevelLoadType.SaveGame )
			{
				if( K.Globals.sCfg.GetBool( "ENGINE.DoAutorunIni", true ) )
				{
					// Save-game loads run a separate autorun file from new-game and editor loads.
					string autofilename = PM2GameController.Get()._LastLevelLoadType == PM2GameController.ELevelLoadType.SaveGame ? "autorun_onloadgame.ini" : "autorun.ini";
					string path = K.Unity.GetExecutablePath() + autofilename;
					if( !K.IO.FileExists( path ) )
					{
						// no autorun.ini file, continue...
						K.Log.Msg( "Autorun.ini file not found at " + path + " skipping." );
					}
					else
					{
						// execute autorun!
						string strautorun = K.IO.ReadFromFile( path );
						K.Log.Msg( "AUTORUN: " + autofilename + " file found, executting..." );

						if( !string.IsNullOrEmpty( strautorun ) )
						{
							// Stripping \r lets CRLF files split cleanly on \n. Lines starting
							// with // are skipped; blank lines still reach the evaluator as empty
							// strings.
							strautorun = strautorun.Replace( "\r", string.Empty );
							string [] lines = strautorun.Split( '\n' );
							foreach( string s in lines )
							{
								string trimmedLine = s.Trim();
								if( trimmedLine.StartsWith( "//" ) ) { continue; }
								KScriptEvaluator.CParamList t;
								PM2.PM2GameController.GetScripty().Evaluate( "autorun", trimmedLine, out t, false );
							}
						}
					}
				}
			}

			// auto save on loading a level
			if( K.Globals.sCfg.GetBool( "GAME.AutoSaveOnLevelLoad", true ) &&
				PM2GameController.Get()._LastLevelLoadType == PM2GameController.ELevelLoadType.LevelTransition &&
			   	Application.loadedLevelName != PM2GameController.Get()._DemoEndStageName )	// but don't do this on the last level because it tanks your save!
			{
				_AutoSaveAtGameTime = PM2GameController.GetScenarioData()._GameTime + 2;	// 2s (GetGameTime() is still 0 here), just to let the game settle, no biggie even if we pause in this time, most likely
			}

			// initialization done, ready to play, start this thang
			UnpauseGame();
			_SceneStartEngineTime = GetEngineTime();

			// Set last on purpose: until here GetGameTime() returns 0 and ShouldGameplayUpdate()
			// is false, so nothing in gameplay runs on a half-built scene.
			_IsInitialized = true;
		}

		public override void	Update()
		{
			base.Update();

			// skip updating while the game controller is deserializing
			if( PM2GameController.Get().IsDeserializing )
			{
				K.Log.Msg( "PM2SceneLogicMain Update Skipping: Game Controller deserializing" );
				return;
			}

			// ignore this sort of logics if serializing levels
			if( LevelSerializer.IsDeserializing )
			{
				K.Log.Msg( "PM2SceneLogicMain Update Skipping:  UnitySerializer deserializing, skipping initialization." );
				return;
			}

			if( !_IsInitialized )
			{
				// spin till we are good to go
				if( !_IsReadyToInitialize ) { return; }
				// then complete setup
				DoProperInitialize();
				// drop and go, BUT want to update a few internals
			}

			// perform core bookkeeping
			_EngineTimeDelta = Time.realtimeSinceStartup - _EngineTimeLast;
			_EngineTimeLast = Time.realtimeSinceStartup;

			// if we are not paused, then we update game time! we SHOULD update gametime even if gameplay isn't ready (hence why its above the updateplay guard)
			if( !_IsGamePaused )
			{
				_GameTimeDelta = Time.deltaTime;
				PM2GameController.GetScenarioData()._GameTime += _GameTimeDelta;
			}

			// update teleport, which can't work as well off an endfunc because we need to fade out still
			if( _PlayerTeleporter != null ) { _PlayerTeleporter.Update(); }

			// update player notifications
			UpdateNotifications();

			// update GUIs no matter what
			if( PM2GameController.GetGuiManager() )
			{
				// update
				PM2GameController.GetGuiManager().UpdateGuiScreens();

				// see if we need to do this Pause stuff and do it
				KGuiScreenLogic screen = PM2GameController.GetGuiManager().GetTopScreenLogic();
				// The pause state is rewritten every frame from the top GUI screen, so a
				// PauseGame() call from elsewhere is undone next frame unless a screen that asks
				// for pausing is on top.
				if( screen && screen.ShouldPauseGame() )
				{
					if( !_IsGamePaused ) { PauseGame(); }
				}
				else
				{
					if( _IsGamePaused ) { UnpauseGame(); }
				}

				// show / hide the HUD if we have one
				if( _GuiHud )
				{
					bool shouldbeVisible =
						K.Globals.sCfg.GetBool( "DEBUG.AlwaysShowHUD", false) ||
					       ( _GuiHudIsVisible &&
							!PM2GameController.GetGuiManager().IsShowingAnyScreen() &&
							!PM2GameController.GetGuiManager().HasPendingScreenToPush() );
					if( !K.Globals.sCfg.GetBool( "DEBUG.AlwaysShowHUD", false) ) { _GuiHud.gameObject.SetActive( shouldbeVisible ); }

					// update the hud screen
					if( _GuiHud.gameObject.activeSelf ) { _GuiHud.UpdateGuiScreen(); }
				}
			}

			HandleUserInput();


			// AUTO SAVES
			if( _AutoSaveAtGameTime > 0f && GetGameTime() >= _AutoSaveAtGameTime )
			{
				// Cleared before saving so the autosave fires only once; -1 means no autosave
				// pending.
				_AutoSaveAtGameTime = -1f;	// reset
				PM2GameController.Get().SaveGame( true );
				K.Log.Msg( "Autosaving..." );
				Get().SendPlayerNotification( K.Lang.GetStr( "notification", "autosaving" ) );
			}
		}


		//
		public int		GetDrunkCharactersCount()
		{
			int drunkCount = 0;
			foreach( PM2.Char.PM2CharacterState chrstate in PM2GameController.GetScenarioData()._CharacterStates )
			{
				// Counts every character state in the scenario, including characters not in the
				// loaded scene.
				if( chrstate._DrunknessLevel > 0 ) { drunkCount++; }
			}

			return drunkCount;
		}


		//
		//	Run Time
		//

		public bool		MovePlayerToStartingWaypoint()
		{
			return _PlayerTeleporter.TeleportPlayerToWaypoint(
				!string.IsNullOrEmpty( _LevelTransitionTargetWaypoint ) ? _LevelTransitionTargetWaypoint : _PlayerSpawnDefaultName );
		}


		public void	FadeOutTeleportPlayerTo( string inWp, float inFadeOutTime, float inPauseTime = 0 )
		{
			_PlayerTeleporter._WpName = inWp;
			_PlayerTeleporter._FadeOutTime = inFadeOutTime;
			// One value sets both fades; the pause between them defaults to 0.
			_PlayerTeleporter._FadeInTime = inFadeOutTime;
			_PlayerTeleporter._FadePauseTime = inPauseTime;
			_PlayerTeleporter.FadeoutTeleport();
		}



		private void	SpawnPlayerIfNeeded()
		{
			// if we don't have a player, spawn one at default player spawn or current position (if set as in LevelTransition Set)
			if( GetPlayerGO() == null )
			{
				LogMsg( "Spawning Player since none found..." );

				if( _PlayerPrefab == null ) { LogError( "Player Prefab is null! Can't spawn player!" ); return; }

				_LevelTransitionTargetWaypoint = _PlayerSpawnDefaultName;

				// spawn this motha at the spawn point, or if that doesn't exist, at (0,0,0)
				Vector3 pos = new Vector3( 0, 0, 0 );
				Quaternion rot = new Quaternion( 0, 0, 0, 0 );
				GameObject go = null;
				go = GameObject.Find( _PlayerSpawnDefaultName );
				if( go )
				{
					pos = go.transform.position;
					rot = go.transform.rotation;
				}
				// the spawn waypoint is missing from the level
				else { LogError( "GameController: Failed to find default player spawn: " + _PlayerSpawnDefaultName ); }

				// Rotation is applied through the view controller below instead of the transform,
				// so the body spawns unrotated.
				GameObject goPlayer = Instantiate( _PlayerPrefab, pos, new Quaternion() ) as GameObject;
				goPlayer.name = "Player";

				// set player move speed public data from config ini
				K.KPlayerFPSController fpsCon = goPlayer.GetComponent< K.KPlayerFPSController >();
				if( fpsCon )
				{
					// Config values fall back to the prefab's own speeds when the keys are
					// missing.
					fpsCon.walkSpeed = K.Globals.sCfg.GetFloat( "GAME.PlayerWalkSpeed", fpsCon.walkSpeed );
					fpsCon.runSpeed = K.Globals.sCfg.GetFloat( "GAME.PlayerRunSpeed", fpsCon.runSpeed );
					fpsCon.crouchSpeedMul = K.Globals.sCfg.GetFloat( "GAME.PlayerCrouchSpeedMul", fpsCon.crouchSpeedMul );

					goPlayer.GetComponent< K.KPlayerFPSViewController >().SetRotationX( rot );
				}

				// The player persists across scene loads, which is why the next scene finds it and
				// skips spawning.
				DontDestroyOnLoad( goPlayer );
			}
			else
			{
				LogMsg( "Player found [" + GetPlayerGO().GetHierarchicalName() + ", not spawning." );
			}
		}

		protected virtual void	HandleUserInput()
		{
			// handle controller / keyboard flag
			if( K.Globals.sCfg.GetBool( "INPUT.HideCursroForController", true ) )
			{
				// Mouse movement wins over buttons in the same frame. If neither happens the flag
				// keeps its last value; only joystick 1 buttons 0 to 19 are checked, not the
				// sticks.
				if( Input.GetAxis( "Mouse X" ) != 0 || Input.GetAxis( "Mouse Y" ) != 0 ) { _IsPlayerUsingController = false; }
				else if( Input.GetKey( KeyCode.Joystick1Button0 ) || Input.GetKey( KeyCode.Joystick1Button1 ) ||
				    Input.GetKey( KeyCode.Joystick1Button2 ) || Input.GetKey( KeyCode.Joystick1Button3 ) ||
				    Input.GetKey( KeyCode.Joystick1Button4 ) || Input.GetKey( KeyCode.Joystick1Button5 ) ||
				    Input.GetKey( KeyCode.Joystick1Button6 ) || Input.GetKey( KeyCode.Joystick1Button7 ) ||
				    Input.GetKey( KeyCode.Joystick1Button8 ) || Input.GetKey( KeyCode.Joystick1Button9 ) ||
				    Input.GetKey( KeyCode.Joystick1Button10 ) || Input.GetKey( KeyCode.Joystick1Button11 ) ||
				    Input.GetKey( KeyCode.Joystick1Button12 ) || Input.GetKey( KeyCode.Joystick1Button13 ) ||
				    Input.GetKey( KeyCode.Joystick1Button14 ) || Input.GetKey( KeyCode.Joystick1Button15 ) ||
				    Input.GetKey( KeyCode.Joystick1Button16 ) || Input.GetKey( KeyCode.Joystick1Button17 ) ||
				    Input.GetKey( KeyCode.Joystick1Button18 ) || Input.GetKey( KeyCode.Joystick1Button19 ) )
				{
					_IsPlayerUsingController = true;
				}
			}
			else
			{
				_IsPlayerUsingController = false;
			}


			// ConvoManager, VignetteManager, and Gui determine Player Move & Look which affect lock and show, and these aren't synched on 1st frame and wont
			bool isConvoing = GetConvoManager().IsConversing();
			bool isVigShowing = IsVignetteShowing();
			bool isGuiActive = PM2GameController.GetGuiManager().IsShowingAnyScreen();

			// record the last time we were in GUI - we will send this to move controller (via KPlayerFPSController) to freeze it to make it smooth transition to non gui play
			if( isGuiActive ) { _LastTimeShownGui = GetEngineTime(); }

			/////////////////////////////////
			// set lock & show based on convos or gui being visible so they are torn down
			Screen.lockCursor = !isGuiActive;
			Screen.showCursor = ( isGuiActive && !IsPlayerUsingController() );


			/// handle FPS controls
			bool canMove = (
				_CanPlayerMove &&
				!isConvoing &&
				!isVigShowing &&
				!isGuiActive
				&& !_IsDoingEndgameSequence
			);
			// The endgame sequence keeps looking enabled even when scripts turned view off, while
			// the move rule above keeps movement off.
			bool canLook = ( ( _CanPlayerView || _IsDoingEndgameSequence ) &&
				!isConvoing &&
				!isVigShowing &&
				!isGuiActive );

			if( _PlayerFPSController )
			{
				_PlayerFPSController.EnableFPSControls( canMove, canLook );
			}

			if( _PlayerFPSZoomer )
			{
				_PlayerFPSZoomer.EnableFPSControls( canMove );
			}


			//
			// handle KEY UPS cuz it hurts my head to follow
			//

			// if GUI is showing, do gui inputs
			if( isGuiActive )
			{
				// While a GUI is up only GUI input is handled; no gameplay input runs this frame.
				PM2GameController.GetGuiManager().UpdateGuiScreenInput();
				return;
			}

			/// gameplay ready check
			if( !ShouldGameplayUpdate() ) { return; }


			// IF we just brought up a GUI (escape, etc), then let interact go thru
			if( GetEngineTime() - _LastTimeShownGui < _InteractDelayAfterGUI ) { return; }

			// PAUSE
			if( cInput.GetButtonUp( "Escape" ) && !isGuiActive && _GuiPauseMenuPrefab )
			{
				Screen.lockCursor = false;
				Screen.showCursor = !IsPlayerUsingController();
				PM2GameController.GetGuiManager().PushScreenPrefab_Delayed( _GuiPauseMenuPrefab );
			}

			// the remaining gameplay input needs the move controls on
			if( canMove )
			{
				// this is here so we get rid of LateUpdate() Overrides (we now DoPlayerInteract from update, since it only fires off events)
				if( cInput.GetButtonDown( "Interact" ) )
				{
				}

				// HANDLE ITEMS with "use"
				if( _PlayerInventory && _PlayerInventory.GetEquippedItem() != null )
				{
					PM2.Inventory.PM2InvItemEquipment equip = _PlayerInventory.GetEquippedItem() as PM2.Inventory.PM2InvItemEquipment;
					GameObject goInteract = GetPlayerInteractObject();
					// A usable equipped item takes over Interact: press starts the use, release
					// ends it. Otherwise Interact falls back to normal interaction. Either way the
					// frame's input ends there.
					if( equip && equip._CanBeUsedWhenEquipped && equip.IsValidUseTarget( goInteract ) )
					{
						if( cInput.GetButtonDown( "Interact" ) ) { _PlayerInventory.UseStartEquippedItem( goInteract ); return; }
						else if( cInput.GetButtonUp( "Interact" ) ) { _PlayerInventory.UseEndEquippedItem(); return; }
					}
					else
					{
						if( cInput.GetButtonDown( "Interact" ) ) { DoPlayerInteract(); return; }
					}
				}
				else
				{
					if( cInput.GetButtonDown( "Interact" ) ) { DoPlayerInteract(); return; }
				}

				//
				// Quest Log
				//
				if( _GuiQuestPrefab && cInput.GetButtonUp( "ShowQuestLog" ) && !isGuiActive )
				{
					PM2GameController.GetGuiManager().PushScreenPrefab_Delayed( _GuiQuestPrefab );
				}

				//
				// Investigation Log
				//
				if( _GuiInvestigationLogPrefab && cInput.GetButtonUp( "ShowInvestigationLog" ) && !isGuiActive )
				{
					PM2GameController.GetGuiManager().PushScreenPrefab_Delayed( _GuiInvestigationLogPrefab );
				}

				//
				// INVENTORY / pop screen props into it daddy!
				//
				if( _GuiInventoryPrefab && cInput.GetButtonUp( "ShowInventory" ) )
				{
					ShowInventoryScreen();
				}

				//
				// MAP
				//
				if( _GuiMapsPrefab && cInput.GetButtonUp( "ShowMaps" ) && _GuiMapsPrefab )
				{
					PM2GameController.GetGuiManager().PushScreenPrefab_Delayed( _GuiMapsPrefab );
				}

				//
				// CLUES
				//
				if( _GuiCluesPrefab && cInput.GetButtonUp( "ShowCluesLog" ) && _GuiCluesPrefab )
				{
					PM2GameController.GetGuiManager().PushScreenPrefab_Delayed( _GuiCluesPrefab );
				}

				//
				// Dev Console
				//
				if( _GuiDevConsolePrefab && cInput.GetKeyUp( "ShowConsole" ) && K.Globals.sCfg.GetBool( "ENGINE.EnableConsole", true ) )
				{
					PM2GameController.GetGuiManager().PushScreenPrefab_Delayed( _GuiDevConsolePrefab );
				}

				//
				// NEW CONTROLS! - now that we have a semi-uniform control scheme along Xbox360 controller, we don't have to worry about controller quirks
				//
				if( _PlayerInventory )
				{
					// anti duplicated firing of events min delta stop
					float mindelta = K.Globals.sCfg.GetFloat( "GAME.ToolChangeDelay", 0.1f );
					// Uses game time, so the delay stops while paused. Example: with the default
					// 0.1 and a last change at 5.0, equip buttons work again once game time passes
					// 5.1.
					bool bCanFireEquipEvents = ( GetGameTime() - _LastEquipChangeTime ) > mindelta;

					// if we can define buttons, go for it
					if( bCanFireEquipEvents )
					{
						if( cInput.GetButtonUp( "Unequip" ) )
						{
							_PlayerInventory.UnequipCurrentItem();
							_LastEquipChangeTime = GetGameTime();
						}

						if( cInput.GetButtonUp( "EquipNext" ) )
						{
							_PlayerInventory.EquipNextOrPrevious();
							_LastEquipChangeTime = GetGameTime();
						}

						if( cInput.GetButtonUp( "EquipPrevious" ) )
						{
							_PlayerInventory.EquipNextOrPrevious( true );
							_LastEquipChangeTime = GetGameTime();
						}

						if( cInput.GetButtonUp( "EquipGyro" ) )
						{
							PM2.Inventory.PM2InvItemEquipment gyro = _PlayerInventory.GetItemOfID( "item_questgyro" ) as PM2.Inventory.PM2InvItemEquipment;
							if( gyro )
							{
								// Toggles: pressing again with the gyro already equipped unequips
								// it. The timestamp is set even when the gyro isn't owned.
								if( _PlayerInventory.GetEquippedItem() == gyro )
								{
									_PlayerInventory.UnequipCurrentItem();
								}
								else
								{
									_PlayerInventory.EquipItem( gyro );
								}
							}
							_LastEquipChangeTime = GetGameTime();
						}

						if( cInput.GetButtonUp( "Select1" ) )
						{
							PM2.Inventory.PM2InvItemEquipment pick = _PlayerInventory.GetItemOfID( "item_lockateer0" ) as PM2.Inventory.PM2InvItemEquipment;
							if( pick )
							{
								_PlayerInventory.EquipItem( pick );
								_LastEquipChangeTime = GetGameTime();	// want so this button won't immediately get undo due to pressing equip next
							}
						}

						if( cInput.GetButtonUp( "Select2" ) )
						{
							PM2.Inventory.PM2InvItemEquipment vent = _PlayerInventory.GetItemOfID( "item_venticator0" ) as PM2.Inventory.PM2InvItemEquipment;
							if( vent )
							{
								_PlayerInventory.EquipItem( vent );
								_LastEquipChangeTime = GetGameTime();	// want so this button won't immediately get undo due to pressing equip next
							}
						}

						if( cInput.GetButtonUp( "Select3" ) )
						{
							PM2.Inventory.PM2InvItemEquipment gheart = _PlayerInventory.GetItemOfID( "item_gearheart0" ) as PM2.Inventory.PM2InvItemEquipment;
							if( gheart )
							{
								_PlayerInventory.EquipItem( gheart );
								_LastEquipChangeTime = GetGameTime();	// want so this button won't immediately get undo due to pressing equip next
							}
						}

						if( cInput.GetButtonUp( "Select4" ) )
						{
							PM2.Inventory.PM2InvItemEquipment pry = _PlayerInventory.GetItemOfID( "item_prybar0" ) as PM2.Inventory.PM2InvItemEquipment;
							if( pry )
							{
								_PlayerInventory.EquipItem( pry );
								_LastEquipChangeTime = GetGameTime();	// want so this button won't immediately get undo due to pressing equip next
							}
						}
					}
				}
			}
		}

		public void ShowInventoryScreen( PM2.Inventory.PM2InvItemBase inItemToHilight = null )
		{
			// optional param on the inventory prefab
			if( _GuiInventoryPrefab )
			{
				Teldelin.Gui.KarGuiScreenLogicInventory inv = _GuiInventoryPrefab.GetComponent< Teldelin.Gui.KarGuiScreenLogicInventory >();
				inv._ItemToHilightOnStart = inItemToHilight;
				PM2GameController.GetGuiManager().PushScreenPrefab_Delayed( _GuiInventoryPrefab );
			}
		}

		public static GameObject	GetPlayerGO()
		{
			if( _goPlayer == null )
			{
				// The cache is refilled only when null. Unity's == null is also true for a
				// destroyed object, so a destroyed player is looked up again. Lookup is by tag, so
				// the player prefab must carry the "Player" tag even though it is renamed
				// "Player".
				_goPlayer = GameObject.FindGameObjectWithTag( "Player" );
			}

			return _goPlayer;
		}



		public void	HandlePlayerCheated()
		{
			PM2GameController.GetScenarioData()._HasCheated = true;
			K.Log.Msg( "What! You cheater :( Achievements won't be tracked anymore. SEE WHAT YOU MADE ME DO?!" );
		}
		public bool		HasPlayerCheater()	{ return PM2GameController.GetScenarioData()._HasCheated; }



		/// <summary>
		/// Defaults to male when the var is missing.
		/// </summary>
		public bool	IsPlayerMale()	{ return Get().GameplayVars().GetBool( "Player.IsMale", true ); }


		public bool CanPlayerBeInterrupted()
		{
			// Needs the static player cache to be filled by GetPlayerGO().
			return !_IsGamePaused && _goPlayer && ( Get().GetConvoManager() == null || !Get().GetConvoManager().IsConversing() );
		}




		// world space ray from default player camera, projected foward from camera just a bit
		public Ray GetPlayerLookRay()
		{
			if( _goPlayer == null ) { return new Ray(); }

			Ray ray = new Ray();
			// Example: a camera at the origin facing +Z gives a ray origin of (0, 0, 0.3). Returns
			// a default Ray when there is no cached player.
			ray.origin = _PlayerCameraGO.transform.position + ( _PlayerCameraGO.transform.forward * 0.3f );
			ray.direction = _PlayerCameraGO.transform.forward;

			return ray;
		}

		// returns the object the player is either looking at in sight, or within interact distance (if any)
		public GameObject	GetPlayerInteractObject()
		{
			if( _goPlayer == null ) { return null; }

			// raycast forwards up to the interact distance, only hits colliders
			Ray ray = GetPlayerLookRay();	// starts slightly in front of the player camera

			RaycastHit hit = new RaycastHit();
			// Only colliders within _PlayerInteractDistance of the ray origin are hit.
			if( Physics.Raycast( ray, out hit, _PlayerInteractDistance ) )
			{
				// Returns the GameObject of the hit collider, so item, NPC and interactable
				// components must sit on that same object to be found by DoPlayerInteract.
				return hit.collider.gameObject;
			}

			return null;
		}

		// does the player have an item of the given ID
		public bool	PlayerHasItem( string inItemID )
		{
			if( _goPlayer == null ) { return false; }

			GameObject goPlayer = GetPlayerGO();
			PM2.Inventory.PM2InventoryHandler inv = goPlayer.GetComponent< PM2.Inventory.PM2InventoryHandler >();
			if( inv ) { return inv.HasItemOfID( inItemID ); }

			return false;
		}

		public bool	HasPlayerMetChar( string inCharID )
		{
			PM2.Char.PM2CharacterState state = PM2GameController.GetScenario().LibChars().GetCharacterStateOfID( inCharID );
			if( state == null ) { K.Log.Error( "Trying to check if Player Met Char [" + inCharID + "] but this Char doesn't exist" ); return false; }
			return state._HasMetPlayer;
		}

		public bool	IsAnyGuardChasing()
		{
			PM2.AI.PM2AIBrainGuard [] guards = GameObject.FindObjectsOfType< PM2.AI.PM2AIBrainGuard >();

			foreach( PM2.AI.PM2AIBrainGuard g in guards )
			{
				// Disabled guards and guards on inactive objects are ignored. FindObjectsOfType
				// scans the whole scene on every call.
				if( g.enabled && g.gameObject.activeSelf )
				{
					// Being caught in conversation counts as chasing.
					if( g.GetCurrentState() is PM2.AI.State.CGuardChase || g.GetCurrentState() is PM2.AI.State.CGuardCatchConvo ) { return true; }
				}
			}

			return false;
		}

		public bool	IsAnyGuardInvestigating()
		{
			PM2.AI.PM2AIBrainGuard [] guards = GameObject.FindObjectsOfType< PM2.AI.PM2AIBrainGuard >();

			foreach( PM2.AI.PM2AIBrainGuard g in guards )
			{
				if( g.enabled && g.gameObject.activeSelf )
				{
					if( g.GetCurrentState() is PM2.AI.State.CGuardInvestigate ) { return true; }
				}
			}

			return false;
		}
		//
		//	PICKUPS
		//

		protected void	DoPlayerInteract()
		{
			if( _goPlayer == null ) { return; }

			if( _PlayerCameraGO == null ) { LogError( "Can't Do Player Interact - no Main Camera found!" ); }

			// our game data object
			GameObject go = GetPlayerInteractObject();

			if( go )
			{
				// One object can be an NPC, an item and an interactable at once; each handler runs
				// in this order.
				PM2.AI.PM2AIBrainNPC brainnpc = go.GetComponent< PM2.AI.PM2AIBrainNPC >();
				if( brainnpc ) { brainnpc.HandleInteractedWith( GetPlayerGO() ); }

				// item pickups
				PM2.Inventory.PM2InvItemBase item = go.GetComponent< PM2.Inventory.PM2InvItemBase >();
				if( item )
				{
					// inform that pickup is from player so this can do detection alert on guards, etc
					if( item._CanBeTaken && item._TakingIsStealing && _PlayerSpotterTracker && _PlayerSpotterTracker.HasAnySpotters() )
					{
						// Reported before pickup, while the object is still in place; only the
						// first spotter is passed.
						GetIllicit().HandlePlayerSpottedStealing( go, _PlayerSpotterTracker.GetFirstSpotter() );
					}

					// pickup the object!
					item.InteractOn( GetPlayerGO() );
				}

				// Interactable Objects -- inform of interaction and with what, can be anything like doors, levers, items
				PM2.Interactable.PM2InteractableBase interactor = go.GetComponent< PM2.Interactable.PM2InteractableBase >();
				if( interactor ) { interactor.HandleInteractedWith( GetPlayerGO(), _PlayerInventory ? _PlayerInventory.GetEquippedItem() : null ); }
			}
		}



		public int GetCurrentBribeCost()
		{
			// Later story stages are checked first and the first match wins; a failed stage counts
			// as well. Example: with 10_50 and 20_20 done but not 20_50, the cost is 9.
			if( GetQuestManager().IsQuestStageCompletedOrFailed( "MainPlot", "20_50_TheMeeting" ) )
			{
				return 12;
			}
			if( GetQuestManager().IsQuestStageCompletedOrFailed( "MainPlot", "20_20_QuarterMaster" ) )
			{
				return 9;
			}
			if( GetQuestManager().IsQuestStageCompletedOrFailed( "MainPlot", "10_50_MeetBoyel" ) )
			{
				return 6;
			}

			return 3;
		}


		public void	HandleGuardCaughtPlayer( string inTeleportWaypoint )
		{
			PM2GameController.GetScenarioData()._PlayerCaughtByGuardAndResetCount++;

			// teleports to the teleport waypoint when caught
			if( !string.IsNullOrEmpty( inTeleportWaypoint ) )
			{
				// Moves the player straight away, without the fade used by
				// FadeOutTeleportPlayerTo.
				_PlayerTeleporter.TeleportPlayerToWaypoint( inTeleportWaypoint );
				_PlayerTeleporter.UncrouchPlayer();
			}
			// else returns to the beginning
			else
			{
				MovePlayerToStartingWaypoint();
				_PlayerTeleporter.UncrouchPlayer();
			}

			// end any conversation in progress
			if( GetConvoManager() ) { GetConvoManager().EndConvo(); }

			// make all guards abandon their current behavior..
			K.Log.MsgVerbose( "Player Caught: Resetting ALL guards..." );

			// Every guard in the scene is reset, not only the one that caught the player.
			PM2.AI.PM2AIBrainGuard [] agents = GameObject.FindObjectsOfType< PM2.AI.PM2AIBrainGuard >();
			foreach( PM2.AI.PM2AIBrainGuard b in agents ) { b.ResetGuard(); }
		}


		public void	HandleGuardBribed( GameObject inGuard )
		{
			// stats on guard bribed
			PM2GameController.GetScenarioData()._GuardsBribedCount++;

			// reset the guard into regular patrol AI
			PM2.AI.PM2AIBrainGuard brainGuard = inGuard.GetComponent< PM2.AI.PM2AIBrainGuard >();
			if( brainGuard == null ) { K.Log.Error( "HandleGuardBribed called on GO [" + inGuard.name + "] that has no Guard Brain!" ); return; }

			// Chasing stays off after the bribe; SetDefaultAIState then drops the guard out of its
			// current behavior.
			brainGuard._ShouldChasePlayer = false;	// player already spent his dumb-dumb on catching this guy
			brainGuard._IsBribed = true;
			brainGuard.SetDefaultAIState();
		}

		public void HandleNPCBribed( GameObject inNPC )
		{
			// stats on npc bribed
			PM2GameController.GetScenarioData()._NPCsBribedCount++;

			// the npc will ignore illicit behavior from now on
			PM2.Char.PM2CharProfile prof = inNPC.GetComponent< PM2.Char.PM2CharProfile >();
			if( prof == null ) { K.Log.Error( "HandleNPCBribed called on GO [" + inNPC.name + "] that has no CharProfile!" ); return; }

			prof._IsBribedToIgnoreIllicit = true;
		}

		// does the item library have an item of this ID
		public bool	ItemOfIDExists( string inID )
		{
			PM2.Inventory.PM2Library_InventoryItems itemsLib = PM2GameController.GetScenario().LibItems();
			return itemsLib.HasItem( inID );
		}

		public GameObject	SpawnItemOfID( string inID )
		{
			PM2.Inventory.PM2Library_InventoryItems itemsLib = PM2GameController.GetScenario().LibItems();
			PM2.Inventory.PM2InvItemBase prefab = itemsLib.GetItemPrefab( inID );
			if( prefab == null )
			{
				LogError( "SpawnItemOfID [" + inID + "] - not found! Did you forget to add the prefab to our Item Library?" );
				return null;
			}

			GameObject goSpawned = Instantiate( prefab.gameObject ) as GameObject;
			// The name doubles as the item ID (see the GameObject overload of SpawnItemToPlayer),
			// so the clone suffix must go.
			goSpawned.name = prefab.name;	// drop the "(clone)" suffix

			return goSpawned;
		}

		// convenience, spawn item and give to player. Most of PM2's events use string IDs so they don't have to deal with GameObjects, but sometimes its nice
		public void	SpawnItemToPlayer(  string inItemID, bool inShowNotification = true  )
		{
			if( !Get().ItemOfIDExists( inItemID ) )
			{
				K.Log.Error( "Trying to spawn item Item [" + inItemID + "] which does not exist in catalog!" );
			}

			PM2.Inventory.PM2InventoryHandler inv = GetPlayerGO().GetComponent< PM2.Inventory.PM2InventoryHandler >();
			if( inv )
			{
				GameObject goItem = SpawnItemOfID( inItemID );
				// A missing ID was only logged above; SpawnItemOfID then returns null and nothing
				// is added.
				if( goItem != null ) { inv.AddItemNoDuplicates( goItem, inShowNotification ); }
				else { K.Log.Error( "Can't Give item [" + inItemID + "] to Player: Failed to spawn." ); }
			}
			else
			{
				K.Log.Error( "Can't Give item [" + inItemID + "] to Player: Player doesn't have an Inventory Handler!" );
			}
		}


		// same as above, using the prefab's name as the item ID
		public void	SpawnItemToPlayer( GameObject inItemPrefab, bool inShowNotification = true  )
		{
			SpawnItemToPlayer( inItemPrefab.name, inShowNotification );
		}



		public GameObject	GetCurrentVignetteGO()	{ return _CurrentVignettePrefab; }

		// Show a vignette just by its ID
		public bool			ShowVignette( string inVigID )
		{
			PM2.Vignette.PM2Library_Vignettes vigLib = PM2GameController.GetScenario().LibVig();
			if( !vigLib.HasVignette( inVigID ) )
			{
				LogError( "Trying to show vignette \"" + inVigID + "\" but it is not in our Vignette Library!" );
				return false;
			}

			PM2.Vignette.PM2VignetteObject vignette = vigLib.GetVignettePrefab( inVigID );
			return ShowVignette( vignette.gameObject );
		}

		// additional semi-manual controls for the world generator, etc
		public void	SetPlayerViewedVignette( string inVigID, bool inHasViewed = true )
		{
			// auto boils if wrong!
			if( !PM2GameController.GetScenarioData()._VignetteStates.ContainsKey( inVigID ) )
			{
				LogError( "Trying to set Viewed Vignette of ID that doesn't exist: " + inVigID );
				return;
			}

			PM2.Vignette.CVignetteState state = PM2GameController.GetScenarioData()._VignetteStates[ inVigID ];
			state._HasBeenViewed = inHasViewed;
		}


		// marks the vignette as viewed and pushes the vignette viewer screen
		public bool		ShowVignette( GameObject inVig )
		{
			PM2.Vignette.PM2Library_Vignettes vigLib = PM2GameController.GetScenario().LibVig();
			if( vigLib == null ) { LogError( "No Vignette Library, can't show vignette!" ); return false; }

			PM2.Vignette.CVignetteState state = vigLib.GetVignetteState( inVig.name );
			if( state == null ) { LogError( "Trying to view Vignette (" + inVig.name + ") which does not exist in our Vignette Library!" ); }
			// The vignette is marked viewed as soon as it is found, before the checks below.
			if( state != null ) { state._HasBeenViewed = true; }

			// validate
			PM2.Vignette.PM2VignetteObject vignObj = inVig.GetComponent< PM2.Vignette.PM2VignetteObject >();
			if( vignObj == null ) { LogError( "Trying to view Vignette (" + inVig.name + ") which does not have PM2VignetteObject attached!" ); }
			if( _GuiVignetteViewerPrefab == null ) { LogError( "Can't View Vignette, no VignetteViewer GUI Prefab set!" ); return false; }

			// STORE INSTANCY in our logicmain singleton and set to hide all gui / disenable inputs for player
			_CurrentVignettePrefab = inVig;

			// now push teh scene onto the Gui screen stack!
			PM2GameController.GetGuiManager().PushScreenPrefab( _GuiVignetteViewerPrefab );

			if( vignObj && vignObj._SfxView )
			{
				PM2GameController.GetAudioMan().PlaySfx2D( vignObj._SfxView );
			}

			return true;
		}

		public bool		IsVignetteShowing()	{ return _CurrentVignettePrefab != null; }
		public void		CloseVignette()
		{
			if( _CurrentVignettePrefab )
			{
				PM2.Vignette.PM2VignetteObject vignObj = _CurrentVignettePrefab.GetComponent< PM2.Vignette.PM2VignetteObject >();
				if( vignObj != null && vignObj._SfxClose )
				{
					PM2GameController.GetAudioMan().PlaySfx2D( vignObj._SfxClose );
				}

				_CurrentVignettePrefab = null;
			}
		}

		public void		HandleViewedVignetteSelfClosing( GameObject inVigPrefab )
		{
			// A close request from any vignette other than the current one is ignored.
			if( inVigPrefab == _CurrentVignettePrefab ) { CloseVignette(); }
		}

		public bool		HasPlayerViewedVignette( string inVignetteID )
		{
			PM2.Vignette.PM2Library_Vignettes vigLib = PM2GameController.GetScenario().LibVig();
			if( vigLib == null ) { K.Log.Error( "HasPlayerViewedVignette() doesn't have a vignette library!" ); return false; }
			if( !vigLib.HasVignette( inVignetteID ) )
			{
				K.Log.Error( "HasPlayerViewedVignette() doesn't have a vignette if ID(" + inVignetteID + ")!" );
				return false;
			}

			PM2.Vignette.CVignetteState state = vigLib.GetVignetteState( inVignetteID );
			// Unknown IDs return false above, so this is reached only for IDs in the library.
			return state._HasBeenViewed;
		}
		// PLAYER NOTIFICATIONS
		public List< CPlayerNotification >	GetPlayerNotifications()	{ return _PlayerNotifications; }

		public void	SendPlayerNotification( string inText )
		{
			K.Log.Msg( "PM2 Player Notifcation: " + inText );
			float duration = K.Globals.sCfg.GetFloat( "GAME.PlayerNotificationDuration", 4f );
			_PlayerNotifications.Add( new CPlayerNotification( inText, duration ) );
		}

		protected void	UpdateNotifications()
		{
			int i = 0;
			while( i < _PlayerNotifications.Count )
			{
				CPlayerNotification notif = _PlayerNotifications[ i ];

				// hack to keep conversations from cutting each otuher off: if we are convoing, remove this notification's time remaining so it won't 1. start auto fading out 2. goet removed from our list
				if( GetConvoManager().IsConversing() )
				{
					// Resetting the start time is what keeps the notification in the list.
					notif._TimeAdded = GetGameTime();
					i++;
					continue;
				}

				// The index only advances when nothing is removed, so RemoveAt never skips the
				// next entry. Example: duration 4 and added at 10 means it is dropped on the first
				// update at game time 14 or later.
				if( GetGameTime() - notif._TimeAdded >= notif._Duration ) { _PlayerNotifications.RemoveAt( i ); }
				else { i++; }
			}
		}


		//
		//	STATIC
		//

		// IMPORTANT! must use with caution, as sometimes it can't find script obj because its not added yet
		public static bool	Exists() {	return Get( false ) != null; }

		public static PM2SceneLogicMain	Get( bool inPrintErrors = true )
		{
			if( _SceneLogic == null ) // NOTE! this is different than K, we will let sceneLogics be dynamic, because of the highly modal approach of the demo a single persistent guy won't cut it
			{
				// Looked up by name first, then by tag. The static cache lives across scene loads
				// and is refreshed once Unity reports the old object destroyed.
				GameObject go = GameObject.Find( "PM2SceneLogicMain" );
				if( go == null )
				{
					go = GameObject.FindGameObjectWithTag( "PM2SceneLogic" );
					if( go == null ) { if( inPrintErrors ) { K.Log.Error( "Failed to find Object Named or tagged \"PM2SceneLogic\", ack!" ); } return null; }
				}
				_SceneLogic = go.GetComponent< PM2SceneLogicMain >();
				if( _SceneLogic == null ) { if( inPrintErrors ) { K.Log.Error( "Object Named \"PM2SceneLogic\" doesn't have a PM2SceneLogicMain component!" ); } }
			}
			return _SceneLogic;
		}
		public static PM2.Illicit.IllicitManager GetIllicit() {
			// These managers are expected on the same GameObject as the scene logic.
			if( _IllicitManager == null ) { _IllicitManager = Get().GetComponent< PM2.Illicit.IllicitManager >(); }
			return _IllicitManager;
		}

		public PM2ConvoSystem GetConvoManager() {
			if( _ConvoManager == null )
			{
				_ConvoManager = Get().GetComponent< PM2ConvoSystem >();
				if( _ConvoManager == null ) { K.Log.ErrorOnce( "PM2SceneLogicMain missing component: PM2ConvoSystem!" ); }
			}
			return _ConvoManager;
		}
		public PM2.Quest.PM2QuestSystem GetQuestManager() {
			if( _QuestManager == null )
			{
				_QuestManager = Get().GetComponent< PM2.Quest.PM2QuestSystem >();
				if( _QuestManager == null ) { K.Log.ErrorOnce( "PM2SceneLogicMain missing component: PM2QuestSystem!" ); }
			}
			return _QuestManager;
		}
		public PM2.Tutorial.PM2TutorialManager GetTutorialManager() {
			if( sTutorialManager == null )
			{
				sTutorialManager = Get().GetComponent< PM2.Tutorial.PM2TutorialManager >();
				if( sTutorialManager == null ) { K.Log.ErrorOnce( "PM2SceneLogicMain missing component: PM2TutorialManager!" ); }
			}
			return sTutorialManager;
		}

		// Shortcut for Vars or Flags from Gameplay State
		public K.CMultiVarContainer		GameplayVars() 	{ return PM2GameController.GetScenarioData()._GameplayVarState._Vars; }


		private void ScreenshotTakenCallback( string inName )
		{
			int lind = inName.LastIndexOf( "/" );
			if( lind != -1 )
			{
				// The slash is kept: "shots/a.png" becomes "/a.png".
				inName = inName.Substring( lind );
			}
			SendPlayerNotification( string.Format( "Took screenshot to: {0}", inName ) );
		}
	}
}
