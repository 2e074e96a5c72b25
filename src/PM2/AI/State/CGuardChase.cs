/*
 * Runs a guard's chase. On start it switches the walker to chase speeds, sets the running
 * animation and notifies the illicit-activity tracker; on end it stops the walker and notifies the
 * tracker again. Each update checks, in order, whether the player is close enough to catch,
 * whether chasing is still allowed, whether the player can only be heard, and whether the give-up
 * time has passed. If none of these applies, it steers toward a predicted player position.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

using PolyMapTile = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.KeyValuePair<int, int> >;

namespace PM2.AI.State
{
	//
	// STATE: CHASE
	//

	public class CGuardChase : CGuardStateBase
	{
		/// <summary>
		/// Cleared for the rest of this chase once a predicted position is unreachable; after that
		/// the guard keeps its last destination.
		/// </summary>
		protected bool _ShouldChaseKeepPredictingPlayerPos = true;

		public override void OnStart()
		{
			base.OnStart();
			if (_myBrainGuard._myCharWalker )
			{
				_myBrainGuard._myCharWalker._Speed = _myBrainGuard._ChaseSpeed;
				_myBrainGuard._myCharWalker._AngularSpeed = _myBrainGuard._ChaseAngularSpeed;
			}

			if (_myBrain.GetMyAnimator())
			{
				_myBrain.GetMyAnimator().SetBool("IsRunning", true);
			}

			// Stat tracking
			if( PM2SceneLogicMain.GetIllicit() )
			{
				PM2SceneLogicMain.GetIllicit().HandleGuardStartingChase( _myBrainGuard );
			}
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			if (_myBrainGuard == null || _myBrainGuard._myPlayerSpotter == null)
				return;
			
			Vector3 guardPos = _myBrainGuard.GetHeadPosition();
			Vector3 playerPos = PM2SceneLogicMain.GetPlayerGO().transform.position;
			
			// Close enough to attack?
			if( (guardPos-playerPos).magnitude < _myBrainGuard._AttackProximity )
			{
				// Within attack range but with a blocked path, the guard neither catches nor
				// re-steers this frame.
				if( _myBrainGuard.IsHeadToPlayerPathUnblocked() ) // Just looking is not allowed for end-of-chase
				{
					_myBrainGuard.ChangeState(new CGuardCatchConvo());
				}
				return;
			}
			
			// Stop?
			if( !ShouldChasePlayer() )
			{
				// Go back to patrol state
				_myBrainGuard.SetDefaultAIState();
				return;
			}
			// Would prefer to hear player since we can't see
			else if( !_myBrainGuard._myPlayerSpotter.CanSeePlayer()
					&& _myBrainGuard._myPlayerListener && _myBrainGuard._myPlayerListener.CanHearPlayer() )
			{
				// Go to player pos
				_myBrainGuard._myCharWalker.ChangeDestinationIfReachable(PM2SceneLogicMain.GetPlayerGO().transform.position);
				// Returning here skips the give-up test below, so a guard that keeps hearing an
				// unseen player keeps chasing past _ChaseGiveUpTime.
				return;
			}
			// Give up?
			else if( !_myBrainGuard._myPlayerSpotter.CanSeePlayer()
					&& PM2SceneLogicMain.Get().GetGameTime() - _myBrainGuard._myPlayerSpotter.GetLastSpottedTime() > _myBrainGuard._ChaseGiveUpTime )
			{
				// Go to investigate player-pos state
				_myBrainGuard.ChangeState(new CGuardInvestigate());
				return;
			}

			// Predict player position
			Vector3 spottedPos = _myBrainGuard._myPlayerSpotter.GetLastSpottedPosition();
			Vector3 spottedVel = _myBrainGuard._myPlayerSpotter.GetLastSpottedVelocity();
			// Dead reckoning from the last sighting: seen at (0,0,0) moving (2,0,0) per second 1.5
			// s ago gives a target of (3,0,0).
			float timeSincePos = PM2SceneLogicMain.Get().GetGameTime() - _myBrainGuard._myPlayerSpotter.GetLastSpottedTime();
			if( _ShouldChaseKeepPredictingPlayerPos
					&& !_myBrainGuard._myCharWalker.ChangeDestinationIfReachable( spottedPos+spottedVel*timeSincePos ) )
			{
				_ShouldChaseKeepPredictingPlayerPos = false;
			}			
		}

		public override void OnEnding()
		{
			base.OnEnding();
			_myBrainGuard._myCharWalker.StopAndResetDestination();

			if (_myBrain.GetMyAnimator())
			{
				_myBrain.GetMyAnimator().SetBool("IsRunning", false);
			}

			// Stat tracking
			if( PM2SceneLogicMain.GetIllicit() )
			{
				PM2SceneLogicMain.GetIllicit().HandleGuardEndingChase( _myBrainGuard );
			}
		}
		
		public float GetStopChasingCounter()
		{
			if( !ShouldChasePlayer() )
				return 0.0f;
			// Returns the fraction of the give-up time used since the last sighting: 3 s with a
			// give-up time of 6 s gives 0.5. The value can exceed 1, and it is 0 when chasing is
			// not allowed.
			return (PM2SceneLogicMain.Get().GetGameTime() - _myBrainGuard._myPlayerSpotter.GetLastSpottedTime()) / _myBrainGuard._ChaseGiveUpTime;
		}
	}


}
