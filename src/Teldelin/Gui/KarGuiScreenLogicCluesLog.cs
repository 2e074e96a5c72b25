/*
 * Lists the vignettes the player has already viewed as clickable buttons, split across panels by
 * category. Each entry of _PanelCategoryMapping names a panel and a vignette category. On push the
 * screen clones that panel's btnTemplate for every viewed vignette of the category and stacks the
 * clones downward. Each clone stores its vignette's object name, and clicking it asks the main
 * scene logic to show that vignette.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Teldelin.Gui
{
	public class KarGuiScreenLogicCluesLog : K.Gui.KGuiScreenLogic
	{
		protected PM2.Vignette.PM2Library_Vignettes _VignetteLibrary = null;
		protected PM2.PM2GameData _GameData = null;
		
		//generates a button for each vignette category
		
		//lil hacky to support both field reports / case results in one screen
		public K.CStrStrMap _PanelCategoryMapping = new K.CStrStrMap();

		public override void HandlePushedOnStack()
		{
			base.HandlePushedOnStack();

			_VignetteLibrary = PM2.PM2GameController.GetScenario().LibVig();
			_GameData = PM2.PM2GameController.GetScenarioData();

			foreach(K.CStrStrKVP kvp in _PanelCategoryMapping.KeyValuePairs)
			{
				GenerateButtons(kvp.Key, kvp.Value);
			}
		}

		protected void GenerateButtons(string inPanelName, string inVigCategory)
		{
			// Without scenario data there is no viewed-vignette list, so no buttons are made.
			if(_GameData == null)
			{
				return;
			}

			dfPanel btnsp = K.Unity.GetChildComponentRecursive<dfPanel>(gameObject, inPanelName);
			if(btnsp == null)
			{
				K.Log.Error("GUI Screen KarGuiScreenLogicCluesLog does not have a panel of name " + inPanelName);
				return;
			}
			dfButton template = K.Unity.GetChildComponentRecursive<dfButton>(btnsp.gameObject, "btnTemplate");
			if(template == null)
			{
				K.Log.Error("GUI Screen KarGuiScreenLogicCluesLog panel " + inPanelName + "] does not have a btnTemplate!");
				return;
			}

			KarGuiControlMetadata templateMetadata = template.GetComponent<KarGuiControlMetadata>();
			if(templateMetadata == null)
			{
				// Gives the template a metadata component; each clone is still checked below and
				// gets one if it lacks it.
				template.gameObject.AddComponent<KarGuiControlMetadata>();
			}

			//Hide template button
			template.gameObject.SetActive(false);

			List<PM2.Vignette.PM2VignetteObject> lst = _GameData.GetViewedVignettePrefabs();

			// Counts only matching vignettes so buttons stack without gaps: the third match sits
			// two template heights below the template, however many other-category vignettes came
			// before it.
			int ctr = 0;
			//create new buttons!
			for(int i=0; i<lst.Count; i++)
			{
				PM2.Vignette.PM2VignetteObject vig = lst[i];
				if(vig._Category.ToUpper() != inVigCategory.ToUpper())
				{
					continue;
				}

				dfButton btn = btnsp.AddPrefab(template.gameObject) as dfButton;
				btn.gameObject.SetActive(true);

				btn.Position = new Vector3(template.Position.x, template.Position.y - (ctr*(template.Height*1.0f)), template.Position.z);
				if(!string.IsNullOrEmpty(vig._Title))
				{
					btn.Text = vig.GetTitleLocalized();
				}
				else
				{
					// An untitled vignette falls back to its object name, and the error is logged
					// once instead of on every pass.
					btn.Text = vig.gameObject.name;
					//no notif per frame, thats too spammy (1000+ vignettes!)
					K.Log.ErrorOnce("KarGuiScreenLogicCluesLog: Vignette [" + vig.gameObject.name + "] has NO title!");
				}
				KarGuiControlMetadata mdata = btn.GetComponent<KarGuiControlMetadata>();
				if(mdata == null)
				{
					mdata = btn.gameObject.AddComponent<KarGuiControlMetadata>();
				}
				// The "vig" entry is the key the click handler reads back.
				mdata._Data.Add("vig", vig.gameObject.name);
				
				btn.Click += OnVignetteBtnClick;
				
				btn.Invalidate();

				ctr++;
			}
		}
		
		public void OnVignetteBtnClick( dfControl control, dfMouseEventArgs mouseEvent )
		{
			KarGuiControlMetadata mdata = control.GetComponent<KarGuiControlMetadata>();
			if(mdata == null)
			{
				return;
			}
			// A missing or empty "vig" entry makes the click do nothing.
			if(mdata._Data.ContainsKey("vig") && !string.IsNullOrEmpty(mdata._Data["vig"]))
			{
				PM2.PM2SceneLogicMain.Get(true).ShowVignette(mdata._Data["vig"]);
			}
		}
		
		public override void UpdateGuiScreen()
		{
			
		}
	}
}
