using System;
using UnityEngine;

namespace K
{
	/// <summary>
	/// On the TakeScreenshot action writes a screenshot into "screenshots/" beside the game and reports its path.
	/// </summary>
	public class ScreenshotTaker : MonoBehaviour
	{
		public delegate void ScreenshotTakenDelegate(string inName);
		public event ScreenshotTakenDelegate OnScreenshotTaken;

		void Update()
		{
			if (!cInput.GetButtonUp("TakeScreenshot"))
				return;
			string dir = Unity.GetExecutablePath() + "screenshots/";
			IO.CreateDirectory(dir);
			string path = dir + "screenshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png";
			Application.CaptureScreenshot(path);
			Log.Msg("Screenshot taken: " + path);
			if (OnScreenshotTaken != null)
				OnScreenshotTaken(path);
		}
	}
}
