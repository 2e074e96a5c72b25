/*
 * Main menu: fills in the version label, hides the Steam warning, opens curtains and fades in,
 * toggles demo-only elements, and handles start, load, exit and buy clicks. HandlePushedOnStack
 * finds the controls by name and, when a duration is zero or negative, disables the curtains or
 * fader at once; UpdateGuiScreen otherwise slides the curtains apart and lowers the fader's
 * opacity each update. Start and Load first call VerifySteamReady, which can reveal the Steam
 * warning label and block the action.
 */
using Steamworks;
using UnityEngine;
using K;
using K.Gui;
using PM2;

namespace Teldelin.Gui
{
	////////////////////////////////////////////////////////////
	//
	// GUI LOGIC
	//

	public class KarGuiScreenMainMenu : KGuiScreenLogic
	{
		/// <summary>
		/// Warning object found by global name; hidden on push and shown when Steam is required but
		/// not ready.
		/// </summary>
		private GameObject _lblConnectToSteam = null;

		public GameObject _LoadScreenPrefab = null;

		private dfControl _CourtainLeft = null;
		private dfControl _CourtainRight = null;
		private dfControl _Fader = null;

		public float _DecourtainTime = 3.0f;
		public float _FadeInTime = 3.0f;

		//------------------------------------------------------------
		// HandlePushedOnStack
		//------------------------------------------------------------
		public override void HandlePushedOnStack()
		{
			base.HandlePushedOnStack();

			//////////
			// version info
			dfLabel ver = Unity.GetThisOrChildComponentRecursive<dfLabel>( gameObject, "_lblVersion" );
			if( ver ) {
				// Suffix " [S]" marks builds that require Steam, " [ ]" the others.
				ver.Text = "Game v" + PM2GameController.Get()._GameVersions + ( PM2GameController.Get()._RequireSteam ? " [S]" : " [ ]" );
				// The scenario line is added only when a scenario prefab with a PM2Scenario
				// component is set.
				PM2Scenario pm2scn = PM2GameController.Get()._ScenarioPrefab ? PM2GameController.Get()._ScenarioPrefab.GetComponent<PM2Scenario>() : null;
				if( pm2scn ) {
					ver.Text += "\nScenario " + pm2scn._ScenarioShortName + " v" + pm2scn._ScenarioVersion;
				}
			}

			//////////
			// buttons
			dfButton btn = Unity.GetThisOrChildComponentRecursive<dfButton>( gameObject, "btnLoad" );
			if( btn ) {
				btn.Click += OnLoadClick;
			}
			_lblConnectToSteam = GameObject.Find( "lblConnectToSteam" );
			if( _lblConnectToSteam ) { _lblConnectToSteam.SetActive(false); }
			
			//////////
			// curtains
			_CourtainLeft = Unity.GetThisOrChildComponentRecursive<dfControl>( gameObject, "courtain_left" );
			_CourtainRight = Unity.GetThisOrChildComponentRecursive<dfControl>( gameObject, "courtain_right" );
			_Fader = Unity.GetThisOrChildComponentRecursive<dfControl>( gameObject, "fade" );

			// A non-positive duration removes the curtains instead of animating them.
			if( _CourtainLeft && _CourtainRight && _DecourtainTime <= 0.0f ) { _CourtainLeft.gameObject.SetActive( false ); _CourtainRight.gameObject.SetActive( false ); }
			if( _Fader && _FadeInTime <= 0.0f )  { _Fader.gameObject.SetActive( false ); }

			//////////
			// DEMO MODE
			bool demobuild = PM2GameController.Get().IsDemoBuild();
			
			// show demo logo
			GameObject _lbldemo = Unity.FindGameObjectChildRecursive(gameObject,"_lblDemo");
			if( _lbldemo ) {	
				// Demo elements are shown in demo builds and hidden otherwise.
				_lbldemo.gameObject.SetActive( demobuild );
			}

			// show demo info block
			GameObject _demoInfo = Unity.FindGameObjectChildRecursive(gameObject,"_DemoInfo");
			if( _demoInfo ) {
				_demoInfo.gameObject.SetActive( demobuild );
			}

			// set buy-url in info block
			if( demobuild ) {
				// Looked up by global object name, not under this screen.
				dfLabel lbl = Unity.FindObjectComponent<dfLabel>( "_lblDemoURL" );
				if( lbl ) {
					lbl.Text = PM2GameController.Get()._DemoBuyURL;
				}
				dfButton btnAch = Unity.FindObjectComponent<dfButton>( "btnAchievements" );
				if( btnAch ) {
					// The achievements button is disabled in demo builds.
					btnAch.IsInteractive = false;
					btnAch.IsEnabled = false;
				}
			}
		}

		////////////////////////////////////////////////////////////
		// Input handling
		public override void UpdateGuiScreen() { // input polling, only in update()!
			base.UpdateGuiScreen();

		// open courtains?
			if( _CourtainLeft && _CourtainRight && _DecourtainTime > 0.0f) {
				// Each curtain moves 1000 units per _DecourtainTime seconds; with 3 s and a 0.016
				// s frame that is about 5.3 units per frame.
				Vector3 pos = _CourtainLeft.RelativePosition; pos.x -= Time.deltaTime * ( 1000.0f / _DecourtainTime  );
				_CourtainLeft.RelativePosition = pos;
				pos = _CourtainRight.RelativePosition; pos.x += Time.deltaTime * ( 1000.0f / _DecourtainTime  );
				_CourtainRight.RelativePosition = pos;
			}
		// fade
			if( _Fader && _FadeInTime > 0.0f ) {
				// Opacity drops by 1/_FadeInTime per second, so with 3 s it goes from 1 to 0 in
				// three seconds.
				_Fader.Opacity -= ( 1.0f / _FadeInTime ) * Time.deltaTime;
			}
		}

		//---------------------------------------
		// STEAM: ADDITIONAL CHECKS
		//
		public bool VerifySteamReady() {

			// Checked only for Steam-required, non-demo builds outside the editor when a
			// particular file is absent beside the executable; any of those conditions failing
			// skips the check.
			if( PM2GameController.Get()._RequireSteam && !PM2GameController.Get().IsDemoBuild() && !Application.isEditor &&
				!IO.FileExists( Unity.GetExecutablePath() + "nie.para" ) ) {

				// Both an initialized Steam manager and a running Steam client are required.
				if( !SteamManager.Initialized || !SteamAPI.IsSteamRunning() ) {
					if( _lblConnectToSteam ) { _lblConnectToSteam.SetActive(true); }
					return false;
				}
			}

			return true;
		}

		//---------------------------------------
		// BUTTON HANDLING
		//------------------------------------------------------------
		// Quickstart
		public void OnStartClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			if( !VerifySteamReady() ) { return; }

			// Every screen is popped before the scenario starts.
			PM2GameController.GetGuiManager().PopAll(false);
			PM2GameController.Get().StartScenario( false, true );
		}
		//------------------------------------------------------------
		// Load game
		public void OnLoadClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			if( !VerifySteamReady() ) { return; }

			// Without a load screen prefab the click does nothing beyond the Steam check.
			if( _LoadScreenPrefab ) {
				PM2GameController.GetGuiManager().PushScreenPrefab( _LoadScreenPrefab );
			}
		}
		//------------------------------------------------------------
		// Exit
		public void OnExitClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			PM2GameController.QuitToDesktop();
		}


		//////
		// DEMO MENU CALLS
		public void OnBuyFullGameClick(dfControl control, dfMouseEventArgs mouseEvent) {
			Log.Msg( "DEMO main menu opening buy website..." );
			Application.OpenURL( PM2GameController.Get()._DemoBuyURL );
			// The game quits right after opening the purchase page.
			Application.Quit();
		}
	}

} //end of Gui namespace
