/*
 * Static helpers for paths, time and hierarchy searches, whose name matching differs.
 * FindObjectComponent scans loaded objects of type T and ignores case. The recursive child
 * searches go depth first and compare names exactly. GetGameObjectChild resolves the name through
 * Transform.FindChild.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace K
{
	/// <summary>
	/// GameObject helpers: searches of the hierarchy by name, and small conveniences.
	/// </summary>
	public static class Unity
	{
		// The folder of the game's executable, ending with a separator.
		public static string GetExecutablePath()
		{
			// Backslashes become slashes and a trailing slash is added if it is missing, so
			// callers can append file names such as GlobalSettings.ini directly.
			string path = AppDomain.CurrentDomain.BaseDirectory.Replace('\\', '/');
			return path.EndsWith("/") ? path : path + "/";
		}

		/// <summary>
		/// Whole seconds since the Unix epoch in UTC, narrowed to int.
		/// </summary>
		public static int NowUnixTimestamp() { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

		// The T on the object of that name anywhere in the scene (names compared ignoring case), or null.
		public static T FindObjectComponent<T>(string inGOName) where T : Component
		{
			// FindObjectsOfType returns only active objects, so a component on an inactive object
			// is not found; when several objects match, the first one returned wins.
			foreach (T c in UnityEngine.Object.FindObjectsOfType<T>())
				if (string.Equals(c.gameObject.name, inGOName, StringComparison.OrdinalIgnoreCase))
					return c;
			return null;
		}

		// Depth first through the descendants of inRoot.
		public static GameObject FindGameObjectChildRecursive(this GameObject inRoot, string inName)
		{
			foreach (Transform child in inRoot.transform)
			{
				// Each child is checked and then its whole subtree before the next sibling, so a
				// match deep under an earlier child is returned before a later sibling with that
				// name.
				if (child.gameObject.name == inName)
					return child.gameObject;
				GameObject found = FindGameObjectChildRecursive(child.gameObject, inName);
				if (found != null)
					return found;
			}
			return null;
		}

		public static T GetChildComponentRecursive<T>(GameObject inRoot, string inChildName) where T : Component
		{
			GameObject child = FindGameObjectChildRecursive(inRoot, inChildName);
			return child != null ? child.GetComponent<T>() : null;
		}

		// inRoot first, then its descendants; with a name, only an object of that name counts.
		public static T GetThisOrChildComponentRecursive<T>(GameObject inRoot, string inName = null) where T : Component
		{
			// When a name is given, an object with another name is not checked itself, but its
			// children still are.
			if (inName == null || inRoot.name == inName)
			{
				T mine = inRoot.GetComponent<T>();
				if (mine != null)
					return mine;
			}
			foreach (Transform child in inRoot.transform)
			{
				T found = GetThisOrChildComponentRecursive<T>(child.gameObject, inName);
				if (found != null)
					return found;
			}
			return null;
		}

		public static T GetThisOrParentComponentRecursive<T>(GameObject inGO) where T : Component
		{
			// The walk goes up through the parents to the root and returns the nearest match.
			for (Transform t = inGO.transform; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null)
					return c;
			}
			return null;
		}

		public static GameObject GetGameObjectChild(GameObject inGO, string inChildName)
		{
			Transform child = inGO.transform.FindChild(inChildName);
			return child != null ? child.gameObject : null;
		}

		public static T GetComponentInChild<T>(GameObject inGO, string inChildName) where T : Component
		{
			GameObject child = GetGameObjectChild(inGO, inChildName);
			return child != null ? child.GetComponent<T>() : null;
		}

		public static void DestroyChildGameObjects(GameObject inGO)
		{
			// Destroy is deferred to the end of the frame, so the loop over the children is not
			// disturbed and the children stay findable until then.
			foreach (Transform child in inGO.transform)
				UnityEngine.Object.Destroy(child.gameObject);
		}

		public static void BroadcastAll(string inMsg, object inArg, SendMessageOptions inOptions)
		{
			// Only root objects broadcast, because BroadcastMessage already reaches every
			// descendant; starting from every object would deliver the message several times.
			foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
				if (go.transform.parent == null)
					go.BroadcastMessage(inMsg, inArg, inOptions);
		}

		public static GameObject CreateObject(string inName, GameObject inParent)
		{
			GameObject go = new GameObject(inName);
			// With false, the local position, rotation and scale are kept, so the new object sits
			// at the parent's origin.
			if (inParent != null)
				go.transform.SetParent(inParent.transform, false);
			return go;
		}

		public static void SetLayerThisAndChildren(GameObject inGO, int inLayer)
		{
			inGO.layer = inLayer;
			foreach (Transform child in inGO.transform)
				SetLayerThisAndChildren(child.gameObject, inLayer);
		}

		public static string GetHierarchicalName(this GameObject inGO)
		{
			// This builds a slash-joined path from the root down; for example, a Camera under a
			// root Player gives Player/Camera.
			return inGO.transform.parent == null ? inGO.name : GetHierarchicalName(inGO.transform.parent.gameObject) + "/" + inGO.name;
		}
	}
}
