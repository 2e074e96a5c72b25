using UnityEngine;
using KEngine;

namespace K.Gui
{
	/// <summary>
	/// The logic of one GUI screen (a dfGUI prefab): the hooks the screen stack calls while it is pushed, on top
	/// and popped.
	/// </summary>
	public class KGuiScreenLogic : MonoBehaviour
	{
		/// <summary>
		/// Pause gameplay while this screen is on top.
		/// </summary>
		public bool _ShouldPauseGame = true;
		public bool _LocalizationChangesFont = true;
		protected dfGUIManager _dfGui;

		public virtual void Awake()
		{
			_dfGui = GetComponent<dfGUIManager>();
		}

		public virtual void Start()
		{
		}

		public virtual void Update()
		{
		}

		public virtual void HandlePushedOnStack()
		{
			LocalizeControlsRecursive(gameObject, _LocalizationChangesFont);
			HandleControlsChanged();
		}

		/// <summary>
		/// Input polling, only while this screen is on top.
		/// </summary>
		public virtual void UpdateGuiScreen()
		{
		}

		public virtual void HandlePoppedOffStack()
		{
		}

		public virtual void HandleReturningToStackTop()
		{
			RefreshJoystickSupport();
		}

		public virtual bool ShouldPauseGame()
		{
			return _ShouldPauseGame;
		}

		public void PopSelf()
		{
			KGuiManager gm = keGameController.Get().GetComponent<KGuiManager>();
			if (gm)
				gm.PopScreen(this);
		}

		/// <summary>
		/// After controls were made or shown: their sounds, and the focus for controller navigation.
		/// </summary>
		protected void HandleControlsChanged()
		{
			KGuiManager gm = keGameController.Get().GetComponent<KGuiManager>();
			if (gm)
				gm.BindSfxRecursive(gameObject);
			RefreshJoystickSupport();
		}

		/// <summary>
		/// With the joystick on, the focus goes to the first visible, enabled button of this screen.
		/// </summary>
		protected void RefreshJoystickSupport()
		{
			if (!Globals.sCfg.GetBool("GUI.EnableJoystick", true))
				return;
			foreach (dfButton btn in GetComponentsInChildren<dfButton>())
			{
				if (btn.gameObject.activeInHierarchy && btn.IsVisible && btn.IsEnabled)
				{
					btn.Focus();
					return;
				}
			}
		}

		/// <summary>
		/// Localizes the "#category@tag#" texts of every control below inRoot, and for a language other than the
		/// default one, switches their font to the manager's plain one.
		/// </summary>
		public static void LocalizeControlsRecursive(GameObject inRoot, bool inChangeFont)
		{
			if (!Globals.sCfg.GetBool("LOCALIZATION.LocalizeGui", true) || keGameController.Get() == null)
				return;
			keGameController gc = keGameController.Get();
			KGuiManager gm = gc.GetComponent<KGuiManager>();
			bool changeFont = inChangeFont && gm && gm._DefaultFontDF != null && !Lang.IsCurrentLanguageDefault()
				&& Globals.sCfg.GetBool("LOCALIZATION.ChangeFontForNonDefault", true);
			foreach (dfLabel lbl in inRoot.GetComponentsInChildren<dfLabel>())
			{
				lbl.Text = gc.LocalizeTags(lbl.Text);
				if (changeFont)
					lbl.Font = gm._DefaultFontDF;
			}
			foreach (dfButton btn in inRoot.GetComponentsInChildren<dfButton>())
			{
				btn.Text = gc.LocalizeTags(btn.Text);
				if (changeFont)
					btn.Font = gm._DefaultFontDF;
			}
			foreach (dfRichTextLabel rlbl in inRoot.GetComponentsInChildren<dfRichTextLabel>())
				rlbl.Text = gc.LocalizeTags(rlbl.Text);
		}
	}
}
