/*
 * Plays an ordered list of closing text messages on one label, then reports through
 * IsDoneShowingMessages that all have been shown. HandlePushedOnStack must run first: it finds the
 * label, the optional skip-hint label and the optional background, and sets them transparent. Each
 * UpdateGuiScreen call then adds the engine time delta to one shared timer. The timer drives a
 * one-time start delay and then a FadeIn, Showing, FadeOut, Pause cycle per message. With the
 * defaults, the first message appears after 5 seconds and each message takes 3 + 5 + 3 + 1 = 12
 * seconds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PM2;
using PM2.Quest;
using K;
using K.Gui;

namespace Teldelin.Gui
{
    public class KarGuiScreenLogicEndgameMessages : KGuiScreenLogic
    {
        /// <summary>
        /// Messages shown in list order; a null or empty list marks the screen done as soon as it
        /// is pushed.
        /// </summary>
        public List<string> _Messages;
        /// <summary>
        /// Times below are in the engine's time units; the start delay runs once, before the first
        /// message begins to fade in.
        /// </summary>
        public float _StartDelay = 5.0f;
        /// <summary>
        /// A value of zero or less disables the timeout, so a message only leaves the Showing state
        /// when Interact is released and skipping is allowed.
        /// </summary>
        public float _MessageShowTime = 5.0f;
        public float _MessageFadeTime = 3.0f;
        public float _MessagePauseTime = 1.0f;
        public bool _AllowInteractToSkip = true;

        /// <summary>
        /// -1 means the start delay is still running; otherwise it indexes _Messages.
        /// </summary>
        protected int _MessageIndex = -1;
        /// <summary>
        /// Starts at FadeIn, the enum's first value, so the first message fades in right after the
        /// start delay.
        /// </summary>
        protected EMessageDisplayState _MessageState;
        /// <summary>
        /// Time spent in the current state; it is reset to 0 on every state change.
        /// </summary>
        protected float _MessageLerp;
        protected dfLabel _MessageLabel;
        protected dfLabel _ContinueMsgLabel;
        protected float _MsgOpacity;
        protected dfSprite _Background;
        /// <summary>
        /// The background's authored opacity, captured on push so the first fade-in can scale
        /// toward it.
        /// </summary>
        protected float _BackgroundDesiredOpacity;
        /// <summary>
        /// Set during the first Showing frame, so only the first message fades the background in;
        /// later messages leave it fully shown.
        /// </summary>
        protected bool _BackgroundFadedIn;

        protected bool _IsDone;

        public bool IsDoneShowingMessages()
        {
            return _IsDone;
        }

        public override void HandlePushedOnStack()
        {
            base.HandlePushedOnStack();
            // Find the label
            if (_Messages == null || _Messages.Count == 0)
            {
                // With nothing to show, no label is looked up, so UpdateGuiScreen exits early on
                // the null label.
                _IsDone = true;
                return;
            }

            _MessageLabel = Unity.FindGameObjectChildRecursive(gameObject, "lblText").GetComponent<dfLabel>();
            _MessageLabel.Opacity = 0.0f;
            // The first message is loaded now, while it is still invisible, so it is ready when
            // the start delay ends.
            _MessageLabel.Text = _Messages[0];

            _ContinueMsgLabel = Unity.FindGameObjectChildRecursive(gameObject, "lblSkipMsg").GetComponent<dfLabel>();
            // The skip hint is optional, and it is hidden when Interact skipping is off.
            if (_ContinueMsgLabel)
            {
                _ContinueMsgLabel.Opacity = 0.0f;
                if (!_AllowInteractToSkip)
                {
                    _ContinueMsgLabel.Hide();
                }
            }

            _Background = Unity.FindGameObjectChildRecursive(gameObject, "Background").GetComponent<dfSprite>();
            if (_Background)
            {
                // Keep the authored opacity as the target, then start fully transparent.
                _BackgroundDesiredOpacity = _Background.Opacity;
                _Background.Opacity = 0.0f;
            }
        }

        public override void UpdateGuiScreen()
        {
            base.UpdateGuiScreen();
            if (_MessageLabel == null) return;
            if (IsDoneShowingMessages())
            {
                return;
            }

            _MessageLerp += PM2SceneLogicMain.Get().GetEngineTimeDelta();

            if (_MessageIndex == -1)
            {
                // Handle initial pause
                if (_MessageLerp >= _StartDelay)
                {
                    _MessageLerp = 0;
                    _MessageIndex = 0;
                }
                return;
            }

            // Handle the inner states.
            switch (_MessageState)
            {
                case EMessageDisplayState.FadeIn:
                    // Opacity follows the timer; with a 3-second fade, 1.5 seconds in gives 0.5.
                    // Mathf.Lerp clamps, so overshoot stays at 1.
                    _MsgOpacity = Mathf.Lerp(0.0f, 1.0f, _MessageLerp / _MessageFadeTime);
                    if (_MessageLerp >= _MessageFadeTime)
                    {
                        _MessageState = EMessageDisplayState.Showing;
                        _MessageLerp = 0;
                    }
                    if (!_BackgroundFadedIn && _Background != null)
                    {
                        _Background.Opacity = _MsgOpacity * _BackgroundDesiredOpacity;
                    }
                    break;
                case EMessageDisplayState.Showing:
                    _MsgOpacity = 1.0f;
                    if (_Background != null)
                    {
                        _Background.Opacity = _BackgroundDesiredOpacity;
                    }
                    _BackgroundFadedIn = true;

                    // Leave Showing on timeout or on release of the Interact button, whichever
                    // comes first.
                    if ((_MessageShowTime > 0 && _MessageLerp >= _MessageShowTime) || (_AllowInteractToSkip && cInput.GetButtonUp("Interact")))
                    {
                        _MessageState = EMessageDisplayState.FadeOut;
                        _MessageLerp = 0;
                    }
                    break;
                case EMessageDisplayState.FadeOut:
                    // At the end of this fade the clamped lerp reaches exactly 0, so the label is
                    // already invisible when the pause starts.
                    _MsgOpacity = Mathf.Lerp(1.0f, 0.0f, _MessageLerp / _MessageFadeTime);
                    if (_MessageLerp >= _MessageFadeTime)
                    {
                        _MessageState = EMessageDisplayState.Pause;
                        _MessageLerp = 0;
                    }
                    break;
                case EMessageDisplayState.Pause:
                    _MsgOpacity = 0.0f;
                    if (_MessageLerp >= _MessagePauseTime)
                    {
                        _MessageState = EMessageDisplayState.FadeIn;
                        _MessageLerp = 0;
                        // The next message text is set at the start of its fade-in, while opacity
                        // is still 0.
                        _MessageIndex = _MessageIndex + 1;
                        if (_MessageIndex < _Messages.Count)
                        {
                            _MessageLabel.Text = _Messages[_MessageIndex];
                        }
                        else
                        {
                            // Past the last message the label is cleared and the screen is marked
                            // done; returning skips the opacity write, but the label is already at
                            // 0 from the fade-out.
                            _MessageLabel.Text = string.Empty;
                            _IsDone = true;
                            return;
                        }
                    }
                    break;
                default:
                    break;
            }

            // The skip hint fades in and out together with the message.
            if (_ContinueMsgLabel)
            {
                _ContinueMsgLabel.Opacity = _MsgOpacity;
            }
            _MessageLabel.Opacity = _MsgOpacity;
        }
        public enum EMessageDisplayState
        {
            FadeIn,
            Showing,
            FadeOut,
            Pause
        };
    }
}
