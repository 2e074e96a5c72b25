/*
 * Shows a scrolling credits list. On push it fills a rich text label with leading blank lines
 * followed by every localized credits string, fixed sections first, then schedules the scroll.
 * Each frame the scroll panel advances until the end of the text reaches the bottom of the panel.
 * Closing returns to the main menu when opened during a game and otherwise just pops the screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Teldelin.Gui
{
    public class KarGuiScreenLogicCredits : K.Gui.KGuiScreenLogic
    {
		//
		// REFERENCES
		private dfScrollPanel _ScrollPanel = null;
		private dfRichTextLabel _CreditsLabel = null;
		
		//
		// DATA
		protected bool _IsEndgameCredits = false;
		
		public bool _ConvertNewspacesToBr = true;
		public float _ScrollSpeed = 1.0f;
		public float _ScrollInitialDelay = 1.0f;
		protected float _ScrollStartTime = 0.0f;
		
		public override void HandlePushedOnStack()
		{
			base.HandlePushedOnStack();
			
			if(PM2.PM2SceneLogicMain.Exists())
			{
				// An existing main scene logic means these credits run at the end of a game, so
				// closing must leave the game scene.
				_IsEndgameCredits = true;
			}
			
			dfButton btnClose = K.Unity.GetThisOrChildComponentRecursive<dfButton>(gameObject, "btnClose");
			if(btnClose)
			{
				btnClose.Click += OnQuitClick;
			}
			
			_ScrollPanel = (K.Unity.FindGameObjectChildRecursive(gameObject, "CreditsScrollPanel")).GetComponent<dfScrollPanel>();
			_CreditsLabel = (K.Unity.FindGameObjectChildRecursive(gameObject, "lblCredits")).GetComponent<dfRichTextLabel>();
			if(_CreditsLabel == null || _ScrollPanel == null)
			{
				K.Log.Error("Ack Credits doesnt have proper field!");
				return;
			}
			
			_CreditsLabel.Text = string.Empty;
			List<string> uiduplicationcheck = new List<string>();
			
			_CreditsLabel.Text = string.Empty;
			
			//subvert scroll limit check
			for(int i=0; i<(_ScrollPanel.Height/_CreditsLabel.FontSize); i++)
			{
				_CreditsLabel.Text += "\n";
			}
				
			// These ids come first and in this order; keys found below are only appended after
			// them.
			uiduplicationcheck.Add("credits_main");
			uiduplicationcheck.Add("credits_tech0");
			uiduplicationcheck.Add("credits_art0");
			uiduplicationcheck.Add("credits_art1");
			uiduplicationcheck.Add("credits_audio0");
			uiduplicationcheck.Add("credits_testing0");
			uiduplicationcheck.Add("credits_thanks");
			
			foreach(DictionaryEntry entry in K.Lang.sLocalizationManager._Data)
			{
				string key = ((string)entry.Key);

				// Picks up every other "credits." key from the localization data; the prefix check
				// ignores case, but the extracted id keeps its original case.
				if(key.ToLower().StartsWith("credits."))
				{
					string uid = key.Substring("credits.".Length);
					
					//make sure we don't have two credits lines of the same UID!
					if(!uiduplicationcheck.Contains(uid))
					{
						uiduplicationcheck.Add(uid);
					}
				}
			}

			foreach(string id in uiduplicationcheck)
			{
				// Ids with no localized string are skipped; each present one is followed by a
				// blank line.
				if(K.Lang.HasStr("credits", id, false))
				{
					_CreditsLabel.Text +=
						K.Lang.GetStr("credits", id) + "\n\n";
				}
			}
			
			if(_ConvertNewspacesToBr)
			{
				// Turns each newline into an explicit break tag for the rich text label.
				_CreditsLabel.Text = _CreditsLabel.Text.Replace("\n", "<br />\n");
			}

			// Scrolling begins _ScrollInitialDelay seconds after the push; _ScrollSpeed is in
			// scroll units per second.
			_ScrollStartTime = Time.time + _ScrollInitialDelay;
		}
		
		public override void UpdateGuiScreen()
		{
			base.UpdateGuiScreen();
			
			//begin scroll
			if(_ScrollPanel && _ScrollStartTime != -1.0f && Time.time > _ScrollStartTime)
			{
				Vector2 scroll = _ScrollPanel.ScrollPosition;
				scroll.y += _ScrollSpeed * Time.deltaTime;
				_ScrollPanel.ScrollPosition = scroll;
				
				// Stops once the label's bottom reaches the panel's bottom; -1 marks the scroll as
				// finished.
				if(scroll.y >= _CreditsLabel.Size.y - _ScrollPanel.Size.y)
				{
					_ScrollStartTime = -1.0f;
				}
			}
			
			//quit on escape
			if(cInput.GetButtonUp("Escape"))
			{
				// Escape acts like the close button.
				OnQuitClick(null, null);
			}
		}
		
		public void OnQuitClick( dfControl control, dfMouseEventArgs mouseEvent )
		{
			if(_IsEndgameCredits)
			{
				PM2.PM2GameController.Get().ReturnToMainMenu();
			}
			else
			{
				PopSelf();
			}
		}
	}
}
