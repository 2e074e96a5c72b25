using UnityEngine;

namespace K
{
	/// <summary>
	/// Spawns its prefab at its own place when a script asks (SPAWN id [params]).
	/// </summary>
	public class KObjSpawner : MonoBehaviour
	{
		public GameObject _ObjectPrefab;

		public void SpawnObject(uint inParams)
		{
			if (_ObjectPrefab == null)
			{
				Log.Error("KObjSpawner [" + gameObject.name + "] has no prefab to spawn!");
				return;
			}
			GameObject go = (GameObject)Instantiate(_ObjectPrefab, transform.position, transform.rotation);
			go.name = _ObjectPrefab.name;
			Log.Msg("KObjSpawner [" + gameObject.name + "] spawned " + go.name + " (params " + inParams + ")");
		}
	}
}
