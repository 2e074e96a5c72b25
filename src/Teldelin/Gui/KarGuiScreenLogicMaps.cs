/*
 * Shows a deck map chosen by tab buttons. On push, it finds the map panel, the unknown-map panel
 * and four tab buttons, and hooks each tab's click to MapButtonClick. About 0.1 real-time seconds
 * later, UpdateGuiScreen opens the map whose ID matches the current scene name. SetActiveMap
 * clears the map panel, then instantiates the chosen map prefab only if the player has viewed its
 * map vignette. Otherwise it shows the unknown-map panel.
 */
using UnityEngine;
using PM2;
using K;
using PM2.Vignette;
using K.Gui;

namespace Teldelin.Gui
{
	public class KarGuiScreenLogicMaps : KGuiScreenLogic
	{
		public GameObject _MapDeckA; // Prefab for the map.
		public GameObject _MapDeckB; // Prefab for the map.
		public GameObject _MapCrewDeck; // Prefab for the map.
		public GameObject _MapCargoDeck; // Prefab for the map.
		protected dfPanel _pnlMap;
		protected dfButton _btnDeckA;
		protected dfButton _btnDeckB;
		protected dfButton _btnCrewDeck;
		protected dfButton _btnCargoDeck;

		protected dfPanel _pnlUnknownMap;

		/// <summary>
		/// Ensures the scene-based map is chosen only once per screen instance.
		/// </summary>
		protected bool _PushedCurrentScene ;
		protected float _PushedCurrentSceneTime;
		public override void HandlePushedOnStack ()
		{
			base.HandlePushedOnStack();
			_pnlMap = Unity.FindGameObjectChildRecursive(gameObject,"pnlMap").GetComponent<dfPanel>();
			_pnlUnknownMap = Unity.FindGameObjectChildRecursive(gameObject,"pnlUnknownMap").GetComponent<dfPanel>();
			_btnDeckA = Unity.FindGameObjectChildRecursive(gameObject,"btnDeckA").GetComponent<dfButton>();
			_btnDeckB = Unity.FindGameObjectChildRecursive(gameObject,"btnDeckB").GetComponent<dfButton>();
			_btnCrewDeck = Unity.FindGameObjectChildRecursive(gameObject,"btnCrewDeck").GetComponent<dfButton>();
			_btnCargoDeck = Unity.FindGameObjectChildRecursive(gameObject,"btnCargoDeck").GetComponent<dfButton>();

			_btnDeckA.Click += MapButtonClick;
			_btnDeckB.Click += MapButtonClick;
			_btnCrewDeck.Click += MapButtonClick;
			_btnCargoDeck.Click += MapButtonClick;

			// Real time is used, so the delay also passes when game time is scaled or paused.
			_PushedCurrentSceneTime = Time.realtimeSinceStartup + 0.1f;
		}

		/// <summary>
		/// Maps an ID to a prefab, tab button and vignette ID; "Cargo" is an alias for "CargoDeck".
		/// An unknown ID leaves all three empty and falls through to the unknown-map panel.
		/// </summary>
		protected void SetActiveMap(string inMapID)
		{
			GameObject rPrefab = null;
			string vigObjID = string.Empty;
			dfButton rActiveTab = null;
			switch(inMapID)
			{
			case "DeckA":
				rPrefab = _MapDeckA;
				rActiveTab = _btnDeckA;
				vigObjID = "vig_map_decka";
				break;
			case "DeckB":
				rPrefab = _MapDeckB;
				rActiveTab = _btnDeckB;
				vigObjID = "vig_map_deckb";
				break;
			case "CrewDeck":
				rPrefab = _MapCrewDeck;
				rActiveTab = _btnCrewDeck;
				vigObjID = "vig_map_crew";
				break;
			case "CargoDeck":
			case "Cargo":
				rPrefab = _MapCargoDeck;
				rActiveTab = _btnCargoDeck;
				vigObjID = "vig_map_cargo";
				break;
			}
			if(rActiveTab)
			{
				rActiveTab.Focus();
			}
			// The previous map is removed before either outcome, so the panel never holds two
			// maps.
			Unity.DestroyChildGameObjects(_pnlMap.gameObject);

			if(rPrefab == null || !PM2SceneLogicMain.Get().HasPlayerViewedVignette(vigObjID) )
			{
				_pnlUnknownMap.IsVisible = true;
				return;
			}
			_pnlUnknownMap.IsVisible = false;
			dfControl rNew = _pnlMap.AddPrefab(rPrefab);
			rNew.RelativePosition = Vector3.zero;
			// Localize.
			PM2VignetteObject rVigBase = rNew.GetComponent<PM2VignetteObject>();
			// Localization is on by default; a prefab with no vignette component is always
			// localized, and one with a vignette component is localized only if it asks to be.
			if(Globals.sCfg.GetBool("LOCALIZATION.LocalizeGui",true))
			{
				if(rVigBase == null || rVigBase._ShouldLocalize )
				{
					KarGuiScreenLogicVignetteViewer.LocalizeVignetteGUI(rNew.gameObject);
				}
			}
			_dfGui.Invalidate();
		}

		public void MapButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			// Removes the "btn" prefix, so "btnDeckA" becomes the map ID "DeckA".
			SetActiveMap(control.name.Substring(3));
		}

		public override void UpdateGuiScreen()
		{
			base.UpdateGuiScreen();
			if(!_PushedCurrentScene && Time.realtimeSinceStartup > _PushedCurrentSceneTime)
			{
				_PushedCurrentScene = true;
				// The current scene name doubles as the map ID, so scenes named like "DeckA" or
				// "Cargo" open their map.
				string rSceneName = PM2GameController.Get().GetCurrentSceneName();
				SetActiveMap(rSceneName);
			}
		}
		public override void HandlePoppedOffStack ()
		{
			base.HandlePoppedOffStack();
		}
	}
}
