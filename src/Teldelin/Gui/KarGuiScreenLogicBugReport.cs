/*
 * Lets a player send a bug report. Pushing the screen looks up the send button, the subject and
 * description boxes, and the main and status panels, and shows only the main panel. Send posts the
 * text, scene name and player position as a form. It then destroys the main panel and shows the
 * status panel. The WaitForRequest coroutine writes the server's reply into that panel once the
 * request finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Teldelin.Gui
{
	public class KarGuiScreenLogicBugReport : K.Gui.KGuiScreenLogic
	{
		// Main Panel
		private dfPanel _pnlMain;
		private dfPanel _pnlStatus;
		private dfButton _btnSend;
		private dfButton _btnSendCancel;
		private dfLabel _lblSendStatus;
		
		// Input
		private dfMultiTextBox _txtSubject;
		private dfMultiTextBox _txtDescription;

		public override void HandlePushedOnStack()
		{
			base.HandlePushedOnStack();
			
			// Each named child is expected to exist; nothing here checks for a missing one.
			_btnSend = K.Unity.FindGameObjectChildRecursive(gameObject, "btnSend").GetComponent<dfButton>();
			_btnSend.Click += Send;

			_txtSubject = (K.Unity.FindGameObjectChildRecursive(gameObject, "utxtSubject")).GetComponent<dfMultiTextBox>();
			_txtDescription = (K.Unity.FindGameObjectChildRecursive(gameObject, "utxtDescription")).GetComponent<dfMultiTextBox>();
			
			_pnlMain = K.Unity.FindGameObjectChildRecursive(gameObject, "pnlMain").GetComponent<dfPanel>();
			_pnlStatus = K.Unity.FindGameObjectChildRecursive(gameObject, "pnlSendStatus").GetComponent<dfPanel>();
			
			_pnlMain.gameObject.SetActive(true);
			_pnlStatus.gameObject.SetActive(false);
			
			_lblSendStatus = K.Unity.FindGameObjectChildRecursive(gameObject, "lblSendStatus").GetComponent<dfLabel>();
			_btnSendCancel = K.Unity.FindGameObjectChildRecursive(gameObject, "btnSendCancel").GetComponent<dfButton>();
		}

		public override void HandlePoppedOffStack()
		{
			base.HandlePoppedOffStack();
		}

		public void Send(dfControl control, dfMouseEventArgs mouseEvent)
		{
			string subject = _txtSubject.text;
			string description = _txtDescription.text;
			string scene = Application.loadedLevelName;
			// The position is left empty when no player object exists.
			string playerPosition = PM2.PM2SceneLogicMain.GetPlayerGO() ? PM2.PM2SceneLogicMain.GetPlayerGO().transform.position.ToString() : string.Empty;

			K.Log.Msg("Sending Bug Report: " + _txtSubject.text + "\n" + _txtDescription.text);

			// The target comes from the DEBUG.BugReportURL setting, with a built-in default.
			string url = K.Globals.sCfg.GetStr("DEBUG.BugReportURL", "http://bugreports.example/gamestats/br/bugreport.php");

			WWWForm form = new WWWForm();
			form.AddField("subject", subject);
			form.AddField("description", description);
			form.AddField("scene", scene);
			form.AddField("PlayerPosition", playerPosition);

			WWW www = new WWW(url,form);
			// The request runs in the background; the form is torn down immediately below rather
			// than after the reply.
			StartCoroutine(WaitForRequest(www));
			
			// Hide form!
			_btnSend.gameObject.SetActive(false);
			_pnlMain.gameObject.SetActive(false);
			// Destroying the form prevents a second submission from this screen; only the status
			// panel stays.
			DestroyImmediate(_pnlMain.gameObject);
			_pnlMain = null;
			_pnlStatus.gameObject.SetActive(true);
		}
		
		IEnumerator WaitForRequest(WWW www)
		{
			// Resumes once the request has completed or failed.
			yield return www;

			_btnSendCancel.Text = "Close";
			
			if(www.error == null)
			{
				// Only the exact body "ok" counts as full success; any other body from a
				// successful request is shown to the user as returned text.
				if(www.text == "ok")
				{
					_lblSendStatus.Text = "Feedback Sent Successfully!";
				}
				else
				{
					_lblSendStatus.Text = "Feedback Sent Successfully but returned an error:\n" + www.text;
				}
				Debug.Log("WWW Ok!: " + www.text);
			}
			else
			{
				_lblSendStatus.Text = "Error Sending Feedback:\n" + www.error;
				Debug.Log("WWW Error: "+ www.error);
			}
		}
	}
}
