using System.Text.RegularExpressions;
using UnityEngine;
using K;

namespace KEngine
{
	/// <summary>
	/// The persistent game controller: the object tagged "GameController", which the bootstrap makes when a scene
	/// starts without one. Game projects derive their controller from it.
	/// </summary>
	public class keGameController : MonoBehaviour
	{
		public static GameObject sGameControllerGO;
		protected static keGameController sGameController;

		public static keGameController Get()
		{
			if (sGameController == null)
			{
				sGameControllerGO = GameObject.FindGameObjectWithTag("GameController");
				if (sGameControllerGO == null)
				{
					Log.Error("keGameController: no object tagged \"GameController\"!");
					return null;
				}
				sGameController = sGameControllerGO.GetComponent<keGameController>();
			}
			return sGameController;
		}

		public virtual void Awake()
		{
			sGameControllerGO = gameObject;
			sGameController = this;
		}

		public virtual void Update()
		{
		}

		public virtual void OnLevelWasLoaded(int inLevel)
		{
			Log.MsgVerbose(GetType().Name + ": level " + inLevel + " (" + Application.loadedLevelName + ") loaded");
		}

		/// <summary>
		/// Called by the bootstrap right after it made this controller.
		/// </summary>
		public virtual void HandleBootstrapped()
		{
			Log.Msg(GetType().Name + ": bootstrapped in scene " + Application.loadedLevelName);
		}

		/// <summary>
		/// The screen brightness object lives outside the controller, so a full clean-up destroys it; this makes it
		/// again.
		/// </summary>
		protected void CreateBrightnessController()
		{
			if (GameObject.Find("BrightnessController") == null)
				new GameObject("BrightnessController");
		}

		/// <summary>
		/// Replaces each "#category@tag#" (also written "#category@tag@#") with the localized string.
		/// </summary>
		public virtual string LocalizeTags(string inStr, string inScriptContext = "")
		{
			if (string.IsNullOrEmpty(inStr))
				return inStr;
			return Regex.Replace(inStr, @"#([A-Za-z0-9_]+)@([^#@\s]+)@?#", m => Lang.GetStr(m.Groups[1].Value, m.Groups[2].Value));
		}

		public int GetFPS()
		{
			KUnityFPSCounter counter = GetComponent<KUnityFPSCounter>();
			return counter ? counter.GetFPS() : 0;
		}

		public int GetFixedFPS()
		{
			KUnityFPSCounter counter = GetComponent<KUnityFPSCounter>();
			return counter ? counter.GetFixedFPS() : 0;
		}
	}
}
