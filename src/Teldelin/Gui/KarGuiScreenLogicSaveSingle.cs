/*
 * Confirmation dialog for a single save: Yes hides the Yes and No buttons and starts a save, and
 * the save helper's events then report progress and completion in the labels. HandlePushedOnStack
 * subscribes to the helper's OnProgress and OnSaveGameFinished events and HandlePoppedOffStack
 * removes the same handlers, so they are attached only while the screen is on the stack. Close
 * stays hidden until the save finishes.
 */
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

	public class KarGuiScreenLogicSaveSingle : KGuiScreenLogic
	{
		private dfLabel _ProgressLabel = null;
		private dfLabel _SaveNameLabel = null;
		private dfButton _btnYes = null;
		private dfButton _btnNo = null;
		private dfButton _btnClose = null;

		//------------------------------------------------------------
		// HandlePushedOnStack
		//------------------------------------------------------------
		public override void HandlePushedOnStack()
		{
			base.HandlePushedOnStack();

			_btnYes = Unity.FindGameObjectChildRecursive(gameObject,"btnYes").GetComponent<dfButton>();
			_btnNo = Unity.FindGameObjectChildRecursive(gameObject,"btnNo").GetComponent<dfButton>();
			_btnClose = Unity.FindGameObjectChildRecursive(gameObject,"btnClose").GetComponent<dfButton>();
			_ProgressLabel = Unity.FindGameObjectChildRecursive(gameObject,"lblProgress").GetComponent<dfLabel>();
			_SaveNameLabel = Unity.FindGameObjectChildRecursive(gameObject,"lblSaveName").GetComponent<dfLabel>();
			if( _SaveNameLabel == null ) {
				Log.Error( "failed to find SaveName Label!" );
			}

			_btnClose.Hide();
			_btnYes.Click += SaveNew;

			PM2GameController.Get()._SaveGame.OnProgress += HandleLevelSerializerProgress;
			PM2GameController.Get()._SaveGame.OnSaveGameFinished += HandleSaveDone;
		}
		//------------------------------------------------------------
		// HandlePoppedOffStack
		//------------------------------------------------------------
		public override void HandlePoppedOffStack()
		{
			base.HandlePoppedOffStack();
			
			PM2GameController.Get()._SaveGame.OnProgress -= HandleLevelSerializerProgress;
			PM2GameController.Get()._SaveGame.OnSaveGameFinished -= HandleSaveDone;
		}

		//////////
		public void SaveNew(dfControl control, dfMouseEventArgs mouseEvent)
		{
			_btnYes.Hide();
			_btnNo.Hide();
			PM2GameController.Get().SaveGame();
		}
		
		////////////////////////////////////////////////////////////
		// SAVE EVENTS

		private void HandleSaveDone() {
			// On finish, Close appears together with the caption of the save just written.
			_btnClose.Show();
			_ProgressLabel.Text = Lang.GetStr( "GUI", "GameSaved" );
			_SaveNameLabel.Text = PM2GameController.Get()._SaveGame._LastSaveCaption;

			// A non-empty error text replaces the success message; the caption is still shown.
			if( !string.IsNullOrEmpty( PM2GameController.Get()._SaveGame._LastSaveError ) ) {
				_ProgressLabel.Text = Lang.GetStr( "GUI", "GameSaveError" );
			}

			// Button visibility changed, so joystick support is refreshed for the new set.
			RefreshJoystickSupport();
		}
		private void HandleLevelSerializerProgress( string section, float complete ) {
			// Progress events are ignored if the label is missing.
			if( _ProgressLabel ) { 
				string str = Lang.GetStr( "GUI", "SavingGame" );
				// complete is a 0..1 fraction shown as a percent, e.g. section "Objects" at 0.4567
				// gives " Objects = 45.67%".
				_ProgressLabel.Text = str + string.Format( " {0} = {1:0.00%}", section, complete );
			}
		}
	}


} //end of Gui namespace
