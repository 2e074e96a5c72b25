using System.Collections.Generic;
using UnityEngine;
using K;
using K.Convo;
using PM2.AI;
using PM2.Char;

namespace PM2
{
	// Runs a conversation with a speaker: shows the conversation screen, runs the scripts of each line and of the
	// picked reply in the "convo" context, and tells the speaker when it begins and ends.
	public class PM2ConvoSystem : MonoBehaviour
	{
		public GameObject _GuiConvoPrefab;

		protected KConversation _Convo;
		protected GameObject _Speaker;
		protected CNodeThread _Thread;
		protected List<CNodeResponse> _Responses = new List<CNodeResponse>();

		public bool IsConversing() { return _Convo != null; }
		public GameObject GetCurrentSpeakerGO() { return _Speaker; }
		public CNodeThread GetCurrentThreadNode() { return _Thread; }
		public List<CNodeResponse> GetCurrentResponseNodes() { return _Responses; }

		public PM2CharacterState GetCurrentSpeakerCharState()
		{
			PM2CharProfile profile = _Speaker ? _Speaker.GetComponent<PM2CharProfile>() : null;
			return profile ? profile.GetCharState() : null;
		}

		// Ignored while a conversation is already running; a null entry point means the default one.
		public void BeginConvo(KConversation inConvo, GameObject inSpeaker, string inEntryPoint = null)
		{
			if (IsConversing() || inConvo == null)
				return;
			string entry = string.IsNullOrEmpty(inEntryPoint) ? KConversation.sDefaultEntry : inEntryPoint;
			CNodeThread first = inConvo.GetEntryThread(entry);
			if (first == null)
			{
				Log.Error("PM2ConvoSystem: conversation [" + inConvo.GetFileName() + "] has no entry point " + entry);
				return;
			}
			_Convo = inConvo;
			_Speaker = inSpeaker;
			Log.Msg("PM2ConvoSystem: " + (inSpeaker ? inSpeaker.name : "nobody") + " talks (" + inConvo.GetFileName() + ", " + entry + ")");
			PM2AIBrainNPC brain = inSpeaker ? inSpeaker.GetComponent<PM2AIBrainNPC>() : null;
			if (brain)
				brain.HandleConversationBeginning(PM2SceneLogicMain.GetPlayerGO());
			EnterThread(first);
			if (IsConversing() && _GuiConvoPrefab)
				PM2GameController.GetGuiManager().PushScreenPrefab(_GuiConvoPrefab);
		}

		public void PickAnswer(uint inIndex)
		{
			if (!IsConversing() || inIndex >= _Responses.Count)
				return;
			CNodeResponse r = _Responses[(int)inIndex];
			foreach (string script in r._Scripts)
				RunScript(script);
			if (!IsConversing())
				return;
			CNodeThread next = r._Goto == KConversation.sEnd ? null : _Convo.GetThread(r._Goto);
			if (next == null)
				EndConvo();
			else
				EnterThread(next);
		}

		public void EndConvo()
		{
			if (!IsConversing())
				return;
			GameObject speaker = _Speaker;
			_Convo = null;
			_Speaker = null;
			_Thread = null;
			_Responses = new List<CNodeResponse>();
			if (!speaker)
				return;
			PM2CharProfile profile = speaker.GetComponent<PM2CharProfile>();
			if (profile)
				profile._HasSpottedPlayerDoingIllicit = false;
			PM2AIBrainNPC brain = speaker.GetComponent<PM2AIBrainNPC>();
			if (brain)
				brain.HandleConversationEnded(PM2SceneLogicMain.GetPlayerGO());
		}

		// The replies whose condition holds; a line without any ends the conversation.
		protected void EnterThread(CNodeThread inThread)
		{
			_Thread = inThread;
			foreach (string script in inThread._Scripts)
				RunScript(script);
			if (!IsConversing())
				return;
			List<CNodeResponse> shown = new List<CNodeResponse>();
			foreach (string id in inThread._ResponseIDs)
			{
				CNodeResponse r = _Convo.GetResponse(id);
				if (r == null)
					Log.Error("PM2ConvoSystem: conversation [" + _Convo.GetFileName() + "] has no response " + id);
				else if (string.IsNullOrEmpty(r._Condition) || IsConditionTrue(r._Condition))
					shown.Add(r);
			}
			_Responses = shown;
			if (shown.Count == 0)
				EndConvo();
		}

		protected void RunScript(string inScript)
		{
			KScriptEvaluator.CParamList vals;
			PM2GameController.GetScripty().Evaluate("convo", inScript, out vals, false);
		}

		// A condition holds when the script's first returned value is "true" or "1"; terms joined by "&", as in
		// quest conditions, must all hold.
		protected bool IsConditionTrue(string inScript)
		{
			foreach (string term in inScript.Split('&'))
			{
				KScriptEvaluator.CParamList vals;
				PM2GameController.GetScripty().Evaluate("convo", term.Trim(), out vals, false);
				if (!(vals.Count > 0 && (vals[0].ToLower() == "true" || vals[0] == "1")))
					return false;
			}
			return true;
		}
	}
}
