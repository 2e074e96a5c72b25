// Helpers to lay out scenes and prefabs as the Unity editor holds them: objects, components with their Inspector
// values, GUI controls, and the event and property bindings the GUI editor makes. No game rule lives here.
using System;
using UnityEngine;

namespace Teldelin.Host
{
	public static class Build
	{
		public static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
				go.transform.SetParent(parent.transform, false);
			go.transform.localPosition = new Vector3(x, y, z);
			return go;
		}

		public static T Add<T>(this GameObject go, Action<T> init) where T : Component
		{
			T c = go.AddComponent<T>();
			init?.Invoke(c);
			return c;
		}

		public static GameObject Tagged(this GameObject go, string tag) { go.tag = tag; return go; }
		public static GameObject Inactive(this GameObject go) { go.SetActive(false); return go; }

		// A solid box (floor, wall) or a trigger volume.
		public static BoxCollider Box(GameObject go, float sx, float sy, float sz, bool trigger = false)
		{
			return go.Add<BoxCollider>(b => { b.size = new Vector3(sx, sy, sz); b.isTrigger = trigger; });
		}

		// ---- GUI ----

		// A screen prefab: the dfGUI manager and the screen's logic on its root.
		public static GameObject Screen<TLogic>(string name, Action<GameObject, TLogic> build) where TLogic : Component
		{
			return Player.Prefab(name, go =>
			{
				go.AddComponent<dfGUIManager>();
				go.AddComponent<dfPanel>();
				TLogic logic = go.AddComponent<TLogic>();
				build?.Invoke(go, logic);
			});
		}

		public static T Control<T>(GameObject parent, string name, Action<T> init = null) where T : dfControl
		{
			return Obj(name, parent).Add(init);
		}

		public static dfLabel Label(GameObject parent, string name, string text = "")
		{
			return Control<dfLabel>(parent, name, l => l.Text = text);
		}

		public static dfPanel Panel(GameObject parent, string name)
		{
			return Control<dfPanel>(parent, name);
		}

		// A button; with a target, its Click is bound to the target's method as the GUI editor binds it.
		public static dfButton Button(GameObject parent, string name, string text, Component target = null, string method = null)
		{
			dfButton b = Control<dfButton>(parent, name, x => x.Text = text);
			if (target != null)
				Bind(b, "Click", target, method);
			return b;
		}

		public static dfEventBinding Bind(Component source, string ev, Component target, string method)
		{
			return source.gameObject.Add<dfEventBinding>(e => { e.SourceComponent = source; e.SourceEvent = ev; e.TargetComponent = target; e.TargetMethod = method; });
		}

		public static dfPropertyBinding BindText(dfControl label, Component source, string member, bool twoWay = false)
		{
			return label.gameObject.Add<dfPropertyBinding>(p => { p.SourceComponent = source; p.SourceMember = member; p.TargetComponent = label; p.TargetMember = "Text"; p.TwoWay = twoWay; });
		}

		// A button that acts as KarGuiButtonAction says (pop, push a screen, quit...).
		public static dfButton ActionButton(GameObject parent, string name, string text, Gui.KarGuiButtonAction.EAction action, GameObject screen = null, string param = null)
		{
			dfButton b = Control<dfButton>(parent, name, x => x.Text = text);
			b.gameObject.Add<Gui.KarGuiButtonAction>(a => { a._Action = action; a._ScreenPrefab = screen; a._Param1 = param; });
			return b;
		}
	}
}
