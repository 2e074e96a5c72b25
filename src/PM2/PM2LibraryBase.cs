using UnityEngine;
using K;
using PM2.Char;
using PM2.Vignette;

namespace PM2
{
	// base class for managers
	public class PM2LibraryBase : MonoBehaviour
	{
		// Holds persistant data at the playthru scope
		protected PM2GameData _GameData;
		
		// Called to signal this class to setup its data on _GameData
		// Called on Awake, if you need latespawned gamedatas, call this after spawn
		public virtual void ConfigureScenarioData(PM2GameData inData)
		{
			_GameData = inData;
		}

		// Called to verify this manager and it's prefab set has been setup correctly, ie: all prefabs are setup right etc.
		public virtual void Verify()
		{
				
		}
	}
}
