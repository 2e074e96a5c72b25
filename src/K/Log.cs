/*
 * Writes prefixed messages to the Unity console. The first logging call registers HandleLog as
 * Unity's log callback, and from then on sLogger stores every console message with the time it
 * arrived. ErrorOnce and WarnOnce share one set of texts already shown, so a given text is printed
 * once by either of them. CScopedLogger gathers lines and flushes them as one console entry.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;


/////////////////////////////////////////
/////////////////////////////////////////
namespace K
{
	public static class Log
	{
		//rerouting unity debug log to here
		public static CLogger sLogger = new CLogger();
		/// <summary>
		/// Cleared on the first registration and never set back, so unregistering stops capture for
		/// good.
		/// </summary>
		public static bool sNeedsToRegisterUnityCallback = true;
		//rerouting over


		private static HashSet<string> _LogOnceMessages = new HashSet<string>();
		/// <summary>
		/// Affects only MsgVerbose and WarnVerbose.
		/// </summary>
		public static bool _EnableVerboseLogging = true;


		//------------------------------------------
		//------------------------------------------
		public static void RegisterUnityDebugLogHandler()
		{
			if (sNeedsToRegisterUnityCallback)
			{
				sNeedsToRegisterUnityCallback = false;
				Application.RegisterLogCallback(HandleLog);
			}
		}

		public static void UnregisterUnityDebugLogHandler()
		{
			Application.RegisterLogCallback(null);
		}

		public static void HandleLog(string inMessage, string inStackTrace, LogType inType)
		{
			sLogger.Log(inMessage, inStackTrace, inType);
		}

		public static void Msg(string inMsg) {RegisterUnityDebugLogHandler(); Debug.Log(" K [Msg  ]: " + inMsg);}
		public static void MsgVerbose(string inMsg)	{RegisterUnityDebugLogHandler(); if (_EnableVerboseLogging)	{Debug.Log(" K [MsgV ]: " + inMsg);}}
		public static void Error(string inMsg) {RegisterUnityDebugLogHandler(); Debug.LogError("K [Error]: " + inMsg);}
		/// <summary>
		/// Keyed by exact text, so messages that contain changing values each print once.
		/// </summary>
		public static void ErrorOnce(string inMsg)	{RegisterUnityDebugLogHandler(); if (!_LogOnceMessages.Contains(inMsg))	{Debug.LogError("K [Error]: " + inMsg);_LogOnceMessages.Add(inMsg); }}
		public static void Warn(string inMsg)	{RegisterUnityDebugLogHandler(); Debug.LogWarning("K [Warn ]: " + inMsg);}
		public static void WarnOnce(string inMsg)	{RegisterUnityDebugLogHandler(); if (!_LogOnceMessages.Contains(inMsg))	{Debug.LogWarning("K [Warn ]: " + inMsg);_LogOnceMessages.Add(inMsg);}}
		public static void WarnVerbose(string inMsg)	{RegisterUnityDebugLogHandler(); if (_EnableVerboseLogging)	{Debug.LogWarning("K [Warn ]: " + inMsg);}}

	


		//------------------------------------------
		//------------------------------------------
		public class CLogger
		{
			/// <summary>
			/// Grows with every message Unity reports while registered.
			/// </summary>
			protected List<CLogEntry> _Messages = new List<CLogEntry>();

			public CLogger()
			{
			}

			public void Log(string inMessage, string inStackTrace, LogType inType)
			{
				_Messages.Add(new CLogEntry(inMessage, inStackTrace, inType));
			}

			/// <summary>
			/// Returns the live list, not a copy.
			/// </summary>
			public List<CLogEntry> GetAllMessages() {return _Messages;}

			public class CLogEntry
			{
				public float _Time;
				public string _Message;
				public string _StackTrace;
				public LogType _Type;

				public CLogEntry(string inMessage, string inStackTrace, LogType inType)
				{
					// Real seconds, unaffected by timeScale.
					_Time = Time.realtimeSinceStartup;
					_Message = inMessage;
					_StackTrace = inStackTrace;
					_Type = inType;
				}
			}
		}


		//------------------------------------------
		// This class is for concatenate strings for the sake of log, 
		//	every string passed into this scope will eventually flush out in one in two debug log command, one object in console log
		//	instead of a series of debug log, improving performance, better managed log in one object
		//------------------------------------------
		public class CScopedLogger
		{
			protected bool _IsVerbose;
			
			public StringBuilder _String = new StringBuilder();


			public CScopedLogger(bool inVerbose = false)
			{
				_IsVerbose = inVerbose;
			}


			public void Add(string inStr)
			{
				_String.AppendLine(inStr);
			}

			public void AddAndFlush(string inStr)
			{
				Add(inStr);
				Flush();
			}

			public void Flush()
			{
				if (_String != null && _String.Length > 0)
				{
					// Verbose output is dropped when verbose logging is off. The other path has no
					// K prefix.
					if (_IsVerbose) Log.MsgVerbose(_String.ToString());
					else Debug.Log(_String.ToString());

					// A fresh builder so a later Flush does not repeat lines.
					_String = new StringBuilder();
				}
			}
			
			/// <summary>
			/// Flushes leftover lines when the garbage collector finalizes the object, at no set
			/// time.
			/// </summary>
			~CScopedLogger()
			{
				Flush();
			}
		}

	}


}
