/*
 * Plays a sequence of splash screens behind a full-screen fader Graphic whose alpha is driven by a
 * four-state loop in Update: fade in, hold, fade out and switch screen, then intermission. Start
 * collects the children of the screens container, leaving out the fader panel, hides them all and
 * shows the first one. After the intermission that follows the last screen, the named next scene
 * is loaded if one is set.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace K
{
    public class KSplashScreensFader : MonoBehaviour
    {
        public Graphic _FaderPanel;
        public GameObject _ScreensList;
        public string _NextSceneName;

        public float _FadeTime = 1.0f;
        public float _HoldTime = 2.0f;
        public float _IntermissionTime = 1.0f;

        protected List<GameObject> _Screens = new List<GameObject>();
        protected int _CurrentScreen = -1;
        /// <summary>
        /// Alpha of the fader panel; it starts at 1, so the first screen begins fully covered.
        /// </summary>
        protected float _CurrentFade = 1.0f;
        protected float _StartTime;
        
        /// <summary>
        /// 0 fades in, 1 holds, 2 fades out and switches screens, 3 waits between screens, then the
        /// cycle returns to 0.
        /// </summary>
        protected int _State = 0;
        protected float _CurrentHold;

        //
        void Start()
        {
            if (_FaderPanel == null)
                _FaderPanel = Unity.GetChildComponentRecursive<Graphic>(gameObject, "Fader");
            _FaderPanel.gameObject.SetActive(true);

            if (_ScreensList == null)
                _ScreensList = Unity.GetChildComponentRecursive<Transform>(gameObject, "ScreensList").gameObject;

            foreach (Transform ch in _ScreensList.transform)
            {
                if (ch.gameObject != _FaderPanel.gameObject)
                {
                    _Screens.Add(ch.gameObject);
                    ch.gameObject.SetActive(false);
                }
            }

            _StartTime = Time.time;

            _CurrentScreen = 0;

            if (_Screens.Count == 0)
            {
                Log.Error("No fading screens!");
                return;
            }
            _Screens[_CurrentScreen].SetActive(true);
        }

        protected void UpdateFaderColor()
        {
            Color color = _FaderPanel.color;
            color.a = _CurrentFade;
            _FaderPanel.color = color;
        }

        void Update()
        { 
            if (_State == 0)
            {
                // Alpha falls by 1/_FadeTime per second, so with the default of 1 s the panel goes
                // from opaque to clear in about one second.
                _CurrentFade = Mathf.Clamp01(_CurrentFade - Time.deltaTime * (1.0f / _FadeTime));
                UpdateFaderColor();
                if (_CurrentFade <= 0.0f)
                {
                    _State = 1;
                    // Each state change returns at once, so the next state starts on the following
                    // frame.
                    return;
                }
            }

            if (_State == 1)
            {
                _CurrentHold += Time.deltaTime * 1.0f/_HoldTime;
                if (_CurrentHold >= 1.0f)
                {
                    _State = 2;
                    _CurrentHold = 0.0f;
                    return;
                }
            }

            if (_State == 2)
            {
                _CurrentFade = Mathf.Clamp01(_CurrentFade + Time.deltaTime * (1.0f / _FadeTime));
                UpdateFaderColor();
                if (_CurrentFade >= 1.0f)
                {
                    _State = 3;
                    // The screen switch happens while the panel is fully opaque, which hides the
                    // swap; only the new index stays active, and once the index passes the last
                    // screen, none is active.
                    _CurrentScreen++;
                    _CurrentHold = 0.0f;
                    for (int i = 0; i < _Screens.Count; ++i)
                    {
                        _Screens[i].SetActive(_CurrentScreen == i);
                    }                
                    return;
                }
            }

            if (_State == 3)
            {
                _CurrentHold += Time.deltaTime * 1.0f/_IntermissionTime;
                if (_CurrentHold >= 1.0f)
                {
                    _State = 0;
                    _CurrentHold = 0.0f;

                    if (_CurrentScreen >= _Screens.Count)
                    {
                        if (!string.IsNullOrEmpty(_NextSceneName))
                        {
                        	Application.LoadLevel(_NextSceneName);
                        }
                        return;
                    }
                    return;
                }
            }

        }
    }
}
