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
		}

		// Update is called once per frame
		void Update()
		{
		}
	}
	
}                          
