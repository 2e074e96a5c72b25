/*
 * Keeps an NPC in its talking pose. It sets the "IsConversing" animator flag on start and clears
 * it on end, and turns the walker to face the conversation target.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

using PolyMapTile = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.KeyValuePair<int, int> >;

namespace PM2.AI.State
{
	//
	// STATE: CONVERSING
	//
	
	public class CNPCConversing : CStateBase
	{
		protected GameObject _goConvoTarget;
		
		protected PM2.Char.PM2CharWalker _myCharWalker;
		
		public CNPCConversing()
		{
		}


		public CNPCConversing( GameObject inConvoTarget )
		{
			_goConvoTarget = inConvoTarget;
		}
		
		public override void OnStart()
		{
			base.OnStart();

			if (_myBrain.GetMyAnimator())
			{
				_myBrain.GetMyAnimator().SetBool("IsConversing", true);
			}

			_myCharWalker = _myBrain.GetComponent<PM2.Char.PM2CharWalker>();
			if( _myCharWalker != null && _goConvoTarget != null )
			{
				_myCharWalker.SetDesiredFacingDirLookAt( _goConvoTarget.transform.position );
			}
		}
		
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			if( _myCharWalker != null && _goConvoTarget != null )
			{
				// Re-aimed on every update because the target can move during the conversation.
				_myCharWalker.SetDesiredFacingDirLookAt( _goConvoTarget.transform.position );
			}
		}
		
		public override void OnEnding()
		{
			base.OnEnding();
			// Dropped so the ended state keeps no reference to the target.
			_goConvoTarget = null;

			if (_myBrain.GetMyAnimator())
			{
				_myBrain.GetMyAnimator().SetBool("IsConversing", false);
			}
		}
		
	}
}
