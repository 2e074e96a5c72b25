using System.Collections.Generic;
using UnityEngine;

namespace K.Gui
{
	/// <summary>
	/// The stack of GUI screens, on the game controller. Only the top screen gets input.
	/// </summary>
	public class KGuiManager : MonoBehaviour
	{
		/// <summary>
		/// The plain font used where the styled ones cannot be (other languages, the plain convo font).
		/// </summary>
		public dfFontBase _DefaultFontDF;
		public AudioClip _SfxClick;

		protected List<KGuiScreenLogic> _Screens = new List<KGuiScreenLogic>();
		protected List<KGuiScreenLogic> _KeepOnPop = new List<KGuiScreenLogic>();
		protected List<GameObject> _PendingPrefabs = new List<GameObject>();
		protected HashSet<dfControl> _SfxBound = new HashSet<dfControl>();

		public KGuiScreenLogic PushScreenPrefab(GameObject inPrefab)
		{
			if (inPrefab == null)
			{
				Log.Error("KGuiManager: asked to push a NULL screen prefab!");
				return null;
			}
			GameObject go = (GameObject)Instantiate(inPrefab);
			go.name = inPrefab.name;
			return PushScreenInstanced(go, true);
		}

		/// <summary>
		/// Pushed at the next UpdateGuiScreens, so the key that asked for it is not read by the new screen.
		/// </summary>
		public void PushScreenPrefab_Delayed(GameObject inPrefab)
		{
			_PendingPrefabs.Add(inPrefab);
		}

		/// <summary>
		/// Pushes a screen that already exists; with inDestroyOnPop false, popping only hides it.
		/// </summary>
		public KGuiScreenLogic PushScreenInstanced(GameObject inScreen, bool inDestroyOnPop)
		{
			KGuiScreenLogic logic = inScreen.GetComponent<KGuiScreenLogic>();
			if (logic == null)
			{
				Log.Error("KGuiManager: screen " + inScreen.name + " has no KGuiScreenLogic!");
				return null;
			}
			inScreen.SetActive(true);
			if (!inDestroyOnPop)
				_KeepOnPop.Add(logic);
			_Screens.Add(logic);
			logic.HandlePushedOnStack();
			return logic;
		}

		public void PopScreen(KGuiScreenLogic inScreen)
		{
			int index = _Screens.IndexOf(inScreen);
			if (index < 0)
				return;
			bool wasTop = index == _Screens.Count - 1;
			_Screens.RemoveAt(index);
			if (inScreen)
			{
				inScreen.HandlePoppedOffStack();
				if (_KeepOnPop.Remove(inScreen))
					inScreen.gameObject.SetActive(false);
				else
					Destroy(inScreen.gameObject);
			}
			KGuiScreenLogic top = GetTopScreenLogic();
			if (wasTop && top)
				top.HandleReturningToStackTop();
		}

		public void PopTopScreen()
		{
			KGuiScreenLogic top = GetTopScreenLogic();
			if (top)
				PopScreen(top);
		}

		/// <summary>
		/// Pops every screen, top first; unless told otherwise the queued pushes are dropped too.
		/// </summary>
		public void PopAll(bool inDropPending = true)
		{
			if (inDropPending)
				_PendingPrefabs.Clear();
			while (_Screens.Count > 0)
			{
				KGuiScreenLogic top = _Screens[_Screens.Count - 1];
				_Screens.RemoveAt(_Screens.Count - 1);
				if (!top)
					continue;
				top.HandlePoppedOffStack();
				if (_KeepOnPop.Remove(top))
					top.gameObject.SetActive(false);
				else
					Destroy(top.gameObject);
			}
		}

		public KGuiScreenLogic GetTopScreenLogic()
		{
			_Screens.RemoveAll(s => s == null);
			return _Screens.Count > 0 ? _Screens[_Screens.Count - 1] : null;
		}

		public bool IsShowingAnyScreen()
		{
			return GetTopScreenLogic() != null;
		}

		public bool HasPendingScreenToPush()
		{
			return _PendingPrefabs.Count > 0;
		}

		/// <summary>
		/// Per frame: forgets destroyed screens and makes the queued pushes.
		/// </summary>
		public void UpdateGuiScreens()
		{
			GetTopScreenLogic();
			List<GameObject> pending = new List<GameObject>(_PendingPrefabs);
			_PendingPrefabs.Clear();
			foreach (GameObject prefab in pending)
				PushScreenPrefab(prefab);
		}

		/// <summary>
		/// Per frame while screens are up: the top one polls its input.
		/// </summary>
		public void UpdateGuiScreenInput()
		{
			KGuiScreenLogic top = GetTopScreenLogic();
			if (top)
				top.UpdateGuiScreen();
		}

		// cInput's own key binding window.
		public void ShowKeyConfigScreen()
		{
			cInput.ShowMenu(true);
		}

		/// <summary>
		/// Every button below inRoot plays the click sound when clicked.
		/// </summary>
		public void BindSfxRecursive(GameObject inRoot)
		{
			foreach (dfButton btn in inRoot.GetComponentsInChildren<dfButton>())
			{
				if (!_SfxBound.Add(btn))
					continue;
				btn.Click += PlayClickSfx;
			}
		}

		void PlayClickSfx(dfControl inControl, dfMouseEventArgs inArgs)
		{
			if (_SfxClick == null)
				return;
			AudioSource src = GetComponent<AudioSource>();
			if (src == null)
				src = gameObject.AddComponent<AudioSource>();
			src.clip = _SfxClick;
			src.Play();
		}
	}
}
