/*
 * Keeps a scene object's AudioSource components in line with the audio settings for its type. At
 * start it records the first source's volume as the baseline and starts that source playing. Every
 * update it then enables or disables the sources and sets each one to the baseline times the type
 * volume.
 */
using K;
using UnityEngine;

namespace PM2.Audio
{
    [DontStore]
    public class PM2AudioSource : PM2EntityBehavior
    {
        public EAudioSourceType _AudioType = EAudioSourceType._Ambiance3D;


        protected float _OriginalVolume = 1;



        protected override void EntityStart()
        {
            //Enable/disable to match type volume/config
            AudioSource[] tSources = gameObject.GetComponents<AudioSource>();
            if (tSources.Length == 0)
                return;

            // Only the first source's volume is recorded, so any other sources are set to that
            // same scaled value.
            _OriginalVolume = tSources[0].volume;
            tSources[0].Play();
            HandleConfigChanged();

            if (tSources.Length > 1)
                K.Log.Warn("PM2AudioSource " + gameObject.name + " has more than 1 AudioSource component, volume won't be adjusted properly");
        }


        protected override void EntityUpdate()
        {
            base.EntityUpdate();
            HandleConfigChanged();
        }


        public void HandleConfigChanged()
        {
            bool tEnabled = PM2GameController.GetAudioMan().IsSourceTypeEnabled(_AudioType);
            float tVolume = _OriginalVolume * PM2GameController.GetAudioMan().GetSourceTypeVolume(_AudioType);

            AudioSource[] tSources = gameObject.GetComponents<AudioSource>();
            foreach (AudioSource it in tSources)
            {
                if (it.enabled != tEnabled)
                    it.enabled = tEnabled;

                if (it.volume != tVolume)
                    it.volume = tVolume;
            }
        }
    }
}
