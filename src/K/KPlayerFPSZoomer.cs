/*
 * While Zoom is held, the child camera's field of view moves toward the zoomed value at a fixed
 * rate. Otherwise it moves back to the value it had at Awake.
 */
using UnityEngine;

namespace K
{
	/// <summary>
	/// Narrows the player camera's field of view while Zoom is held.
	/// </summary>
	public class KPlayerFPSZoomer : MonoBehaviour
	{
		public float _ZoomedFOV = 30f;
		public float _ZoomSpeed = 120f;

		protected bool _IsEnabled = true;
		protected Camera _Camera;
		protected float _NormalFOV;

		void Awake()
		{
			_Camera = GetComponentInChildren<Camera>();
			if (_Camera)
				_NormalFOV = _Camera.fieldOfView;
		}

		public void EnableFPSControls(bool inEnable) { _IsEnabled = inEnable; }

		void Update()
		{
			if (!_Camera)
				return;
			float target = _IsEnabled && cInput.GetButton("Zoom") ? _ZoomedFOV : _NormalFOV;
			float step = _ZoomSpeed * Time.deltaTime;
			// It moves _ZoomSpeed degrees per second and snaps to the target once within one step,
			// so it never overshoots; going from 60 to 30 at 120 takes a quarter second.
			_Camera.fieldOfView = Mathf.Abs(target - _Camera.fieldOfView) <= step ? target
				: _Camera.fieldOfView + Mathf.Sign(target - _Camera.fieldOfView) * step;
		}
	}
}
