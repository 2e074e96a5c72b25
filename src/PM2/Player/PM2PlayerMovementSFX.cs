/*
 * Drives one looping footstep AudioSource and a landing sound from the state of the FPS
 * controller. Each frame it works out a target volume and pitch for crouching, running or walking,
 * and eases the source toward them. The source is silenced while airborne, still or paused, and
 * when audio settings turn it off. The footstep clip and the fall sound are swapped by the
 * ground's material name. A landing sound plays after a fall that was fast enough.
 */
using UnityEngine;
using K;
using PM2.Audio;

namespace PM2.Player
{
	//---------------------------------------------------------------
	//audio clips should be in sound resources ... but that does
	//prevent us from having them show up just on the prefab editor
	[DontStore]
	public class PM2PlayerMovementSFX : MonoBehaviour {
		//-----------------------------------------------------------
		public AudioClip _FootstepsSound = null;
		public AudioClip _FallSound = null;	
		public float _VolumeChangeSpeed	= 5.0f;
		public float _PitchChangeSpeed	= 5.0f;

		public float _CrouchVolume		= 0.25f;
		public float _WalkVolume		= 0.5f;
		public float _RunVolume			= 0.75f;

		public float _CrouchedPitch		= 0.75f;
		public float _WalkPitch			= 1.0f;
		public float _RunPitch			= 1.25f;

		/// <summary>
		/// Compared with the most negative vertical speed seen while airborne, so it must be
		/// negative.
		/// </summary>
		public float _FallSoundSpeedTreshold	= -4.0f; //fall speed when the character has to hit the ground

		//-----------------------------------------------------------
		protected KPlayerFPSController _myPlayerController;
		protected AudioSource _myFootstepsAudioSource;
		protected float _DesiredVolume;
		protected float _DesiredPitch;

		protected bool _IsFloating;
		protected float _FallingSpeedMax;
		/// <summary>
		/// False until the first landing, so landing after spawning never plays the fall sound.
		/// </summary>
		protected bool _SkippedFirstFallSound;
		protected string _CurrentMaterialName;

		//-----------------------------------------------------------
		void Awake()
		{
			_myPlayerController	= GetComponent<KPlayerFPSController>();
			
			if(_myFootstepsAudioSource == null)
				_myFootstepsAudioSource = gameObject.AddComponent<AudioSource>();
			
			_myFootstepsAudioSource.clip = _FootstepsSound;
			// The loop plays all the time at volume 0. Update only fades it in and out instead of
			// starting and stopping it.
			_myFootstepsAudioSource.loop = true;
			_myFootstepsAudioSource.playOnAwake = false;
			_myFootstepsAudioSource.volume = 0.0f;
			_myFootstepsAudioSource.Play();
			
		}

		//-----------------------------------------------------------
		void Update()
		{
			if(_myPlayerController == null || _myFootstepsAudioSource == null)
				return;

			if(!PM2SceneLogicMain.Exists())
				return;

			// When these sfx are off, the source is disabled, which stops it, and landing and
			// material tracking pause with it.
			if(!PM2GameController.GetAudioMan().IsSourceTypeEnabled(EAudioSourceType._Sfx2D, true) ||
			   !Globals.sCfg.GetBool("AUDIO.PlayerMovementSfxEnabled", true))
			{
				_myFootstepsAudioSource.enabled = false;
				return;
			}
			// A disabled source has stopped, so turning it on again restarts the loop.
			if(!_myFootstepsAudioSource.enabled)
			{
				_myFootstepsAudioSource.enabled = true;
				_myFootstepsAudioSource.Play();
			}
			
			float maxSfxVol	= PM2GameController.GetAudioMan().GetSourceTypeVolume(EAudioSourceType._Sfx3D);

			if(_myPlayerController.GetIsGrounded())
			{
				if(_IsFloating)
				{
					// A peak fall speed of -6 is below the -4 threshold and plays the sound, while
					// -3 does not.
					if(_FallSound
					   && _SkippedFirstFallSound
						&& _FallingSpeedMax < _FallSoundSpeedTreshold)
					{
                        PM2GameController.GetAudioMan().PlaySfx2D(_FallSound);
					}

					_SkippedFirstFallSound = true;					
					_IsFloating = false;
					_FallingSpeedMax = 0.0f;
				}

				GameObject goGround = _myPlayerController.GetGroundGameObject();
				if(goGround == null)
				{
					// Clearing the name makes the next ground with a material reload its clip,
					// even if it is the same material as before.
					_CurrentMaterialName = string.Empty;
				}
				else
				{
					Material material = goGround.renderer != null ? goGround.renderer.material : null;
					string			sMatName = material != null ? material.name : string.Empty;
					
					// Unity gives renderer.material an " (Instance)" suffix, and the suffix is
					// removed so the name matches the asset name the material library uses.
					if(sMatName.EndsWith(" (Instance)"))
						sMatName = sMatName.Substring(0, sMatName.Length - " (Instance)".Length);
					
					if(sMatName != _CurrentMaterialName)
					{  
						_CurrentMaterialName		= sMatName;
						_myFootstepsAudioSource.clip	= PM2GameController.GetScenario().LibMatSfx().GetFootstepsForMaterial(_CurrentMaterialName);
						// Play restarts the loop with the new clip. _FallSound is also replaced,
						// overriding the inspector value.
						_myFootstepsAudioSource.Play();
						_FallSound						= PM2GameController.GetScenario().LibMatSfx().GetFallSfxForMaterial(_CurrentMaterialName);
						
					}
				}
			}
			else //ie character is floating
			{
				_IsFloating = true;
				// Keeps the minimum, meaning the fastest downward speed, of the whole fall.
				_FallingSpeedMax = Mathf.Min(_FallingSpeedMax, _myPlayerController.GetVelocity().y);
			}
			
			//depending on what we do, our target volume will be different
			if(_myPlayerController.GetIsCrouching())
			{
				_DesiredPitch = _CrouchedPitch;
				_DesiredVolume = _CrouchVolume;
			}
			else if(_myPlayerController.GetIsRunning())
			{
				_DesiredPitch = _RunPitch;
				_DesiredVolume = _RunVolume;
			}			
			else
			{
				_DesiredPitch = _WalkPitch;
				_DesiredVolume = _WalkVolume;
			}
			
			// This runs after the stance check, so running while standing still still ends at
			// volume 0.
			if(_IsFloating || !_myPlayerController.GetIsMovingXZ() || PM2SceneLogicMain.Get().IsGamePaused())
				_DesiredVolume = 0.0f;

			// The cap is the Sfx3D volume, even though the enable check above uses Sfx2D.
			_DesiredVolume = Mathf.Min(_DesiredVolume, maxSfxVol);

			// The equality checks skip the lerp once the target is reached.
			if(_myFootstepsAudioSource.volume != _DesiredVolume)
				_myFootstepsAudioSource.volume = K.Math.SpeedLerp(_myFootstepsAudioSource.volume, _DesiredVolume, _VolumeChangeSpeed, PM2SceneLogicMain.Get().GetGameTimeDelta());

			if(_myFootstepsAudioSource.pitch != _DesiredPitch)
				_myFootstepsAudioSource.pitch = K.Math.SpeedLerp(_myFootstepsAudioSource.pitch, _DesiredPitch, _PitchChangeSpeed, PM2SceneLogicMain.Get().GetGameTimeDelta());
		}

	}
}
