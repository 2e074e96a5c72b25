/*
 * Each frame, copies the main camera's field of view and rotation onto the assigned camera,
 * finding the main camera by tag and caching it.
 */
using UnityEngine;

namespace K
{
	/// <summary>
	/// Keeps the skybox camera in line with the main camera
	/// </summary>
	public class KSkyboxController : MonoBehaviour
	{
		public Camera _myCamera;

		protected Camera _MainCamera;

		private void Update()
		{
			if (_MainCamera == null)
			{
				GameObject mainCameraGO = GameObject.FindGameObjectWithTag("MainCamera");
				// With no tagged object found, it logs and retries on the next frame.
				if (mainCameraGO == null)
				{
					Log.Error("SkyBox Controller failed to find MainCamera");
					return;
				}
				_MainCamera = mainCameraGO.GetComponent<Camera>();
			}
			if (_myCamera == null)
			{
				return;
			}
			_myCamera.fieldOfView = _MainCamera.fieldOfView;
			_myCamera.transform.rotation = _MainCamera.transform.rotation;
		}
	}
}
