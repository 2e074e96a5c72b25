/*
 * Base behaviour for scene entities that defers their setup and per-frame logic to game-time-aware
 * hooks. Update runs only while the main scene logic exists and allows gameplay. EntityStart runs
 * once, on the first such frame, and EntityUpdate runs on every such frame. EntityPlaySFX plays
 * one-shot 3D sounds through a lazily obtained AudioSource.
 */
using UnityEngine;
using K;

namespace PM2
{
	public class PM2EntityBehavior : MonoBehaviour
	{
		public PM2EntityBehavior()
		{
		}
		
		protected AudioSource _myEntitySfxAudioSource;
		[SerializeThis]
		private bool _CalledStart = false;
		protected float _EntityStartGameTime = 0.0f;

		virtual protected void Awake()
		{
		}

		virtual protected void Start()
		{
		}

		virtual protected void Update()
		{
			if (!PM2SceneLogicMain.Exists())
				return;
			if (!PM2SceneLogicMain.Get().ShouldGameplayUpdate())
				return;
			
			// EntityStart waits for the first gameplay frame, not Unity's Start, so
			// _EntityStartGameTime records the game time at that moment.
			if (!_CalledStart)
			{
				_CalledStart = true;
				_EntityStartGameTime = PM2SceneLogicMain.Get().GetGameTime();
				EntityStart();
			}

			EntityUpdate();
		}

		virtual protected void EntityStart()
		{
		}

		virtual protected void EntityUpdate()
		{
		}

		protected void EntityPlaySFX(AudioClip inClip)
		{
			if (!PM2GameController.GetAudioMan().IsSourceTypeEnabled(Audio.EAudioSourceType._Sfx3D))
				return;

			if (inClip == null)
				return;
			
			if (_myEntitySfxAudioSource == null)
			{
				_myEntitySfxAudioSource = GetComponent<AudioSource>();
				// An existing AudioSource that already holds a clip is left alone and a new one is
				// added. Distance, rolloff and volume are then reapplied on every play so they
				// follow current settings.
				if (_myEntitySfxAudioSource == null || _myEntitySfxAudioSource.clip != null)
					_myEntitySfxAudioSource = gameObject.AddComponent<AudioSource>();
			}
			
			_myEntitySfxAudioSource.maxDistance = Globals.sCfg.GetFloat("AUDIO.SfxMaxDistance", 10.0f);
			_myEntitySfxAudioSource.rolloffMode = AudioRolloffMode.Linear;
			_myEntitySfxAudioSource.volume = PM2GameController.GetAudioMan().GetSourceTypeVolume(Audio.EAudioSourceType._Sfx3D);
			_myEntitySfxAudioSource.clip = inClip;
			_myEntitySfxAudioSource.loop = false;
			_myEntitySfxAudioSource.Play();
		}
		
		public string GetHierarchicalName()
		{
			return Unity.GetHierarchicalName(this.gameObject);
		}
	}
}
