/*
 * Lists saved games in a listbox and lets the player load, erase or, when allowed, create saves.
 * HandlePushedOnStack finds the controls, hides the action buttons, wires their clicks and fills
 * the list from the save helper; selection changes show or hide Load and Erase. Loading is
 * deferred: LoadSelected only sets _WantsToLoadSelected, the next Update performs the load, and
 * UpdateGuiScreen ignores input meanwhile. The helper's cached list is cleared when the screen is
 * popped, destroyed or returns to the stack top, and before each refresh after a save.
 */
using System.Collections.Generic;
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

	public class KarGuiScreenLogicSaveLoad : KGuiScreenLogic
	{
		protected dfListbox _SaveListbox = null;
		protected dfButton _btnErase = null;
		protected dfButton _btnSave = null;
		protected dfButton _btnLoad = null;
		/// <summary>
		/// Set by LoadSelected and consumed by Update, so each request leads to at most one load.
		/// </summary>
		protected bool _WantsToLoadSelected = false;
		/// <summary>
		/// Negative means the input delay has not started; otherwise it is the realtime from which
		/// key input is accepted.
		/// </summary>
		protected float _InitialInputWaitTillTime = -1.0f;

		//------------------------------------------------------------
		// HandlePushedOnStack
		//------------------------------------------------------------
		public override void HandlePushedOnStack()
		{
			base.HandlePushedOnStack();

			_SaveListbox = Unity.FindGameObjectChildRecursive(gameObject,"SaveGameListbox").GetComponent<dfListbox>();
			_btnSave = Unity.FindGameObjectChildRecursive(gameObject,"btnSave").GetComponent<dfButton>();
			_btnLoad = Unity.FindGameObjectChildRecursive(gameObject,"btnLoad").GetComponent<dfButton>();
			_btnErase = Unity.FindGameObjectChildRecursive(gameObject,"btnErase").GetComponent<dfButton>();

			_btnSave.Hide();
			// Save is offered only when a scenario is loaded and the config allows saving
			// anywhere.
			if( PM2GameController.Get().IsScenarioLoaded() && Globals.sCfg.GetBool( "GAME.SaveAnywhere", false ) ) { 
				_btnSave.Show();
			}
			_btnErase.Hide();
			// Load and Erase are shown only when a selection change reports a valid index.
			_btnLoad.Hide();

			_btnErase.Click += EraseSelected;
			_btnSave.Click += SaveNew;
			_btnLoad.Click += LoadSelected;
			_SaveListbox.SelectedIndexChanged += HandleSelectedIndexChanged;

			RefreshSaveList();
		}
		//------------------------------------------------------------
		// HandlePoppedOffStack
		//------------------------------------------------------------
		public override void HandlePoppedOffStack()
		{
			base.HandlePoppedOffStack();
			
			PM2GameController.Get()._SaveGame.ClearSaveList();
		}
		/// <summary>
		/// Clears the cached list only while a game controller still exists.
		/// </summary>
		public void OnDestroy() {
			if( PM2GameController.Exists() ) {
				PM2GameController.Get()._SaveGame.ClearSaveList();
			}
		}

		public override void Update()
		{
			base.Update();

			
//////////
// HANDLE DELAYED MENU-REQUESTS

			// LOAD REQUESTED?
			if( _WantsToLoadSelected ) {
				// Cleared before loading so the request is handled once.
				_WantsToLoadSelected = false;

				int i = _SaveListbox.SelectedIndex;
				// Without a selection (index -1) the request is dropped.
				if( i > -1 ) {
					PM2GameController.Get()._SaveGame.LoadSaveAt( i );
				}
				return;
			}
		}

		

		////////////////////////////////////////////////////////////
		// INPUT HANDLING

		public override void UpdateGuiScreen() { // input polling, only in update()!

			// If player wants to select We don't want inputs to be passed to underlying screens,
			// so do nothing else here after that
			if( _WantsToLoadSelected ) {
				// While a load is pending, no key is processed.
				return;
			}

			// Give user some time to release keys
			if( _InitialInputWaitTillTime < 0.0f ) {
				// The first poll after a push only starts a 0.5 s realtime delay; e.g. at 10.0 s
				// input is accepted from 10.5 s. Realtime keeps counting even when the time scale
				// is zero.
				_InitialInputWaitTillTime = Time.realtimeSinceStartup + 0.5f; // 0.5 s pause time
				return;
			} else if( Time.realtimeSinceStartup < _InitialInputWaitTillTime  ) {
				return;
			}

			// controller assistance: always qiut with Escape or AButton
			if( !Globals.sCfg.GetBool( "GUI.EnableJoystick", true ) ) {
				// With joystick support disabled in config, Cancel and Interact are not polled
				// here.
				return;
			}
			// Cancel closes the screen on key release.
			if( cInput.GetKeyUp( "Cancel" ) ) { PopSelf(); }

			// hit <RETURN> ?
			if( cInput.GetKeyDown( "Interact" ) && 
				!Input.GetMouseButtonDown(0) &&
				!Input.GetMouseButtonDown(1) &&
				!Input.GetMouseButtonDown(2) &&
				!Input.GetMouseButtonDown(3) &&
				!Input.GetMouseButtonDown(4) ) {
					// Interact requests a load only when no mouse button went down this frame, so
					// a click is not also taken as Interact.
					LoadSelected( null, null );
			}		
		}
		////////////////////////////////////////////////////////////
		// GUI CONTROL EVENTS

		//------------------------------------------------------------
		// HandleSelectedIndexChanged
		//------------------------------------------------------------
		private void HandleSelectedIndexChanged(dfControl control, int value)
		{
			int i = _SaveListbox.SelectedIndex;
			if( i > -1 ) {
				_btnErase.Show();
				_btnLoad.Show();
			} else {
				_btnErase.Hide();
				_btnLoad.Hide();
			}
		}

		//////////
		public override void HandleReturningToStackTop() { // GuiManager calls that: when a Dialog is popped from stack
			base.HandleReturningToStackTop();

			PM2GameController.Get()._SaveGame.ClearSaveList();
			// Clears the cache and rebuilds so the list matches the save helper's current state.
			RefreshSaveList();
		}
		

		//////////
		protected void RefreshSaveList() {
			// Emptying the items and selection first drops captions from the previous list.
			_SaveListbox.Items = new string[0];
			_SaveListbox.SelectedIndex = -1;

			List<CSaveGameHelper.CSaveInfo> list = PM2GameController.Get()._SaveGame.GetSaveList();
			foreach( CSaveGameHelper.CSaveInfo savei in list ) {
				_SaveListbox.AddItem( savei._Caption );
			}

			if( _SaveListbox.Items.Length > 0 ) { 
				// Selects the first save so Load and Erase can act at once; an empty list leaves
				// index -1.
				_SaveListbox.SelectedIndex = 0; 
			}
		}
		//////////
		// Methods
		public void LoadSelected(dfControl control, dfMouseEventArgs mouseEvent)
		{
			_WantsToLoadSelected = true;
		}

		//////////
		public void EraseSelected(dfControl control, dfMouseEventArgs mouseEvent)
		{
			int i = _SaveListbox.SelectedIndex;
			if( i > -1 ) {
				// Listbox index i matches position i in GetSaveList because captions were added in
				// list order.
				PM2GameController.Get()._SaveGame.DeleteSaveAt( i );

				RefreshSaveList();
			}
		}
		
		//////////
		public void SaveNew(dfControl control, dfMouseEventArgs mouseEvent)
		{
			// After saving, the cache is cleared so RefreshSaveList fetches the list again.
			PM2GameController.Get().SaveGame();
			PM2GameController.Get()._SaveGame.ClearSaveList();
			RefreshSaveList();
		}
	}

} //end of Gui namespace
