/*
 * Runs the main menu scene. On start it resets the time scale, clears all GUI screens, frees the
 * cursor and pushes the main menu screen. The EULA screen is pushed on top once per run, because
 * its agreement flag is static and is set as soon as the screen is shown. Each update drives the
 * GUI manager and turns on the menu music once the top screen is no longer the EULA.
 */
using UnityEngine;

using K;
using KEngine;
namespace Teldelin
{
	public class KarSceneLogicMainMenu : keSceneLogic
	{
		public GameObject _GuiMainMenuPrefab;
		public GameObject _EulaScreenPrefab;
		public GameObject _MusicObject;

		public bool		_ShowEULA = true;
		protected static bool	_AgreedToEula = false;
		public string	_StartGameLevelName = "EngySmall";

		public override void Start()
		{
			base.Start();
			// The time scale is reset to 1 on entering the menu.
			Time.timeScale = 1.0f;
			LogMsg("KarSceneLogicMainMenu Scene Logic started, initializing...");

			// Clear out any gui
			PM2.PM2GameController.GetGuiManager().PopAll(false);

			Screen.lockCursor = false;
			Screen.showCursor = true;

			if(_GuiMainMenuPrefab == null)
				LogError("_GuiMainMenuPrefab is NULL, we will fail to show it!");
			else
				PM2.PM2GameController.GetGuiManager().PushScreenPrefab(_GuiMainMenuPrefab);

			// Say Yes to the EULA!
			if(_EulaScreenPrefab != null && _ShowEULA && !_AgreedToEula)
			{
				// Set as the screen is pushed, not on acceptance, so later menu visits in the same
				// run skip the EULA.
				_AgreedToEula = true;
				PM2.PM2GameController.GetGuiManager().PushScreenPrefab(_EulaScreenPrefab);
			}
		}

		public override void Update()
		{
			if(PM2.PM2GameController.GetGuiManager())
			{
				PM2.PM2GameController.GetGuiManager().UpdateGuiScreens();
				PM2.PM2GameController.GetGuiManager().UpdateGuiScreenInput();
			}

			// Play MUSIC ONLY when we aren't on the EULA screen
			if( _MusicObject && !_MusicObject.activeSelf )
			{
				K.Gui.KGuiScreenLogic gsl = PM2.PM2GameController.GetGuiManager().GetTopScreenLogic();
				if(gsl && !gsl.gameObject.name.Contains("guiKarEula"))
					_MusicObject.SetActive(true);
			}
		}

		private static KarSceneLogicMainMenu _SceneLogic;
		/// <summary>
		/// Finds the scene logic by the object name "KarSceneLogicMainMenu" on first use and caches
		/// its component. Null is returned, with an error logged, when the object or component is
		/// missing.
		/// </summary>
		public static KarSceneLogicMainMenu Get()
		{
			if(_SceneLogic == null)
			{
				GameObject go = GameObject.Find("KarSceneLogicMainMenu");
				if(go==null)
				{
					Log.Error("Failed to find Object Named \"KarSceneLogicMainMenu\", ack!");
					return null;
				}

				_SceneLogic = go.GetComponent<KarSceneLogicMainMenu>();
				if(_SceneLogic==null)
					Log.Error("Object Named \"KarSceneLogicMainMenu\" doesn't have a KarSceneLogicMainMenu component!");
			}

			return _SceneLogic;
		}
	};
}
