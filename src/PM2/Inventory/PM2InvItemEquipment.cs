/*
 * Adds equip and use behaviour to inventory items. Equipping swaps in _EquippedScale and saves the
 * previous scale, which unequipping restores after ending any use in progress. UseStart and UseEnd
 * bracket one use. UseStart is refused while a use is running or within the cooldown, and
 * otherwise plays the animation and a looping sound before calling the HandleUseStart hook.
 * Instant-use items end in the same call, and subclasses put their effect in HandleUseStart and
 * HandleUseEnd.
 */
using UnityEngine;
using PM2.Audio;

namespace PM2.Inventory
{
    public class PM2InvItemEquipment : PM2InvItemBase
    {
        [Header("Equipment Properties")]
        public bool _CanBeEquipped = true;
        public bool _CanBeUsedWhenEquipped = true;
        public bool _IsInstantUse = true;
        /// <summary>
        /// Cooldown counted from the end of the previous use; for example, with 1 and a use ending
        /// at time 10, UseStart fails before time 11. Because _UsedLastTime starts at 0, the first
        /// use also waits until game time reaches _UseDelay.
        /// </summary>
        public float _UseDelay = 1f;
        public bool _PlayAnimationOnUse = true;
        public Vector3 _EquippedScale = Vector3.one;
        public Vector3 _EquippedPosition = Vector3.zero;

        protected Vector3 _NormalScale = Vector3.one;
        protected bool _IsEquipped;

        protected float _UsedLastTime;
        protected bool _IsBeingUsed;
        protected float _UseStartTime;

        [Header("Equipment Sfx")]
        public AudioClip _SfxEquip;
        public AudioClip _SfxUsing;
        public AudioClip _SfxWrongTarget;

        protected Animation _myAnimation;
        protected AudioSource _myUsingAudioSource;

        protected override void Awake()
        {
            base.Awake();
            _myAnimation = GetComponent<Animation>();
        }

        public virtual void HandleEquipped()
        {
            _NormalScale = transform.localScale;
            transform.localScale = _EquippedScale;

            _IsEquipped = true;

            if(_SfxEquip)
            {
                PM2GameController.GetAudioMan().PlaySfx2D(_SfxEquip, 1, 1);
            }
        }

        public virtual void HandleUnequipped()
        {
            UseEnd();
            _IsEquipped = false;

            transform.localScale = _NormalScale;
        }

        public bool IsEquipped()
        {
            return _IsEquipped;
        }

        public virtual bool UseStart()
        {
            return UseStart(null);
        }

        public virtual bool UseStart(GameObject inTarget)
        {
            if (_IsBeingUsed)
                return false;

            if (PM2SceneLogicMain.Get().GetGameTime() - _UsedLastTime < _UseDelay)
                return false;

            _IsBeingUsed = true;
            _UseStartTime = PM2SceneLogicMain.Get().GetGameTime();

            if (_myAnimation && _PlayAnimationOnUse)
            {
                _myAnimation.Play();
            }

            if(PM2GameController.GetAudioMan().IsSourceTypeEnabled(EAudioSourceType._Sfx3D) && _SfxUsing)
            {
                // The looping AudioSource is created on first use and reused afterwards; its
                // volume is refreshed from the 3D sfx volume at each start.
                if(_myUsingAudioSource == null)
                {
                    _myUsingAudioSource = this.gameObject.AddComponent<AudioSource>();
                    _myUsingAudioSource.clip = _SfxUsing;
                    _myUsingAudioSource.playOnAwake = false;
                    _myUsingAudioSource.loop = true;
                }

                _myUsingAudioSource.volume = PM2GameController.GetAudioMan().GetSourceTypeVolume(EAudioSourceType._Sfx3D);
                _myUsingAudioSource.Play();
            }

            HandleUseStart(inTarget);

            // Instant use runs the whole end path now, so the cooldown starts immediately.
            if (_IsInstantUse)
            {
                UseEnd();
            }

            return true;
        }

        /// <summary>
        /// Does nothing unless a use is in progress, so HandleUnequipped can call it without
        /// checking.
        /// </summary>
        public virtual void UseEnd()
        {
            if (!_IsBeingUsed)
                return;

            if (_myAnimation && _PlayAnimationOnUse)
            {
                _myAnimation.Stop();
                // After the animation stops, the item's local pose is reset to the parent's origin
                // with no rotation.
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.Euler(Vector3.zero);
            }

            if (_myUsingAudioSource)
            {
                _myUsingAudioSource.Stop();
            }

            HandleUseEnd();

            _IsBeingUsed = false;
            // The cooldown in UseStart is measured from this time.
            _UsedLastTime = PM2SceneLogicMain.Get().GetGameTime();
        }

        protected virtual void HandleUseStart(GameObject inTarget)
        {
        }

        protected virtual void HandleUseEnd()
        {
        }

        /// <summary>
        /// Accepts any target by default; subclasses can narrow it.
        /// </summary>
        public virtual bool IsValidUseTarget(GameObject inTarget)
        {
            return true;
        }
    }
}
