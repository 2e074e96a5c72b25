/*
 * Guard brain that holds the tunable patrol, chase, movement and investigation settings and caches
 * sibling character components for its states to use. EntityStart records the spawn pose, caches
 * the components, optionally attaches an icon object above the guard, and enters patrol;
 * OnDeserialized repeats the lookups and the patrol entry. ResetGuard uses the recorded pose to
 * put the guard back. IsHeadToPlayerPathUnblocked tests line of sight from a point above the guard
 * to the player.
 */
using UnityEngine;

using K;
using K.Convo;
using PM2.AI.State;

namespace PM2.AI
{
	// This entity behavior implements the PM2-like security guard that:
	//		- Patrol an area by walking to a list of patrol nodes repetitively
	//		- Chases the player if spotted
	//		- Prepares to attack if caught player
	[DontStore]
	public class PM2AIBrainGuard : PM2AIBrainStateMachine 
	{
		///////////////////////////////////////// PUBLIC DATA MEMBERS
		public string				_AIState	= "";
		/// <summary>
		/// Local offset that GetHeadPosition turns into world space through the full transform
		/// matrix, so rotation and scale apply; the default on an unscaled, upright guard gives a
		/// point one unit above its origin.
		/// </summary>
		public Vector3				_HeadLocalPos = new Vector3(0f, 1f, 0f);

		public bool					_IsBribed;

		[Header("Patrol")]
		public GameObject			_PatrolStartNode;
		public GameObject			_IgnorePlayerWithBadge;
		public KConversation		_ConvoWhenCaughtPlayer;

		[Header("Icons")]
		public GameObject			_IconsPrefabs;

		[Header("Chasing")]
		public bool					_ShouldChasePlayer	= true;

		public float				_ChaseGiveUpTime	= 3f;
		public float				_AttackProximity	= 1.5f;

		public float				_PlayerSpotDurationToStartChase = 1f;

		[Header("Movement")]
		public float				_PatrolSpeed		= 1.5f;
		public float				_PatrolAngularSpeed = 180;
		public float				_ChaseSpeed			= 3f;
		public float				_ChaseAngularSpeed	= 270f;
		
		public float				_InvestigateSpeed = 1.5f;
		public float				_InvestigateAngularSpeed = 180;
		public float				_InvestigationTime = 10;
		public float				_InvestigationRadius = 5f;

		/////
		[HideInInspector]
		public PM2.Char.PM2CharProfile		_myCharProfile;
		[HideInInspector]
		public PM2.Char.PM2CharWalker		_myCharWalker;
		[HideInInspector]
		public PM2.Char.PM2CharPlayerSpotter _myPlayerSpotter;
		[HideInInspector]
		public PM2.Char.PM2CharPlayerListener _myPlayerListener;
		

		protected Vector3						_SpawnPosition = new Vector3(0f, 0f, 0f);
		protected Quaternion					_SpawnRotation = new Quaternion(0f, 0f, 0f, 0f);

		///////////////////////////////////////// FUNCTIONS

		public float GetPlayerSpotDurationToStartChase()
		{
			// The config flag defaults to false when missing; when set, the wait shrinks to a
			// quarter, e.g. 1 second becomes 0.25.
			if(Globals.sCfg.GetBool("GAME.MakeSneakingHarder", false))
			{
				return _PlayerSpotDurationToStartChase * 0.25f;
			}
			return _PlayerSpotDurationToStartChase;
		}
		
		protected override void EntityStart()
		{
			base.EntityStart();
		
			// Captured after base start and read only by ResetGuard.
			_SpawnPosition = transform.position;
			_SpawnRotation = transform.rotation;

			_myCharProfile		= GetComponent<PM2.Char.PM2CharProfile>();
			_myCharWalker		= GetComponent<PM2.Char.PM2CharWalker>();
			_myPlayerSpotter	= GetComponent<PM2.Char.PM2CharPlayerSpotter>();
			_myPlayerListener = GetComponent<PM2.Char.PM2CharPlayerListener>();

			if(_IconsPrefabs)
			{
				GameObject iconGO = GameObject.Instantiate(_IconsPrefabs) as GameObject;
				// Parenting with worldPositionStays false makes the next two values relative to
				// the guard, so the icon sits 1.8 units up.
				iconGO.transform.SetParent(transform, false);
				iconGO.transform.localPosition = new Vector3(0f, 1.8f, 0f);
				iconGO.transform.localRotation = Quaternion.identity;
			}
			SetDefaultAIState();
		}


		/// <summary>
		/// Fetches the same components EntityStart caches and returns to patrol, but leaves the
		/// spawn pose and icon alone.
		/// </summary>
		public void OnDeserialized()
		{
			_myCharProfile		= GetComponent<PM2.Char.PM2CharProfile>();
			_myCharWalker		= GetComponent<PM2.Char.PM2CharWalker>();
			_myPlayerSpotter	= GetComponent<PM2.Char.PM2CharPlayerSpotter>();
			_myPlayerListener = GetComponent<PM2.Char.PM2CharPlayerListener>();
			SetDefaultAIState();
		}

		public void SetDefaultAIState()
		{
			ChangeState<CGuardPatrol>(new CGuardPatrol());
		}

		public void ResetGuard()
		{
			// Spotting is cleared and the walker stopped before teleporting, so the guard does not
			// resume an old chase or path from the spawn point.
			_myPlayerSpotter.ResetPlayerSpotting();
			if(_myCharWalker)
			{
				_myCharWalker.StopAndResetDestination();
			}
			transform.position = _SpawnPosition;
			transform.rotation = _SpawnRotation;
			SetDefaultAIState();
		}

		private void HandlePlayerSpotting(bool inIsSpotting)
		{
			// Reports this guard to the illicit logic only while the player is inside a
			// trespassing zone.
			if ( PM2SceneLogicMain.GetIllicit().IsPlayerInTrespassingZone() == true )
			{
				PM2SceneLogicMain.GetIllicit().HandlePlayerSpottedTrespassing(
					PM2SceneLogicMain.GetIllicit().PlayerTrespassingZone,
					this.gameObject );
			}
		}

		public Vector3 GetHeadPosition()
		{
			return transform.localToWorldMatrix.MultiplyPoint(_HeadLocalPos);
		}

		public bool IsHeadToPlayerPathUnblocked()
		{
			GameObject playerGO = PM2SceneLogicMain.GetPlayerGO();
			if (playerGO == null)
			{
				// With no player object, the path counts as clear.
				return true;
			}
			Vector3 headPos = GetHeadPosition();
			// Raycast from the head toward the player
			RaycastHit hitInfo;
			hitInfo = new RaycastHit();
			Vector3 rayVec = (playerGO.transform.position - headPos);
			Ray ray = new Ray(headPos, rayVec);
			// Every layer except "Ignore Raycast" can block the view.
			int layerMask = ~(1<<LayerMask.NameToLayer("Ignore Raycast"));
			// The ray stops at 99% of the distance, e.g. 9.9 of 10 units, and a hit on the
			// player's own collider still counts as clear.
			if(Physics.Raycast(ray, out hitInfo, rayVec.magnitude * 0.99f, layerMask))
			{
				if (hitInfo.collider.gameObject != playerGO)
				{
					return false; // something in the way
				}
			}
			return true; // unblocked!
		}
	}
}
