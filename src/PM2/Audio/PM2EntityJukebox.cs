using UnityEngine;
using System.Collections.Generic;

using PM2;
using K;


namespace PM2.Audio
{
	/// <summary>
	/// Audio file list for in-game audio.
	/// </summary>
	[DoNotSerializePublic]
	[DontStore]
	public class PM2EntityJukebox : PM2EntityBehavior
	{
		///////////////////////////////////////// PUBLIC DATA MEMBERS
		public List<AudioClip>	_Songs;
		public bool				_Randomize;
		public bool				_ShouldFirstSongAlwaysPlaysFirst	= false;
		public bool				_Is3D = true;

		public float			_SongDelay = 0.0f;
		public AudioClip		_SfxSongChange;
		public bool				_ShouldPlaySfxSongChange = true;
		///////////////////////////////////////// PROTECTED DATA MEMBERS

		protected bool					_IsPlayingSfxSongChange;

		protected AudioSource			_myAudioSource;
		protected int					_LastSongIndex = -1;
		protected float					_SongChangeDelayStartTime;
		protected List<int>				_RandomizedSongIndxes;

		[SerializeThis]
		protected bool					_IsPaused;

		///////////////////////////////////////// FUNCTIONS

		public bool IsAudioEnabled()
		{
			return PM2GameController.GetAudioMan().IsSourceTypeEnabled(_Is3D ? EAudioSourceType._Music3D : EAudioSourceType._Music2D, true);
		}

		public float GetMaxVolume()
		{
			return PM2GameController.GetAudioMan().GetSourceTypeVolume(_Is3D ? EAudioSourceType._Music3D : EAudioSourceType._Music2D);
		}

		/// <summary>
		/// Runs every frame whether or not EntityUpdate does, so the audio settings reach every
		/// AudioSource on this object, including ones the jukebox did not create.
		/// </summary>
		protected override void Update ()
		{
			base.Update();

			// We need to update the audio sources up here because we don't know whether the behavior update func will
			// run for this object or not.
			bool bIsAudioEnabled = IsAudioEnabled();
			float maxVolume = GetMaxVolume();

			AudioSource[] audioSources = GetComponents<AudioSource>();
			foreach(AudioSource source in audioSources)
			{
				if (source.enabled != bIsAudioEnabled)
				{
					source.enabled = bIsAudioEnabled;
				}
				if (source.volume != maxVolume)
				{
					source.volume = maxVolume;
				}
			}
		}

		protected override void EntityStart()
		{
			_myAudioSource = GetComponent<AudioSource>();
			// An existing AudioSource is reused only if it has no clip of its own; one that
			// already holds a clip is left alone and a new source is added.
			if (_myAudioSource == null || _myAudioSource.clip != null)
			{
				// create a new AudioSource
				_myAudioSource = gameObject.AddComponent<AudioSource>();
			}
			// 1 is fully 3D positional sound and 0 is flat 2D.
			_myAudioSource.panLevel = _Is3D ? 1.0f : 0.0f;
			_myAudioSource.playOnAwake = false;
			// Looping must stay off: EntityUpdate advances only when isPlaying turns false at the
			// end of a clip.
			_myAudioSource.loop = false;
		}

		protected override void EntityUpdate()
		{
			if (_myAudioSource == null)
			{
				return;
			}

			if (!PM2GameController.GetAudioMan().IsSourceTypeEnabled(_Is3D ? EAudioSourceType._Music3D : EAudioSourceType._Music2D, true))
			{
				if (_myAudioSource.enabled)
				{
					_myAudioSource.enabled = false;
				}
				return; // not enabled, so go away!
			}
			if (!_myAudioSource.enabled)
			{
				_myAudioSource.enabled = true;
			}
			if (_Songs.Count == 0)
			{
				return; // nothing to play
			}

			float maxVolume = GetMaxVolume();
			if (_myAudioSource.volume != maxVolume)
			{
				_myAudioSource.volume = maxVolume;
			}

			if (!_myAudioSource.isPlaying && !_IsPaused)
			{
				// supposed to be playing but audio source has stopped!
				// move to the next song (or maybe the same song) and begin playing with a delay

				float fGameTime = PM2SceneLogicMain.Get().GetGameTime();
				// Zero means no delay is being counted. The first stopped frame only records the
				// start, so a change takes at least one more update even when _SongDelay is 0.
				if (_SongChangeDelayStartTime == 0.0f)
				{
					_SongChangeDelayStartTime = fGameTime;
				}
				else if (fGameTime - _SongChangeDelayStartTime >= _SongDelay)
				{
					_SongChangeDelayStartTime = 0.0f;
					// Each change alternates between the change sound and a song. The flag is set
					// while the sound plays, so the next stop falls through to the else branch and
					// picks a song.
					if (!_IsPlayingSfxSongChange && _ShouldPlaySfxSongChange && _SfxSongChange != null)
					{
						_IsPlayingSfxSongChange = true;
						_myAudioSource.clip = _SfxSongChange;
						_myAudioSource.Play();
					}
					else
					{
						_IsPlayingSfxSongChange = false;
						_myAudioSource.clip = GetNextSong();
						_myAudioSource.Play();
					}
				}
			}
		}

		protected AudioClip GetNextSong()
		{
			if (_Songs.Count == 0)
			{
				return null;
			}

			_LastSongIndex++;
			// The index starts at -1, so the first call gives 0, and it wraps to 0 past the last
			// song.
			if (_LastSongIndex < 0 || _LastSongIndex >= _Songs.Count)
			{
				_LastSongIndex = 0;
			}
			if (_Randomize)
			{
				// The shuffle is rebuilt only when it is missing or the song count has changed.
				// Otherwise the same order repeats every cycle.
				if (_RandomizedSongIndxes == null || _RandomizedSongIndxes.Count != _Songs.Count)
				{
					// We still have to reshuffle the indexes, otherwise entering a room would always play the same songs
					_RandomizedSongIndxes = new List<int>(_Songs.Count);
					for (int i=0; i < _Songs.Count; ++i)
					{
						_RandomizedSongIndxes.Add(i);
					}
					Math.Shuffle(_RandomizedSongIndxes);

					if (_ShouldFirstSongAlwaysPlaysFirst)
					{
						// If the room wants to guarantee that the first song plays first, then we
						// need to swizzle that song to the top now.

						int nIndexOfZero = 0;
						for (int i=0; i < _RandomizedSongIndxes.Count; ++i)
						{
							if (_RandomizedSongIndxes[i] == 0)
							{
								nIndexOfZero = i;
								break;
							}
						}

						// Now I swap out the 0 to the top of the list (if it wasn't already)
						int nIndexAtZero = _RandomizedSongIndxes[0];
						// Swap song 0 into the first slot. Example: [2,0,1] becomes [0,2,1].
						_RandomizedSongIndxes[0] = 0;
						_RandomizedSongIndxes[nIndexOfZero] = nIndexAtZero;
					}
				}
				// song indexes is already shuffled, just return a random song
				return _Songs[_RandomizedSongIndxes[_LastSongIndex]];
			}
			// Unshuffled, songs play in list order.
			return _Songs[_LastSongIndex];
		}

		/////////////////////////////////////// INTERACTABLE STUFF //////////////////////////////////////////
		public bool IsPaused()
		{
			return _IsPaused;
		}
		public void Pause()
		{
			if (!_IsPaused)
			{
				_IsPaused = true;
				if (_myAudioSource)
				{
					_myAudioSource.Pause();
				}
			}
		}

		public void Resume()
		{
			if (_IsPaused)
			{
				_IsPaused = false;
				if (_myAudioSource)
				{
					_myAudioSource.Play();
				}
			}
		}

		public void TogglePause()
		{
			if (IsPaused())
			{
				Resume();
			}
			else
			{
				Pause();
			}
		}

		/// <summary>
		/// While paused, a stopped source does not advance until Resume.
		/// </summary>
		public void NextSong()
		{
			// We stop because it'll move to the next song when it wants to play; while paused, the
			// next song is set now so that Resume plays it.
			_myAudioSource.Stop();
			if (_IsPaused)
				_myAudioSource.clip = GetNextSong();
		}
	}
}
