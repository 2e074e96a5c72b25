/*
 * Provides music playlists and a pool of 2D sound-effect sources, driven by config values.
 * CPlaylist holds songs and a cursor, and can walk them through a shuffled order built on first
 * use. PM2AudioController keeps AudioListener.volume matched to AUDIO.Volume each frame and
 * answers per-type volume and enable queries from config. It plays one-shot 2D effects on
 * AudioSource components that it adds to its own GameObject, up to a configurable cap.
 */
using K;
using PM2;
using UnityEngine;
using System;
using System.Collections.Generic;


namespace PM2.Audio
{
    [Serializable]
    public class CPlaylist
    {
        public List<AudioClip> _Songs = new List<AudioClip>();

        public bool _Randomize = false;
        public bool _ShouldFirstSongAlwaysPlaysFirst = false;   //Swaps occurrence of first song (index 0) to play at beginning of playlist; can be nice to start with a "calm" version of a song, and then get-hype for the main playlist


        /// <summary>
        /// Position in play order; with _Randomize it indexes the shuffled list rather than _Songs
        /// directly.
        /// </summary>
        public int _SongIndex = 0;

        /// <summary>
        /// Permutation of song indexes, built lazily and kept until the song count changes.
        /// </summary>
        protected List<int> _RandomizedSongIndxes;




        public int GetCurrentIndex()
        {
            return _SongIndex;
        }

        public AudioClip GetCurrentSong()
        {
            // An empty playlist or an out-of-range index gives null, which also keeps an empty
            // list away from the shuffle code.
            if (_SongIndex < 0 || _SongIndex >= _Songs.Count)
                return null;

            if (_Randomize)
            {
                RandomizeIfNeeded();
                return _Songs[_RandomizedSongIndxes[_SongIndex]];
            }

            return _Songs[_SongIndex];
        }


        /// <summary>
        /// Moves to the next song in the playlist, wrapping around to the first song after the last.
        /// </summary>
        public void AdvanceIndex()
        {
            _SongIndex += 1;
            // With no songs the index stays at 0. Advancing does not reshuffle, so a randomized
            // playlist repeats the same order each cycle.
            if (_SongIndex < 0 || _SongIndex >= _Songs.Count)
                _SongIndex = 0;
        }


        protected void RandomizeIfNeeded()
        {
            // Rebuilt only when the permutation is missing or when songs were added or removed;
            // otherwise the order persists across wraps.
            if (_RandomizedSongIndxes == null || _RandomizedSongIndxes.Count != _Songs.Count)
            {
                _RandomizedSongIndxes = new List<int>(_Songs.Count);

                for (int i = 0; i < _Songs.Count; i++)
                    _RandomizedSongIndxes.Add(i);

                K.Math.Shuffle<int>(_RandomizedSongIndxes);

                //Special gimmick: make sure first song in playlist isn't transposed elsewhere; for songs with an easier  "calmer" version of it to start (and ramp-up/hype) during the playlist.
                if (_ShouldFirstSongAlwaysPlaysFirst)
                {
                    // Finds where song 0 landed and swaps it into slot 0. Example: a shuffle of
                    // [2,0,3,1] has 0 at slot 1, giving [0,2,3,1].
                    int tIndex0OldIndex = 0;
                    for (int i = 0; i < _RandomizedSongIndxes.Count; i++)
                    {
                        if (_RandomizedSongIndxes[i] == 0)
                        {
                            tIndex0OldIndex = i;
                            break;
                        }
                    }

                    int tOldIndex0Val = _RandomizedSongIndxes[0];
                    _RandomizedSongIndxes[0] = 0;
                    _RandomizedSongIndxes[tIndex0OldIndex] = tOldIndex0Val; 
                }
            }
        }
    }



    public class PM2AudioController : MonoBehaviour
    {
        #region PublicValues
        /// <summary>
        /// The inspector value is the default; Start replaces it with AUDIO.MaxSfx2dAudioSources
        /// when that key is set.
        /// </summary>
        public int _Max2dAudioSources = 16;
        #endregion


        #region ProtectedValues
        protected List<AudioSource> _AudioSources = new List<AudioSource>();
        #endregion




        #region BasicMethods
        /// <summary>
        /// Start is called just before any of the Update methods is called the first time.
        /// </summary>
        public void Start()
        {
            _Max2dAudioSources = Globals.sCfg.GetInt("AUDIO.MaxSfx2dAudioSources", _Max2dAudioSources);
        }

        /// <summary>
        /// Update is called every frame, if the MonoBehaviour is enabled.
        /// </summary>
        protected void Update()
        {
            // Read each frame so a change to the setting takes effect without a restart; the
            // listener is written only when the value differs.
            float tGlobalVolume = Globals.sCfg.GetFloat("AUDIO.Volume", 1f);

            if (AudioListener.volume != tGlobalVolume)
                AudioListener.volume = tGlobalVolume;
        }
        #endregion


        #region BASIC2DMETHODS
        /// <summary>
        /// Volume per audio type. Note: Unity's AudioListener.volume setting is separate applies globally.
        /// </summary>
        public float GetSourceTypeVolume(EAudioSourceType inType, float inDefault = 1)
        {
            // The 2D and 3D variants of each kind share one volume key.
            switch (inType)
            {
                case (EAudioSourceType._Ambiance2D) :
                    return Globals.sCfg.GetFloat("AUDIO.AmbianceVolume", inDefault);

                case (EAudioSourceType._Ambiance3D) :
                    return Globals.sCfg.GetFloat("AUDIO.AmbianceVolume", inDefault);

                case (EAudioSourceType._Music2D) :
                    return Globals.sCfg.GetFloat("AUDIO.MusicVolume", inDefault);

                case (EAudioSourceType._Music3D) :
                    return Globals.sCfg.GetFloat("AUDIO.MusicVolume", inDefault);

                case (EAudioSourceType._Sfx2D) :
                    return Globals.sCfg.GetFloat("AUDIO.SfxVolume", inDefault);

                case (EAudioSourceType._Sfx3D) :
                    return Globals.sCfg.GetFloat("AUDIO.SfxVolume", inDefault);
            }

            // Types outside the switch get 1, not inDefault.
            return 1;
        }


        public bool IsSourceTypeEnabled(EAudioSourceType inType, bool inDefault = true)
        {
            // With AUDIO.Enabled off, every type is disabled regardless of the per-type keys.
            if (! Globals.sCfg.GetBool("AUDIO.Enabled", true))
                return false;

            switch (inType)
            {
                case (EAudioSourceType._Ambiance2D) :
                    return Globals.sCfg.GetBool("AUDIO.Ambiance2dEnabled", inDefault);

                case (EAudioSourceType._Ambiance3D) :
                    return Globals.sCfg.GetBool("AUDIO.Ambiance3dEnabled", inDefault);

                case (EAudioSourceType._Music2D) :
                    return Globals.sCfg.GetBool("AUDIO.Music2dEnabled", inDefault);

                case (EAudioSourceType._Music3D) :
                    return Globals.sCfg.GetBool("AUDIO.Music3dEnabled", inDefault);

                case (EAudioSourceType._Sfx2D) :
                    return Globals.sCfg.GetBool("AUDIO.Sfx2dEnabled", inDefault);

                case (EAudioSourceType._Sfx3D) :
                    return Globals.sCfg.GetBool("AUDIO.Sfx3dEnabled", inDefault);
            }

            // Types outside the switch count as enabled.
            return true;
        }



        public void PlaySfx2D(AudioClip inAudioClip, float inVolume = 1, float inPitch = 1)
        {
            if (! IsSourceTypeEnabled(EAudioSourceType._Sfx2D))
                return;

            if (inAudioClip == null)
                return;

            //Find free AudioSource
            AudioSource src = GetFreeAudioSource();
            // When every pooled source is busy and the cap is reached, the effect is dropped; a
            // warning is logged only if DEBUG.LogAudioWarnings is on.
            if (src == null)
            {
                if (Globals.sCfg.GetBool("DEBUG.LogAudioWarnings", false))
                    Log.Warn("AUDIO: Trying to PlaySfx2D [" + inAudioClip.name + "] but no Free AudioSources found (Max: " + _Max2dAudioSources + ")");
                return;
            }

            //Play it
            src.clip = inAudioClip;
            // Final volume is the caller's volume times the Sfx type volume; for example, 0.5 with
            // AUDIO.SfxVolume 0.8 gives 0.4.
            src.volume = inVolume * PM2GameController.GetAudioMan().GetSourceTypeVolume(EAudioSourceType._Sfx2D);
            src.pitch = inPitch;
            src.loop = false;
            // A pan level of 0 plays fully 2D, so the sources' shared position on this GameObject
            // has no effect on the sound.
            src.panLevel = 0;
            src.Play();
        }



        protected AudioSource GetFreeAudioSource()
        {
            // Reuses the first idle source before growing the pool. Sources are never removed, so
            // the pool only grows, and never past _Max2dAudioSources.
            foreach (AudioSource it in _AudioSources)
                if (! it.isPlaying)
                    return it;

            if (_AudioSources.Count < _Max2dAudioSources)
            {
                AudioSource tSrc = gameObject.AddComponent<AudioSource>();
                tSrc.playOnAwake = false;
                _AudioSources.Add(tSrc);
                return tSrc;
            }

            return null;
        }
        #endregion
    }
}
