/*
 * Drives the conversation screen from the scene's conversation manager. On push it may swap the
 * thread label and response buttons to the default font. It then calls RefreshThreadAndResponses,
 * which writes the current thread text and fills the numbered response buttons. A response is
 * picked by clicking its button or pressing the matching Select key; both paths call PickAnswer
 * and refresh. Each frame the screen pops itself once the conversation ends, and it fades a
 * suspicion-change label in and out after NotifySuspicionChanged records a start time.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Teldelin.Gui
{
	public class KarGuiScreenLogicConvo : K.Gui.KGuiScreenLogic
	{
		protected dfLabel _lblSuspicionChanged = null;
		/// <summary>
		/// Game time when the suspicion label was last triggered; -1 means no fade is running.
		/// </summary>
		protected float _SuspicionChangeTime = -1.0f;
		
		public override void Awake()
		{
			base.Awake();
			_lblSuspicionChanged = K.Unity.GetComponentInChild<dfLabel>(gameObject, "lblSuspicionIncreased");
			if(_lblSuspicionChanged)
			{
				// Starts invisible; it only appears through the fade in UpdateGuiScreen.
				_lblSuspicionChanged.Opacity = 0.0f;
			}
		}
		
		public override void HandlePushedOnStack()
		{
			base.HandlePushedOnStack();

			// When the GAME.UseStyleziedConvoFont setting is false, the default GUI font replaces
			// the styled one on the thread and on each button named guiconvo_response0 upward.
			if(!K.Globals.sCfg.GetBool("GAME.UseStyleziedConvoFont", true))
			{
				dfFontBase fnt = PM2.PM2GameController.GetGuiManager()._DefaultFontDF;
				if(fnt)
				{
					dfLabel thread = K.Unity.GetChildComponentRecursive<dfLabel>(gameObject, "guiconvo_thread");
					if(thread)
					{
						thread.Font = fnt;
						thread.UpdateFontInfo();
					}
					
					dfPanel panel = K.Unity.GetChildComponentRecursive<dfPanel>(gameObject, "guiconvo_responsepanel");
					if(panel)
					{
						for(int i=0; i<panel.gameObject.transform.childCount; i++)
						{
							dfButton btn = panel.Find("guiconvo_response" + i) as dfButton;
							if(btn)
							{
								btn.Font = fnt;
								btn.UpdateFontInfo();
							}
						}
					}
				}
			}

			RefreshThreadAndResponses();
		}
		
		public void PickResponse( dfControl control, dfMouseEventArgs mouseEvent )
		{
			if(PM2.PM2SceneLogicMain.Get(true).GetConvoManager() == null)
			{
				return;
			}
			
			//hacky, but works
			uint ctr = 0;
			// The answer index is the last character of the button name, so guiconvo_response2
			// picks answer 2.
			if(uint.TryParse(control.name.Substring(control.name.Length - 1), out ctr))
			{
				PM2.PM2SceneLogicMain.Get(true).GetConvoManager().PickAnswer(ctr);
				RefreshThreadAndResponses();
			}
			else
			{
				K.Log.Error("ConvoGUI failed to parse answer ID for button of name: " + control.name);
			}
		}

		private void RefreshThreadAndResponses()
		{
			if(!PM2.PM2SceneLogicMain.Get(true).GetConvoManager().IsConversing())
			{
				return;
			}
			
			K.Convo.CNodeThread thread = PM2.PM2SceneLogicMain.Get(true).GetConvoManager().GetCurrentThreadNode();
			List<K.Convo.CNodeResponse> responses = PM2.PM2SceneLogicMain.Get(true).GetConvoManager().GetCurrentResponseNodes();
			
			//GUI Elements
			if(thread == null)
			{
				K.Log.Warn("KarGuiScreenLogicConvo: Convo Manager doesn't have a current thread!");
				return;
			}
				
			Transform threadctrl = gameObject.transform.FindChild("guiconvo_thread");
			dfLabel label = threadctrl ? threadctrl.gameObject.GetComponent<dfLabel>() : null;
			
			if(label == null)
			{
				K.Log.Error("KarGuiScreenLogicConvo: Convo GUI object doesn't have a label titled \"guiconvo_thread\"!");
				return;
			}
			
			label.Text = KarGameController.SwapMoneySymbol(thread.GetParsedText(), false);
			
			
			//RESPONSES
			GameObject responseobj = K.Unity.GetGameObjectChild(gameObject, "guiconvo_responsepanel");
			dfPanel panel = K.Unity.GetComponentInChild<dfPanel>(gameObject, "guiconvo_responsepanel");
			
			if(panel == null)
			{
				K.Log.Error("KarGuiScreenLogicConvo: Convo GUI object doesn't have a panel titled \"guiconvo_responsepanel\"!");
				return;
			}
			
			// Responses beyond the number of available buttons are logged and never shown.
			if(responses.Count > responseobj.transform.childCount)
			{
				K.Log.Error("KarGuiScreenLogicConvo: Convo GUI doesn't have enough response buttons (we need " + responses.Count + ")!");
			}
			
			//hide all
			for(int i=0; i<responseobj.transform.childCount; i++)
			{
				dfButton btn = panel.Find("guiconvo_response" + i) as dfButton;
				if(btn == null)
				{
					K.Log.Error("KarGuiScreenLogicConvo: Convo GUI \"guiconvo_responsepanel\" has a child that isn't a button!");
					continue;
				}

				btn.Unfocus();
				// With a controller in use, the first response takes focus so it can be picked
				// without a mouse.
				if(i == 0 && PM2.PM2SceneLogicMain.Get(true).IsPlayerUsingController())
				{
					btn.Focus();
				}

				if(i < responses.Count)
				{
					btn.gameObject.SetActive(true);
					btn.IsVisible = true;
					// Labels are one-based: button 0 reads "[1]", matching the Select1 input that
					// picks answer 0 in UpdateGuiScreen.
					btn.Text = "[" + (i+1) + "] " + 
						KarGameController.SwapMoneySymbol(responses[i].GetParsedText(), false);
				}
				else
				{
					// Buttons past the response count are hidden but left active.
					btn.IsVisible = false;
				}
			}

			HandleControlsChanged();
		}
		
		public override void UpdateGuiScreen()
		{
			// The screen closes itself when no conversation manager exists or the conversation has
			// finished.
			if(PM2.PM2SceneLogicMain.Get(true).GetConvoManager() == null)
			{
				PM2.PM2GameController.GetGuiManager().PopScreen(this);
				return;
			}
			
			if(!PM2.PM2SceneLogicMain.Get(true).GetConvoManager().IsConversing())
			{
				PM2.PM2GameController.GetGuiManager().PopScreen(this);
				return;
			}
			
			List<K.Convo.CNodeResponse> responses = PM2.PM2SceneLogicMain.Get(true).GetConvoManager().GetCurrentResponseNodes();
			for(uint i=0; i<(uint)responses.Count; i++)
			{
                // Returns right after a pick, so at most one answer is taken per frame and the
                // stale response list is not read again.
                if (cInput.GetButtonUp("Select" + (i + 1)) 
                && PM2.PM2SceneLogicMain.Get(true).GetConvoManager() != null)
				{
					PM2.PM2SceneLogicMain.Get(true).GetConvoManager().PickAnswer(i);
					RefreshThreadAndResponses();
					return;
				}
			}
			
			if(_SuspicionChangeTime > 0.0f && _lblSuspicionChanged != null)
			{
				float showtime = K.Globals.sCfg.GetFloat("GUI.SuspicionChangeNotifiersShowtime", 3.0f);
				float delta = PM2.PM2SceneLogicMain.Get(true).GetGameTime() - _SuspicionChangeTime;
				// With the default showtime of 3 seconds the label fades in over 0 to 1.5 s and is
				// at full opacity from 1.5 to 4.5 s. It fades out from 4.5 to 6 s, so at 5.25 s
				// the opacity is 1 - 0.75/1.5 = 0.5.
				if(delta < (showtime/2.0f))
				{
					//fade in
					float frac = (delta / (showtime/2.0f));
					_lblSuspicionChanged.Opacity = frac;
				}
				else if(delta > showtime*1.5f)
				{
					//fade out
					float frac = (1.0f - (delta - (showtime*1.5f))/(showtime/2.0f));
					// Once the fade-out reaches zero the label is cleared and the timer reset,
					// which stops further updates.
					if(frac <= 0.0f)
					{
						_lblSuspicionChanged.Opacity = 0.0f;
						_SuspicionChangeTime = -1.0f;
					}
					else
					{
						_lblSuspicionChanged.Opacity = frac;
					}
				}
				else
				{
					//max brightness
					_lblSuspicionChanged.Opacity = 1.0f;
				}
			}
		}
		
		public void NotifySuspicionChanged(int inAmount)
		{
			if(_lblSuspicionChanged == null)
			{
				return;
			}
			
			// A zero change leaves the label and timer untouched; a negative amount picks the
			// decreased text.
			if(inAmount > 0)
			{
				_lblSuspicionChanged.Text = K.Lang.GetStr("gui", "SuspicionIncreased");
			}
			else if(inAmount == 0)
			{
				return;
			}
			else //inAmount < 0
			{
				_lblSuspicionChanged.Text = K.Lang.GetStr("gui", "SuspicionDecreased");
			}
			
			// Setting the start time restarts the fade even if one is already running.
			_SuspicionChangeTime = PM2.PM2SceneLogicMain.Get(true).GetGameTime();
		}
	}
}
