using UnityEngine;

namespace PM2.AI.State
{
	// Guard state that walks around random points near the guard for a while before returning to normal
	public class CGuardInvestigate : CGuardStateBase
	{
	    /// <summary>
	    /// Upper bound on random destination attempts, so an area with no reachable point cannot
	    /// loop forever.
	    /// </summary>
	    private const int maxSetRetries = 100;

		public CGuardInvestigate() { }
		/// <summary>
		/// With a given point, OnStart walks there first instead of picking a random one.
		/// </summary>
		public CGuardInvestigate( Vector3 inPos ) { _TargetPoint = inPos; _hasTarget = true; }
		
		/// <summary>
		/// Picks a random point in a square of side 2 * _InvestigationRadius around the guard, at
		/// the guard's height. Radius 5 gives x and z offsets in [-5, 5]. If no attempt is
		/// accepted, _hasTarget stays false and OnUpdate tries again next frame.
		/// </summary>
		protected void PickNewTarget()
		{
			_hasTarget = false;

			Vector3 guardPos = _myBrainGuard.transform.position;
			int tryCount = 0;

			do
			{
				// Use a box instead of a circle so its faster than a sqrt()
				float investRadius = _myBrainGuard._InvestigationRadius;
				_TargetPoint = guardPos + new Vector3( Random.Range( -investRadius, investRadius ), 0.0f, Random.Range( -investRadius, investRadius ) );
				++tryCount;	
			}
			while ( !_myBrainGuard._myCharWalker.SetDestination( _TargetPoint ) && tryCount < maxSetRetries );

            // Below the limit, the loop ended because SetDestination accepted the point.
            if (tryCount < maxSetRetries)
            {
                _hasTarget = true;
            }
		}

		public override void OnStart()
		{
			base.OnStart();
	
			_startTime = PM2SceneLogicMain.Get(true).GetGameTime();

			if ( _myBrainGuard._myCharWalker )
			{
				_myBrainGuard._myCharWalker.StopAndResetDestination();

                _myBrainGuard._myCharWalker._Speed = _myBrainGuard._InvestigateSpeed;
                _myBrainGuard._myCharWalker._AngularSpeed = _myBrainGuard._InvestigateAngularSpeed;
			}

			if ( !_hasTarget )
			{
				PickNewTarget();
			}
			else
			{
				// A preset point may be unreachable; false here makes OnUpdate pick a random
				// target instead.
				_hasTarget = _myBrainGuard._myCharWalker.SetDestination( _TargetPoint );
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

            // For immediate chases, check HasSpottedPlayerRecently() and ChaseExpire counted down
            if ( ShouldChasePlayer() )
            {
                // Sight is checked first; failing that, a player within _MaxDistToAutoChase of the
                // guard's eyes still starts a chase.
                if ( IsSeeingPlayerEnoughToChase() )
                {
                    _myBrainGuard.ChangeState( new CGuardChase() );
                    return;
                }

                // Avatar spotted a while ago but close enough guard will auto-chase
                if ( _myBrainGuard._myPlayerSpotter.GetEyeDistanceToPlayer() < _MaxDistToAutoChase )
                {
                    _myBrainGuard.ChangeState( new CGuardChase() );
                    return;
                }
            }

            // Hearing distance is short no matter what, just check and if close enough automatically chase
            if ( _myBrainGuard._myPlayerListener && _myBrainGuard._myPlayerListener.CanHearPlayer() )
            {
                // Update target every frame
                _TargetPoint = PM2SceneLogicMain.GetPlayerGO().transform.position;
                // A heard player overrides random wandering, and the target follows them every
                // frame.
                _hasTarget = _myBrainGuard._myCharWalker.SetDestination( _TargetPoint );
            }

			// Investigating while walking to given point but if expire it and return to normal
			if ( (PM2SceneLogicMain.Get(true).GetGameTime() > (_startTime + _myBrainGuard._InvestigationTime))  )
			{
				// The timeout is checked before arrival, so it ends the state even mid-walk.
				_myBrainGuard.SetDefaultAIState();
			}
			else if ( !_hasTarget || _myBrainGuard._myCharWalker.HasReachedDestination() )
			{
				PickNewTarget();
			}
		}

		public override void OnEnding()
		{
			base.OnEnding();

			// Stop here so the next state doesn't inherit the walk toward the investigation point.
			_myBrainGuard._myCharWalker.StopAndResetDestination();
		}

		/// <summary>
		/// Fraction of _InvestigationTime elapsed, e.g. 3 s into 10 s gives 0.3. Returns 0 while
		/// ShouldChasePlayer() is false. The icon shows 1 minus this.
		/// </summary>
		public float GetInvestigationCooldownCounter()
		{
			if ( ShouldChasePlayer() )
			{
				return (PM2SceneLogicMain.Get(true).GetGameTime() - _startTime) / _myBrainGuard._InvestigationTime;
			}

			return 0.0f;
		}

        protected Vector3 _TargetPoint;
        private float _startTime;
        private bool _hasTarget;

        private const float _MaxDistToAutoChase = 0.8f; // Close enough to auto-transition to chase state
	}

} // namespace PM2.AI.State
