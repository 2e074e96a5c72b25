using UnityEngine;
using UnityEngine.SceneManagement;
using K;		

namespace KEngine
{
	public class keEngineBootstrap : MonoBehaviour
	{
		/// <summary>
		/// Public so Unity serializes it and it can be assigned in the Inspector.
		/// </summary>
		public GameObject _GameControllerPrefab;					

		// Use this for initialization
		void Awake()
		{
			// The game starts from any scene: the first scene without a game controller makes one.
			if (GameObject.FindGameObjectWithTag("GameController") == null && _GameControllerPrefab != null)
			{
				GameObject go = (GameObject)Instantiate(_GameControllerPrefab);
				go.GetComponent<keGameController>().HandleBootstrapped();
			}
		}

		// Update is called once per frame
		void Update()
		{
		}
	}
	
}                          
