using UnityEngine;
using System.Collections.Generic;

using K;

namespace PM2.Audio
{
	/// <summary>
	/// Crossfades between the normal and chase playlists. The outgoing sources fade to silence and
	/// are destroyed while a new main source fades in.
	/// </summary>
	public class PM2SceneMusicController : PM2EntityBehavior
	{
		///////////////////////////////////////// PUBLIC DATA MEMBERS
		public enum EAudioSourceState
		{
			FadeIn,
			Play,
			Pause,
			FadeOut,
			Finished
		}
		/// <summary>
		/// Pairs a source with its fade state. _FadeSpeed is volume per second.
		/// </summary>
		public class CAudioSource
		{
			public AudioSource	_AudioSource;
			public EAudioSourceState	_State;
			public float				_FadeSpeed = 1f;
		}

		public bool		_ProcessOutsidePM2Engine;
		public bool		_Is3D;
		public bool		_IsPlayerChased;
		public CPlaylist	_NormalPlaylist = new CPlaylist();
		public CPlaylist	_ChasePlaylist = new CPlaylist();
		
		///////////////////////////////////////// PROTECTED DATA MEMBERS
		protected List<CAudioSource>	_AudioSources = new List<CAudioSource>();
		protected CPlaylist				_ActivePlaylist;
		protected AudioSource			_MainAudioSource;
		
		protected bool _FirstSourceMain = true;
		///////////////////////////////////////// FUNCTIONS
		protected CPlaylist GetCurrentPlaylist()
		{
			return (_IsPlayerChased) ? _ChasePlaylist : _NormalPlaylist;
		}

		public bool IsMusicEnabled()
		{
			return PM2GameController.GetAudioMan().IsSourceTypeEnabled(_Is3D ? EAudioSourceType._Music3D : EAudioSourceType._Music2D, true);
		}

		public float GetMaxVolume()
		{
			return PM2GameController.GetAudioMan().GetSourceTypeVolume(_Is3D ? EAudioSourceType._Music3D : EAudioSourceType._Music2D);
		}

		protected override void EntityStart()
		{
		}
		protected override void Update()
		{
			// We need to update the audio sources up here because we don't know whether the behavior update func will
			// run for this object or not.
			bool bIsMusicEnabled = IsMusicEnabled();
			float maxVolume = GetMaxVolume();

			foreach(CAudioSource source in _AudioSources)
			{
				if (source._AudioSource.enabled != bIsMusicEnabled)
				{
					source._AudioSource.enabled = bIsMusicEnabled;
				}
				// Volume is forced only in Play, so fades in progress are not overwritten by the
				// maximum.
				if (source._AudioSource.volume != maxVolume && source._State == EAudioSourceState.Play)
				{
					source._AudioSource.volume = maxVolume;
				}
			}
			// Exactly one of Update or EntityUpdate drives the sources each frame, chosen by this
			// flag.
			if(_ProcessOutsidePM2Engine)
			{
				UpdateAudioSources();
			}
			base.Update();
		}

		protected override void EntityUpdate()
		{
			if(!_ProcessOutsidePM2Engine)
			{
				UpdateAudioSources();
			}
		}
		
		protected void UpdateAudioSources()
		{
			if (!IsMusicEnabled())
			{
				// While disabled, fades freeze and no playlist switch or song start happens.
				return; // not enabled, so don't update. the songs won't be added/removed
			}
			float fMaxVolume = GetMaxVolume();
			float fGameTimeDelta;
			// Without scene logic, real frame time drives fades.
			if (PM2SceneLogicMain.Exists())
			{
				fGameTimeDelta = PM2SceneLogicMain.Get().GetGameTimeDelta();
			}
			else
			{
				fGameTimeDelta = Time.deltaTime;
			}

			foreach(CAudioSource source in _AudioSources)
			{
				// Update fade-in and fade-out
				if (source._State == EAudioSourceState.FadeIn)
				{
					// Example: speed 1, max volume 0.8, so the fade-in takes 0.8 s.
					source._AudioSource.volume += source._FadeSpeed * fGameTimeDelta;
					if (source._AudioSource.volume >= fMaxVolume)
					{
						source._AudioSource.volume = fMaxVolume;
						source._State = EAudioSourceState.Play;
					}
				}
				else if (source._State == EAudioSourceState.FadeOut)
				{
					source._AudioSource.volume -= source._FadeSpeed * fGameTimeDelta;
					if (source._AudioSource.volume <= 0)
					{
						source._AudioSource.volume = 0;
						source._State = EAudioSourceState.Finished;
					}
				}
			}
			// Delete the finished audio sources
			for(int i=0; i<_AudioSources.Count; ++i)
			{
				// Destroyed sources leave the list in the same step, so the list never holds a
				// destroyed component.
				CAudioSource source = _AudioSources[i];
				if (source._State == EAudioSourceState.Finished)
				{
					// clear the main audio source
					if (_MainAudioSource == source._AudioSource)
					{
						_MainAudioSource = null;
					}
					// remove the audio source now...
					DestroyImmediate(source._AudioSource);
					_AudioSources.RemoveAt(i);
					// After RemoveAt, the next element shifts into slot i, so i is stepped back to
					// recheck that slot.
					i--; // b/c I deleted an element, so I need to go back to "look" at the same element
				}
			}


			// Check if the playlist changes
			if(!PM2SceneLogicMain.Exists())
			{
				// force into non-chase state
				_IsPlayerChased = false;
			}
			else
			{
				_IsPlayerChased = PM2SceneLogicMain.Get().IsAnyGuardChasing();
			}
			// Without scene logic, the normal playlist is always used.
			CPlaylist newPlaylist = GetCurrentPlaylist();
			if(_ActivePlaylist != newPlaylist)
			{
				// Advance the current active playlist
				if(_ActivePlaylist != null)
				{
					// The outgoing playlist advances, so returning to it starts its next song
					// instead of replaying the interrupted one.
					_ActivePlaylist.AdvanceIndex();
				}
				_ActivePlaylist = newPlaylist;
				
				// Fade every active audio source out
				foreach(CAudioSource source in _AudioSources)
				{
					source._State = EAudioSourceState.FadeOut;
				}
				// Clearing the main source makes a new one below that fades in against the fading
				// ones: the crossfade.
				_MainAudioSource = null;
			}

			// Start a new song if a song has finished or fade-in music has finished...
			if(_ActivePlaylist._Songs.Count == 0)
			{
				return;
			}
			// A new source starts at volume 0 in FadeIn.
			if(_MainAudioSource == null)
			{
				// create a new AudioSource
				_MainAudioSource = AddAudioSource();
				_MainAudioSource.clip = _ActivePlaylist.GetCurrentSong();
				_MainAudioSource.Play();
			}
			else if(!_MainAudioSource.isPlaying)
			{
				// advance to the next song
				_ActivePlaylist.AdvanceIndex();
				// A finished song on the main source switches directly to the next song, with no
				// fade.
				_MainAudioSource.clip = _ActivePlaylist.GetCurrentSong();
				_MainAudioSource.Play();
			}			
		}

		protected AudioSource AddAudioSource()
		{
			AudioSource add = gameObject.AddComponent<AudioSource>();
			add.loop = false;
			add.playOnAwake = false;
			add.volume = 0f;
			add.panLevel = _Is3D ? 1 : 0;
			
			CAudioSource source = new CAudioSource();
			source._AudioSource = add;
			source._State = EAudioSourceState.FadeIn;
			// Config value, default 1 volume per second.
			source._FadeSpeed = Globals.sCfg.GetFloat("AUDIO.MusicCrossfadeSpeed", 1f);

			_AudioSources.Add(source);

			return add;
		}
	}
}
