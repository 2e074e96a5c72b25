/*
 * Jitters the object's local position around the spot it held at Start. Each frame the three
 * per-axis CAxisSetting instances advance their own random offset, and Update adds those offsets
 * to the stored position, replacing any other change to localPosition.
 */
using UnityEngine;

namespace K
{
    /// <summary>
    /// Shakes the gameobject this class is attached to around.
    /// </summary>
    public class KShaker : MonoBehaviour
    {
        protected Vector3 _OriginalPos;

        //
        [System.Serializable]
        public class CAxisSetting
        {
            public float _Amplitude = 1f;
            public float _Speed = 1f;

            public float _Current;
            protected float _ShakeTarget;
            protected float _ShakeLerp;
            protected float _LastCurrent;

            public void Update()
            {
                // A new random target in [-_Amplitude, _Amplitude] is picked on the first frame,
                // while the target is still 0, and whenever the lerp finishes; each move then
                // takes 1/_Speed seconds, for example 0.5 s at speed 2.
                if (_ShakeTarget == 0.0f || _ShakeLerp >= 1.0f)
                {
                    _LastCurrent = _Current;
                    _ShakeLerp = 0.0f;
                    _ShakeTarget = Random.Range(-_Amplitude, _Amplitude);
                }

                _ShakeLerp += Time.deltaTime * _Speed;
                _Current = Mathf.Lerp(_LastCurrent, _ShakeTarget, _ShakeLerp);
            }
        }

        public CAxisSetting _AxisX = new CAxisSetting();
        public CAxisSetting _AxisY = new CAxisSetting();
        public CAxisSetting _AxisZ = new CAxisSetting();
        
        //
        void Start()
        {
            _OriginalPos = transform.localPosition;
        }

        void Update()
        {
            _AxisX.Update();
            _AxisY.Update();
            _AxisZ.Update();

            Vector3 pos = new Vector3();
            pos.x = _OriginalPos.x + _AxisX._Current;
            pos.y = _OriginalPos.y + _AxisY._Current;
            pos.z = _OriginalPos.z + _AxisZ._Current;

            transform.localPosition = pos;
        }


    }
}
