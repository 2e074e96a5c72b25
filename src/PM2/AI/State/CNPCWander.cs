/*
 * Moves an NPC between randomly chosen AI nodes under the brain's wander group. At each node it
 * waits for a time drawn from the node's range, turning to the node's orientation when the node
 * asks for that. A node is claimed through its pursuing-object list and released when another is
 * picked or the state ends. Nodes that anything else pursues are skipped, so wanderers spread over
 * different nodes. Each update also sets the walker's player avoidance and switches to staring
 * when a suspicious player is close.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

using PolyMapTile = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.KeyValuePair<int, int> >;

namespace PM2.AI.State
{
	//
	// STATE: WANDER
	//
	
	public class CNPCWander : CStateBase
	{
		protected PM2AIBrainNPC _myBrainNPC;
		
		protected AI.PM2AINode _TargetNode;
		protected float _WaitTime;
		protected PM2.Char.PM2CharWalker _myCharWalker;
		protected CharacterController _myCharacterController;
		protected Animator _myAnimator;
		
		/// <summary>
		/// Starts true with _WaitTime at 0, so the first update after game time 0 picks a target.
		/// </summary>
		protected bool _HasReachedTarget = true;


		public override void OnStart()
		{
			base.OnStart();
            _myBrainNPC = _myBrain as PM2AIBrainNPC;
            if (_myBrainNPC == null)
			{
                K.Log.Error("NPC " + _myBrain.gameObject.name + " entered AI State " + this.GetType().Name + " but its AI Brain isn't PM2AIBrainNPC!");
			}
			else if (_myBrainNPC._WanderAINodeGroup == null)
			{
                K.Log.Error("NPC " + _myBrain.gameObject.name + " entered AI State " + this.GetType().Name + " but its AI Brain doesn't have _WanderAINodeGroup set!");
			}

			_myCharWalker = _myBrain.GetComponent<PM2.Char.PM2CharWalker>();
			_myCharacterController = _myBrain.GetComponent<CharacterController>();

			// Looks for the animator on the brain's object first, then on a child named
			// "character_mesh".
			if ((_myAnimator = _myBrain.GetComponent<Animator>()) == null)
			{
				Transform characterMesh = _myBrain.transform.FindChild("character_mesh");
				if (characterMesh)
				{
					_myAnimator = characterMesh.GetComponent<Animator>();
				}
			}
		}

		private void FindAndSetNewTarget()
		{
			if( _myBrainNPC._WanderAINodeGroup == null ) return;
			List<PM2AINode> allCandidateNodes = new List<PM2AINode>();
			foreach( Transform trans in _myBrainNPC._WanderAINodeGroup.transform )
			{
				GameObject go = trans.gameObject;
				PM2AINode aiNode = go.GetComponent<PM2AINode>();
				// A node is a candidate only if it is not the current target and nothing pursues
				// it.
				if( aiNode && _TargetNode != aiNode && !aiNode.HasAnyPursuingObject() )
				{
					allCandidateNodes.Add( aiNode );
				}
			}

			// With no candidates, the current target, wait and destination stay as they are, and
			// the next call tries again.
			if( allCandidateNodes.Count > 0 )
			{
				if( _TargetNode != null )
				{
					_TargetNode.RemovePursuingObject( _myBrainNPC.gameObject );
				}

				_HasReachedTarget = false;
				_WaitTime = 0.0f;

				// Random.Range with int bounds excludes the upper bound, so the index runs from 0
				// to Count-1.
				_TargetNode = allCandidateNodes[ Random.Range(
						0,
						allCandidateNodes.Count) ];
				if( _TargetNode != null )
				{
					_TargetNode.AddNewPursuingObject( _myBrainNPC.gameObject );					
				}
				_myCharWalker.SetDestination( _TargetNode.transform.position );
			}
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();

            // Force scales with suspicion above the avoid threshold: threshold 1 and level 3 give
            // 3, so the force is 0.5 + 1.5 = 2.0. Below the threshold, or with avoiding turned off,
            // the force stays 0.5, but avoidance is still switched on.
            int altAvoidPlayerSuspicionLevel = _myBrainNPC._ShouldAvoidPlayerIfSuspicious ? Mathf.Max(0, PM2SceneLogicMain.GetIllicit().GetPlayerSuspicionLevel() - _myBrainNPC._AvoidPlayerSuspicionLevel + 1) : 0;
            // Set on every update and turned off only in OnEnding.
            _myCharWalker._ShouldAvoidPlayer = true;
            _myCharWalker._PlayerAvoidForce = 0.5f + (0.5f * altAvoidPlayerSuspicionLevel);

            PM2.Char.PM2CharProfile myCharProfile = ((MonoBehaviour)_myBrain).gameObject.GetComponent<PM2.Char.PM2CharProfile>();
            if (_myBrainNPC._ShouldStareAtPlayerIfSuspicious)
            {
                if ((myCharProfile == null) || (myCharProfile.CanSpotIllicitActions() == true))
                {
                    int suspicionLevel = PM2SceneLogicMain.GetIllicit().GetPlayerSuspicionLevel();
                    int playerSuspicionOffset = suspicionLevel - _myBrainNPC._StareAtPlayerSuspiciousLevel;
                    if (playerSuspicionOffset >= 0)
                    {
                        float eyeDistance = (PM2SceneLogicMain.GetPlayerGO().transform.localPosition - _myBrainNPC.gameObject.transform.position).magnitude;
                        if (eyeDistance <= (_myBrainNPC._StareAtPlayerDistance * (playerSuspicionOffset + 1)))
                        {
                            _myCharWalker.StopAndResetDestination();
                            _myBrainNPC.ChangeState(new CNPCStareAtPlayer());
                            return;
                        }
                    }
                }
            }


			if( _HasReachedTarget && 
				PM2SceneLogicMain.Get().GetGameTime() < _WaitTime )
			{
				// Still waiting at cur pos, so turn towards target direction
				if( _TargetNode._UseOrientationAsLookDirection )
				{
					// While waiting, rotates toward the node's rotation by at most _AngularSpeed
					// degrees per second.
					_myBrain.transform.rotation = Quaternion.RotateTowards(
							_myBrain.transform.rotation,
							_TargetNode.transform.rotation,
							Time.deltaTime * _myCharWalker._AngularSpeed );
				}
			}
			else if( _HasReachedTarget &&
				PM2SceneLogicMain.Get().GetGameTime() > _WaitTime ||
				_TargetNode == null )
			{
				// && binds tighter than ||, so this runs when a wait has run out or when there is
				// no target yet.
				FindAndSetNewTarget();
			}
			else if( _myCharWalker.HasReachedDestination() )
			{	
				// Reached goal, start waiting for some time

				_HasReachedTarget = true;
				// A zero or negative maximum skips waiting and picks the next node in the same
				// update.
				if( _TargetNode._WaitTimeMax > 0 )
				{
					_WaitTime = PM2SceneLogicMain.Get().GetGameTime() + Random.Range(
							_TargetNode._WaitTimeMin,
							_TargetNode._WaitTimeMax );
				}
				else
				{
					// Instantly moving to next target now

					_WaitTime = 0.0f;
					FindAndSetNewTarget();
				}
			}
		}
		
		public override void OnEnding()
		{
			base.OnEnding();

			if (_myCharWalker)
			{
				_myCharWalker.StopAndResetDestination();

				// Switched off here because every update of this state turns it on.
				_myCharWalker._ShouldAvoidPlayer = false;
			}

			if( _TargetNode != null )
			{
				// Releases the claim so other wanderers can choose this node.
				_TargetNode.RemovePursuingObject( _myBrainNPC.gameObject );
			}
		}
		
	}
}
