/*
 * Plays a looping footsteps clip on an AudioSource attached to the character and shapes it from
 * the walker each frame. EntityStart captures the walker, takes its current speed as the base
 * unless one was set, and starts the generic clip silent. Update targets a volume and pitch from
 * the walker's speed, scaled by the 3D SFX setting, or zero volume when idle or paused. It eases
 * the source toward those targets and, once the configured delay has passed since
 * _LastFloorcheckTime, raycasts down to swap the clip when the floor material changes.
 */
using UnityEngine;
using PM2.Audio;

namespace PM2.Char
{
	// Entity that plays looping footstep sounds while the character walks, matched to the floor material
	[DontStore]
	public class PM2CharMovementSFX : PM2EntityBehavior
	{
		public float _VolumeChangeSpeed = 20.0f;
		public float _PitchChangeSpeed = 20.0f;

		public float _WalkVolume= 1.0f;
		public float _WalkPitch = 1.0f;
		/// <summary>
		/// This is the speed treated as normal walking. A value of 0 means the walker's speed at
		/// start is used.
		/// </summary>
		public float _SpeedBase;

		public bool _IsSpeedAffected = true;
		public float _VolumeSpeedMul = 0.25f;
		public float _PitchSpeedMul = 0.25f;

		protected float _DesiredVolume = 1.0f;
		protected float _DesiredPitch = 1.0f;

		protected PM2CharWalker _myWalker;
		protected AudioSource _myFootstepsAudioSource;

		protected bool _SkippedFirstFallSound;

		protected string _CurrentMaterialName;
		private float _LastFloorcheckTime;

		protected override void EntityStart()
		{
			_myWalker = GetComponent<PM2CharWalker>();
			if ( _SpeedBase == 0.0f )
			{
				_SpeedBase = _myWalker._Speed;
			}

			if ( _myFootstepsAudioSource == null )
			{
				// A source is created only when none is assigned; the settings below apply either
				// way.
				_myFootstepsAudioSource = gameObject.AddComponent<AudioSource>();
			}

			_myFootstepsAudioSource.loop = true;
			_myFootstepsAudioSource.playOnAwake = false;
			// The source starts silent, and Update eases the volume up only while walking.
			_myFootstepsAudioSource.volume = 0.0f;
			_myFootstepsAudioSource.rolloffMode = AudioRolloffMode.Linear;
			_myFootstepsAudioSource.maxDistance = K.Globals.sCfg.GetFloat( "AUDIO.NpcSfxMaxDistance", 10.0f );



			// Start with the generic footsteps clip
			_myFootstepsAudioSource.clip = PM2GameController.GetScenario().LibMatSfx()._Generic._FootstepsSound;
			_myFootstepsAudioSource.Play();
		}

		protected override void Update()
		{
			base.Update();

			if ( _myWalker == null || _myFootstepsAudioSource == null )
			{
				return;
			}

            if ( !PM2SceneLogicMain.Exists() )
            {
                return;
            }

			if ( !PM2GameController.GetAudioMan().IsSourceTypeEnabled( EAudioSourceType._Sfx3D, true ) || !K.Globals.sCfg.GetBool( "AUDIO.NPCMovementSfxEnabled", true ) )
			{
				_myFootstepsAudioSource.enabled = false;
				return;
			}
			else
			{
				_myFootstepsAudioSource.enabled = true;
			}

			float settingVol = PM2GameController.GetAudioMan().GetSourceTypeVolume( EAudioSourceType._Sfx3D, 1.0f );

			// Set desired volume and pitch based on speed
			if ( _myWalker.IsWalking() && !PM2SceneLogicMain.Get(true).IsGamePaused() )
			{
				if ( !_IsSpeedAffected )
				{
					_DesiredVolume = _WalkVolume;
					_DesiredPitch = _WalkPitch;
				}
				else
				{
					// Volume and pitch grow linearly with how far the current speed sits above the
					// base. With base 2, speed 4, multiplier 0.25 and walk volume 1, the volume is
					// 1 + 2 × 0.25 = 1.5 before the settings volume is applied.
					_DesiredVolume = _WalkVolume + ( _myWalker._Speed - _SpeedBase ) * _VolumeSpeedMul;
					_DesiredPitch = _WalkPitch + ( _myWalker._Speed - _SpeedBase ) * _PitchSpeedMul;
				}	

				_DesiredVolume *= settingVol;

				// Update clip iff needed and by raycasting below
				RaycastHit hitInfo;
				// The time test comes first, so the ray is cast only once the delay has passed.
				// The ray reaches 1 unit straight down from the object's position.
				if ( (PM2SceneLogicMain.Get(true).GetEngineTime() - _LastFloorcheckTime) > K.Globals.sCfg.GetFloat( "AUDIO.NPCMovementSFXFloorCheckDelay", 0.5f ) && Physics.Raycast( new Ray( gameObject.transform.position, Vector3.down ), out hitInfo, 1.0f ) )
				{
					GameObject collidingObject = hitInfo.collider.gameObject;
					Material collidingMat = ( collidingObject.renderer != null ) ? collidingObject.renderer.material : null;
					string collidingCompleteMatName = ( collidingMat != null ) ? collidingMat.name : string.Empty;
					// Unity names per-renderer material copies with an " (Instance)" suffix.
					// Stripping it lets an instanced material compare equal to its base name.
					if ( collidingCompleteMatName.EndsWith( " (Instance)" ) )
					{
						collidingCompleteMatName = collidingCompleteMatName.Substring( 0, collidingCompleteMatName.Length - " (Instance)".Length );
					}

					// The clip is swapped and restarted only when the name differs, so walking on
					// one material keeps the loop running.
					if ( collidingCompleteMatName != _CurrentMaterialName )
					{
						_CurrentMaterialName = collidingCompleteMatName;
						_myFootstepsAudioSource.clip = PM2GameController.GetScenario().LibMatSfx().GetFootstepsForMaterial( _CurrentMaterialName );
						_myFootstepsAudioSource.Play();
					}
				}
			}
			else
			{
				_DesiredVolume = 0.0f;
			}

			if ( _myFootstepsAudioSource.volume != _DesiredVolume )
			{
				// SpeedLerp moves toward the target using the speed and the game-time delta
				// instead of jumping, so changes fade in.
				_myFootstepsAudioSource.volume = K.Math.SpeedLerp( _myFootstepsAudioSource.volume, _DesiredVolume, _VolumeChangeSpeed, PM2SceneLogicMain.Get(true).GetGameTimeDelta() );
			}

			if ( _myFootstepsAudioSource.pitch != _DesiredPitch )
			{
				_myFootstepsAudioSource.pitch = K.Math.SpeedLerp( _myFootstepsAudioSource.pitch, _DesiredPitch, _PitchChangeSpeed, PM2SceneLogicMain.Get(true).GetGameTimeDelta() );
			}
		}


	} // class PM2CharMovementSFX
} // namespace PM2.Char
