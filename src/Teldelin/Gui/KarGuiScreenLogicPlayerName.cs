/*
 * Collects the player's first and last name from two text boxes and stores them as gameplay
 * variables when the sign button is clicked. HandlePushedOnStack looks up the controls by child
 * name and wires the click, so HandleSign depends on that lookup having run first. HandleSign
 * writes the names, a combined full name and a ticket flag into the scenario's variable state,
 * optionally marks a vignette as viewed, and then pops this screen off the GUI stack.
 */
using UnityEngine;
using PM2;
using K;
using K.Gui;

namespace Teldelin.Gui
{
	////////////////////////////////////////////////////////////
	//
	// GUI LOGIC
	//

	public class KarGuiScreenLogicPlayerName : KGuiScreenLogic
	{
		////////////////////////////////////////////////////////////
		// DATA MEMBERS

		private dfButton _btnSign = null;
		private dfTextbox _lblFirstName = null;
		private dfTextbox _lblLastName = null;
		/// <summary>
		/// Optional vignette object; when assigned, its GameObject name is reported to the scene
		/// logic as viewed once the name is signed.
		/// </summary>
		public GameObject _VignetteToSetViewed = null;

		//------------------------------------------------------------
		// HandlePushedOnStack
		//------------------------------------------------------------
		public override void HandlePushedOnStack()
		{
			base.HandlePushedOnStack();

			_btnSign = Unity.FindGameObjectChildRecursive(gameObject,"btnSign").GetComponent<dfButton>();
			_lblFirstName = Unity.FindGameObjectChildRecursive(gameObject,"txtboxFirstName").GetComponent<dfTextbox>();
			_lblLastName = Unity.FindGameObjectChildRecursive(gameObject,"txtboxLastName").GetComponent<dfTextbox>();

			_btnSign.Click += HandleSign;
		}


		//------------------------------------------------------------
		// HandleSign
		//------------------------------------------------------------
		public void HandleSign(dfControl control, dfMouseEventArgs mouseEvent)
		{
			string firstName = _lblFirstName.Text;
			string lastName = _lblLastName.Text;

			PM2GameController.GetScenarioData()._GameplayVarState._Vars.SetStr("Player.FirstName", firstName);
			PM2GameController.GetScenarioData()._GameplayVarState._Vars.SetStr("Player.LastName", lastName);
			// Full name is first and last name joined by one space, e.g. "Anna" and "Kern" give
			// "Anna Kern"; an empty last name leaves a trailing space.
			PM2GameController.GetScenarioData()._GameplayVarState._Vars.SetStr("Player.FullName", firstName + " " + lastName);
			// Signing sets this level flag to true whatever names were entered.
			PM2GameController.GetScenarioData()._GameplayVarState._Vars.SetBool("Level.EngyS.PickedUpTicket", true);

			// Unity object truthiness: a null or destroyed object skips the vignette update.
			if( _VignetteToSetViewed ) {
				PM2SceneLogicMain.Get().SetPlayerViewedVignette( _VignetteToSetViewed.name, true );
			}

			// Popping comes last, after every variable has been written.
			PM2GameController.GetGuiManager().PopScreen(this);
		}

		//------------------------------------------------------------
		// HandlePoppedOffStack
		//------------------------------------------------------------
		public override void HandlePoppedOffStack()
		{
			base.HandlePoppedOffStack();
		}
	}

} //end of Gui namespace
