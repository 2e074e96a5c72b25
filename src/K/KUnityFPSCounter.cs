/*
 * Counts Update and FixedUpdate calls separately over windows of at least one real-time second,
 * and exposes the counts from the last completed windows.
 */
using UnityEngine;

namespace K
{
	/// <summary>
	/// Add this component to any game object to gain access to fps counter
	/// </summary>
	public class KUnityFPSCounter : MonoBehaviour
	{
		/// <summary>
		/// Returns 0 until the first window has closed.
		/// </summary>
		public int GetFPS()
		{
			return _LastFPS;
		}

		public int GetFixedFPS()
		{
			return _FixedLastFPS;
		}

		private void Update()
		{
			_CurFps++;
			// Uses real time, which the time scale does not change; for example, 61 frames over
			// 1.02 seconds reports 61.
			if (Time.realtimeSinceStartup - _LastSecondTime >= 1f)
			{
				_LastFPS = _CurFps;
				_CurFps = 0;
				_LastSecondTime = Time.realtimeSinceStartup;
			}
		}

		private void FixedUpdate()
		{
			_FixedCurFps++;
			if (Time.realtimeSinceStartup - _FixedLastSecondTime >= 1f)
			{
				_FixedLastFPS = _FixedCurFps;
				_FixedCurFps = 0;
				_FixedLastSecondTime = Time.realtimeSinceStartup;
			}
		}

		private int _LastFPS;
		private int _CurFps;
		private float _LastSecondTime;
		private int _FixedLastFPS;
		private int _FixedCurFps;
		private float _FixedLastSecondTime;
	}
}
