using System;
using System.Collections.Generic;
using UnityEngine;
using KEngine;

namespace K.Convo
{
	/// <summary>
	/// A line the NPC says, with the replies the player may give to it.
	/// </summary>
	public class CNodeThread
	{
		public string _ID;
		public string _Text = string.Empty;
		public List<string> _Scripts = new List<string>();
		public List<string> _ResponseIDs = new List<string>();

		public string GetParsedText() { return KConversation.ParseText(_Text); }
	}

	/// <summary>
	/// A reply of the player: shown when its condition holds, runs its scripts, leads to a thread or ends.
	/// </summary>
	public class CNodeResponse
	{
		public string _ID;
		public string _Text = string.Empty;
		public string _Condition = string.Empty;
		public List<string> _Scripts = new List<string>();
		public string _Goto = KConversation.sEnd;

		public string GetParsedText() { return KConversation.ParseText(_Text); }
	}

	/// <summary>
	/// A conversation, read from "name.ini" in the localized convo folder. Sections "[entry Name]" (goto=thread),
	/// "[thread id]" (text=, do=, reply=response id) and "[response id]" (text=, if=, do=, goto=thread or END);
	/// texts may hold "#category@tag#" and "$...$" tokens; '#' at a line's start is a comment.
	/// </summary>
	public class KConversation : MonoBehaviour
	{
		public const string sEnd = "END";
		public const string sDefaultEntry = "Default";
		/// <summary>
		/// The file's name without ".ini"; empty means the object's name.
		/// </summary>
		public string _ConvoFile = string.Empty;

		protected Dictionary<string, string> _Entries;
		protected Dictionary<string, CNodeThread> _Threads;
		protected Dictionary<string, CNodeResponse> _Responses;

		public static string ParseText(string inText)
		{
			keGameController gc = keGameController.Get();
			return gc != null ? gc.LocalizeTags(inText, "convo") : inText;
		}

		public string GetFileName()
		{
			return string.IsNullOrEmpty(_ConvoFile) ? gameObject.name : _ConvoFile;
		}

		public void EnsureIsLoaded()
		{
			if (_Threads != null)
				return;
			_Entries = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			_Threads = new Dictionary<string, CNodeThread>(StringComparer.OrdinalIgnoreCase);
			_Responses = new Dictionary<string, CNodeResponse>(StringComparer.OrdinalIgnoreCase);
			string path = Lang.sLocalizationManager.GetLocalizedConvoDir() + GetFileName() + ".ini";
			if (!IO.FileExists(path))
			{
				Log.Error("KConversation: no conversation file " + path);
				return;
			}
			Parse(IO.ReadFromFile(path));
		}

		protected void Parse(string inData)
		{
			string kind = null, id = null;
			foreach (string raw in inData.Split('\n'))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					string[] head = line.Substring(1, line.Length - 2).Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
					kind = head[0].ToLower();
					id = head.Length > 1 ? head[1].Trim() : string.Empty;
					if (kind == "thread") _Threads[id] = new CNodeThread { _ID = id };
					else if (kind == "response") _Responses[id] = new CNodeResponse { _ID = id };
					else if (kind == "entry") _Entries[id] = string.Empty;
					continue;
				}
				int eq = line.IndexOf('=');
				if (eq <= 0 || kind == null)
				{
					Log.Warn("KConversation " + GetFileName() + ": line not understood: " + line);
					continue;
				}
				string key = line.Substring(0, eq).Trim().ToLower(), val = line.Substring(eq + 1).Trim();
				if (kind == "entry" && key == "goto") _Entries[id] = val;
				else if (kind == "thread")
				{
					CNodeThread t = _Threads[id];
					if (key == "text") t._Text = val;
					else if (key == "do") t._Scripts.Add(val);
					else if (key == "reply") t._ResponseIDs.Add(val);
				}
				else if (kind == "response")
				{
					CNodeResponse r = _Responses[id];
					if (key == "text") r._Text = val;
					else if (key == "if") r._Condition = val;
					else if (key == "do") r._Scripts.Add(val);
					else if (key == "goto") r._Goto = val;
				}
			}
		}

		public bool HasEntryPoint(string inEntry)
		{
			EnsureIsLoaded();
			return _Entries.ContainsKey(inEntry);
		}

		/// <summary>
		/// The thread an entry point leads to; an empty entry means "Default". Null when there is none.
		/// </summary>
		public CNodeThread GetEntryThread(string inEntry)
		{
			EnsureIsLoaded();
			string threadID;
			if (!_Entries.TryGetValue(string.IsNullOrEmpty(inEntry) ? sDefaultEntry : inEntry, out threadID))
				return null;
			return GetThread(threadID);
		}

		public CNodeThread GetThread(string inID)
		{
			EnsureIsLoaded();
			CNodeThread t;
			return inID != null && _Threads.TryGetValue(inID, out t) ? t : null;
		}

		public CNodeResponse GetResponse(string inID)
		{
			EnsureIsLoaded();
			CNodeResponse r;
			return _Responses.TryGetValue(inID, out r) ? r : null;
		}
	}
}
