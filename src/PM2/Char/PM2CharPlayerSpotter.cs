/*
 * Simulates the character's sight of the player, checked on a timer rather than every frame. Each
 * check tests vertical offset, distance, view cone and a line-of-sight ray from the eyes. A
 * positive result records the player's time, position and controller velocity. When visibility
 * flips between checks, the player's spotter tracker is updated and a HandlePlayerSpotting message
 * goes to this object's components. Other code reads the stored values through the getters, and
 * ResetPlayerSpotting clears them and deregisters from the tracker.
 */
using UnityEngine;

namespace PM2.Char
{
    [DontStore]
	public class PM2CharPlayerSpotter : PM2EntityBehavior
	{
		public float _CheckInterval = 0.1f;

		public float _ViewDistance = 10.0f;
		public float _ViewAngle = 45.0f; // Each side of center so double this is visible widthwise!
		public Vector3 _EyesLocalPos = new Vector3( 0.0f, 1.0f, 0.0f ); // Calculated as center of camera plus a bit

		public bool _DebugLog = false;

		protected Vector3 _PlayerSpottedPosition;
		protected Vector3 _PlayerSpottedVelocity;
		protected float _PlayerSpottedTime = -1.0f; // Protected so can reset
        /// <summary>
        /// -1 means not currently seeing. It is set on the first positive check of a run and
        /// cleared when a check fails.
        /// </summary>
        protected float _SpottingStartTime = -1.0f;

		protected bool _HasSpottedPlayerLastCheck = false;
		protected bool _CanSeePlayer;
		protected float _LastCheckTime;
        /// <summary>
        /// Holds the last measured eye distance, which is updated even when a later test rejects
        /// the sighting; it stays large until the first check.
        /// </summary>
        protected float _EyeDistanceToPlayer = 99999.0f;

        public float GetViewAngle()
        {
            // The config toggle widens the half-angle by 25%, so 45 becomes 56.25 degrees each
            // side.
            if ( K.Globals.sCfg.GetBool( "GAME.MakeSneakingHarder", false ) )
            {
                return _ViewAngle * 1.25f;
            }
            return _ViewAngle;
        }

        public float GetEyeDistanceToPlayer() { return _EyeDistanceToPlayer; }

        // Interface
		public bool CanSeePlayer() { return _CanSeePlayer; }
		public bool HasSpottedPlayerRecently() { return HasSpottedPlayerRecently( _CheckInterval ); }
		/// <summary>
		/// A spot time of -1, meaning never seen or reset, fails the &gt; 0 test. Otherwise the
		/// result is true when the last positive check falls within the interval, which defaults to
		/// one check interval.
		/// </summary>
		public bool HasSpottedPlayerRecently( float inTimeInterval ) { return _PlayerSpottedTime > 0.0f && ( PM2SceneLogicMain.Get(true).GetGameTime() - _PlayerSpottedTime ) <= inTimeInterval; }
		/// <summary>
		/// The tracker is told first, and only if the player is currently seen, so this object
		/// leaves its list before the flags clear. The next check then counts as a change only if
		/// the player is seen again.
		/// </summary>
		public void ResetPlayerSpotting() { if ( _CanSeePlayer ) { GameObject playerGO = PM2SceneLogicMain.GetPlayerGO(); if ( playerGO ) { PM2CharPlayerSpotterTracker spotterTracker = playerGO.GetComponent<PM2CharPlayerSpotterTracker>(); if ( spotterTracker ) spotterTracker.HandleSpotting( gameObject, false ); } } _PlayerSpottedTime = -1.0f; _CanSeePlayer = false; _SpottingStartTime = -1.0f; _HasSpottedPlayerLastCheck = false; _EyeDistanceToPlayer = 999999.0f; }
		public Vector3 GetLastSpottedPosition() { return _PlayerSpottedPosition; }
		public float GetLastSpottedTime() { return _PlayerSpottedTime; }
        public Vector3 GetLastSpottedVelocity() { return _PlayerSpottedVelocity; }

		// For indicator and tracking of spotting in general
		public float GetPlayerSpottingDuration() { return ( _SpottingStartTime <= 0.0f ) ? 0.0f : ( PM2SceneLogicMain.Get(true).GetGameTime() - _SpottingStartTime ); }

        protected override void EntityUpdate()
        {
			// Checks run only once more than _CheckInterval of game time has passed, and
			// CheckSpotting stamps that time.
			if ( PM2SceneLogicMain.Get(true).GetGameTime() - _LastCheckTime > _CheckInterval )
			{
				_CanSeePlayer = CheckSpotting();

				GameObject playerGO = PM2SceneLogicMain.GetPlayerGO();

				// Store position too!
				if ( _CanSeePlayer )
				{
					_PlayerSpottedTime = PM2SceneLogicMain.Get(true).GetGameTime();
					_PlayerSpottedPosition = playerGO.transform.position;

                    K.KPlayerFPSController playerController = playerGO.GetComponent<K.KPlayerFPSController>();
                    _PlayerSpottedVelocity = playerController.GetVelocity();

					if ( _SpottingStartTime == -1.0f )
					{
						_SpottingStartTime = PM2SceneLogicMain.Get(true).GetGameTime();
					}
				}
				else
				{
					_SpottingStartTime = -1.0f;
				}

				// Send message too! Only if different
				if ( _CanSeePlayer != _HasSpottedPlayerLastCheck )
				{
					_HasSpottedPlayerLastCheck = _CanSeePlayer;

					// Store it globally on the player
					PM2CharPlayerSpotterTracker spotterTracker = playerGO.GetComponent<PM2CharPlayerSpotterTracker>();
					if ( spotterTracker )
					{
						spotterTracker.HandleSpotting( gameObject, _CanSeePlayer );
					}

					// SendMessage reaches every component on this object with a
					// HandlePlayerSpotting method, and no receiver is required.
					SendMessage( "HandlePlayerSpotting", _CanSeePlayer, SendMessageOptions.DontRequireReceiver );
				}
			}
        }

		// Adapted from http://answers.unity3d.com/questions/12354/how-to-make-an-npc-know-if-the-player-is-in-his-vi.html
		private bool CheckSpotting()
		{
			_LastCheckTime = PM2SceneLogicMain.Get(true).GetGameTime();

			float viewDist2 = _ViewDistance * _ViewDistance;

			GameObject playerGO = PM2SceneLogicMain.GetPlayerGO();
			if ( playerGO == null )
			{
				return false;
			}

			Vector3 playerPos = playerGO.transform.position;
			CharacterController playerController = playerGO.GetComponent<CharacterController>();
			if ( playerController )
			{
				// The aim point is raised from the player's pivot by half the controller's center
				// offset, scaled by the player's Y scale.
				playerPos += playerController.center * 0.5f * playerGO.transform.localScale.y;
			}

			Vector3 eyesPos = transform.localToWorldMatrix.MultiplyPoint( _EyesLocalPos );
			Vector3 eyesDir = transform.localToWorldMatrix.MultiplyVector( Vector3.forward );

			Vector3 diffPlayerEyes = playerPos - eyesPos;
			Vector3 diffPlayerEyesFlat = new Vector3( diffPlayerEyes.x, 0.0f, diffPlayerEyes.z );
			diffPlayerEyesFlat.Normalize();
			float distPlayerEyes = diffPlayerEyes.magnitude;

            _EyeDistanceToPlayer = distPlayerEyes;

            // Check vertical cutoff
            float vertCutoff = K.Globals.sCfg.GetFloat( "GAME.PlayerSpottingVerticalCutoff", 2.5f );
            // A cutoff of zero or less disables this test. It compares the player's pivot height,
            // not the raised aim point, with the eyes.
            if ( vertCutoff > 0.0f )
            {
                if ( Mathf.Abs(playerGO.transform.position.y - eyesPos.y) > vertCutoff )
                {
                    return false;
                }
            }

			// Blue marks each check, yellow a blocked view and red a sighting; each line lasts one
			// check interval.
			Debug.DrawLine( new Ray(eyesPos, diffPlayerEyes).origin, new Ray(eyesPos, diffPlayerEyes).origin + new Ray(eyesPos, diffPlayerEyes).direction*_ViewDistance, Color.blue, _CheckInterval);

			// Check distance
			if ( diffPlayerEyes.sqrMagnitude > viewDist2 )
			{
				if ( _DebugLog)
				{
					K.Log.Error( "DIST TOO BIG!" );
				}
				return false;
			}

            // Check views angles
			float angle = Vector3.Angle( eyesDir, diffPlayerEyes );
			// The limit is a half-angle, so the visible cone is twice GetViewAngle wide.
			if ( Mathf.Abs( angle ) > GetViewAngle() )
			{
				if ( _DebugLog)
				{
					K.Log.Error( "ANGLE TOO BIG: " + angle );
				}
				return false;
			}

			// Check walls etc
			RaycastHit sHit = new RaycastHit();
			Ray eyeToPlayer = new Ray( eyesPos, diffPlayerEyes );

			int hitMask = ~( 1 << LayerMask.NameToLayer("Ignore Raycast") );	// Everything but 'Ignore Raycast' layers
			// Any hit other than the player at or before the aim point blocks sight, while hits
			// beyond the player do not.
			if ( Physics.Raycast( eyeToPlayer, out sHit, _ViewDistance, hitMask ) &&
				sHit.collider.gameObject != null &&
				sHit.collider.gameObject != playerGO &&
				sHit.distance <= distPlayerEyes )
			{
				if ( _DebugLog )
				{
					string colliding = sHit.collider.gameObject.name;
					K.Log.Error( "WRONG COLLIDER: " + colliding );
				}

				Debug.DrawLine(new Ray(eyesPos, diffPlayerEyes).origin, new Ray(eyesPos, diffPlayerEyes).origin + new Ray(eyesPos, diffPlayerEyes).direction*_ViewDistance, Color.yellow, _CheckInterval);
				return false;
			}

            Debug.DrawLine(new Ray(eyesPos, diffPlayerEyes).origin, new Ray(eyesPos, diffPlayerEyes).origin + new Ray(eyesPos, diffPlayerEyes).direction*_ViewDistance, Color.red, _CheckInterval);

			// Otherwise we see them !!
			return true;
		}
	} // class PM2CharPlayerSpotter
}
