using UnityEngine;
using K;

namespace KEngine
{
	/// <summary>
	/// The per-scene logic object; game projects derive their scene logic from it.
	/// </summary>
	public class keSceneLogic : keGamePlaySystem
	{
		public virtual void Awake()
		{
		}

		public virtual void OnLevelWasLoaded(int inLevel)
		{
			LogMsgVerbose("scene " + Application.loadedLevelName + " loaded");
		}
	}
}
