/*
 * Builds a scrolling list of achievement rows when the screen is pushed. HandlePushedOnStack
 * fetches the achievement controller and finds the scroll panel and its row template. It then sets
 * up three developer buttons and calls GenerateAchievementList. That method clones the template
 * once per achievement and fills in title, description, icon, progress and the locked tint. The
 * developer buttons save, clear or reload the persisted achievement state.
 */
using UnityEngine;

namespace Teldelin.Gui
{
	public class KarGuiScreenLogicAchievements : K.Gui.KGuiScreenLogic
	{
		/// <summary>
		/// Background tint for rows whose achievement is still locked; unlocked rows keep the
		/// template's background.
		/// </summary>
		public Color32 _LockedColor = new Color32(127,127,127,255);
		public Texture _LockedIcon;
		public float _VerticalSpacing = 10;
		
		protected PM2.PM2GameData _GameData = null;
		protected PM2.Achievements.PM2AchievementController _Achievements = null;
		
		protected dfScrollPanel _AchievementsPanel = null;
		protected dfPanel _AchievementTemplate = null;

		public override void HandlePushedOnStack()
		{
			base.HandlePushedOnStack();
			
			_Achievements = PM2.PM2GameController.GetAchievements();
			if(PM2.PM2GameController.HasScenarioData())
			{
				_GameData = PM2.PM2GameController.GetScenarioData();
			}

			_AchievementsPanel = K.Unity.GetChildComponentRecursive<dfScrollPanel>(gameObject, "pnlAchievements");
			// Without the scroll panel or its template there is nothing to clone into, so setup
			// stops before the buttons are wired and before the list is built.
			if(_AchievementsPanel == null)
			{
				K.Log.Error("KarGuiScreenLogicAchievements " + gameObject.name + " doesn't have a pnlAchievements");
				return;
			}
			
			_AchievementTemplate = K.Unity.GetChildComponentRecursive<dfPanel>(_AchievementsPanel.gameObject, "pnlAchievementTemplate");
			if(_AchievementTemplate == null)
			{
				K.Log.Error("KarGuiScreenLogicAchievements " + gameObject.name + " doesn't have a pnlAchievementTemplate");
				return;
			}
			
			// The developer buttons are shown when the DEBUG.ShowAchievementControls setting is
			// true or when running in the editor; their click handlers are attached either way.
			bool showDevButtons = (K.Globals.sCfg.GetBool("DEBUG.ShowAchievementControls", false) || Application.isEditor);

			dfButton btnSave = K.Unity.GetChildComponentRecursive<dfButton>(gameObject, "btnSave");
			if(btnSave)
			{
				btnSave.gameObject.SetActive(showDevButtons);
				btnSave.Click += HandleSaveClick;
			}
			
			dfButton btnClear = K.Unity.GetChildComponentRecursive<dfButton>(gameObject, "btnClear");
			if(btnClear)
			{
				btnClear.gameObject.SetActive(showDevButtons);
				btnClear.Click += HandleClearClick;
			}

			dfButton btnLoad = K.Unity.GetChildComponentRecursive<dfButton>(gameObject, "btnLoad");
			if(btnLoad)
			{
				btnLoad.gameObject.SetActive(showDevButtons);
				btnLoad.Click += HandleLoadClick;
			}

			GenerateAchievementList();
		}

		/// <summary>
		/// The developer handlers act on the achievement controller returned by KarGameController,
		/// saving, wiping or reloading its persisted state.
		/// </summary>
		public void HandleSaveClick( dfControl control, dfMouseEventArgs mouseEvent )
		{
			KarGameController.GetAchievements().SavePersistentAchievementState();
		}
		
		public void HandleClearClick( dfControl control, dfMouseEventArgs mouseEvent )
		{
			KarGameController.GetAchievements().ClearPersistentAchievementState();
		}
		
		public void HandleLoadClick( dfControl control, dfMouseEventArgs mouseEvent )
		{
			KarGameController.GetAchievements().LoadPersistentAchievementState();
		}

		protected void GenerateAchievementList()
		{
			// Any missing piece from the push step makes this a no-op, leaving the list empty.
			if(_Achievements == null || _AchievementsPanel == null || _AchievementTemplate == null)
			{
				return;
			}
			
			// The row step is the template height plus ten percent plus _VerticalSpacing; with a
			// height of 100 and spacing 10, row i sits 120*i below the template.
			float offset = _AchievementTemplate.Height*1.1f;
			// The template's own progress control is the full-width reference that each row's bar
			// is scaled against.
			dfControl achProgressBar = K.Unity.GetChildComponentRecursive<dfControl>(_AchievementTemplate.gameObject, "AchievementProgress");
			for(int i=0; i<_Achievements._Achievements.Count; i++)
			{
				K.Achievements.CAchievement ach = _Achievements._Achievements.KeyValuePairs[i].Value;
				dfPanel newButtonPanel = _AchievementsPanel.AddPrefab(_AchievementTemplate.gameObject) as dfPanel;
				// Each clone is activated explicitly, so it shows even though the template itself
				// is hidden after the loop.
				newButtonPanel.gameObject.SetActive(true);
				newButtonPanel.Position = new Vector3(_AchievementTemplate.Position.x, _AchievementTemplate.Position.y - (i*(offset + _VerticalSpacing)), _AchievementTemplate.Position.z);
				
				dfLabel title = K.Unity.GetChildComponentRecursive<dfLabel>(newButtonPanel.gameObject, "AchievementTitle");
				dfLabel descr = K.Unity.GetChildComponentRecursive<dfLabel>(newButtonPanel.gameObject, "AchievementDescription");
				dfTextureSprite icon = K.Unity.GetChildComponentRecursive<dfTextureSprite>(newButtonPanel.gameObject, "AchievementIcon");
				dfControl progress = K.Unity.GetChildComponentRecursive<dfControl>(newButtonPanel.gameObject, "AchievementProgress");
				
				if(title)
				{
					title.Text = ach.GetTitleLocalized();
				}
				if(descr)
				{
					descr.Text = ach.GetDescriptionLocalized();
				}
				
				Texture iconTex = ach.GetCurrentIcon();
				if(icon && iconTex)
				{
					icon.Texture = iconTex;
				}
				
				// Width scales with progress: a 200-wide reference bar at 0.25 progress gives a
				// bar 50 wide.
				if(progress)
				{
					progress.Width = achProgressBar.Width * ach.GetProgressPercent();
				}

				// An unlocked achievement always shows a full bar whatever its progress value; a
				// locked one keeps the scaled bar and gets the locked tint.
				if(ach.Unlocked)
				{
					if(progress)
					{
						progress.Width = achProgressBar.Width;
					}
				}
				else
				{
					newButtonPanel.BackgroundColor = _LockedColor;
				}
				
				newButtonPanel.Invalidate();
			}
			// Hiding the template keeps it out of the visible list, leaving only the generated
			// rows.
			_AchievementTemplate.gameObject.SetActive(false);
			_AchievementsPanel.Invalidate();
		}
		public override void UpdateGuiScreen()
		{
			
		}
	}
}
