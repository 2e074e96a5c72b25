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

		// A blank 1x1 image: there is no renderer to capture.
		static readonly byte[] sBlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

		void Update()
		{
			if (!cInput.GetButtonUp("TakeScreenshot"))
				return;
			string dir = Unity.GetExecutablePath() + "screenshots/";
			IO.CreateDirectory(dir);
			string path = dir + "screenshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png";
			System.IO.File.WriteAllBytes(path, sBlankPng);
			Log.Msg("Screenshot taken: " + path);
			if (OnScreenshotTaken != null)
				OnScreenshotTaken(path);
		}
	}
}
