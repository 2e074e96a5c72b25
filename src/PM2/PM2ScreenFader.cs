/*
 * Draws a full-screen black GUITexture and moves its alpha toward 0 or 1 each frame at a signed
 * rate. FadeToBlack and FadeFromBlack only set that rate: positive darkens, negative clears, and a
 * zero duration jumps straight to the end value. Update applies rate × deltaTime, clamps the
 * result and stops the fade at either end. It disables the texture once it is fully clear and
 * idle. FadeOutAndIn also schedules an automatic FadeFromBlack at a Time.time deadline. On Awake
 * the screen starts black and fades in over _LevelLoadFadeInDuration, unless that value is zero or
 * less.
 */
using UnityEngine;

namespace PM2 {
    public class PM2ScreenFader : MonoBehaviour {
        public Texture _Texture;
        private GUITexture _GuiTexture;
        /// <summary>
        /// Alpha change per second: positive darkens, negative clears, zero means idle.
        /// </summary>
        protected float _FadeSpeed;
        protected float _AutoFadeInDuration;

        public float _LevelLoadFadeInDuration = 3;
        /// <summary>
        /// Time.time at which Update starts the scheduled fade-in; -1 means none is scheduled.
        /// </summary>
        protected float _AutoFadeInAtTime = -1;

        void Awake() {
            if( _GuiTexture == null ) {
                _GuiTexture = gameObject.AddComponent<GUITexture>();
            }
            _GuiTexture.texture = _Texture;
            _GuiTexture.color = UnityEngine.Color.black;
            // The inset is sized from the screen only here, so it matches the screen size at
            // Awake.
            _GuiTexture.pixelInset = new Rect( 0, 0, Screen.width, Screen.height );

            if( _LevelLoadFadeInDuration <= 0 ) {
                _GuiTexture.enabled = false;
                SetAlpha( 0 );
            } else {
                SetAlpha( 1 );
                FadeFromBlack( _LevelLoadFadeInDuration );
            }
        }

        public void FadeToBlack( float inDuration = 1 ) {
            if( inDuration == 0 ) {
                _FadeSpeed = 0;
                SetAlpha( 1 );
            } else {
                // A duration of 2 gives speed 0.5, so alpha climbs from 0 to 1 in 2 seconds;
                // starting from a partly dark screen it finishes sooner.
                _FadeSpeed = (1.0f / inDuration);
            }
        }

        public void FadeFromBlack( float inDuration = 1 ) {
            if( inDuration == 0 ) {
                _FadeSpeed = 0;
                SetAlpha( 0 );
            } else {
                _FadeSpeed = -(1.0f / inDuration);
            }
        }

        public void ChangeColor( Color inColor ) {
            inColor.a = _GuiTexture.color.a;
            _GuiTexture.color = inColor;
        }

        public void FadeOutAndIn( float inOutDuration, float inPauseDuration, float inInDuration ) {
            FadeToBlack( inOutDuration );
            // At Time.time 5 with out 1 and pause 0.5, the fade-in starts on the first frame at or
            // after 6.5.
            _AutoFadeInAtTime = Time.time + inOutDuration + inPauseDuration;
            _AutoFadeInDuration = inInDuration;
        }

        public bool IsFading() {
            return _FadeSpeed != 0;
        }

        // Update is called once per frame
        void Update() {

            // A texture left disabled while its alpha is above zero is turned back on so the cover
            // shows.
            if( !_GuiTexture.enabled && _GuiTexture.color.a > 0 ) {
                _GuiTexture.enabled = true;
            } else if( _FadeSpeed == 0 && _GuiTexture.color.a == 0 ) {
                _GuiTexture.enabled = false;
                // gui disabled, nothing more to do this frame
                return;
            }
            _GuiTexture.enabled = true;

            // Adjust fade alpha
            float a = _GuiTexture.color.a;
            // A fade toward the alpha the cover already has ends on this step too.
            if( _FadeSpeed > 0 ) {
                a += _FadeSpeed * Time.deltaTime;
                if( a >= 1 ) {
                    _FadeSpeed = 0;
                }
            } else if( _FadeSpeed < 0 ) {
                a += _FadeSpeed * Time.deltaTime;
                if( a <= 0 ) {
                    _FadeSpeed = 0;
                }
            }
            // Clamping stops overshoot: at alpha 0.95 with speed 1 and a 0.1 s frame, alpha
            // becomes 1 rather than 1.05.
            a = Mathf.Clamp01( a );
            SetAlpha( a );

            // Do auto fade in or out
            if( _AutoFadeInAtTime > 0 && Time.time >= _AutoFadeInAtTime ) {
                _AutoFadeInAtTime = -1;
                FadeFromBlack( _AutoFadeInDuration );
            }
        }

        protected void SetAlpha( float inA ) {
            _GuiTexture.color = new Color( _GuiTexture.color.r, _GuiTexture.color.g, _GuiTexture.color.b, inA );
        }
    }
}
