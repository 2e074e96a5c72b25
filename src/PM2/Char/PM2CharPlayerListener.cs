/*
 * Decides whether this character can hear the player, based on distance, the player's noise level
 * and walls. CanHearPlayer scales _HearingDistance by the noise value, rejects anything farther,
 * then casts a ray from the ears toward the player. A blocking hit rejects only when the player is
 * beyond a dampened fraction of that range. EntityStart caches the player object and its noise
 * component, and each update stores the result in _DebugCanHear.
 */
using UnityEngine;

namespace PM2.Char
{
    // Component that listens for the player, parents on character and simulates hearing
    public class PM2CharPlayerListener : PM2EntityBehavior
    {
        public bool _DebugCanHear;

        public Vector3 _EarsLocalPos = new Vector3( 0.0f, 1.0f, 0.0f ); // Calculated as center of camera plus a bit
        public bool _ShouldListen = true; // Whether currently should listen for player
        public float _HearingDistance = 10.0f;

        protected GameObject _PlayerGO;
        protected PM2.Player.PM2PlayerNoiseLevel _PlayerNoiseLevel;

        protected override void EntityStart()
        {
            _PlayerGO = PM2SceneLogicMain.GetPlayerGO();
            if ( _PlayerGO == null )
            {
                K.Log.Error( GetType().Name + ": No Player GameObject, can't Listen!" );
                return;
            }
            _PlayerNoiseLevel = _PlayerGO.GetComponent<PM2.Player.PM2PlayerNoiseLevel>();
            if ( _PlayerNoiseLevel == null )
            {
                K.Log.Error( GetType().Name + ": Player GameObject doesn't have noise Level, can't listen!" );
            }
        }

        protected override void EntityUpdate()
        {
            _DebugCanHear = CanHearPlayer();
        }

        public bool CanHearPlayer()
        {
            if ( !_ShouldListen )
            {
                return false;
            }

            if ( _PlayerGO == null )
            {
                return false;
            }

            // Without a noise component the player counts as noise 1, the full hearing distance;
            // zero or less means inaudible.
            float playerNoise = ( _PlayerNoiseLevel != null ) ? _PlayerNoiseLevel.GetNoiseLevel() : 1.0f;
            if ( playerNoise <= 0.0f )
            {
                return false;
            }

            float dist = ( transform.position - _PlayerGO.transform.position ).magnitude;
            float maxDistWithNoise = _HearingDistance * playerNoise;
            if ( dist > maxDistWithNoise )
            {
                return false;
            }

            // Check walls etc
            Vector3 earsPos = transform.localToWorldMatrix.MultiplyPoint( _EarsLocalPos );

            RaycastHit sHit = new RaycastHit();
            Vector3 dirToPlayer = _PlayerGO.transform.position - earsPos;
            Ray rayToPlayer = new Ray( earsPos, dirToPlayer );

            // The mask excludes only the Ignore Raycast layer, and the ray length is the unscaled
            // hearing distance.
            int hitMask = ~( 1 << LayerMask.NameToLayer("Ignore Raycast") );
            // Walls only muffle sound. With distance 10, noise 0.6 and factor 0.5, the range is 6
            // m: a player 2 m away is heard through a wall, while one 4 m away is not.
            if ( Physics.Raycast( rayToPlayer, out sHit, _HearingDistance, hitMask ) &&
                 sHit.collider.gameObject != _PlayerGO &&
                 ( dist > maxDistWithNoise * K.Globals.sCfg.GetFloat( "GAME.WallNoiseDampeningFactor", 0.5f ) ) )
            {
                return false;
            }

            return true;
        }
    } // class PM2CharPlayerListener
}
