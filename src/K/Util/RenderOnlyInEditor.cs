using UnityEngine;

namespace K.Util
{
	/// <summary>
	/// Marks an editor-only helper mesh: its renderer is off in the game.
	/// </summary>
	public class RenderOnlyInEditor : MonoBehaviour
	{
		void Awake()
		{
			Renderer r = GetComponent<Renderer>();
			if (r)
				r.enabled = Application.isEditor;
		}
	}
}
