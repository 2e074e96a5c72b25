/*
 * Queues statistics posts and raises RequestCompleted as each one finishes. SendWebRequest fills a
 * form with StatsID, StatsVersion and then the caller's pairs, starts a WWW request to the
 * WEBSTATS.URL address and stores it with its ID. Each frame Update polls that pending list,
 * removes every finished request and passes its ID and WWW to the subscribers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace K.WebStats
{
	/// <summary>
	/// Sends game statistics to the web-stats address (setting WEBSTATS.URL) as form posts, and reports each
	/// finished request.
	/// </summary>
	public class KWebStatsController : MonoBehaviour
	{
		public string _StatsVersion = "1";
		public bool _StatsEnabled = true;

		public delegate void RequestCompletedDelegate(string inID, WWW inWww);
		public event RequestCompletedDelegate RequestCompleted;

		protected List<CPair<string, WWW>> _Requests = new List<CPair<string, WWW>>();

		public virtual void Start()
		{
		}

		public virtual void Update()
		{
			// Walks backwards so RemoveAt(i) does not shift entries still to be checked.
			for (int i = _Requests.Count - 1; i >= 0; --i)
			{
				CPair<string, WWW> req = _Requests[i];
				if (!req.Second.isDone)
					continue;
				_Requests.RemoveAt(i);
				if (RequestCompleted != null)
					RequestCompleted(req.First, req.Second);
			}
		}

		protected bool IsStatsEnabled()
		{
			// Needs both the flag and a non-empty URL; without a URL nothing is sent, so no
			// completion event follows.
			return _StatsEnabled && !string.IsNullOrEmpty(Globals.sCfg.GetStr("WEBSTATS.URL", string.Empty));
		}

		public void SendWebRequest(string inID, List<CPair<string, string>> inParams)
		{
			if (!IsStatsEnabled())
				return;
			WWWForm form = new WWWForm();
			form.AddField("StatsID", inID);
			form.AddField("StatsVersion", _StatsVersion);
			foreach (CPair<string, string> p in inParams)
				form.AddField(p.First, p.Second);
			_Requests.Add(new CPair<string, WWW>(inID, new WWW(Globals.sCfg.GetStr("WEBSTATS.URL", string.Empty), form)));
		}
	}
}
