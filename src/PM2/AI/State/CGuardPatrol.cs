using UnityEngine;
using System.Collections.Generic;
using LitJson;

using PolyMapTile = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.KeyValuePair<int, int> >;

namespace PM2.AI.State
{
	//
	// STATE: PATROL
	//
	
	public class CGuardPatrol : CGuardStateBase
	{
		protected AI.PM2AINode _PatrolNextNode;
		protected float _PatrolWaitUntil;
		
		public override void OnStart()
		{
			base.OnStart();
			// Applies patrol speeds. Chase sets its own speeds when it starts, so each state
			// overwrites the speeds rather than restoring them.
			if (_myBrainGuard._myCharWalker )
			{
				_myBrainGuard._myCharWalker._Speed = _myBrainGuard._PatrolSpeed;
				_myBrainGuard._myCharWalker._AngularSpeed = _myBrainGuard._PatrolAngularSpeed;
			}

			if (_myBrain.GetMyAnimator())
			{
				_myBrain.GetMyAnimator().SetBool("IsRunning", false);
			}
		}
		

		public override void OnUpdate()
		{
			base.OnUpdate();
		
			// Handle switching to Chase
			if( ShouldChasePlayer() )
			{
				if( IsSeeingPlayerEnoughToChase() )
				{
					_myBrainGuard.ChangeState(new CGuardChase());
					return;
				}
				// Only hear if can't see to prevent double-checking
				else if( _myBrainGuard._myPlayerListener
					&& _myBrainGuard._myPlayerListener.CanHearPlayer() )
				{
					_myBrainGuard.ChangeState(new CGuardInvestigate(PM2SceneLogicMain.GetPlayerGO().transform.position));
					return;
				}
			}
			
			// Default patrol behavior
		
			// Invalid start node does default onmi-watchman behavior
			if( _myBrainGuard._PatrolStartNode == null )
			{
				return;
			}
			
			// Set first patrol target
			if( _PatrolNextNode == null )
			{
				// Start doing patrol!
				_PatrolWaitUntil = -1;
				_PatrolNextNode = _myBrainGuard._PatrolStartNode.GetComponent< PM2AINode >();
				if( _PatrolNextNode == null )
				{
					K.Log.Error( "AIStateGuard: NULL patrol start node!" );
					return;
				}
			}
			
			// Handle current node
			if( _PatrolWaitUntil != 0 )
			{
				// Handle waiting at cur point
				if( PM2SceneLogicMain.Get().GetGameTime() >= _PatrolWaitUntil )
				{
					// Move to next node!
					_PatrolWaitUntil = 0;
					_myBrainGuard._myCharWalker.SetDestination( _PatrolNextNode.transform.position );
				}
			}
			else if( _myBrainGuard._myCharWalker.HasReachedDestination() )
			{
				// Handle not waiting at cur point
				
				// Arrived at end node, wait here through timer
				if( _PatrolNextNode._WaitTimeMax > 0 )
				{
					// Wait
					_PatrolWaitUntil = PM2SceneLogicMain.Get().GetGameTime()
							+ Random.Range(
									_PatrolNextNode._WaitTimeMin,
									_PatrolNextNode._WaitTimeMax );
					_myBrainGuard._myCharWalker.SetDesiredFacingDir( _PatrolNextNode.transform.forward );
				}
				else
				{
					// Just keep moving
					_PatrolWaitUntil = PM2SceneLogicMain.Get().GetGameTime(); // Cheesy hack to get the logic below moving a-s-a-p
				}
					
				// (Re-)Create path for next node
				PM2AINode nextNodeAINode = (_PatrolNextNode._NextNode != null) ? _PatrolNextNode._NextNode.GetComponent< PM2AINode >():null;
				// A missing next node leaves _PatrolNextNode on the node just reached.
				if( nextNodeAINode == null )
				{
					K.Log.Error( "AIRoute: Node " + _PatrolNextNode.gameObject.name + " has NULL next node, or next node doesn't have AINode script!" );
					return;
				}
				else
				{
					// From here _PatrolNextNode is the next target. The wait above used the node
					// just reached.
					_PatrolNextNode = nextNodeAINode;
				}
			}
		}
		

		public override void OnEnding()
		{
			base.OnEnding();
			_myBrainGuard._myCharWalker.StopAndResetDestination();
		}
	}
}
