/*
 * A developer console that shows recent log entries and runs typed commands through the game's
 * script evaluator. RefreshConsoleOutput rebuilds colour-tagged output text from the logger's
 * messages, and UpdateGuiScreen calls it whenever the message count changes. ExecuteCommand
 * records the command in a history shared by all consoles, evaluates it, logs any returned values
 * and clears the input. The history methods step through past commands to refill the input.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Teldelin.Gui
{
	public class KarGuiScreenLogicDevConsole : K.Gui.KGuiScreenLogic
	{
		// Main Panel
		protected dfPanel _pnlMain;

		//
		// Input Area
		protected dfTextbox _pnlCmdTextbox;
		public string _CmdText;
		/// <summary>
		/// Static, so history outlives any one console instance; it is capped at sCmdHistoryMax
		/// entries by dropping the oldest.
		/// </summary>
		protected static List<string> sCmdHistory = new List<string>();
		public int sCmdHistoryIndex = 0;
		protected int sCmdHistoryMax = 100;
		
		// Output Area
		public string _ConsoleOutput;
		protected int _LastMsgCount = 0;
		public bool _IncludeMsgs = true;
		public bool _IncludeWarnings = true;
		public bool _IncludeErrors = true;

		public float _ConsoleOutputScrollMaxValue = 1.0f;
		public float _ConsoleOutputScrollValue = 1.0f;
		
		public override void HandlePushedOnStack ()
		{
			base.HandlePushedOnStack ();
			
			RefreshConsoleOutput();
		}
		
		public void RefreshConsoleOutput()
		{
			if(K.Log.sLogger != null)
			{
				List<K.Log.CLogger.CLogEntry> allmsgs = K.Log.sLogger.GetAllMessages();
				_ConsoleOutput = string.Empty;
				_LastMsgCount = allmsgs.Count;
				
				int MsgConsoleMax = K.Globals.sCfg.GetInt("DEBUG.DevLogConsoleDisplayMax", 50);
				// Walks newest first and caps the entries examined, not those shown: with a cap of
				// 50 and 60 messages only the 50 newest are considered, and any filtered out by
				// type leave fewer lines.
				for(int i=0; 
				    i<Mathf.Min(allmsgs.Count, MsgConsoleMax); 
				    i++)
				{
					K.Log.CLogger.CLogEntry entry = allmsgs[allmsgs.Count - i - 1];
					if(entry._Type == LogType.Log && !_IncludeMsgs)
					{
						continue;
					}
					else if(entry._Type == LogType.Warning && !_IncludeWarnings)
					{
						continue;
					}
					else if((entry._Type == LogType.Error ||
					         entry._Type == LogType.Assert ||
					         entry._Type == LogType.Exception) && !_IncludeErrors)
					{
						continue;
					}
					
					//0 = 'Error',
					//1 = 'Assert',
					//2 = 'Warning',
					//3 = 'Log',
					//4 = 'Exception',
					
					string color = "white";
					switch(entry._Type)
					{
					case LogType.Log:
						color = "white";
						break;
					case LogType.Warning:
						color = "yellow";
						break;
					case LogType.Error:
						color = "red";
						break;
					case LogType.Exception:
						color = "red";
						break;
					case LogType.Assert:
						color = "red";
						break;
					}
					
					// Each line carries a colour tag and the entry time to two decimals, for
					// example "[color yellow]12.34 text[/Color]".
					string ov = "[color " + color + "]" +
						entry._Time.ToString("f2") + " " + entry._Message + "[/Color]";
					_ConsoleOutput += ov + "\n";
				}
			}
		}
		
		public override void UpdateGuiScreen ()
		{
			base.UpdateGuiScreen ();
			
			if(K.Log.sLogger != null)
			{
				List<K.Log.CLogger.CLogEntry> allmsgs = K.Log.sLogger.GetAllMessages();
				// Rebuilding only when the count changes avoids regenerating the text every frame.
				if(_LastMsgCount != allmsgs.Count)
				{
					_LastMsgCount = allmsgs.Count;
					RefreshConsoleOutput();
				}
			}
		}
		
		public void ExecuteCommand ()
		{
			// An empty command only refreshes the output and is not added to history.
			if(string.IsNullOrEmpty(_CmdText))
			{
				RefreshConsoleOutput();
				return;
			}
			
			if(PM2.PM2GameController.GetScripty() == null)
			{
				K.Log.Error("DevConsole can't execute, KarGameController doesn't have a script evaluator!");
				return;
			}
			sCmdHistory.Add(_CmdText);
			sCmdHistoryIndex = 0;
			if(sCmdHistory.Count > sCmdHistoryMax)
			{
				sCmdHistory.RemoveAt(0);
			}
			
			K.KScriptEvaluator.CParamList rtn;
			// A failed evaluation is logged as unrecognized, but any returned values are still
			// logged and the input is still cleared.
			if(!PM2.PM2GameController.GetScripty().Evaluate("devconsole", 
			    _CmdText, out rtn,
			    false))
			{
				K.Log.Warn("Uncregonized Command: " + _CmdText);
			}
			if(rtn != null)
			{
				foreach(string str in rtn)
				{
					K.Log.Msg("RETURNED: " + str);
				}
			}
			
			// Reset UI
			_CmdText = string.Empty;
			RefreshConsoleOutput();
		}
		
		public void MoveCmdHistoryUp()
		{
			//pagedown, note move down
			if(string.IsNullOrEmpty(_CmdText))
			{
				sCmdHistoryIndex = 0;
			}
			
			sCmdHistoryIndex++;
			if(sCmdHistoryIndex >= sCmdHistory.Count)
			{
				sCmdHistoryIndex = 0;
			}
			if(sCmdHistory.Count > 0)
			{
				_CmdText = sCmdHistory[sCmdHistoryIndex];
			}
		}
		
		public void MoveCmdHistoryDown()
		{
			//pagedup, note move down
			if(string.IsNullOrEmpty(_CmdText))
			{
				sCmdHistoryIndex = 0;
			}
			
			sCmdHistoryIndex--;
			if(sCmdHistoryIndex < 0)
			{
				sCmdHistoryIndex = sCmdHistory.Count - 1;
			}
			if(sCmdHistory.Count > 0)
			{
				_CmdText = sCmdHistory[sCmdHistoryIndex];
			}
		}
		
		
		public void OnGoClick( dfControl control, dfMouseEventArgs mouseEvent )
		{
			ExecuteCommand();
		}
		
		public void OnHistoryPrevClick( dfControl control, dfMouseEventArgs mouseEvent )
		{
			// The "previous" button maps to MoveCmdHistoryDown and the "next" handler to
			// MoveCmdHistoryUp.
			MoveCmdHistoryDown(); //use up/down commands in game
		}
		
		public void OnHistoryNextClick( dfControl control, bool value )
		{
			MoveCmdHistoryUp(); //use up/down commands in game
		}
	}
}
