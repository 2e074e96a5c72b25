/*
 * Look input is turned into two angles each frame. The yaw only rotates this object about the
 * vertical axis and the pitch only the child camera, so the body never tilts. Apply is the one
 * place that wraps, clamps and writes both angles, then places the camera from its start offset,
 * the crouch drop and a sine shake. SetRotation and LookAt also go through Apply, so their angles
 * get the same pitch limits.
 */
using UnityEngine;

namespace K
{
	/// <summary>
	/// Mouse and stick look for the player: yaw turns the body, pitch the camera child. Also lowers the camera
	/// while crouching and shakes it.
	/// </summary>
	public class KPlayerFPSViewController : MonoBehaviour
	{
		public float _Sensitivity = 3f;
		public float _MinPitch = -80f;
		public float _MaxPitch = 80f;
		public float _CrouchCamDrop = 0.5f;

		/// <summary>
		/// Yaw and pitch in degrees (pitch positive looking down, as Euler x).
		/// </summary>
		public float rotationX;
		public float rotationY;

		public bool _IsCamCrouching;
		public bool _ShakeIsEnabled;
		public float _ShakeDeltaX;
		public float _ShakeDeltaY;
		public float _ShakeSpeed;

		protected bool _IsEnabled = true;
		protected Camera _Camera;
		protected Vector3 _CamBasePos;
		protected float _ShakeTime;

		void Awake()
		{
			_Camera = GetComponentInChildren<Camera>();
			if (_Camera)
				_CamBasePos = _Camera.transform.localPosition;
			// Yaw starts from the object's placed heading so the first Apply does not snap it to
			// zero; pitch starts at 0.
			rotationX = transform.rotation.eulerAngles.y;
		}

		public Camera GetCamera() { return _Camera; }

		public void EnableFPSControls(bool inViewEnable) { _IsEnabled = inViewEnable; }

		public void SetRotation(float inYaw, float inPitch)
		{
			rotationX = inYaw;
			rotationY = inPitch;
			Apply();
		}

		public void SetRotationX(Quaternion inRotation)
		{
			rotationX = inRotation.eulerAngles.y;
			Apply();
		}

		public void LookAt(Vector3 inWorldPos)
		{
			Vector3 from = _Camera ? _Camera.transform.position : transform.position;
			// LookRotation gives Euler x in 0..360, for example 350 when looking 10 degrees up;
			// Apply maps this to -10 before clamping.
			Vector3 e = Quaternion.LookRotation(inWorldPos - from).eulerAngles;
			SetRotation(e.y, e.x);
		}

		void Update()
		{
			if (_IsEnabled)
			{
				rotationX += (cInput.GetAxis("LookHorizontal") + Input.GetAxis("Mouse X")) * _Sensitivity;
				// Mouse Y is subtracted because pitch grows looking down, so moving the mouse up
				// lowers rotationY.
				rotationY += (cInput.GetAxis("LookVertical") - Input.GetAxis("Mouse Y")) * _Sensitivity;
			}
			// Apply still runs while look input is disabled, so the crouch offset and the shake
			// keep updating.
			Apply();
		}

		protected void Apply()
		{
			// C# % keeps the sign, so yaw stays within -360..360; for example, -370 becomes -10.
			rotationX %= 360f;
			// pitch kept in -180..180 before the clamp
			if (rotationY > 180f) rotationY -= 360f;
			if (rotationY < -180f) rotationY += 360f;
			// The clamp applies only after wrapping, so 350 becomes -10 and is kept rather than
			// being clamped to 80.
			rotationY = Mathf.Clamp(rotationY, _MinPitch, _MaxPitch);
			transform.rotation = Quaternion.Euler(new Vector3(0, rotationX, 0));
			if (!_Camera)
				return;
			_Camera.transform.localRotation = Quaternion.Euler(new Vector3(rotationY, 0, 0));
			// Each call starts from the position captured in Awake, so the crouch and shake
			// offsets never build up.
			Vector3 pos = _CamBasePos;
			if (_IsCamCrouching)
				pos.y -= _CrouchCamDrop;
			if (_ShakeIsEnabled)
			{
				_ShakeTime += Time.deltaTime * _ShakeSpeed;
				pos.x += (float)System.Math.Sin(_ShakeTime) * _ShakeDeltaX;
				// The vertical shake runs 1.7 times faster than the horizontal one, so the two
				// axes drift out of step.
				pos.y += (float)System.Math.Sin(_ShakeTime * 1.7f) * _ShakeDeltaY;
			}
			_Camera.transform.localPosition = pos;
		}
	}
}
