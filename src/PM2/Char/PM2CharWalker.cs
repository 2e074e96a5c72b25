/*
 * Each frame EntityUpdate moves the transform straight toward the destination on the horizontal
 * plane or, with no destination, turns it toward the facing direction, and then may push it away
 * from the player. SetDestination accepts a point only when IsReachable's two raycasts pass. A new
 * destination clears any facing direction, but SetDesiredFacingDir leaves the destination in
 * place. _IsWalking is reset every frame and is true only in frames that stepped toward the
 * destination.
 */
using UnityEngine;

namespace PM2.Char
{
	// Walks a character to a destination at _Speed, turning at _AngularSpeed, and turns it to face a direction
	// when standing. A destination is reachable when it lies on a floor and nothing solid stands in the straight
	// way there. Optionally steps aside from the player.
	public class PM2CharWalker : PM2EntityBehavior
	{
		public float _Speed = 1.5f;
		public float _AngularSpeed = 180f;
		public bool _ShouldAvoidPlayer = false;
		public float _PlayerAvoidForce = 0.5f;
		public float _StoppingDistance = 0.2f;
		public float _PlayerAvoidRadius = 1.2f;

		protected bool _HasDestination;
		protected Vector3 _Destination;
		protected bool _HasFacingDir;
		protected Vector3 _FacingDir;
		protected bool _IsWalking;

		public bool SetDestination(Vector3 inPos)
		{
			if (!IsReachable(inPos))
				return false;
			_Destination = inPos;
			_HasDestination = true;
			// Dropping the facing direction means that, after arrival, the character keeps the
			// heading it walked with until SetDesiredFacingDir is called again.
			_HasFacingDir = false;
			return true;
		}

		public bool ChangeDestinationIfReachable(Vector3 inPos)
		{
			return SetDestination(inPos);
		}

		public bool HasReachedDestination()
		{
			// Height is ignored, so a point on a floor above or below counts as reached once it is
			// close horizontally; with no destination this is false.
			return _HasDestination && FlatDistance(transform.position, _Destination) <= _StoppingDistance;
		}

		public bool IsWalking()
		{
			return _IsWalking;
		}

		public void StopAndResetDestination()
		{
			_HasDestination = false;
			_IsWalking = false;
		}

		public void SetDesiredFacingDir(Vector3 inDir)
		{
			inDir.y = 0;
			// A direction with no horizontal length, such as looking at a point straight overhead,
			// is ignored and the previous facing stays.
			if (inDir.sqrMagnitude < 1e-6f)
				return;
			_FacingDir = inDir.normalized;
			_HasFacingDir = true;
		}

		public void SetDesiredFacingDirLookAt(Vector3 inWorldPos)
		{
			SetDesiredFacingDir(inWorldPos - transform.position);
		}

		protected bool IsReachable(Vector3 inPos)
		{
			// on a floor
			if (!Physics.Raycast(inPos + Vector3.up * 1.0f, Vector3.down, 2.5f))
				return false;
			// nothing solid on the way, at knee height
			Vector3 from = transform.position + Vector3.up * 0.5f, to = inPos + Vector3.up * 0.5f;
			RaycastHit hit;
			Vector3 dir = to - from;
			if (dir.magnitude < 1e-3f)
				return true;
			if (Physics.Raycast(from, dir.normalized, out hit, dir.magnitude))
			{
				// A hit is not a blocker when it is the player, when its collider sits on this
				// transform or on any of its children, or when it is a trigger.
				bool isSelfOrPlayer = hit.collider.gameObject.tag == "Player";
				for (Transform t = hit.collider.transform; t != null; t = t.parent)
					isSelfOrPlayer |= t == transform;
				if (!isSelfOrPlayer && !hit.collider.isTrigger)
					return false;
			}
			return true;
		}

		static float FlatDistance(Vector3 a, Vector3 b)
		{
			a.y = 0; b.y = 0;
			return (a - b).magnitude;
		}

		protected override void EntityUpdate()
		{
			float dt = Time.deltaTime;
			_IsWalking = false;
			Vector3 pos = transform.position;
			if (_HasDestination && !HasReachedDestination())
			{
				Vector3 to = _Destination - pos;
				to.y = 0;
				float dist = to.magnitude;
				// HasReachedDestination just returned false, so dist exceeds _StoppingDistance and
				// is above zero whenever that distance is not negative.
				Vector3 dir = to / dist;
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir), dt * _AngularSpeed);
				// Min stops an overshoot: at _Speed 1.5 and dt 0.02 the step is 0.03, or dist if
				// that is smaller.
				pos += dir * Mathf.Min(dist, _Speed * dt);
				_IsWalking = true;
			}
			else if (_HasFacingDir)
			{
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(_FacingDir), dt * _AngularSpeed);
			}

			GameObject player = PM2SceneLogicMain.GetPlayerGO();
			if (_ShouldAvoidPlayer && player)
			{
				Vector3 away = pos - player.transform.position;
				away.y = 0;
				float d = away.magnitude;
				if (d > 1e-3f && d < _PlayerAvoidRadius)
					pos += away / d * (_PlayerAvoidForce * (_PlayerAvoidRadius - d) * dt);
			}
			transform.position = pos;
		}
	}
}
